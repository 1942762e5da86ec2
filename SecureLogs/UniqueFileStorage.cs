/*
 * Stores file data deduplicated by checksum and gives each distinct content a readable id. Add
 * returns the existing id when the same checksum was stored before, so the same content added
 * twice, even under another file name, gets its first id. Ids combine the base, a running count
 * and the file name. GetData looks an id up case-insensitively and returns a new decompressed
 * stream.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;

namespace SecureLogs
{
    public class UniqueFileStorage
    {
        // FIELDS & PROPERTIES #############################################

        private Dictionary<string, FileStorageItem> mFilesDict;
        private string mIdBase;

        // CONSTRUCTION & DISPOSAL #########################################

        public UniqueFileStorage(string idBase)
        {
            mFilesDict = new Dictionary<string,FileStorageItem>();
            mIdBase = idBase;
        }

        // METHODS #########################################################

        public string Add(HashedFileData fileData)
        {
            string id = null;
            string itemID = null;
            FileStorageItem item = null;

            if (fileData != null)
            {
                // When the checksum is already present, the earlier item is kept and the new
                // file's name is ignored.
                if (!mFilesDict.ContainsKey(fileData.Checksum))
                {
                    // The counter is the number of distinct items stored before this one. With
                    // base "log", the first item gets prefix "log_0_" and the second "log_1_", for
                    // example "log_1_app.txt". Clear resets the count, so ids can repeat after a
                    // clear.
                    itemID = mIdBase + "_" +
                        mFilesDict.Count.ToString(CultureInfo.InvariantCulture) + "_";

                    item = new FileStorageItem(fileData, itemID);

                    mFilesDict[fileData.Checksum] = item;
                }

                id = mFilesDict[fileData.Checksum].IdName;
            }
            else
            {
                // A null argument is reported as SecureLogsException rather than being ignored.
                throw new SecureLogsException(
                    "Hashed files data is null");
            }

            return id;
        }

        public ReadOnlyCollection<string> RetrieveIdNames()
        {
            // The order is that of the dictionary's enumeration.
            List<string> names = mFilesDict.Values.Select(f => f.IdName).ToList();
            return names.AsReadOnly();
        }

        public Stream GetData(string idName)
        {
            Stream fileStream = null;
            FileStorageItem item = null;

            // A linear, case-insensitive scan over the ids; the first match found is kept.
            foreach (FileStorageItem i in mFilesDict.Values)
            {
                if ((item == null) &&
                    (i.IdName.Equals(idName, StringComparison.OrdinalIgnoreCase)))
                {
                    item = i;
                }
            }

            // An unknown id returns null rather than throwing.
            if (item != null)
            {
                try
                {
                    fileStream = item.FileData.RetrieveData();
                }
                catch (SecureLogsException ex)
                {
                    throw new SecureLogsException(
                        "Error occurred while reading \"" + idName + "\"" +
                        "file data: " + ex.Message);
                }
            }

            return fileStream;
        }

        public void Clear()
        {
            mFilesDict.Clear();
        }
    }
}
