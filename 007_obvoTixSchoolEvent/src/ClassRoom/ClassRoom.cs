/*
 * Reacts to SharePoint item events on the class room list and keeps an external directory service
 * in step with it. Each handler first checks that the event comes from the list found at the
 * ClassRoom URL, and skips its body otherwise. The adding, updating and deleting handlers call a
 * DirectoryService to add, change or remove the room, drop the rooms and computer caches of the
 * common service, pass the status report to StatusHelper and show a German status-bar message. Any
 * exception is traced, put on the event properties and cancels the operation. The before-handlers
 * then also show an error message, and their finally blocks close the five shared directory
 * clients.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using obvoTix.School.Event.Enums;
using obvoTix.School.Event.Helper;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.Shared.Classes;

namespace obvoTix.School.Event.ClassRoom
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class ClassRoom : SPItemEventReceiver
    {
        /// <summary>
        /// Report shared by the handlers of this receiver instance. Each handler replaces it with a
        /// fresh one before working on the item, and the before-handlers' catch blocks read its
        /// CancelMessage to choose the error text; the initializer keeps it non-null before the
        /// first event.
        /// </summary>
        private StatusReport statusReport = new StatusReport();
        /// <summary>
        /// Static, so one helper instance serves every receiver; here it only supplies the event's
        /// list id for the guard comparisons.
        /// </summary>
        private static SPValueHelper spValueHelper = new SPValueHelper();
        /// <summary>
        /// Taken from the web service configuration when the receiver is created, and used only to
        /// clear the rooms and computer cache entries after a directory change.
        /// </summary>
        private readonly CommonServiceClient CommonService = Configuration.WebServicesConfiguration.CommonService;

        /// <summary>
        /// An item was added.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            try
            {
                // The event's list id is compared as a string with the id of the list at the
                // ClassRoom URL; events from any other list fall through without doing anything.
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.ClassRoom).ToString())
                {
                    StatusHelper n = new StatusHelper();
                    statusReport = new StatusReport();
                    // No directory call is made after the add; the room was already created in
                    // ItemAdding.
                    n.HandleStatusReport(properties, statusReport);
                    base.ItemAdded(properties);
                }
            }
            catch (Exception exception)
            {
                // Traced with event id 0 under the obvoTix category at Unexpected severity; the
                // stack trace is passed as the single format argument.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix",
                     TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, exception.Message,
                     new object[] { exception.StackTrace });
                // The exception is not rethrown; the failure is handed back only through
                // ErrorMessage and the CancelWithError status, and no status-bar message is shown
                // here.
                properties.ErrorMessage = exception.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;
            }
        }

        /// <summary>
        /// An item was adding.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties) {
            try
            {
                // The looked-up id is upper-cased before the case-sensitive string comparison, so
                // a match needs GetListId to return the id in upper case as well.
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.ClassRoom).ToString().ToUpper())
                {
                    statusReport = new StatusReport();

                    // AddRoom
                    var directoryService = new Communication.DirectoryService();
                    StatusHelper n = new StatusHelper();
                    statusReport = new StatusReport();
                    
                    // The room is created in the directory from the item's properties. If this
                    // throws, the cache clearing, status handling and success notice below are
                    // skipped and the add is cancelled through the catch.
                    directoryService.addRoom(properties);
                    directoryService.Close();

                    // Both cache entries are removed only after the directory call has succeeded,
                    // so later reads fetch room and computer data again.
                    CommonService.RemoveCache("obvoTixRoomsCacheKey");
                    CommonService.RemoveCache("obvoTixComputerCacheKey");

                    n.HandleStatusReport(properties, statusReport);

                    // The success notice is added before the base call and before SharePoint saves
                    // the item.
                    Controls.ControlHelper.Notification.AddStatusBarNotification(properties,
                        "Klassenraum wurde hinzugefügt.", Controls.ControlHelper.Notification.DisplayMessageType.Information);

                    base.ItemAdding(properties);
                }
            }
            catch(Exception exception)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix",
                     TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, exception.Message,
                     new object[] { exception.StackTrace });

                properties.ErrorMessage = exception.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;

                // A non-empty CancelMessage on the current report takes precedence over the
                // generic German error text.
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    Controls.ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage,
                        Controls.ControlHelper.Notification.DisplayMessageType.Error);
                else
                {
                    // The list check is repeated so the generic message appears only for class
                    // room events, because an exception thrown by the guard itself also lands in
                    // this catch.
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.ClassRoom).ToString().ToUpper())
                    {
                        Controls.ControlHelper.Notification.AddStatusBarNotification(properties,
                            "Beim Hinzufügen eines Klassenraumes ist ein Fehler aufgetreten.",
                            Controls.ControlHelper.Notification.DisplayMessageType.Error);
                    }
                }
            } finally {
                // Runs for every adding event, matched or not and failed or not, so each of the
                // five configured directory clients is closed once per event.
                Configuration.WebServicesConfiguration.ComputerDirectoryServiceClient.Close();
                Configuration.WebServicesConfiguration.GroupDirectoryServiceClient.Close();
                Configuration.WebServicesConfiguration.PrinterDirectoryServiceClient.Close();
                Configuration.WebServicesConfiguration.RoomDirectoryServiceClient.Close();
                Configuration.WebServicesConfiguration.UserDirectoryServiceClient.Close();
            }
        }

        /// <summary>
        /// An item was deleted.
        /// </summary>
        public override void ItemDeleted(SPItemEventProperties properties)
        {
            try {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.ClassRoom).ToString().ToUpper())
                {
                    // Only the report is reset here. The room was already removed from the
                    // directory in ItemDeleting, before SharePoint deleted the item.
                    statusReport = new StatusReport();

                    base.ItemDeleted(properties);
                }
            } catch(Exception exception) {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix",
                     TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, exception.Message,
                     new object[] { exception.StackTrace });

                properties.ErrorMessage = exception.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;
            }
        }

        /// <summary>
        /// An item is being deleted.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.ClassRoom).ToString().ToUpper())
                {
                    var directoryService = new Communication.DirectoryService();

                    StatusHelper n = new StatusHelper();
                    statusReport = new StatusReport();

                    // The room is removed from the directory while the item still exists. A
                    // failure skips the cache clearing and success notice, and the catch cancels
                    // the deletion.
                    directoryService.deleteRoom(properties);
                    directoryService.Close();
                    
                    CommonService.RemoveCache("obvoTixRoomsCacheKey");
                    CommonService.RemoveCache("obvoTixComputerCacheKey");

                    n.HandleStatusReport(properties, statusReport);

                    Controls.ControlHelper.Notification.AddStatusBarNotification(properties,
                        "Klassenraum wurde gelöscht.", Controls.ControlHelper.Notification.DisplayMessageType.Information);

                    base.ItemDeleting(properties);

                }
            } catch (Exception exception) {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix",
                     TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, exception.Message,
                     new object[] { exception.StackTrace });

                properties.ErrorMessage = exception.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;

                // As in ItemAdding, a CancelMessage on the report wins over the generic deletion
                // error text.
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    Controls.ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage,
                        Controls.ControlHelper.Notification.DisplayMessageType.Error);
                else
                {
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.ClassRoom).ToString().ToUpper())
                    {
                        Controls.ControlHelper.Notification.AddStatusBarNotification(properties,
                            "Beim Entfernen eines Klassenraumes ist ein Fehler aufgetreten.",
                            Controls.ControlHelper.Notification.DisplayMessageType.Error);
                    }
                }
            }
            finally
            {
                // Closes the shared directory clients after every deleting event, including ones
                // from other lists and ones that failed.
                Configuration.WebServicesConfiguration.ComputerDirectoryServiceClient.Close();
                Configuration.WebServicesConfiguration.GroupDirectoryServiceClient.Close();
                Configuration.WebServicesConfiguration.PrinterDirectoryServiceClient.Close();
                Configuration.WebServicesConfiguration.RoomDirectoryServiceClient.Close();
                Configuration.WebServicesConfiguration.UserDirectoryServiceClient.Close();
            }
        }

        /// <summary>
        /// An item was updated.
        /// </summary>
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.ClassRoom).ToString().ToUpper())
                {
                    // The fresh report is not read again in this handler, and no status-bar
                    // message is shown after an update.
                    statusReport = new StatusReport();
                    var directoryService = new Communication.DirectoryService();

                    // Called without the event properties, so the updated item's values are not
                    // passed to this check.
                    directoryService.CheckClassRoomListFoBsaMode();
                    base.ItemUpdated(properties);
                } 
            }
            catch(Exception exception) {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix",
                     TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, exception.Message,
                     new object[] { exception.StackTrace });

                properties.ErrorMessage = exception.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;
            }
        }

        /// <summary>
        /// An item is being updated.
        /// </summary>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.ClassRoom).ToString().ToUpper())
                {
                    var directoryService = new Communication.DirectoryService();

                    StatusHelper n = new StatusHelper();
                    statusReport = new StatusReport();


                    // The room is looked up by the stored Title, and the lock flag comes from the
                    // new value. For example, an after-value of "True" gives true, and a missing
                    // value (null) gives false. A Title that is null throws, and a lock text that
                    // Boolean.Parse rejects, such as "1", throws too; either exception cancels the
                    // update through the catch.
                    directoryService.handleRoomInternetLock(((SPItem)properties.ListItem)["Title"].ToString(), (Convert.ToBoolean(properties.AfterProperties[FieldNames.InternetAccessLock])), properties);
                    // Failures of updateRoom are passed on, so the update is cancelled and the
                    // error is shown instead of the success message.
                    try {
                        directoryService.updateRoom(properties);
                    } catch { throw; }

                    // The caches are cleared after the directory change, so stale data is dropped.
                    CommonService.RemoveCache("obvoTixRoomsCacheKey");
                    CommonService.RemoveCache("obvoTixComputerCacheKey");
                    // The directory service is closed only on the success path; after an
                    // exception, only the configured clients in the finally block are closed.
                    directoryService.Close();

                    // The report is handled after the directory and cache steps, so a cancel
                    // raised by StatusHelper still comes after the directory has already been
                    // changed.
                    n.HandleStatusReport(properties, statusReport);

                    Controls.ControlHelper.Notification.AddStatusBarNotification(properties,
                        "Klassenraum wurde aktualisiert.", Controls.ControlHelper.Notification.DisplayMessageType.Information);

                    // Reached only if the internet lock and room update steps succeeded.
                    base.ItemUpdating(properties);
                } 
            }
            catch (Exception exception)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix",
                     TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, exception.Message,
                     new object[] { exception.StackTrace });

                properties.ErrorMessage = exception.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;

                // A CancelMessage on the report replaces the generic update error text shown
                // below.
                if (statusReport != null && !string.IsNullOrEmpty(statusReport.CancelMessage))
                    Controls.ControlHelper.Notification.AddStatusBarNotification(properties, statusReport.CancelMessage,
                        Controls.ControlHelper.Notification.DisplayMessageType.Error);
                else
                {
                    // The guard is checked again so that failures from other lists get no class
                    // room message.
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.ClassRoom).ToString().ToUpper())
                    {
                        Controls.ControlHelper.Notification.AddStatusBarNotification(properties,
                            "Beim Aktualisieren eines Klassenraumes ist ein Fehler aufgetreten.",
                            Controls.ControlHelper.Notification.DisplayMessageType.Error);
                    }
                }
            }
            finally
            {
                // Runs after every updating event, like the finally blocks of ItemAdding and
                // ItemDeleting.
                Configuration.WebServicesConfiguration.ComputerDirectoryServiceClient.Close();
                Configuration.WebServicesConfiguration.GroupDirectoryServiceClient.Close();
                Configuration.WebServicesConfiguration.PrinterDirectoryServiceClient.Close();
                Configuration.WebServicesConfiguration.RoomDirectoryServiceClient.Close();
                Configuration.WebServicesConfiguration.UserDirectoryServiceClient.Close();
            }
        }
    }
}
