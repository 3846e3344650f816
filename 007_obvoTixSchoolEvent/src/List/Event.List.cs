/*
 * Handles item events for the school-type list, found by its URL, and does nothing for events from
 * any other list. The before-events (adding, updating and deleting) pass the change to a
 * DirectoryService and add a status-bar note. The after-events only reset the report and call the
 * base method. Any exception is written to the SharePoint diagnostics trace and cancels the event
 * with the exception message. The before-events also show a status-bar error, preferring a
 * CancelMessage from the statusReport field over a fixed text. Each handler writes that field and
 * reads it back in its own catch.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using obvoTix.Shared;
using obvoTix.Shared.Classes;
using obvoTix.School.Event.Communication;
using obvoTix.School.Event.Configuration;
using obvoTix.School.Event.Enums;
using obvoTix.School.Event.Helper;
using obvoTix.School.Controls.ControlHelper;
using System;
using System.Diagnostics;
using System.DirectoryServices;
using SP = Microsoft.SharePoint;
using obvoTix.Shared.Models;

namespace obvoTix.School.Event.List
{
    public class List : SPItemEventReceiver
    {
        /// <summary>
        /// Static, so every receiver instance shares it; SPValueHelper has no fields, so the
        /// sharing carries no state from one event to the next.
        /// </summary>
        static SPValueHelper spValueHelper = new SPValueHelper();
        /// <summary>
        /// Each handler resets this before its main work. If a failure happens before the reset,
        /// the catch reads whatever an earlier call on this instance left here.
        /// </summary>
        StatusReport statusReport = new StatusReport();

        /// <summary>
        /// Überschriebene Methode, wird aufgrufen nachdem ein neuer Eintrag in der SchoolTypeListList angelegt wurde.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            try
            {
                // Both sides are upper-cased GUID strings (GetListId upper-cases too), so letter
                // case cannot cause a mismatch.
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper())
                {
                    StatusHelper statusHelper = new StatusHelper();
                    statusReport = new StatusReport();
                    statusHelper.HandleStatusReport(properties, statusReport);
                    base.ItemAdded(properties);
                }
            }
            catch (Exception ex)
            {
                // Traced with ID 0 under the obvoTix category; the message is the trace text, and
                // the stack trace is passed as an extra data argument.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message,
                    ex.StackTrace);
                // ErrorMessage and the CancelNoError status together report the exception back to
                // SharePoint as a cancellation of the event.
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }
        }


        /// <summary>
        ///  Überschriebene Methode, wird aufgerufen bevor ein Eintrag in der SchoolTypeListList angelegt wird.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            try
            {
                Communication.DirectoryService directoryService = new Communication.DirectoryService();
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper())
                {
                    // addSchoolType's return value is not stored, so this fresh report stays
                    // without a CancelMessage, and a failure in the add falls through to the fixed
                    // error text in the catch.
                    statusReport = new StatusReport();
                    // The directory entry is made in the before-event, so an exception here
                    // reaches the catch and cancels the list add too.
                    directoryService.addSchoolType(properties);
                    directoryService.Close();
                    properties.AddStatusBarNotification("Schulart wurde angelegt!", Notification.DisplayMessageType.Information);
                    base.ItemAdding(properties);
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message,
                    ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
                // Uses the report's own cancel text when it has one, and otherwise falls back to
                // the list-specific fixed text.
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    properties.AddStatusBarNotification(statusReport.CancelMessage, Notification.DisplayMessageType.Error);
                else
                {
                    // The list check is repeated because the fixed text names the school-type
                    // list; an exception raised for any other list adds no note.
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper())
                    {
                        properties.AddStatusBarNotification("Beim Hinzufügen eines Eintrages in die Schularten ist ein Fehler aufgetreten.", Notification.DisplayMessageType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Überschriebene Methode, wird aufgrufen nachdem ein Eintrag in der SchoolTypeList gelöscht wurde.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemDeleted(SPItemEventProperties properties)
        {
            try
            {
                // No directory work happens after deletion; the directory side is handled before
                // it, in ItemDeleting.
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper())
                {
                    statusReport = new StatusReport();
                    base.ItemDeleted(properties);
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message,
                    ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }

        }

        /// <summary>
        /// Überschriebene Methode, wird aufgerufen bevor ein Eintrag in der SchoolTypeList gelöscht wird.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper())
                {
                    StatusHelper statusHelper = new StatusHelper();
                    Communication.DirectoryService directoryService = new Communication.DirectoryService();
                    statusReport = new StatusReport();
                    // The report returned by deleteSchoolType replaces the fresh one, so if a
                    // later step throws, the catch shows that report's CancelMessage when it is
                    // set.
                    statusReport = directoryService.deleteSchoolType(properties);
                    statusHelper.HandleStatusReport(properties, statusReport);
                    // The success note is added whatever SuccessStatus the returned report holds;
                    // only an exception leads to the error path.
                    properties.AddStatusBarNotification("Schulart wurde gelöscht!", Notification.DisplayMessageType.Information);
                    base.ItemDeleting(properties);
                }

            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message,
                    ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
                // Trace: if deleteSchoolType itself throws, statusReport is still the empty one
                // from the line before the call, so the fixed removal text is shown.
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    properties.AddStatusBarNotification(statusReport.CancelMessage, Notification.DisplayMessageType.Error);
                else
                {
                    // Same guard as in ItemAdding: only failures on the school-type list get this
                    // list-specific message.
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper())
                    {
                        properties.AddStatusBarNotification("Beim Entfernen eines Eintrages in der Schulart ist ein Fehler aufgetreten.",
                            Notification.DisplayMessageType.Error);
                    }
                }
            }
        }

        /// <summary>
        ///  Überschriebene Methode, wird aufgrufen nachdem ein Eintrag in der SchoolTypeList aktualisiert wurde.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            try
            {
                // Like ItemDeleted, the after-update does no directory work; updateSchoolType runs
                // earlier, in ItemUpdating.
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper())
                {
                    statusReport = new StatusReport();
                    base.ItemUpdated(properties);
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message,
                    ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }

        }

        /// <summary>
        /// Überschriebene Methode, wird aufgerufen bevor ein Eintrag in der SchoolTypeList aktualisiert wird.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper())
                {
                    StatusHelper statusHelper = new StatusHelper();
                    statusReport = new StatusReport();
                    Communication.DirectoryService directoryService = new Communication.DirectoryService();
                    // The returned report replaces the fresh one, so a CancelMessage it carries is
                    // what the catch shows if a later step throws.
                    statusReport = directoryService.updateSchoolType(properties);
                    statusHelper.HandleStatusReport(properties, statusReport);
                    // Added regardless of the report's SuccessStatus; only an exception turns this
                    // into the error path below.
                    properties.AddStatusBarNotification("Schulart wurde aktualisiert!", Notification.DisplayMessageType.Information);
                    base.ItemUpdating(properties);
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message,
                    ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
                // As in ItemDeleting, if updateSchoolType throws, the report is still the empty
                // one, so the fixed update text below is shown.
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    properties.AddStatusBarNotification(statusReport.CancelMessage, Notification.DisplayMessageType.Error);
                else
                {
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper())
                    {
                        properties.AddStatusBarNotification("Beim Aktualisieren eines Eintrages in der Schulart ist ein Fehler aufgetreten.", Notification.DisplayMessageType.Error);
                    }
                }
            }
        }
    }
}
