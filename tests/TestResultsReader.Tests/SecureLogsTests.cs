/*
 * Tests the SecureLogs library directly. It covers SecureLogsReader splitting a results file from
 * its secure part, and the reader certificate calls of SecureUtils. It also covers
 * MonitoredFileRegistry watching files and recording each check in a file's history,
 * UniqueFileStorage keeping one copy per content, and the SHA-256 helpers. Files are written under
 * Ui.Work subfolders made by Folder. Registry input lines are built by Line in the checksum, size
 * and path form the registry parses.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SecureLogs;
using Xunit;

namespace TestResultsReader.Tests
{
    public class SecureLogsTests
    {
        private static string Folder(string name)
        {
            string folder = Path.Combine(Ui.Work, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string Line(string path)
        {
            // For example, a 4-byte file gives its uppercase hex digest, then ",4,", then the full
            // path.
            return SecureUtils.ComputeSha256(path) + "," + new FileInfo(path).Length + "," + path;
        }

        [Fact]
        public void ReaderGivesTheXmlWithoutItsSecureLogsPartAndItsState()
        {
            string secured = Path.Combine(Ui.Work, "library-secured.trf");
            // The SecureLogs part here holds only a stamp, so the reader finds the part but cannot
            // check it without the certificate.
            File.WriteAllText(secured, "<testResults><testRun stamp='2026-11-30T10:00:00' device='D' /><SecureLogs><Stamp>AA==</Stamp></SecureLogs></testResults>");
            using (SecureLogsReader reader = new SecureLogsReader(secured, Ui.Work))
            {
                // With no reader certificate installed, the state is CertificateError with that
                // error text.
                Assert.Equal(SecureLogsReaderState.CertificateError, reader.SecureLogsState);
                Assert.Equal("Reader certificate is not installed", reader.SecureLogsError);
                System.Xml.XmlReader xml = reader.MainXmlReader;
                xml.MoveToContent();
                // The main XML loses the SecureLogs element, and attributes come back with double
                // quotes.
                Assert.Equal("<testResults><testRun stamp=\"2026-11-30T10:00:00\" device=\"D\" /></testResults>", xml.ReadOuterXml());
                // Saving the logged files is refused while the secure part cannot be read.
                SecureLogsException refused = Assert.Throws<SecureLogsException>(() => reader.SaveFilesAsZip(Path.Combine(Ui.Work, "files.zip")));
                Assert.StartsWith("Cannot save files", refused.Message);
            }
            using (SecureLogsReader reader = new SecureLogsReader(Ui.Sample, Ui.Work))
            {
                // The sample has no SecureLogs part.
                Assert.Equal(SecureLogsReaderState.NotPresent, reader.SecureLogsState);
            }
            // A missing file fails in the constructor, not on first read.
            Assert.Throws<SecureLogsException>(() => new SecureLogsReader(Path.Combine(Ui.Work, "missing.trf"), Ui.Work));
        }

        [Fact]
        public void OnlyTheReaderCertificateIsImported()
        {
            Assert.Equal("Certificate cannot be identified",
                Assert.Throws<SecureLogsException>(() => SecureUtils.ImportReaderCertificate(SecurityTests.SelfMadeCertificate, "")).Message);
            Assert.Equal("Certificate file does not exist",
                Assert.Throws<SecureLogsException>(() => SecureUtils.ImportReaderCertificate(Path.Combine(Ui.Work, "none.pfx"), "")).Message);
            // After removal no reader certificate is installed, whether or not one was there
            // before.
            SecureUtils.RemoveReaderCertificate();
            Assert.False(SecureUtils.IsReaderCertificateInstalled());
        }

        [Fact]
        public void RegistryRecordsAChangeInAFilesHistory()
        {
            string folder = Folder("watched");
            string kept = Path.Combine(folder, "kept.log");
            string changed = Path.Combine(folder, "changed.log");
            string renamed = Path.Combine(folder, "renamed.log");
            File.WriteAllText(kept, "kept");
            File.WriteAllText(changed, "before");
            File.WriteAllText(renamed, "renamed");
            // Three files are registered with their current checksum and size.
            using (MonitoredFileRegistry registry = new MonitoredFileRegistry(Line(kept) + "\n" + Line(changed) + "\n" + Line(renamed)))
            {
                // Update records a start-up check of each file; Start then begins watching for
                // changes.
                registry.Update();
                registry.Start();
                File.AppendAllText(changed, " and after");
                // mv renames in one step, where File.Move under Mono links the new name and deletes the old one
                Process.Start("mv", renamed + " " + Path.Combine(folder, "new-name.log")).WaitForExit();
                // Find matches the file name ignoring case.
                MonitoredFile file = registry.Find("CHANGED.LOG");
                // A renamed file is still found by its old name.
                MonitoredFile moved = registry.Find("renamed.log");
                // Waits up to 150 × 100 ms, that is 15 seconds, until both files have a second
                // history entry from the watcher.
                for (int i = 0; i < 150 && (file.History.Count < 2 || moved.History.Count < 2); i++)
                {
                    Thread.Sleep(100);
                }
                registry.Stop();
                // The watcher is stopped first, so the requested check of kept.log is the only new
                // entry.
                registry.Update("kept.log");

                FileState state = file.History.Last();
                Assert.Equal(FileCheckTrigger.Changed, state.Trigger);
                // "before" is 6 bytes and " and after" is 10, so the changed file is 16 bytes.
                Assert.Equal(16, state.Size);
                // The registered checksum is kept, while the history holds the new one.
                Assert.NotEqual(file.Properties.Checksum, state.Checksum);
                Assert.Equal(FileCheckTrigger.Renamed, moved.History.Last().Trigger);
                // After the rename, no file exists under the registered path.
                Assert.False(moved.History.Last().Exists);
                Assert.Equal(new[] { FileCheckTrigger.RequestedOnStartup, FileCheckTrigger.Requested },
                    registry.Find("kept.log").History.Select(s => s.Trigger).ToArray());
            }
        }

        [Fact]
        public void RegistryRefusesBadInputAndUnknownFiles()
        {
            string file = Path.Combine(Folder("registry"), "a.log");
            File.WriteAllText(file, "a");
            Assert.Contains("Failed to parse the input data",
                Assert.Throws<SecureLogsException>(() => new MonitoredFileRegistry("checksum-only")).Message);
            Assert.Contains("nonexistent directory",
                Assert.Throws<SecureLogsException>(() => new MonitoredFileRegistry("00,1," + Path.Combine(Ui.Work, "nowhere", "a.log"))).Message);
            using (MonitoredFileRegistry registry = new MonitoredFileRegistry(Line(file)))
            {
                // Start right after construction, with no Update, throws.
                Assert.Throws<SecureLogsException>(() => registry.Start());
                // Update refuses an id the registry does not hold, while Find returns null for it.
                Assert.Throws<SecureLogsException>(() => registry.Update("other.log"));
                Assert.Null(registry.Find("other.log"));
            }
        }

        [Fact]
        public void StorageKeepsEachContentOnceAndReadsItBack()
        {
            string folder = Folder("stored");
            string first = Path.Combine(folder, "first copy.txt");
            string second = Path.Combine(folder, "second.txt");
            string other = Path.Combine(folder, "other.txt");
            File.WriteAllText(first, "same content");
            File.WriteAllText(second, "same content");
            File.WriteAllText(other, "other content");
            UniqueFileStorage storage = new UniqueFileStorage("run");

            string id = storage.Add(new HashedFileData(first));
            // The id joins the storage prefix, an index from 0 and the file name with spaces
            // turned to underscores.
            Assert.Equal("run_0_first_copy.txt", id);
            // Same content as the first file, so the first id comes back and nothing new is
            // stored.
            Assert.Equal(id, storage.Add(new HashedFileData(second)));
            // New content gets the next index, 1.
            Assert.Equal("run_1_other.txt", storage.Add(new HashedFileData(other)));
            Assert.Equal(new[] { id, "run_1_other.txt" }, storage.RetrieveIdNames());
            // Ids are looked up ignoring case.
            Assert.Equal("same content", new StreamReader(storage.GetData(id.ToUpperInvariant())).ReadToEnd());
            // An unknown id gives null, not an exception.
            Assert.Null(storage.GetData("run_2_missing.txt"));
            // A missing file throws when it is hashed.
            Assert.Throws<SecureLogsException>(() => new HashedFileData(Path.Combine(folder, "missing.txt")));
        }

        [Fact]
        public void Sha256OfAKnownInput()
        {
            // The expected uppercase hex digest of the three bytes "abc".
            const string abc = "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD";
            string path = Path.Combine(Ui.Work, "abc.txt");
            File.WriteAllText(path, "abc");
            Assert.Equal(abc, SecureUtils.ComputeSha256(Encoding.ASCII.GetBytes("abc")));
            Assert.Equal(abc, SecureUtils.ComputeSha256(path));
            using (MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes("abc")))
            {
                // The stream is at its end, yet the digest covers the whole content, so
                // ComputeSha256 reads the stream from its start.
                stream.Position = 3;
                Assert.Equal(abc, SecureUtils.ComputeSha256(stream));
            }
            // A missing file gives null instead of throwing.
            Assert.Null(SecureUtils.ComputeSha256(Path.Combine(Ui.Work, "missing.txt")));
        }
    }
}
