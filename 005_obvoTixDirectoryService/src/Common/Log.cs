/*
 * Writes service log entries either to the Windows event log or to text files in one folder, and
 * reads those files back for display. WriteLog picks the target; event-log entries first overwrite
 * the shared static Source, and errors in that branch are redirected to the text file "Fehler".
 * Text entries are tab-separated lines that GetTextLog splits back into LoggingObject rows, so the
 * two methods must keep the same format. GetLogPath keeps caller-supplied file names inside the
 * log folder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using obvoTix.Shared.Enums;
using System.IO;

namespace obvoTix.DirectoryService.Common
{
    public class LoggingObject
    {
        public string Datum { get; set; }
        public string Vorgang { get; set; }
        public string Nachricht { get; set; }
        public string Level { get; set; }
    }

    public class Log
    {
        /// <summary>
        /// Shared by every caller: WriteLog overwrites it, so later WriteInformation or
        /// WriteWarning calls use the last Name passed to WriteLog.
        /// </summary>
        static string Source = "obvoTix DirectoryService";
        static string LogType = "Application";

        public static void WriteLog(string Name, string Title, string Message, LogLevels LogLevel, LogTypes LogType)
        {
            // The LogType parameter hides the static field of the same name, which WriteEvent
            // still reads. Levels other than the three handled ones write nothing in the event-log
            // branch.
            switch (LogType)
            {
                case LogTypes.EventLog:
                    Source = Name;
                    switch (LogLevel)
                    {
                        default:
                            break;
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
            }
        }

        public static void WriteInformation(string Message)
        {
            WriteEvent(Message, System.Diagnostics.EventLogEntryType.Information);
        }

        public static void WriteWarning(string Message)
        {
            WriteEvent(Message, System.Diagnostics.EventLogEntryType.Warning);
        }

        /// <summary>
        /// Error messages never reach the event log; they go to the "Fehler" text file with title
        /// "Service", and so does WriteLog's event-log Error case.
        /// </summary>
        public static void WriteError(string Message)
        {
            Log.WriteLog("Fehler", "Service", Message, LogLevels.Error, LogTypes.Filesystem);
        }

        public static void WriteError(Exception ex)
        {
            Log.WriteLog("Fehler", "Service", ex.Message + ex.StackTrace, LogLevels.Error, LogTypes.Filesystem);
        }

        /// <summary>
        /// Creates the source under the static LogType on first use. Any exception, including one
        /// raised for lacking the rights to create the source, is swallowed, so the entry is lost
        /// silently.
        /// </summary>
        private static void WriteEvent(string Message, System.Diagnostics.EventLogEntryType EventType)
        {
            try
            {
                if (!System.Diagnostics.EventLog.SourceExists(Source))
                    System.Diagnostics.EventLog.CreateEventSource(Source, LogType);

                System.Diagnostics.EventLog.WriteEntry(Source, Message, EventType);
            }
            catch
            { }
        }

        /// <summary>
        /// Alle vorhandenen Logdateien auslesen, führt zum Anzeigen der Logs im Webinterface
        /// LOGDIR: D:\obvoTix\Logs
        /// </summary>
        /// <returns>Filenamen aller .txt-Logs ohne .txt</returns>
        public static IEnumerable<string> GetLogfiles()
        {
            string LOGDIR = @"D:\obvoTix\Logs";
            List<string> Logs = new List<string>();
            // Lists every file, not only .txt files. The name is cut at the first '.', e.g.
            // "Fehler.txt" gives "Fehler" and "a.b.txt" gives "a".
            // Mono lists the files with '/' after the folder; they are read with '\\' as on Windows.
            foreach (string LogFile in System.Linq.Enumerable.Select(Directory.EnumerateFiles(LOGDIR), f => f.Replace('/', '\\')))
            {
                //Bereinigt "LOGDIR\\"
                string lFile = LogFile.Remove(LogFile.IndexOf('.'));
                // Keeps the part after the last backslash: a file "Fehler.txt" in the log folder
                // yields "Fehler". The length uses LogFile's last backslash, which lies at the
                // same index in lFile because the cut comes after it.
                lFile = lFile.Substring(lFile.LastIndexOf('\\') + 1, lFile.Length - LogFile.LastIndexOf('\\') - 1);
                Logs.Add(lFile);
            }
            return Logs.ToArray();
        }

        #region Filesystem
        /// <summary>
        /// Appends one UTF-8 line "&lt;date&gt;
        /// &lt;time&gt;\t\t&lt;Title&gt;\t\t[LEVEL]\t\t&lt;Message&gt;", with LEVEL INFORMATION,
        /// WARNUNG or FEHLER; any other level appends an empty string. A name already containing
        /// ".txt" anywhere, such as "a.txt.old", is used unchanged; otherwise ".txt" is added. A
        /// name that resolves outside the folder writes nothing.
        /// </summary>
        private static void WriteTextLog(string Filename, LogLevels LogLevel, string Title, string Message)
        {
            string LOGDIR = @"D:\obvoTix\Logs";
            string timeWithLevel = "";
            switch (LogLevel)
            {
                case LogLevels.Information:
                    timeWithLevel = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "\t\t" + Title + "\t\t[INFORMATION]\t\t" + Message + Environment.NewLine;
                    break;
                case LogLevels.Warning:
                    timeWithLevel = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "\t\t" + Title + "\t\t[WARNUNG]\t\t" + Message + Environment.NewLine;
                    break;
                case LogLevels.Error:
                    timeWithLevel = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "\t\t" + Title + "\t\t[FEHLER]\t\t" + Message + Environment.NewLine;
                    break;
            }

            if (!Filename.ToLower().Contains(".txt"))
                Filename += ".txt";				

            string logPath = GetLogPath(LOGDIR, Filename);
            if (logPath == null)
                return;

            if (!Directory.Exists(LOGDIR))
                Directory.CreateDirectory(LOGDIR);

            if (!File.Exists(logPath))
                File.WriteAllText(logPath, "", Encoding.UTF8); //Offen lassen, soll auch für andere Services funzen

            File.AppendAllText(logPath, timeWithLevel, Encoding.UTF8);
        }

        /// <summary>
        /// Returns the absolute path of Filename inside LogDir, or null when the combined path
        /// resolves elsewhere, e.g. "..\x.txt" or a rooted name.
        /// </summary>
        private static string GetLogPath(string LogDir, string Filename)
        {
            // The trailing separator stops the prefix test from accepting a sibling folder such as
            // "D:\obvoTix\LogsX". The comparison ignores case, as Windows paths do.
            string baseDir = Path.GetFullPath(LogDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, Filename));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                return null;
            return fullPath;
        }


        /// <summary>
        /// Logeintrag ist Array aus Zeilen, besser als Objekt pro Zeile -> LO == Zeile
        /// </summary>
        /// <param name="Filename">Filename aus Log.GetLogfiles</param>
        /// <returns>Logarray</returns>
        public static List<LoggingObject> GetTextLog(string Filename)
        {
            string LOGDIR = @"D:\obvoTix\Logs";

            List<LoggingObject> TextLog = new List<LoggingObject>();

            if(!Filename.ToLower().Contains(".txt"))
                Filename += ".txt";
				
            try
            {
				string logPath = GetLogPath(LOGDIR, Filename);
				if (logPath == null)
					return null;

				// Splitting on Environment.NewLine matches the line end WriteTextLog writes, and
				// blank lines are dropped.
				string[] Lines = File.ReadAllText(logPath).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

				if (Lines == null)
					return null;

				int lineNr = 1;
				foreach (string sLine in Lines)
				{
					LoggingObject LO = new LoggingObject();

					try
					{						
						// Fields are cut at the first "\t\t", the first '[' and ']', and the first
						// "]\t\t". A line lacking these throws here and is replaced by an error
						// row that names its 1-based line number and leaves Datum null.
						LO.Datum = sLine.Substring(0, sLine.IndexOf("\t\t"));
						LO.Vorgang = sLine.Substring(sLine.IndexOf("\t\t") + 2, sLine.IndexOf("\t\t[") - (sLine.IndexOf("\t\t") + 2));
						LO.Level = sLine.Substring(sLine.IndexOf("[") + 1, sLine.IndexOf("]") - (sLine.IndexOf("[") + 1));
						LO.Nachricht = sLine.Substring(sLine.IndexOf("]\t\t") + 3, sLine.Length - (sLine.IndexOf("]\t\t") + 3));
					}
					catch
					{
						LO.Vorgang = "LOGFILE";
						LO.Level = "FEHLER";
						LO.Nachricht = "Logfile-Zeile " + lineNr + " konnte nicht gelesen werden!";
					}

					TextLog.Add(LO);

					lineNr++;
				}

				return TextLog;
            }
            catch
            {
                // Any other failure, such as a missing file, gives null instead of a list, as does
                // a path outside the folder.
                return null;
            }
            }
        #endregion
    }
}
