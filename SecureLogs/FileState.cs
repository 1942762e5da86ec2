using System;

namespace SecureLogs
{
    /// <summary>
    /// This struct class holds a snapshot info of a file.
    /// </summary>
    [Serializable]
    public class FileState
    {
        #region Properties
        /// <summary>
        /// This field holds the event that trggered the check.
        /// </summary>
        public FileCheckTrigger Trigger
        {
            // Private setters keep a snapshot fixed once built; the class is serializable, so
            // renaming properties affects stored snapshots.
            get;
            private set;
        }
        /// <summary>
        /// This field holds the current checksum of the file.
        /// </summary>
        public string Checksum
        {
            get;
            private set;
        }
        /// <summary>
        /// The time stamp corresponding to the obtained state of the file
        /// at the time of verification.
        /// </summary>
        public DateTime TimeStamp
        {
            get;
            private set;
        }
        /// <summary>
        /// This field holds the size of the file when the state was checked.
        /// </summary>
        public long Size
        {
            get;
            private set;
        }
        /// <summary>
        /// This field returns the information if the file exists at the state checkout time.
        /// </summary>
        public bool Exists
        {
            get;
            private set;
        }
        /// <summary>
        /// This field returns the additional information on file state.
        /// </summary>
        public string AdditionalInfo
        {
            get;
            private set;
        }
        #endregion

        #region Class construction
        /// <summary>
        /// The class constructor.
        /// </summary>
        /// <param name="trigger">A trigger indicating the reason of state checkout.</param>
        /// <param name="exists">Was the file present at the checkout time.</param>
        /// <param name="checksum">Current checksum of the file.</param>
        /// <param name="size">The current size of the file/</param>
        /// <param name="timeStamp">The timestamp corresponding to the state check time.</param>
        /// <param name="additionalInfo">The additional information about the file state.</param>
        public FileState(FileCheckTrigger trigger, bool exists, string checksum, long size, DateTime timeStamp, string additionalInfo)
        {
            // Values are stored exactly as passed, with no checks; for a missing file the caller
            // decides what checksum and size mean.
            this.Trigger = trigger;
            this.Exists = exists;
            this.Checksum = checksum;
            this.Size = size;
            // The time stamp comes from the caller rather than the clock, so its kind, local or
            // UTC, follows the caller.
            this.TimeStamp = timeStamp;
            this.AdditionalInfo = additionalInfo;
        }
        #endregion
    }
}
