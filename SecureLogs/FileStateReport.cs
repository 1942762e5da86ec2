/*
 * Builds a tamper verdict for one monitored file by comparing every recorded state in its history
 * against the properties captured at the start. The constructor copies the original properties and
 * the history from the MonitoredFile, then CheckStatus walks the history once and sets four flags.
 * Tampered combines those flags. The flags are computed only in the constructor, so entries added
 * to the history later do not change them.
 */
using System;
using System.Collections.ObjectModel;

namespace SecureLogs
{
    [Serializable]
    public class FileStateReport
    {
        // PROPERTIES ######################################################

        public bool ModifiedOnStartup { get; private set; }
        public bool ModifiedInRuntime { get; private set; }
        public bool InvalidChecksum { get; private set; }
        public bool InvalidSize { get; private set; }

        /// <summary>
        /// True if any of the four checks failed. A file with an empty history leaves every flag
        /// false and is never reported as tampered.
        /// </summary>
        public bool Tampered
        {
            get
            {
                return
                    ModifiedOnStartup ||
                    ModifiedInRuntime ||
                    InvalidChecksum ||
                    InvalidSize;
            }
        }

        public FileProperties OriginalProperties { get; private set; }
        public ReadOnlyCollection<FileState> History { get; private set; }

        // CONSTRUCTION & DISPOSAL #########################################

        internal FileStateReport(MonitoredFile monitoredFile)
        {
            OriginalProperties = monitoredFile.Properties;
            History = monitoredFile.History;

            CheckStatus();
        }

        // METHODS #########################################################

        private void CheckStatus()
        {
            // The results gather in locals and are written to the properties once, after the whole
            // history has been scanned.
            bool onStartUp = false;
            bool inRuntime = false;
            bool invalidChecksum = false;
            bool invalidSize = false;
            bool currentChecksumMismatch = false;
            bool startupStateChange = false;

            foreach (FileState state in History)
            {
                // Exact, case-sensitive comparison, so a checksum that differs only in letter case
                // still counts as a mismatch.
                currentChecksumMismatch = !state.Checksum.Equals(
                    OriginalProperties.Checksum, StringComparison.Ordinal);

                // A state whose trigger is RequestedOnStartup counts toward the startup flag; a
                // state with any other trigger counts toward the runtime flag.
                startupStateChange = (state.Trigger == FileCheckTrigger.RequestedOnStartup);

                // Each flag is sticky: once set, a later matching state cannot clear it. For
                // example, a history of [startup, match], [Changed, mismatch], [Changed, match]
                // sets ModifiedInRuntime and InvalidChecksum but not ModifiedOnStartup.
                if (!onStartUp)
                {
                    if (startupStateChange)
                    {
                        if (currentChecksumMismatch)
                        {
                            onStartUp = true;
                        }
                    }
                }

                if (!inRuntime)
                {
                    if (!startupStateChange)
                    {
                        if (currentChecksumMismatch)
                        {
                            inRuntime = true;
                        }
                    }
                }

                // This check ignores the trigger, so InvalidChecksum is true whenever either
                // ModifiedOnStartup or ModifiedInRuntime is.
                if (!invalidChecksum)
                {
                    if (currentChecksumMismatch)
                    {
                        invalidChecksum = true;
                    }
                }

                if (!invalidSize)
                {
                    // Size is checked on its own, so a state with a matching checksum but a
                    // different size still sets InvalidSize.
                    if (state.Size != OriginalProperties.Size)
                    {
                        invalidSize = true;
                    }
                }
            }

            ModifiedOnStartup = onStartUp;
            ModifiedInRuntime = inRuntime;
            InvalidChecksum = invalidChecksum;
            InvalidSize = invalidSize;
        }
    }
}
