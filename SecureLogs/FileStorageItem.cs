/*
 * Pairs one stored file's data with the identifier under which UniqueFileStorage hands it out.
 */
namespace SecureLogs
{
    public class FileStorageItem
    {
        // PROPERTIES ######################################################

        public HashedFileData FileData { get; private set; }
        public string IdName { get; private set; }

        // CONSTRUCTION & DISPOSAL #########################################

        internal FileStorageItem(HashedFileData fileData, string id)
        {
            FileData = fileData;
            // For example, prefix "log_0_" and file name "app log.txt" give "log_0_app_log.txt".
            IdName = id + fileData.Name.Replace(" ","_");
        }
    }
}
