using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Security.Permissions;

namespace SecureLogs
{
    /// <summary>
    /// The MonitoredFileRegistry class defines the database of files monitored by SecureLogs.
    /// Its other role is monitoring changes to the listed files. 
    /// </summary>
    public class MonitoredFileRegistry : IDisposable
    {
        #region Class members
        /// <summary>
        /// Milliseconds between batches of deferred checks once started.
        /// </summary>
        private const int mUpdatePeriod = 5000;
        /// <summary>
        /// Upper bound in milliseconds on one batch; entries still queued wait for the next tick.
        /// </summary>
        private const long mProcessingTime = 3000;

        /// <summary>
        /// Static, so every registry in the process shares one lock and their checks never overlap.
        /// </summary>
        private static object mSyncObject = new object();
        private Collection<MonitoredFile> mFiles;
        private Collection<FileSystemWatcher> mWatchers;
        /// <summary>
        /// One pending entry per file; repeated watcher events between ticks collapse into it.
        /// </summary>
        private ConcurrentDictionary<MonitoredFile, WatcherEventData> mUpdateDict;
        private Timer mUpdateTimer;
        /// <summary>
        /// Set by the first Update(); Start() refuses to run until then.
        /// </summary>
        private bool mFirstUpdated;
        #endregion 
        #region Properties
        /// <summary>
        /// This field returns a read-only version of mFiles collection.
        /// </summary>
        public ReadOnlyCollection<MonitoredFile> InputFiles
        {
            get
            {
                // Wraps the live collection on each call; nothing is copied.
                return new ReadOnlyCollection<MonitoredFile>(mFiles);
            }
        }
        /// <summary>
        /// This field maintains the status of file watching.
        /// </summary>
        public bool IsRunning
        {
            get;
            private set;
        }
        #endregion
        #region Class constructor
        /// <summary>
        /// The class constructor 
        /// </summary>
        /// <param name="checksumSizeNameCsv">A string containing the CSV-formatted definition of files to be monitored</param>
        /// <returns>
        /// A reference to a newly created instance of MonitoredFileRegistry class. 
        /// </returns>

