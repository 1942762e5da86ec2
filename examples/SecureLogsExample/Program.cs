/*
 * Runs three parts of the SecureLogs library in turn: opening the results file named first,
 * watching the other files for changes, then storing those files and reading them back. The
 * watched files reach MonitoredFileRegistry as CSV text with one line per file, built from its
 * SHA-256, size and full path. The main thread sleeps while the registry watches, and each file's
 * recorded history is printed after Stop. A SecureLogsException in the first or last step is
 * printed, and the run goes on.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SecureLogs;

namespace SecureLogsExample
{
    /// <summary>
    /// Shows the SecureLogs library's calls: SecureLogsExample.exe results.trf file1 [file2 ...]
    /// </summary>
    internal static class Program
    {
        private const int WatchSeconds = 12;

        private static int Main(string[] args)
        {
            // At least two arguments are needed: the results file and one file to watch. Otherwise
            // usage is printed and the exit code is 1.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: SecureLogsExample.exe results.trf file1 [file2 ...]");
                return 1;
            }

            try
            {
                // The system temp folder is passed as the reader's second argument. The reader is
                // disposed as soon as its state and error are printed.
                using (SecureLogsReader reader = new SecureLogsReader(args[0], Path.GetTempPath()))
                {
                    Console.WriteLine("Results file: {0} {1}", reader.SecureLogsState, reader.SecureLogsError);
                }
            }
            catch (SecureLogsException e)
            {
                Console.WriteLine("Results file: {0}", e.Message);
            }

            // Skip(1) drops the results file, and the remaining paths are made absolute before
            // they go into the CSV and the storage.
            string[] files = args.Skip(1).Select(Path.GetFullPath).ToArray();
            StringBuilder csv = new StringBuilder();
            foreach (string file in files)
            {
                // Each CSV line reads checksum,size,full path, and a file that does not exist gets
                // size -1.
                csv.AppendLine(SecureUtils.ComputeSha256(file) + "," + (File.Exists(file) ? new FileInfo(file).Length : -1) + "," + file);
            }

            using (MonitoredFileRegistry registry = new MonitoredFileRegistry(csv.ToString()))
            {
                registry.Update();
                registry.Start();
                Console.WriteLine("Watching the files for {0} seconds: change one now.", WatchSeconds);
                // The registry watches while the main thread sleeps: 12 seconds gives 12000 ms
                // before Stop.
                Thread.Sleep(WatchSeconds * 1000);
                registry.Stop();

                foreach (MonitoredFile file in registry.InputFiles)
                {
                    Console.WriteLine(file.Properties.Id);
                    foreach (FileState state in file.History)
                    {
                        Console.WriteLine("  {0} exists={1} size={2} checksum {3}", state.Trigger, state.Exists, state.Size,
                            state.Checksum == file.Properties.Checksum ? "matches" : "differs");
                    }
                }
            }

            UniqueFileStorage storage = new UniqueFileStorage("example");
            foreach (string file in files)
            {
                try
                {
                    string id = storage.Add(new HashedFileData(file));
                    using (MemoryStream stored = new MemoryStream())
                    {
                        storage.GetData(id).CopyTo(stored);
                        bool same = stored.ToArray().SequenceEqual(File.ReadAllBytes(file));
                        Console.WriteLine("{0} stored as {1}, read back {2}", Path.GetFileName(file), id, same ? "unchanged" : "changed");
                    }
                }
                catch (SecureLogsException e)
                {
                    Console.WriteLine("{0}: {1}", Path.GetFileName(file), e.Message);
                }
            }
            // The exit code is 0 even when the results file or a stored file failed.
            return 0;
        }
    }
}
