#region Imports
#endregion

namespace obvoTix.School.Event.Communication
{
    /// <summary>
    /// Carries one log entry; its level and type come from the LogLevels and LogTypes enums.
    /// </summary>
    public class LoggingObject
    {
        public string Title { get; set; }
        public string Filename { get; set; }
        public string Message { get; set; }
        public LogLevels LogLevel { get; set; }
        public LogTypes LogType { get; set; }
    }
}
