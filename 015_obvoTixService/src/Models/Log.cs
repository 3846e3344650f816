/*
 * One text-log entry; LogService.GetTextLog fills Datum, Vorgang, Nachricht and Level from a line
 * and leaves Datei unset.
 */
using obvoTix.Shared.Enums;

namespace obvoTix.Service.Models
{
    public class Log
    {
        public string Datei { get; set; }

        public string Datum { get; set; }

        public string Vorgang { get; set; }

        public string Nachricht { get; set; }

        public LogLevels Level { get; set; }
    }
}
