namespace obvoTix.School.Import.Communication
{
    public class LoggingObject
    {
        public string Title { get; set; }
        public string Filename { get; set; }
        public string Message { get; set; }
        public LogLevels LogLevel { get; set; }
        public LogTypes LogType { get; set; }
    }

    public enum LogLevels
    {
        Information,
        Warning,
        Error
    }

    public enum LogTypes
    {
        EventLog,
        Filesystem
    }
}
