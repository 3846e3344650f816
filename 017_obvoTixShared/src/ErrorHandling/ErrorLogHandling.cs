using obvoTix.Shared.Enums;
using obvoTix.Shared.Classes;
using System;
using System.Diagnostics;

namespace obvoTix.Shared.ErrorHandling
{
    public class ErrorLogHandling
    {



        public ErrorLogHandling()
        {
        }

        /// <summary>
        /// Verarbeitet die Exception
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="errorAuthorType"></param>
        /// <returns></returns>
        public StatusReport ProcessError(Exception exception, ErrorAuthorType errorAuthorType)
        {
            StatusReport report = new StatusReport();


            this.WriteEventLog(exception, errorAuthorType);

            report.Exception = exception;
            report.SuccessStatus = false;

            return report;
        }

        /// <summary>
        ///  Schreibt in das Event-Log
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="errorAuthorType"></param>
        public void WriteEventLog(Exception ex, ErrorAuthorType errorAuthorType)
        {
            // The event source name is built from the author type, for example "obvoTix " followed
            // by the enum name; writing throws if that source cannot be used or created with the
            // current rights.
            EventLog.WriteEntry(string.Format("obvoTix {0}", errorAuthorType.ToString()),
                ex.Message + ex.StackTrace + ex.InnerException, EventLogEntryType.Error);
        }

        private void WriteTraceLog(Exception exception, ErrorAuthorType errorAuthorType)
        {


        }
    }
}
