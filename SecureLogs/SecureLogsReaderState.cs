namespace SecureLogs
{
    /// <summary>
    /// An enumeration of possible states after opening a file protected by Secure Logs.
    /// </summary>
    public enum SecureLogsReaderState
    {
        /// <summary>
        /// Members are numbered from zero in declared order, so reordering changes their values.
        /// </summary>
        PresentGenuine,
        PresentTampered,
        NotPresent,
        DataError,
        CertificateError,
        Unknown
    }
}
