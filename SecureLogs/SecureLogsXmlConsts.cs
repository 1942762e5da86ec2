namespace SecureLogs
{
    /// <summary>
    /// This public static class indicates the name of XML fields created by the SecureLogsWriter
    /// upon a successful file processing..
    /// </summary>
    public static class SecureLogsXmlConsts
    {
        /// <summary>
        /// Changing a name stops it from matching XML files already written with the old one.
        /// </summary>
        public const string TagMain = "SecureLogs";
        public const string TagChecksums = "InputSummary";
        public const string TagInutFile = "File";
        public const string TagStamp = "Stamp";
    }
}
