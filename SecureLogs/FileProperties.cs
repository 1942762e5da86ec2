using System;
using System.IO;

namespace SecureLogs
{
    /// <summary>
    /// Stores the immutable properties of the monitored file.
    /// </summary>
    [Serializable]
    public class FileProperties
    {
        #region Properties
        /// <summary>
        /// This field returns the full path to the monitored file.
        /// </summary>
        public string FullPath
        {
            get;
            private set;
        }
        /// <summary>
        /// This field returns the ID of the file being its file name.
        /// </summary>
        public string Id
        {
            get;
            private set;
        }
        /// <summary>
        /// This field returns the verification checksum.
        /// </summary>
        public string Checksum
        {
            get;
            private set;
        }

        /// <summary>
        /// This field returns the size of the monitored file.
        /// </summary>
        public long Size
        {
            get;
            private set;
        }
        #endregion

        #region Class construction
        /// <summary>
        /// The class constructor
        /// </summary>
        /// <param name="fullPath">Full path string</param>
        /// <param name="checksum">Checksum string</param>
        /// <param name="size">The file size</param>
        /// <returns>A new object of FileProperties class</returns>
        internal FileProperties(string fullPath, string checksum, long size)
        {
            // Setters are private and the constructor internal, so only this assembly creates
            // instances and values never change afterwards.
            this.FullPath = fullPath;
            // Id keeps only the file name, e.g. "C:\logs\app.log" gives "app.log", so same-named
            // files in different folders share an Id.
            this.Id = System.IO.Path.GetFileName(fullPath);
            this.Checksum = checksum;
            this.Size = size;
        }
        #endregion
    }
}
