/*
 * Chooses the message of a status report by its success flag and writes messages to the Windows
 * event log; the item-event entry point takes the event properties and a report.
 */
using System.Diagnostics;
using Microsoft.SharePoint;
using obvoTix.Shared.Classes;

namespace obvoTix.School.Exam.Helper
{
	internal class StatusHelper
	{
		/// <summary>
		/// A true SuccessStatus yields SuccessMessage, otherwise CancelMessage is returned.
		/// </summary>
		private string GetStatusMessage(StatusReport statusReport)
		{
			return statusReport.SuccessStatus ? statusReport.SuccessMessage : statusReport.CancelMessage;
		}

		internal void HandleStatusReport(SPItemEventProperties properties, StatusReport statusReport)
		{
		}

		/// <summary>
		/// The first argument is the event source name that EventLog.WriteEntry logs under.
		/// </summary>
		private void WriteEventLog(string eventLogName, string message, EventLogEntryType eventLogEntryType)
		{
			EventLog.WriteEntry(eventLogName, message, eventLogEntryType);
		}
	}
}
