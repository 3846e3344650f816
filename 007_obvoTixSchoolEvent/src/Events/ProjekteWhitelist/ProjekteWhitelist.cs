/*
 * Mirrors changes in the projects whitelist list into a FirewallDirectoryService created for
 * FirewallObjectType.Project, calling CreateWhitelist or RemoveWhitelist from the before-events.
 * Adding, updating and deleting each check that the event's list is the one found at the
 * ProjekteWhitelist URL, then pass the event properties to the service so it can read the item
 * values. A fresh helper and service are built per call, so nothing is shared between events. The
 * after-events each have a try block whose catch logs the exception, sets CancelWithError and
 * posts a status-bar error.
 */
using System;
using Microsoft.SharePoint;
using System.Security.Permissions;

using System.Collections.Generic;
using obvoTix.Shared.Communication;
using obvoTix.Shared.Enums;
using obvoTix.Shared.Models;
using obvoTix.School.Controls.ControlHelper;
using obvoTix.Shared.Classes;
using obvoTix.School.Event.Enums;
using obvoTix.School.Event.Helper;
using Microsoft.SharePoint.Administration;
using obvoTix.School.Event.Communication;

namespace obvoTix.School.Event.Events.ProjekteWhitelist
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class ProjekteWhitelist : SPItemEventReceiver
    {
        /// <summary>
        /// Called before the item is saved; an exception thrown by the directory service is not
        /// caught here and leaves this method unhandled.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            base.ItemAdding(properties);

            SPValueHelper spValueHelper = new SPValueHelper();
            // Limits the work to the ProjekteWhitelist list. The looked-up Guid is turned into
            // upper-case text because the comparison with GetListId's value is a case-sensitive
            // string comparison.
            if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.ProjekteWhitelist).ToString().ToUpper())
            {
                FirewallDirectoryService firewallDirectoryService = new FirewallDirectoryService(FirewallObjectType.Project);

                // A null IsDeactivated converts to false; text other than "True" or "False" (any
                // case) makes Convert.ToBoolean throw. False leads to RemoveWhitelist, true to
                // CreateWhitelist.
                if (Convert.ToBoolean(properties.AfterProperties[FieldNames.IsDeactivated]) == false)
                {
                    firewallDirectoryService.RemoveWhitelist(properties);
                }
                else
                {
                    firewallDirectoryService.CreateWhitelist(properties);
                }
            }
        }

        /// <summary>
        /// Reads the new values from AfterProperties, not the stored item, so changing
        /// IsDeactivated switches the entry between CreateWhitelist and RemoveWhitelist.
        /// </summary>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            base.ItemUpdating(properties);

            SPValueHelper spValueHelper = new SPValueHelper();
            if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.ProjekteWhitelist).ToString().ToUpper())
            {
                FirewallDirectoryService firewallDirectoryService = new FirewallDirectoryService(FirewallObjectType.Project);

                if (Convert.ToBoolean(properties.AfterProperties[FieldNames.IsDeactivated]) == false)
                {
                    firewallDirectoryService.RemoveWhitelist(properties);
                }
                else
                {
                    firewallDirectoryService.CreateWhitelist(properties);
                }
            }
        }

        /// <summary>
        /// Deletion always calls RemoveWhitelist; IsDeactivated is not read here.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            base.ItemDeleting(properties);

            SPValueHelper spValueHelper = new SPValueHelper();
            if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.ProjekteWhitelist).ToString().ToUpper())
            {
                FirewallDirectoryService firewallDirectoryService = new FirewallDirectoryService(FirewallObjectType.Project);
                firewallDirectoryService.RemoveWhitelist(properties);
            }
        }

        /// <summary>
        /// If statusReport.CancelMessage is set, it is shown to the user; otherwise a generic
        /// message is shown. The error is also written to the trace log under the "obvoTix"
        /// category.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            base.ItemAdded(properties);

            // Created ahead of the try block so the catch can test its CancelMessage.
            StatusReport statusReport = new StatusReport();
            try
            {
            }
            catch (Exception ex)
            {
                // Writes with event id 0 under the "obvoTix" category at Unexpected severity,
                // including the stack trace.
                SPDiagnosticsService.Local.WriteTrace(0, new
                    SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error),
                    TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                // The exception text goes into ErrorMessage unchanged; the status bar shows
                // CancelMessage or the fallback German text.
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;

                if ((statusReport != null) && (!String.IsNullOrEmpty(statusReport.CancelMessage)))
                    Notification.AddStatusBarNotification(properties, statusReport.CancelMessage, Notification.DisplayMessageType.ERROR);
                else
                {
                    Notification.AddStatusBarNotification(properties, "Beim Hinzufügen der Projekte-Whitelist ist ein Fehler aufgetreten.", Notification.DisplayMessageType.ERROR);
                }
            }
        }

        /// <summary>
        /// Same catch logic as ItemAdded, with a fallback text for updates.
        /// </summary>
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            base.ItemUpdated(properties);

            StatusReport statusReport = new StatusReport();
            try
            {
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new
                    SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error),
                    TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;

                if ((statusReport != null) && (!String.IsNullOrEmpty(statusReport.CancelMessage)))
                    Notification.AddStatusBarNotification(properties, statusReport.CancelMessage, Notification.DisplayMessageType.ERROR);
                else
                {
                    Notification.AddStatusBarNotification(properties, "Beim Aktualisieren der Projekte-Whitelist ist ein Fehler aufgetreten.", Notification.DisplayMessageType.ERROR);
                }
            }
        }

        /// <summary>
        /// Same catch logic as ItemAdded, with a fallback text for deletions.
        /// </summary>
        public override void ItemDeleted(SPItemEventProperties properties)
        {
            base.ItemDeleted(properties);

            StatusReport statusReport = new StatusReport();
            try
            {
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new 
                    SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), 
                    TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;

                if ((statusReport != null) && (!String.IsNullOrEmpty(statusReport.CancelMessage)))
                    Notification.AddStatusBarNotification(properties, statusReport.CancelMessage, Notification.DisplayMessageType.ERROR);
                else
                {
                    Notification.AddStatusBarNotification(properties, "Beim Löschen der Projekte-Whitelist ist ein Fehler aufgetreten.", Notification.DisplayMessageType.ERROR);
                }
            }
        }
    }
}
