/*
 * Holds two receivers that keep class-level whitelist and blacklist lists in step with the
 * firewall directory service, using FirewallObjectType.Class. Before an add or edit, each one
 * reads IsDeactivated from AfterProperties: true removes the entry from the directory, otherwise
 * it is created there. Before a delete, the entry is always removed. The after-events each create
 * a StatusReport and have a catch that traces the error, sets a cancel status and posts an error
 * status-bar notification. ControlHelper is aliased to the Controls namespace for those
 * notifications.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using obvoTix.School.Event.Communication;
using obvoTix.School.Event.Configuration;
using obvoTix.School.Event.Enums;
using obvoTix.School.Event.Helper;
using obvoTix.Shared.Classes;
using ControlHelper = obvoTix.School.Controls.ControlHelper;

namespace obvoTix.School.Event.Events.KlassenWhitelist
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class KlassenWhitelist : SPItemEventReceiver
    {
        /// <summary>
        /// Runs before a new class whitelist item is saved. The directory receives the entry only
        /// when the item is not marked deactivated. The add itself goes ahead in both branches.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            base.ItemAdding(properties);

            var helper = new SPValueHelper();

            // Same list guard as the global receivers, here against the class whitelist list found
            // by URL.
            if (helper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.KlassenWhitelist).ToString().ToUpper())
            {
                // Built with the Class object type, where the global receivers pass Global.
                var firewallService = new FirewallDirectoryService(FirewallObjectType.Class);

                // AfterProperties holds the submitted value. A missing field converts to false, so
                // an item without the flag takes the second branch.
                if (Convert.ToBoolean(properties.AfterProperties[FieldNames.IsDeactivated]))
                {
                    // An item added already deactivated is taken out of the directory, while the
                    // list item itself is still saved.
                    firewallService.RemoveWhitelist(properties);
                }
                else
                {
                    firewallService.CreateWhitelist(properties);
                }
            }
        }

        /// <summary>
        /// Makes the same decision as ItemAdding on every edit. Example: an edit with IsDeactivated
        /// "True" ends in RemoveWhitelist, and one with "False", or without the field in
        /// AfterProperties, ends in CreateWhitelist. Toggling the flag therefore adds or removes
        /// the directory entry.
        /// </summary>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            base.ItemUpdating(properties);

            var helper = new SPValueHelper();

            if (helper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.KlassenWhitelist).ToString().ToUpper())
            {
                var firewallService = new FirewallDirectoryService(FirewallObjectType.Class);

                // Comparing with true gives the same result as the bare test in ItemAdding.
                if (Convert.ToBoolean(properties.AfterProperties[FieldNames.IsDeactivated]) == true)
                {
                    firewallService.RemoveWhitelist(properties);
                }
                else
                {
                    firewallService.CreateWhitelist(properties);
                }
            }
        }

        /// <summary>
        /// A delete removes the directory entry whatever the item's IsDeactivated state is, and the
        /// list delete then proceeds.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            base.ItemDeleting(properties);

            var helper = new SPValueHelper();

            if (helper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.KlassenWhitelist).ToString().ToUpper())
            {
                // delete whitelist here only

                var firewallService = new FirewallDirectoryService(FirewallObjectType.Class);
                firewallService.RemoveWhitelist(properties);
            }
        }

        /// <summary>
        /// The catch traces under the obvoTix category, sets ErrorMessage and CancelWithError, and
        /// posts an error notification through ControlHelper.Notification.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            base.ItemAdded(properties);

            // Created before the try so that the catch can read its CancelMessage.
            StatusReport statusReport = new StatusReport();

            try
            {

            }
            catch (Exception e)
            {
                // Writes to the unified log under the obvoTix category so that failures can be
                // traced on the server.
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, e.Message, e.StackTrace);
                // ErrorMessage carries the raw exception text, and the status-bar notification
                // below chooses its own wording.
                properties.ErrorMessage = e.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;

                // The report's CancelMessage is preferred when it is non-empty. Otherwise a fixed
                // message naming the add on the class whitelist is shown.
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage,
                        ControlHelper.Notification.DisplayMessageType.Error);
                else
                    ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Hinzufügen der Klassen-Whitelist ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
            }
        }

        /// <summary>
        /// Same structure as ItemAdded. Only the fallback message differs, naming the update.
        /// </summary>
        public override void ItemUpdated(SPItemEventProperties properties)
        {

            base.ItemUpdated(properties);

            StatusReport statusReport = new StatusReport();

            try
            {

            }
            catch (Exception e)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, e.Message, e.StackTrace);
                properties.ErrorMessage = e.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;

                // Like the add path, a non-empty CancelMessage wins over the fixed update message.
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage,
                        ControlHelper.Notification.DisplayMessageType.Error);
                else
                    ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Aktualisieren der Klassen-Whitelist ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
            }
        }

        /// <summary>
        /// Same structure again, with a fallback message naming the delete of the class whitelist.
        /// </summary>
        public override void ItemDeleted(SPItemEventProperties properties)
        {
            base.ItemDeleted(properties);

            StatusReport statusReport = new StatusReport();

            try
            {

            }
            catch (Exception e)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, e.Message, e.StackTrace);
                properties.ErrorMessage = e.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;


                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage,
                        ControlHelper.Notification.DisplayMessageType.Error);
                else
                    ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Löschen der Klassen-Whitelist ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
            }
        }
    }
}


namespace obvoTix.School.Event.Events.KlassenBlacklist
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class KlassenBlacklist : SPItemEventReceiver
    {
        /// <summary>
        /// Runs before a new class blacklist item is saved. IsDeactivated in AfterProperties
        /// decides whether the entry is created in the directory or removed from it. The save
        /// continues either way.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            base.ItemAdding(properties);

            var helper = new SPValueHelper();

            // Guards against firing for any list but the class blacklist found by URL.
            if (helper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.KlassenBlacklist).ToString().ToUpper())
            {
                // Uses Class scope, matching the class whitelist receiver above.
                var firewallService = new FirewallDirectoryService(FirewallObjectType.Class);

                // A missing IsDeactivated value converts to false and selects the second branch.
                if (Convert.ToBoolean(properties.AfterProperties[FieldNames.IsDeactivated]))
                {
                    firewallService.RemoveBlacklist(properties);
                }
                else
                {
                    // Active items, and items whose AfterProperties omit the flag, go to
                    // CreateBlacklist.
                    firewallService.CreateBlacklist(properties);
                }
            }
        }

        /// <summary>
        /// Repeats the add decision on each edit. Example: saving with IsDeactivated "True" calls
        /// RemoveBlacklist, and saving again with "False" calls CreateBlacklist, so the directory
        /// follows the flag.
        /// </summary>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            base.ItemUpdating(properties);

            var helper = new SPValueHelper();

            if (helper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.KlassenBlacklist).ToString().ToUpper())
            {
                var firewallService = new FirewallDirectoryService(FirewallObjectType.Class);

                if(Convert.ToBoolean(properties.AfterProperties[FieldNames.IsDeactivated]))
                {
                    firewallService.RemoveBlacklist(properties);
                }
                else
                {
                    firewallService.CreateBlacklist(properties);
                }                
            }
        }

        /// <summary>
        /// Before the item is removed, its blacklist entry is removed from the directory, whether
        /// or not it was deactivated.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            base.ItemDeleting(properties);

            var helper = new SPValueHelper();

            if (helper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.KlassenBlacklist).ToString().ToUpper())
            {
                var firewallService = new FirewallDirectoryService(FirewallObjectType.Class);
                firewallService.RemoveBlacklist(properties);
            }
        }

        /// <summary>
        /// The catch traces, sets a cancel status with the exception text and posts an error
        /// notification to the status bar.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            base.ItemAdded(properties);

            // The catch reads its CancelMessage, so it is created outside the try.
            StatusReport statusReport = new StatusReport();

            try
            {

            }
            catch (Exception e)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, e.Message, e.StackTrace);
                properties.ErrorMessage = e.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;

                // A non-empty CancelMessage from the report is shown. Otherwise a fixed text
                // naming the add on the class blacklist is shown.
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage,
                        ControlHelper.Notification.DisplayMessageType.Error);
                else
                    ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Hinzufügen der Klassen-Blacklist ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
            }
        }

        /// <summary>
        /// Same structure as ItemAdded, with a fallback text naming the update.
        /// </summary>
        public override void ItemUpdated(SPItemEventProperties properties)
        {

            base.ItemUpdated(properties);

            StatusReport statusReport = new StatusReport();

            try
            {

            }
            catch (Exception e)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, e.Message, e.StackTrace);
                properties.ErrorMessage = e.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;

                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage,
                        ControlHelper.Notification.DisplayMessageType.Error);
                else
                    ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Aktualisieren der Klassen-Blacklist ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
            }
        }

        /// <summary>
        /// Same structure, with a fallback text naming the delete of the class blacklist.
        /// </summary>
        public override void ItemDeleted(SPItemEventProperties properties)
        {
            base.ItemDeleted(properties);

            StatusReport statusReport = new StatusReport();

            try
            {

            }
            catch (Exception e)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, e.Message, e.StackTrace);
                properties.ErrorMessage = e.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;


                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage,
                        ControlHelper.Notification.DisplayMessageType.Error);
                else
                    ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Löschen der Klassen-Blacklist ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
            }
        }
    }
}