        public MonitoredFileRegistry(string checksumSizeNameCsv)
        {
            if (mFiles == null)
            {
                try
                {
                    ParseInput(checksumSizeNameCsv);
                    CreateWatchers();
                }
                catch (SecureLogsException e)
                {
                    // Releases the watchers and timer built before the failure. Only the inner
                    // exception's message survives.
                    Dispose();
                    throw new SecureLogsException("Error occurred while initializing the monitored file registry: " + e.Message);
                }
            }
        }
        #endregion 
        #region Private helper methods
        /// <summary>
        /// This method is responsible for doing the garbage collection.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (IsRunning)
                {
                    try
                    {
                        // Stop failures are swallowed so the timer and watchers still get
                        // released.
                        Stop();
                    }
                    catch (SecureLogsException)
                    {
                        // allow to proceed regardless of exception
                    }
                }
                // disable update timer
                lock (mSyncObject)
                {
                    // The timer is nulled under the lock, so a running callback sees null and
                    // returns, and its finally block cannot re-arm it.
                    if (mUpdateTimer != null)
                    {
                        mUpdateTimer.Dispose();
                        mUpdateTimer = null;
                    }
                }
                // remove current watchers if any existed
                if ((mWatchers != null) && (mWatchers.Count > 0))
                {
                    foreach (FileSystemWatcher watcher in mWatchers)
                    {
                        // Handlers are detached before disposal so the watchers no longer
                        // reference this registry.
                        watcher.Changed -= HandleWatcherChangedEvent;
                        watcher.Created -= HandleWatcherChangedEvent;
                        watcher.Deleted -= HandleWatcherChangedEvent;
                        watcher.Renamed -= HandleWatcherChangedEvent;
                        watcher.Dispose();
                    }
                    mWatchers.Clear();
                    mWatchers = null;
                }
            }
        }
        /// <summary>
        /// A private method used by the MonitoredFileRegistry class constructor to parse the input string 
        /// characterising the file to be monitored by SecureLogs. If the input string is successfully parsed
        /// the appropriate collection of MonitoredFile instances is created and assigned to mFiles field.
        /// </summary>
        /// <param name="checksumSizeNameCsv">The string characterising the files monitored by SecureLogs </param>
        private void ParseInput(string checksumSizeNameCsv)
        {
            Collection<MonitoredFile> monitoredFiles = new Collection<MonitoredFile>();
            string errorMsgBase = "Failed to parse the input data: ";
            string line = null;
            string csPath = null;
            string csChecksum = null;
            string[] elems = null;
            long csSize = 0;

            try
            {
                // Empty input gives no files. A null input makes StringReader throw
                // ArgumentNullException, which is not converted here.
                using (StringReader stringReader = new StringReader(checksumSizeNameCsv))
                {
                    line = stringReader.ReadLine();
                    while (line != null)
                    {
                        // Each line is "checksum,size,path". For example,
                        // "ab12,2048,C:\Logs\app.log" gives checksum "ab12", size 2048 and that
                        // path. Fields after the third are ignored, so a path containing a comma
                        // is cut there. An empty line or fewer than three fields raises
                        // IndexOutOfRangeException.
                        elems = line.Split(',');
                        csChecksum = elems[0];
                        // Parsed with the invariant culture. Values beyond long range raise
                        // OverflowException and non-digits raise FormatException; both are
                        // rewrapped below.
                        csSize = long.Parse(elems[1], CultureInfo.InvariantCulture);
                        csPath = elems[2];

                        monitoredFiles.Add(new MonitoredFile(csPath, csChecksum, csSize));

                        line = stringReader.ReadLine();
                    }
                }
                // Assigned only after every line parsed, so a failure leaves mFiles unset.
                mFiles = monitoredFiles;
            }
            catch (IndexOutOfRangeException e)
            {
                throw new SecureLogsException(errorMsgBase + e.Message);
            }
            catch (FormatException e)
            {
                throw new SecureLogsException(errorMsgBase + e.Message);
            }
            catch (OverflowException e)
            {
                throw new SecureLogsException(errorMsgBase + e.Message);
            }
        }
        /// <summary>
        /// The method finds the list of up-to-date directories to monitor, taking into account deleted directories 
        /// and duplicates. 
        /// </summary>
        /// <returns>The collection of valid directories to monitor. </returns>
        private Collection<DirectoryInfo> FindDirectories()
        {
            Collection<DirectoryInfo> result = new Collection<DirectoryInfo>();
            // squash duplicates
            System.Collections.Generic.List<string> dirs = new System.Collections.Generic.List<string>();
            string dirFullName = null;
            // enumerate monitored files and list their directories
            foreach (MonitoredFile mFile in mFiles)
            {
                dirFullName = mFile.GetFileInfo(false).Directory.FullName;
                // List.Contains compares ordinally, so paths differing only in letter case stay
                // separate here, while CreateWatcher matches directories ignoring case.
                if (!dirs.Contains(dirFullName))
                {
                    dirs.Add(dirFullName);
                }
            }
            foreach (string dir in dirs)
            {
                result.Add(new DirectoryInfo(dir));
            }
            return result;
        }
        /// <summary>
        /// The method creates the watchers for the current files whose directories are 
        /// defined in 'dirInfo' field of current files
        /// </summary>
        private void CreateWatchers()
        {
            Collection<DirectoryInfo> watchedDirs = FindDirectories();
            FileSystemWatcher watcher = null;
            mWatchers = new Collection<FileSystemWatcher>();
            mUpdateDict = new ConcurrentDictionary<MonitoredFile, WatcherEventData>();
            // This constructor leaves due time and period infinite; the timer first fires after
            // Start() calls Change.
            mUpdateTimer = new Timer(HandleTimerCallbackEvent);

            // create a watcher per each directory (the watcher will track only files from this directory, but NOT its subdirs) 
            foreach (DirectoryInfo watchedDir in watchedDirs)
            {
                // One missing directory aborts the whole construction; the constructor then
                // disposes what was built.
                if (!watchedDir.Exists)
                {
                    throw new SecureLogsException("Could not start watcher for nonexistent directory \"" + watchedDir.FullName + "\"");
                }
                watcher = CreateWatcher(watchedDir);
                mWatchers.Add(watcher);
            }
        }
        /// <summary>
        /// Creates the FileSystemWatcher instance to watch the specified directory. 
        /// </summary>
        /// <param name="dirInfo">The directory to be watched.</param>
        /// <returns>The properly configured FileSystemWatcher instance. </returns>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private FileSystemWatcher CreateWatcher(DirectoryInfo dirInfo)
        {
            //enumerate files in this directory and store found extensions
            System.Collections.Generic.List<MonitoredFile> filesInTheWatchedDir = new System.Collections.Generic.List<MonitoredFile>();
            System.Collections.Generic.List<string> watchedDirExtensions = new System.Collections.Generic.List<string>();
            FileSystemWatcher watcher = new FileSystemWatcher();
            string watchedDirFullName = dirInfo.FullName;
            string watchedFilterExt = null;
            FileInfo fi = null;
            //prepare a list of files in this directory and extensions
            foreach (MonitoredFile mFile in mFiles)
            {
                fi = mFile.GetFileInfo(false);
                // add matching files
                if (fi.Directory.FullName.Equals(watchedDirFullName, StringComparison.OrdinalIgnoreCase))
                {
                    filesInTheWatchedDir.Add(mFile);
                }

                // updated the extensions list
                if (!watchedDirExtensions.Contains(fi.Extension))
                {
                    watchedDirExtensions.Add(fi.Extension);
                }
            }

            // prepare the file filter to watch the files in the local dir only   
            if (watchedDirExtensions.Count == 1)
            {
                watchedFilterExt = "*" + watchedDirExtensions[0];
            }
            else // > or 0   
            {
                watchedFilterExt = string.Empty;
            }

            // set up watcher instance 
            watcher.Filter = watchedFilterExt;
            watcher.Path = watchedDirFullName;
            // monitor only current directory
            watcher.IncludeSubdirectories = false;
            // set all interesting notfilters
            watcher.NotifyFilter = NotifyFilters.FileName |
                                    NotifyFilters.Attributes |
                                    NotifyFilters.Size |
                                    NotifyFilters.LastWrite |
                                    NotifyFilters.CreationTime;
            // Add event handlers.
            watcher.Changed += HandleWatcherChangedEvent;
            watcher.Deleted += HandleWatcherChangedEvent;
            watcher.Created += HandleWatcherChangedEvent;
            watcher.Renamed += HandleWatcherChangedEvent;

            return watcher;
        }
        /// <summary>
        /// Event handler for the case of file changes.
        /// </summary>
        /// <param name="sender">Object as event attribute - nonspecified in this implementation</param>
        /// <param name="e">The description of the event.</param>

        private void HandleWatcherChangedEvent(object sender, FileSystemEventArgs e)
        {
            MonitoredFile foundFile = null;
            FileInfo currentFileInfo = null;
            string currentFileName = null;
            WatcherEventData watcherEventData = null;
            RenamedEventArgs renamedEventArgs = e as RenamedEventArgs;

            foreach (MonitoredFile mFile in mFiles)
            {
                currentFileInfo = mFile.GetFileInfo(false);
                currentFileName = currentFileInfo.FullName;
                // search for the matching file name, or the name a renamed file had
                if ((foundFile == null) && (currentFileName.Equals(e.FullPath, StringComparison.OrdinalIgnoreCase) ||
                    (renamedEventArgs != null && currentFileName.Equals(renamedEventArgs.OldFullPath, StringComparison.OrdinalIgnoreCase))))
                {
                    foundFile = mFile;
                }
            }

            // check if the informed file was found in FileWatcher's watch list
            if (foundFile != null)
            {
                watcherEventData = new WatcherEventData(e.ChangeType, System.DateTime.Now);
                // The update factory returns the stored value. While an entry is pending, the
                // earliest event's change type and timestamp are kept.
                mUpdateDict.AddOrUpdate(
                                            foundFile,
                                            watcherEventData,
                                            (MonitoredFile k, WatcherEventData v) => v
                                        );
            }
        }
        /// <summary>
        /// Timer callback: drains queued events for at most mProcessingTime and checks each
        /// dequeued file once.
        /// </summary>
        private void HandleTimerCallbackEvent(object state)
        {
            MonitoredFile foundFile = null;
            WatcherEventData foundWatcherEventData = null;
            TimeSpan processingTime = TimeSpan.FromMilliseconds(mProcessingTime);
            DateTime startTime;

            try
            {
                lock (mSyncObject)
                {
                    if (mUpdateTimer == null)
                    {
                        return;
                    }
                    // Paused while the batch runs so callbacks never overlap; the finally block
                    // re-arms it only if still running.
                    mUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                startTime = System.DateTime.Now;
                // Stops when the queue is empty or 3000 ms have passed since the batch started.
                for (DateTime time = startTime; ((time - startTime) < processingTime) && !mUpdateDict.IsEmpty; time = DateTime.Now)
                {
                    // obtain any key from the dictionary of updated files
                    foundFile = mUpdateDict.Keys.FirstOrDefault();
                    // remove the key from the dictionary 
                    if ((foundFile != null) && mUpdateDict.TryRemove(foundFile, out foundWatcherEventData))
                    {
                        // Same lock as Update and Stop, so file checks never run concurrently.
                        lock (mSyncObject)
                        {
                            FileCheckTrigger trigger = SecureUtils.ChangeTypeToTrigger(foundWatcherEventData.ChangeType);
                            foundFile.CheckState(trigger, foundWatcherEventData.TimeStamp);
                        }
                    }
                }
            }
            finally
            {
                lock (mSyncObject)
                {
                    if (IsRunning && (mUpdateTimer != null))
                    {
                        mUpdateTimer.Change(mUpdatePeriod, mUpdatePeriod);
                    }
                }
            }
        }
        /// <summary>
        /// A private method used to check the state of each monitored file.
        /// </summary>
        /// <param name="trigger">Indicates the reason of the check.</param>
        private void Update(FileCheckTrigger trigger)
        {
            // Monitor locks are re-entrant, so calling this from Update() while already holding
            // the lock does not deadlock.
            lock (mSyncObject)
            {
                if (mFiles != null)
                {
                    foreach (MonitoredFile mFile in mFiles)
                    {
                        mFile.CheckState(trigger, DateTime.Now);
                    }
                }
            }
        }
        #endregion

        #region Public declarations
        /// <summary>
        /// This method is responsible for doing the garbage collection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// This method checks the current state of files from mFiles collection.
        /// </summary>
        public void Update()
        {
            // Only the very first call uses RequestedOnStartup, which FileStateReport classifies
            // as ModifiedOnStartup. The flag flips before checking, so a failing first check still
            // counts as done.
            FileCheckTrigger trigger;
            lock (mSyncObject)
            {
                if (mFirstUpdated)
                {
                    trigger = FileCheckTrigger.Requested;
                }
                else
                {
                    trigger = FileCheckTrigger.RequestedOnStartup;
                    mFirstUpdated = true;
                }
                Update(trigger);
            }
        }
        /// <summary>
        /// This method forces a check of one on monitored files state, specified by ID.
        /// </summary>
        /// <param name="id">The ID of the file to be checked.</param>
        public void Update(string id)
        {
            // The search runs outside the lock. IDs compare ignoring case and the first match
            // wins. An unknown or null id ends in the exception below.
            MonitoredFile foundFile = null;
            // find the file of Id
            foreach(MonitoredFile mFile in mFiles)
            {
                if ((foundFile == null) &&
                    mFile.Properties.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    foundFile = mFile;
                }
            }
            if (foundFile != null)
            {
                lock(mSyncObject)
                {
                    foundFile.CheckState(FileCheckTrigger.Requested, DateTime.Now);
                }
            }
            else
            {
                throw new SecureLogsException("Monitored file of ID \"" + id + "\"was not found");
            }
        }
        /// <summary>
        /// A public method used  to enable file watching.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void Start()
        {
            string errorMsgBase = "Error occurred while starting the file watcher: ";

            lock (mSyncObject)
            {
                // The startup check must come before watching so runtime events are never
                // classified as startup.
                if (!mFirstUpdated)
                {
                    throw new SecureLogsException("The MonitoredFileRegistry was not updated before starting");
                }
                try
                {
                    // The timer is armed before the watchers are enabled. IsRunning becomes true
                    // only after every watcher has started.
                    mUpdateTimer.Change(mUpdatePeriod, mUpdatePeriod);
                    foreach (FileSystemWatcher watcher in mWatchers)
                    {
                        watcher.EnableRaisingEvents = true;
                    }
                }
                catch (ObjectDisposedException e)
                {
                    throw new SecureLogsException(errorMsgBase + e.Message);
                }
                catch (PlatformNotSupportedException e)
                {
                    throw new SecureLogsException(errorMsgBase + e.Message);
                }
                catch (FileNotFoundException e)
                {
                    throw new SecureLogsException(errorMsgBase + e.Message);
                }
                catch (ArgumentException e)
                {
                    throw new SecureLogsException(errorMsgBase + e.Message);
                }

                this.IsRunning = true;
            }
        }
        /// <summary>
        /// A public method used  to stop file watching.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void Stop()
        {
            string errorMsgBase = "Error occurred while stopping the file watcher :";

            lock (mSyncObject)
            {
                try
                {
                    foreach (FileSystemWatcher watcher in mWatchers)
                    {
                        watcher.EnableRaisingEvents = false;
                    }
                    mUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                catch (ObjectDisposedException e)
                {
                    throw new SecureLogsException(errorMsgBase + e.Message);
                }
                catch (PlatformNotSupportedException e)
                {
                    throw new SecureLogsException(errorMsgBase + e.Message);
                }
                catch (FileNotFoundException e)
                {
                    throw new SecureLogsException(errorMsgBase + e.Message);
                }
                catch (ArgumentException e)
                {
                    throw new SecureLogsException(errorMsgBase + e.Message);
                }
                // Cleared inside the same lock the callback's finally takes, so a batch in
                // progress ends without re-arming the timer. Queued entries stay until the next
                // Start.
                this.IsRunning = false;
            }
        }
        /// <summary>
        /// A public method used find a MonitoredFile object with ID identical to the input arguemnt.
        /// </summary>
        /// <param name="id">File ID</param>
        /// <returns>The found registered file.</returns>
        public MonitoredFile Find(string id)
        {
            // Returns null when nothing matches, whereas Update(id) throws.
            MonitoredFile foundFile = null;

            foreach (MonitoredFile mFile in InputFiles)
            {
                if ((foundFile == null) && mFile.Properties.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    foundFile = mFile;
                }
            }

            return foundFile;
        }
        #endregion
    }
}
