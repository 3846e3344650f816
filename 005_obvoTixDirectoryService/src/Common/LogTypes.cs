namespace obvoTix.DirectoryService.Common
{
    /// <summary>
    /// Selects where log entries go; WriteLog receives this with every call.
    /// </summary>
    public enum LogTypes
    {
        /// <summary>
        /// Log will be written to event log
        /// </summary>
        EventLog,

        /// <summary>
        /// Log will be written to filesystem
        /// </summary>
        Filesystem
    }
}
