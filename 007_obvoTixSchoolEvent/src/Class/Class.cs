/*
 * A SharePoint list item event receiver that acts only on items of two lists, the ones
 * ListItemId.GetListByUrl finds for FieldNames.Class and FieldNames.Project. For items in any
 * other list, every handler's branches are skipped. The "-ing" handlers do the real work before
 * the change is saved. They call DirectoryService and SharePointService to create, update or
 * remove directory entries and site collections, and they fill defaults into AfterProperties. The
 * "-ed" handlers mainly show status-bar messages. Every handler catches exceptions the same way:
 * it traces them, cancels with CancelNoError, and shows the CancelMessage from the shared
 * statusReport field if one is set, or else a German message for the list.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.ServiceModel.Description;
using ControlHelper = obvoTix.School.Controls.ControlHelper;
using System.DirectoryServices.AccountManagement;
using obvoTix.School.Event.Enums;
using obvoTix.School.Event.Helper;
using obvoTix.School.Event.User;
using obvoTix.School.Event.Communication;
using Microsoft.SharePoint.Administration;
using System.Collections.Generic;
using obvoTix.Shared.Classes;

namespace obvoTix.School.Event.Class
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class Class : SPItemEventReceiver
    {
        /// <summary>
        /// An item was added.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            // Each list check compares the string from GetListId with the list GUID turned to
            // upper-case text. A match therefore needs GetListId to return the same upper-case
            // GUID format.
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper())
                {
                    SharePointService sharepointservice = new SharePointService();
                    StatusHelper statusHelper = new StatusHelper();
                    // Giving the field a new empty report means the catch block sees this event's
                    // report. Without it, the catch could see a CancelMessage left by an earlier
                    // handler call on this instance.
                    statusReport = new StatusReport();
                    // Only the class branch hands its report to StatusHelper. The project branch
                    // below just resets the report.
                    statusHelper.HandleStatusReport(properties, statusReport);
                    ControlHelper.Notification.AddStatusBarNotification(properties, "Klasse wurde hinzugefügt.", ControlHelper.Notification.DisplayMessageType.Information);
                }
                // This is a separate if, not an else-if, so the project check also runs after the
                // class branch has finished.
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
                {
                    statusReport = new StatusReport();
                    ControlHelper.Notification.AddStatusBarNotification(properties, "Projekt wurde hinzugefügt.", ControlHelper.Notification.DisplayMessageType.Information);  
                }
            }
            catch (Exception ex)
            {
                // Errors are written to the SharePoint trace log under the category "obvoTix"
                // before the user is told.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                // ErrorMessage keeps the raw exception text, and CancelNoError marks the event as
                // cancelled without an error page. The status-bar notification below is how the
                // user learns of the failure.
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
                // A CancelMessage filled in by a service has priority over the generic per-list
                // text. If that message is empty or null, the code falls back to a message picked
                // by list.
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage, ControlHelper.Notification.DisplayMessageType.Error);
                else
                {
                    // This is the same list check as in the try block, repeated here so the
                    // failure message names the right kind of item.
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper())
                    {
                        ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Hinzufügen einer Klasse ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
                    }
                    else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
                    {
                        ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Hinzufügen eines Projektes ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
                    }
                }
            }
            // The base call sits outside try and outside the list checks. It therefore runs for
            // every list, and it also runs after a caught exception.
            base.ItemAdded(properties);
        }


        /// <summary>
        /// An item is being added.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            // Both services are created before try, so finally can close directoryService on every
            // path. This includes items from other lists, for which neither branch runs.
            SharePointService sharePointService = new SharePointService();
            DirectoryService directoryService = new DirectoryService();
            // This is the before-save hook. Values written to AfterProperties here are stored with
            // the new item.
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper())
                {
                    // The directory entry is created first. Its returned display name replaces
                    // whatever Title the user entered.
                    String displayname = directoryService.addClass(properties);
                    // A missing or blank priority becomes "200" for classes. For example, an empty
                    // field is stored as "200", while an entered "300" is kept.
                    if (properties.AfterProperties[FieldNames.FirewallPriorities] == null || properties.AfterProperties[FieldNames.FirewallPriorities].ToString() == String.Empty)
                    {
                        properties.AfterProperties[FieldNames.FirewallPriorities] = "200";
                    }
                    properties.AfterProperties[FieldNames.Title] = displayname;
                    // addSiteCollection runs after Title and the priority have been set, so any
                    // reads it makes of AfterProperties see those values. Its return value is
                    // stored in the NetworkDrive field.
                    properties.AfterProperties[FieldNames.NetworkDrive] = sharePointService.addSiteCollection(properties, CollectionType.SchoolClass);
                    base.ItemAdding(properties);
                }
                else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
                {
                    // The report from addProject is kept in the field. If addSiteCollection throws
                    // afterwards, the catch block can still show that report's CancelMessage. The
                    // project's Title is not overwritten.
                    statusReport = directoryService.addProject(properties);
                    if (properties.AfterProperties[FieldNames.FirewallPriorities] == null || properties.AfterProperties[FieldNames.FirewallPriorities].ToString() == String.Empty)
                    {
                        // Projects get a default priority of "550" instead of the class default of
                        // "200".
                        properties.AfterProperties[FieldNames.FirewallPriorities] = "550";
                    }
                    properties.AfterProperties[FieldNames.NetworkDrive] = sharePointService.addSiteCollection(properties, CollectionType.Project);
                    base.ItemAdding(properties);
                }
            }
            catch (Exception ex)
            {
                // The catch logic matches ItemAdded, except that the fallback messages below add
                // ex.Message to the generic text.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage, ControlHelper.Notification.DisplayMessageType.Error);
                else
                {
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper())
                    {
                        ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Hinzufügen einer Klasse ist ein Fehler aufgetreten. " + ex.Message, ControlHelper.Notification.DisplayMessageType.Error);
                    }
                    else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
                    {
                        ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Hinzufügen eines Projektes ist ein Fehler aufgetreten. " + ex.Message, ControlHelper.Notification.DisplayMessageType.Error);
                    }
                }
            }finally
            {
                // Close runs whether the add succeeded, failed or belonged to neither list.
                directoryService.Close();
            }
        }



        /// <summary>
        /// An item was deleted.
        /// </summary>
        public override void ItemDeleted(SPItemEventProperties properties)
        {
            // This after-delete hook only reports success. The actual removal work happens in
            // ItemDeleting.
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper())
                {
                    ControlHelper.Notification.AddStatusBarNotification(properties, "Klasse wurde gelöscht.", ControlHelper.Notification.DisplayMessageType.Information);
                    // The base handler is called only inside the two list branches, so items of
                    // other lists skip it.
                    base.ItemDeleted(properties);
                }
                else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
                {
                    ControlHelper.Notification.AddStatusBarNotification(properties, "Projekt wurde gelöscht.", ControlHelper.Notification.DisplayMessageType.Information);
                    base.ItemDeleted(properties);
                }
            }
            catch (Exception ex)
            {
                // If an exception occurs, the handling matches the other handlers and uses
                // whatever statusReport the last handler call on this instance left.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage, ControlHelper.Notification.DisplayMessageType.Error);
                else
                {
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper())
                    {
                        ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Entfernen einer Klasse ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
                    }
                    else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
                    {
                        ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Entfernen eines Projektes ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
                    }
                }
            }
        }


        /// <summary>
        /// An item is being deleted.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            // The service starts as null and is created only inside a list branch, so finally
            // closes it only when one was opened.
            DirectoryService directoryService = null;
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper())
			    {
                    directoryService = new DirectoryService();
                    SharePointService sharepointService = new SharePointService();
                    // The field is reset before deleteClass runs. If deleteClass throws, the catch
                    // then sees an empty report rather than one left by an earlier call on this
                    // instance.
                    statusReport = new StatusReport();
                    StatusHelper statusHelper = new StatusHelper();
                    // For classes, the directory entry is removed first and the site collection
                    // second. The project branch uses the opposite order.
                    statusReport = directoryService.deleteClass(properties);
                    sharepointService.deleteSiteCollection(properties);
                    // The report from deleteClass is handed to StatusHelper only after both
                    // removals have returned. An exception in either removal skips this step.
                    statusHelper.HandleStatusReport(properties, statusReport);
                    base.ItemDeleting(properties);
			    }
                else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
                {
                    directoryService = new DirectoryService();
                    SharePointService sharepointService = new SharePointService();
                    statusReport = new StatusReport();
                    StatusHelper statusHelper = new StatusHelper();
                    // For projects, the site collection is deleted before the directory entry. If
                    // deleteSiteCollection throws, deleteProject never runs.
                    sharepointService.deleteSiteCollection(properties);
                    // The field is set to deleteProject's report only after the site deletion
                    // succeeds. Until then, the catch block sees the empty report created just
                    // above.
                    statusReport = directoryService.deleteProject(properties);
                    statusHelper.HandleStatusReport(properties, statusReport);
                    base.ItemDeleting(properties);
                }
            }
            catch (Exception ex)
            {
                // An exception here sets CancelNoError in the before-delete hook, which cancels
                // the deletion of the list item.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage, ControlHelper.Notification.DisplayMessageType.Error);
                else
                {
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper())
                    {
                        ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Entfernen einer Klasse ist ein Fehler aufgetreten. " + ex.Message, ControlHelper.Notification.DisplayMessageType.Error);
                    }
                    else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
                    {
                        ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Entfernen eines Projektes ist ein Fehler aufgetreten." + ex.Message, ControlHelper.Notification.DisplayMessageType.Error);
                    }
                }
            }
            finally
            {
                // The null check matters because directoryService stays null when the item belongs
                // to neither list.
                if (directoryService != null)
                    directoryService.Close();
            }
        }

        /// <summary>
        /// An item was updated.
        /// </summary>
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            // Like ItemDeleted, this hook only shows a per-list message. The directory and site
            // changes are made in ItemUpdating.
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper())
                {

                    ControlHelper.Notification.AddStatusBarNotification(properties, "Klasse wurde aktualisiert.", ControlHelper.Notification.DisplayMessageType.Information); 
                    base.ItemUpdated(properties);
                } else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
                {
                    ControlHelper.Notification.AddStatusBarNotification(properties, "Projekt wurde aktualisiert.", ControlHelper.Notification.DisplayMessageType.Information);
                    base.ItemUpdated(properties);
                }
            }
            catch (Exception ex)
            {
                // The handling matches the other after-event handlers, and the fallback messages
                // below do not include ex.Message.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage, ControlHelper.Notification.DisplayMessageType.Error);
                else
                {
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper())
                    {
                        ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Aktualisieren einer Klasse ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
                    }
                    else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
                    {
                        ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Aktualisieren eines Projektes ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
                    }
                }
            }
        }

        

        /// <summary>
        /// An item was updating.
        /// </summary>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            // The service stays null for items of other lists, and finally skips Close in that
            // case.
            DirectoryService directoryService = null;
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper())
                {
                    // The class branch opens a directory connection, resets the report, and then
                    // applies the same "200" default as ItemAdding before any directory call.
                    directoryService = new DirectoryService();
                    statusReport = new StatusReport();
                    StatusHelper statusHelper = new StatusHelper();
                    
                    if (properties.AfterProperties[FieldNames.FirewallPriorities] == null || properties.AfterProperties[FieldNames.FirewallPriorities].ToString() == String.Empty)
                    {
                        properties.AfterProperties[FieldNames.FirewallPriorities] = "200";
                    }
                    // The directory entry is updated with the new values before the internet lock
                    // is applied.
                    directoryService.updateClass(properties);

                    // The group name comes from ListItem["Title"], the value stored before this
                    // update, so it must not be null. The lock flag comes from AfterProperties.
                    // Convert.ToBoolean turns null into false, accepts "True" or "False" in any
                    // case, and throws FormatException for other strings, which cancels the update
                    // through the catch block.
                    directoryService.handleClassInternetLock(properties.ListItem["Title"].ToString(), Convert.ToBoolean(properties.AfterProperties[FieldNames.InternetAccessLock]), properties);
                    // Nothing assigns statusReport between its reset above and this call, so
                    // StatusHelper receives the freshly created report.
                    statusHelper.HandleStatusReport(properties, statusReport);
                }
                else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
                {
                    SharePointService sharepointService = new SharePointService();
                    directoryService = new DirectoryService();
                    statusReport = new StatusReport();
                    StatusHelper statusHelper = new StatusHelper();
                    if (properties.AfterProperties[FieldNames.FirewallPriorities] == null || properties.AfterProperties[FieldNames.FirewallPriorities].ToString() == String.Empty)
                    {
                        properties.AfterProperties[FieldNames.FirewallPriorities] = "550";
                    }
                    // For projects, the directory entry is updated first and the project site
                    // second. If updateProject throws, the site is left unchanged.
                    directoryService.updateProject(properties);
                    sharepointService.updateProjectSite(properties);
                    statusHelper.HandleStatusReport(properties, statusReport);
                    // This base call is made only in the project branch.
                    base.ItemUpdating(properties);
                }
            }
            catch (Exception ex)
            {
                // Because CancelNoError is set in a before-update hook, the item keeps its old
                // values when the directory or site update fails.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage, ControlHelper.Notification.DisplayMessageType.Error);
                else
                {
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper())
                    {
                        ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Aktualisieren einer Klasse ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
                    }
                    else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
                    {
                        ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Aktualisieren eines Projektes ist ein Fehler aufgetreten.", ControlHelper.Notification.DisplayMessageType.Error);
                    }
                }
            }
            finally
            {
                // Close runs after both success and failure, and only if a branch created the
                // service.
                if (directoryService != null)
                    directoryService.Close();
            }
        }

        /// <summary>
        /// Setzen des Status Reports für den jeweiligen Aufruf
        /// </summary>
        StatusReport statusReport = new StatusReport();
        /// <summary>
        /// The static field means one SPValueHelper is shared by every instance of this receiver
        /// for all list-ID lookups.
        /// </summary>
        static SPValueHelper spValueHelper = new SPValueHelper();
    }
}
