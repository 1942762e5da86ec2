namespace SecureLogs
{
    /// <summary>
    /// Describes the trigger for verifying the file. 
    /// </summary>
    public enum FileCheckTrigger
    {
        /// <summary>
        /// Members are numbered from zero in this order, and FileState serializes them, so keep the
        /// order.
        /// </summary>
        RequestedOnStartup,
        Requested,
        Changed,
        Created,
        Renamed,
        Deleted
    };
}
