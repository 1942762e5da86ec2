/*
 * Records one file-watcher event, its change kind and time stamp, both fixed when the record is
 * constructed.
 */
using System;
using System.IO;

namespace SecureLogs
{
    public class WatcherEventData
    {
        public WatcherChangeTypes ChangeType { get; private set; }
        public DateTime TimeStamp { get; private set; }

        public WatcherEventData(
            WatcherChangeTypes changeType, DateTime timeStamp)
        {
            ChangeType = changeType;
            TimeStamp = timeStamp;
        }
    }
}
