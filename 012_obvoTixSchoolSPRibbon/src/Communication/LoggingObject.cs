/*
 * Holds one log entry's title, file name, message, level and type as a mutable data object, with
 * no validation or behaviour of its own.
 */
using obvoTix.Shared.Enums;

namespace obvoTix.School.SPRibbon.Communication
{
    public class LoggingObject
    {
        private string _title;
        private string _filename;
        private string _message;
        private obvoTix.Shared.Enums.LogLevels _logLevel;
        private LogTypes _logType;
        /// <summary>
        /// Each property reads and writes its private field directly, so string properties stay
        /// null until they are set.
        /// </summary>
        public string Title { get => _title; set => _title = value; }
        public string Filename { get => _filename; set => _filename = value; }
        public string Message { get => _message; set => _message = value; }
        public obvoTix.Shared.Enums.LogLevels LogLevel { get => _logLevel; set => _logLevel = value; }
        public LogTypes LogType { get => _logType; set => _logType = value; }
    }
}
