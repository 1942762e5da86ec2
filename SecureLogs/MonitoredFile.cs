using System;
using System.Collections.ObjectModel;
using System.IO;

namespace SecureLogs
{
    [Serializable]
    public class MonitoredFile
    {
        // FIELDS & PROPERTIES #############################################

        private FileInfo mInfo;
        private Collection<FileState> mHistory;

        public FileProperties Properties { get; private set; }
        /// <summary>
        /// The wrapper is built over the live list, so states added later by CheckState show
        /// through it.
        /// </summary>
        public ReadOnlyCollection<FileState> History
        {
            get
            {
                return new ReadOnlyCollection<FileState>(mHistory);
            }
        }

        // CONSTRUCTION & DISPOSAL #########################################

        internal MonitoredFile(string fullPath, string checksum, long size)
        {
            mInfo = new FileInfo(fullPath);
            Properties = new FileProperties(fullPath, checksum, size);

            mHistory = new Collection<FileState>();
        }

        // METHODS #########################################################

        internal FileStateReport GenerateReport()
        {
            return new FileStateReport(this);
        }

        public FileInfo GetFileInfo(bool refresh)
        {
            if (mInfo != null)
            {
                if (refresh)
                {
                    mInfo.Refresh();
                }
            }

            return mInfo;
        }

        /// <summary>
        /// Appends one FileState per call. I/O failures while reading attributes or size go into
        /// the state's note text rather than being thrown.
        /// </summary>
        public void CheckState(FileCheckTrigger trigger, DateTime timeStamp)
        {
            FileState state;

            // These defaults stand when the file is missing or unreadable: an empty checksum,
            // exists false and length -1.
            string checkSum = string.Empty;
            bool exists = false;
            long length = -1;
            System.Text.StringBuilder sb =
                new System.Text.StringBuilder();
            FileInfo info = null;

            try
            {
                // The refresh makes Exists reflect the disk now, not the state cached at
                // construction.
                info = GetFileInfo(true);
                exists = info.Exists;
            }
            catch (IOException ex)
            {
                sb.AppendLine(
                    "Could not read the file attributes: " +
                    ex.Message);
            }

            if (exists)
            {
                checkSum = SecureUtils.ComputeSha256(info.FullName);

                if (checkSum == null)
                {
                    sb.AppendLine(
                        "Could not compute the file checksum");

                    // A failed checksum is stored as empty, the same as for a missing file. Only
                    // the note tells the two cases apart.
                    checkSum = string.Empty;
                }

                try
                {
                    length = info.Length;
                }
                catch (IOException ex)
                {
                    sb.AppendLine(
                        "Could not obtain the file size: " +
                        ex.Message);
                }
            }

            state = new FileState(
                trigger,
                exists,
                checkSum,
                length,
                timeStamp,
                sb.ToString());

            mHistory.Add(state);
        }
    }
}
