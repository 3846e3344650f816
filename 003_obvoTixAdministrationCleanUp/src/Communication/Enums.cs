/*
 * Defines the severity levels and output targets available for log entries.
 */
namespace obvoTix.Administration.CleanUp.Communication {
    public enum LogLevels {
        Information,
        Warning,
        Error
    }

    public enum LogTypes {
        EventLog,
        Filesystem
    }
}
