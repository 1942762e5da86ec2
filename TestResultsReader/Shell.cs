using System;
using System.Diagnostics;

namespace TestResultsReader
{
    /// <summary>
    /// Hands documents to the desktop: through the shell's verbs on Windows, and through xdg-open (open)
    /// and lp (print) elsewhere, where Mono's shell verbs fail for documents.
    /// </summary>
    public static class Shell
    {
        public enum ShowWindowCommands
        {
            SW_SHOWNORMAL = 1
        }

        public static void Open(string file)
        {
            Open(file, null, null, ShowWindowCommands.SW_SHOWNORMAL);
        }

        public static void Open(string file, string args, string dir, ShowWindowCommands command)
        {
            Start(file, "open", "xdg-open", args, dir);
        }

        public static void Print(string file)
        {
            Start(file, "print", "lp", null, null);
        }

        private static void Start(string file, string verb, string program, string args, string dir)
        {
            ProcessStartInfo info;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The path is quoted so that one containing spaces reaches xdg-open or lp as a
                // single argument. On this branch args is not passed on.
                info = new ProcessStartInfo(program, "\"" + file + "\"");
                info.UseShellExecute = false;
            }
            else
            {
                info = new ProcessStartInfo(file, args);
                // Verb only takes effect when the shell executes the file.
                info.UseShellExecute = true;
                info.Verb = verb;
                info.WindowStyle = ProcessWindowStyle.Normal;
            }
            // An empty working directory leaves the child in the current directory.
            info.WorkingDirectory = dir ?? "";
            Process.Start(info);
        }
    }
}
