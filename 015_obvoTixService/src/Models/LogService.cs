/*
 * Sends log messages either to the Windows event log or to per-name text files, and parses those
 * files back into Log entries. WriteLog is the entry point. Event-log writes go through WriteEvent
 * under a shared static Source. Text writes go through WriteTextLog in a fixed tab-separated
 * layout that GetTextLog later splits apart. GetLogfiles lists the bare names that GetTextLog
 * accepts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using obvoTix.Service.Helper;
using obvoTix.Service.Repositories;
using obvoTix.Shared.Enums;

namespace obvoTix.Service.Models
{
    /// <summary>
    /// Writes to the Windows event log or to text files under D:\obvoTix\Logs, and reads those files
    /// back.
    /// </summary>
    public class LogService
    {
        #region Properties

        /// <summary>
        /// Shared by every event-log write. WriteLog overwrites it with the caller's name, so later
        /// direct calls to WriteInformation, WriteWarning or WriteError log under the last name
        /// that was set.
        /// </summary>
        private static string Source = "obvoTix Service";
        private static string LogType = "Application";

        #endregion 

        public static void WriteLog(string Name,string Title, string Message, LogLevels LogLevel, LogTypes LogType)
        {
            switch (LogType)
            {
                case LogTypes.EventLog:
                    Source = Name;
                    // Levels other than these three write nothing to the event log.
                    switch (LogLevel)
                    {
                        case LogLevels.Information:
                            WriteInformation(Message);
                            break;
                        case LogLevels.Warning:
                            WriteWarning(Message);
                            break;
                        case LogLevels.Error:
                            WriteError(Message);
                            break;
                    }
                    break;
                case LogTypes.Filesystem:
                    WriteTextLog(Name, LogLevel, Title, Message);
                    break;
                default:
                    break;
            }
        }

        #region EventLog
        
        public static void WriteInformation(string Message)
        {
            WriteEvent(Message, EventLogEntryType.Information);
        }

        public static void WriteWarning(string Message)
        {
            WriteEvent(Message, EventLogEntryType.Warning);
        }

        public static void WriteError(string Message)
        {
            WriteEvent(Message, EventLogEntryType.Error);
        }

        public static void WriteError(Exception ex)
        {
            WriteEvent(ex.Message + ex.StackTrace, EventLogEntryType.Error);
        }

        /// <summary>
        /// Registers Source under the Application log on first use, then writes the entry. Any
        /// failure, including lacking the rights to create the source, is swallowed, so event
        /// logging does not throw to the caller.
        /// </summary>
        private static void WriteEvent(string Message, EventLogEntryType EventType)
        {
            try
            {

                if (!EventLog.SourceExists(Source)) EventLog.CreateEventSource(Source, LogType);
                EventLog.WriteEntry(Source, Message, EventType);
            }
            catch { }
        }
        #endregion
        #region Textlog

        /// <summary>
        /// Returns bare file names, e.g. "D:\obvoTix\Logs\Import.txt" gives "Import". Names are cut
        /// at their first dot, so "a.b.txt" gives "a".
        /// </summary>
        public static IEnumerable<string> GetLogfiles()
        {
            var Path = "D:\\obvoTix\\Logs";
            List<string> files = new List<string>();
            // Slashes are turned into backslashes so the last-separator search below finds the
            // file name. The length uses the untrimmed path's last separator, which matches the
            // trimmed one because the folder name has no dot.
            foreach (var item in Directory.EnumerateFiles(Path).Select(f => f.Replace('/', '\\')))
            {
                var temp = item.Remove(item.IndexOf('.'));
                temp = temp.Substring(temp.LastIndexOf('\\') + 1, temp.Length - item.LastIndexOf('\\') -1);
                files.Add(temp);
            }
            return files.ToArray();
        }

        /// <summary>
        /// Each line reads: date and time, two tabs, Title, two tabs, the bracketed level tag, two
        /// tabs, Message. Example: title Import at level Warning gives the date and time, then
        /// Import, then [WARNUNG], then the message. A level outside the three leaves Text empty,
        /// so the file is created but nothing is appended.
        /// </summary>
        private static void WriteTextLog(string Filename, LogLevels LogLevel, string Title, string Message)
        {
            string Path = "D:\\obvoTix\\Logs";
            string Text = "";
            switch (LogLevel)
            {
                case LogLevels.Information:
                    Text = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "\t\t" + Title + "\t\t[INFORMATION]\t\t" + Message + Environment.NewLine;
                    break;
                case LogLevels.Warning:
                    Text = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "\t\t" + Title + "\t\t[WARNUNG]\t\t" + Message + Environment.NewLine;
                    break;
                case LogLevels.Error:
                    Text = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "\t\t" + Title + "\t\t[FEHLER]\t\t" + Message + Environment.NewLine;
                    break;
                default:
                    break;
            }

            // A name that contains .txt anywhere, in any case, is kept as it is; otherwise .txt is
            // appended, so Import becomes Import.txt.
            if (!Filename.ToLower().Contains(".txt"))
            {
                Filename += ".txt";
            }

            if (!Directory.Exists(Path))
            {
                Directory.CreateDirectory(Path);
            }

            if (!File.Exists(Path + "\\" + Filename))
            {
                File.WriteAllText(Path + "\\" + Filename, "", Encoding.UTF8);
            }

            File.AppendAllText(Path + "\\" + Filename, Text, Encoding.UTF8);
        }

        /// <summary>
        /// Returns null when the name resolves outside the log folder or the file cannot be read,
        /// and an empty list for a file with no non-empty lines. Parsing uses the first tab pair
        /// and the first brackets on each line, so a title that contains those breaks the split for
        /// that line.
        /// </summary>
        public static List<Log> GetTextLog(string Filename)
        {
            string Path = "D:\\obvoTix\\Logs";
            List<Log> Logs = new List<Log>();

            if (!Filename.ToLower().Contains(".txt"))
            {
                Filename += ".txt";
            }

            try
            {
                // The base gets a trailing separator, so "..\x" and a sibling such as
                // "D:\obvoTix\Logs2\x" both fail the prefix test.
                var basePath = System.IO.Path.GetFullPath(Path).TrimEnd('\\') + "\\";
                var filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, Filename));
                if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) return null;
                var lines = File.ReadAllText(filePath).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                if (lines == null) return null;
                // Counts non-empty lines from 1, since blank lines were dropped by the split. It
                // is used only in the placeholder message.
                int i = 1;
                foreach (var item in lines)
                {
                    var temp = new Log();
                    try
                    {
                        temp.Datum = item.Substring(0, item.IndexOf("\t\t"));
                        temp.Vorgang = item.Substring(item.IndexOf("\t\t") + 2, item.IndexOf("\t\t[") - (item.IndexOf("\t\t") + 2));
                        // The text between the brackets is matched to a LogLevels name, ignoring
                        // case.
                        temp.Level = (LogLevels)Enum.Parse(typeof(LogLevels), item.Substring(item.IndexOf("[") + 1, item.IndexOf("]") - (item.IndexOf("[") + 1)), true);
                        temp.Nachricht = item.Substring(item.IndexOf("]\t\t") + 3, item.Length - (item.IndexOf("]\t\t") + 3));
                    }
                    catch
                    {
                        // A line that fails any step above still yields an entry, so the result
                        // has one Log per non-empty line.
                        temp.Vorgang = "LOGFILE";
                        temp.Level = LogLevels.Error;
                        temp.Nachricht = "Logfile-Zeile " + i + " konnte nicht gelesen werden!";
                    }

                    Logs.Add(temp);
                    i++;
                }
                return Logs;
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
