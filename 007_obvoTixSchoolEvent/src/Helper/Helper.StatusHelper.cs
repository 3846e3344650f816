using System.Diagnostics;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using obvoTix.School.Controls.ControlHelper;
using Microsoft.SharePoint;

namespace obvoTix.School.Event.Helper
{
    class StatusHelper
    {
        /// <summary>
        /// Gibt die fuer das SharePoint-UI benoetigte Statusmeldung aus.
        /// </summary>
        /// <param name="statusReport"></param>
        /// <returns></returns>
        private string GetStatusMessage(StatusReport statusReport)
        {
            // Picks SuccessMessage when SuccessStatus is set, otherwise CancelMessage.
            if (statusReport.SuccessStatus)
            {
                return statusReport.SuccessMessage;
            }
            return statusReport.CancelMessage;
        }

        internal void HandleStatusReport(SPItemEventProperties properties, StatusReport statusReport)
        {
        }

        /// <summary>
        /// Fuellen des Eventlogs mit verschiedenen Status-Ausgaben.
        /// </summary>
        /// <param name="eventLogName"></param>
        /// <param name="message"></param>
        /// <param name="eventLogEntryType">Dieser Wert gibt an, ob es sich um einen Warnung, ein Fehler oder normale Information handelt (z.B. um die LogDatei mit verschiedenen Farben darzustellen)</param>
        private void WriteEventLog(string eventLogName, string message, EventLogEntryType eventLogEntryType)
        {           
            // The first argument is used as the event source, not the log name. If that source is
            // not registered, WriteEntry tries to create it, which needs administrative rights.
            EventLog.WriteEntry(eventLogName, message, eventLogEntryType);
        }
    }
}
