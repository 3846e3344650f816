/*
 * Handles item events for the student, teacher and user-request lists, each chosen by comparing
 * the event's list id with that list's upper-cased id. Deleting a student or teacher does one of
 * two things. It either removes the user for good, which means the site collection, the directory
 * user and the cached user list, or it cancels the delete and marks the item deactivated. Updating
 * a student or teacher pushes the change to the directory service and lets StatusHelper act on the
 * returned report before the base call. Errors in the -ing handlers are logged, cancel the event
 * and show a status-bar message, and both -ing handlers then close five shared directory service
 * clients.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using obvoTix.School.Controls.ControlHelper;
using obvoTix.School.Event.Communication;
using obvoTix.School.Event.Configuration;
using obvoTix.School.Event.Enums;
using obvoTix.School.Event.Helper;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using System;

namespace obvoTix.School.Event.User
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class User : SPItemEventReceiver
    {
        /// <summary>
        /// Shared by all instances and used only to read list ids and item names from each event's
        /// properties.
        /// </summary>
        private readonly static SPValueHelper spValueHelper = new SPValueHelper();
        /// <summary>
        /// Each branch that calls the directory first replaces this report. The catch blocks read
        /// its CancelMessage, so a message carried by the last assigned report takes precedence
        /// over the generic per-list error text.
        /// </summary>
        private StatusReport statusReport = new StatusReport();
        /// <summary>
        /// Used only to clear the cached student and teacher lists after a user is removed or
        /// updated.
        /// </summary>
        private ServiceReferences.CommonService.CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

        /// <summary>
        /// An item was added.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
        }

        /// <summary>
        /// Adding needs no handling, and neither add handler calls its base method.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties)
        {
        }

        /// <summary>
        /// An item was deleted.
        /// </summary>
        public override void ItemDeleted(SPItemEventProperties properties)
        {
            try
            {
                // User requests: the list is reopened by title through a fresh site and web and
                // Update is called on it. Then the base handler runs and the method returns.
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Benutzeranfrage).ToString().ToUpper())
                {
                    statusReport = new StatusReport();
                    using (SPSite site = new SPSite(properties.SiteId))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            SPList list = web.Lists.TryGetList(FieldNames.Benutzeranfrage);
                            list.Update();
                        }
                    }
                    base.ItemDeleted(properties);
                    return;
                }
                // Student and teacher deletions need no follow-up here. Items of any other list
                // are not touched at all.
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Student).ToString().ToUpper() || spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Teacher).ToString().ToUpper())
                {
                    base.ItemDeleted(properties);
                }
            }
            catch (Exception ex)
            {
                // Errors go to the SharePoint trace log under the obvoTix category together with
                // the stack trace, and the event status becomes CancelNoError.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, new object[]
                {
                    ex.StackTrace
                });
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }
        }

        /// <summary>
        /// An item is being deleted.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            try
            {
                // On this side of the test only the user-request list is handled: its deletion
                // proceeds and a status-bar note confirms it, while other lists fall through
                // untouched.
                if (spValueHelper.GetListId(properties) != ListItemId.GetListByUrl(properties.Web, FieldNames.Student).ToString().ToUpper() && spValueHelper.GetListId(properties) != ListItemId.GetListByUrl(properties.Web, FieldNames.Teacher).ToString().ToUpper())
                {
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Benutzeranfrage).ToString().ToUpper())
                    {
                        base.ItemDeleting(properties);
                        Notification.AddStatusBarNotification(properties, "Benutzeranfrage wurde gelöscht!", Notification.DisplayMessageType.Info);
                    }
                }
                else
                {
                    // text holds the name shown in the notice, sPFieldLookupValue holds the
                    // student's class and flag marks a teacher.
                    string text = string.Empty;
                    SPFieldLookupValue sPFieldLookupValue = null;
                    bool flag = false;
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Student).ToString().ToUpper())
                    {
                        text = spValueHelper.GetItemName(properties, SPFieldNames.UserName, "Schüler");
                        // For students, the class lookup is read from the item. A missing value
                        // leaves it null.
                        string classLookupText = Convert.ToString(properties.ListItem[FieldNames.ClassLookup]);
                        sPFieldLookupValue = string.IsNullOrEmpty(classLookupText) ? null : new SPFieldLookupValue(classLookupText);
                    }
                    else
                    {
                        text = spValueHelper.GetItemName(properties, SPFieldNames.UserName, "Lehrer");
                        flag = true;
                    }
                    DirectoryService directoryService = new DirectoryService();
                    SharePointService sharePointService = new SharePointService();
                    statusReport = new StatusReport();
                    StatusHelper statusHelper = new StatusHelper();
                    // Full removal happens when the item is already deactivated, was flagged for
                    // timer-job creation, or is a student with no class. For example, an active
                    // student with a class goes to the else branch and is only deactivated. A
                    // teacher needs one of the two flags, because flag makes the class test false.
                    if (Convert.ToBoolean(properties.ListItem[FieldNames.IsDeactivated]) || Convert.ToBoolean(properties.ListItem["TimerJobCreation"]) || (sPFieldLookupValue == null && !flag))
                    {
                        // With an empty user name no site collection or directory call is made,
                        // and the deletion simply proceeds.
                        if (string.IsNullOrEmpty(properties.ListItem.GetFormattedValue("Benutzername")))
                        {
                            base.ItemDeleting(properties);
                        }
                        else
                        {
                            try
                            {
                                // Failures here are caught and ignored, so the directory removal
                                // below still runs.
                                sharePointService.deleteSiteCollection(properties);
                            }
                            catch
                            {
                            }
                            string formattedValue = properties.ListItem.GetFormattedValue("Benutzername");
                            // Starts as student. This branch is reached only for the student or
                            // teacher list, so one of the two checks below sets the type and
                            // clears that type's cache.
                            userType userType = userType.student;
                            if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Student).ToString().ToUpper())
                            {
                                userType = userType.student;
                                this.CommonService.RemoveCache("obvoTixStudentsCacheKey");
                            }
                            else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Teacher).ToString().ToUpper())
                            {
                                userType = userType.teacher;
                                this.CommonService.RemoveCache("obvoTixTeacherCacheKey");
                            }
                            // Directory errors are passed on, so the deletion is cancelled if the
                            // account removal failed.
                            try
                            {
                                this.statusReport = directoryService.deleteUser(formattedValue, userType);
                            }
                            catch
                            {
                                throw;
                            }
                            // The base handler and the confirmation notice run only after
                            // deleteUser has returned.
                            base.ItemDeleting(properties);
                            Notification.AddStatusBarNotification(properties, string.Format("{0} wurde gelöscht.", text), Notification.DisplayMessageType.Info);
                        }
                    }
                    else
                    {
                        // With an empty user name the item is deleted normally instead of being
                        // deactivated.
                        if (string.IsNullOrEmpty(properties.ListItem.GetFormattedValue("Benutzername")))
                        {
                            base.ItemDeleting(properties);
                        }
                        else
                        {
                            // For an active user the item is reloaded from a new site and web,
                            // flagged as deactivated and saved, and the delete itself is
                            // cancelled.
                            using (SPSite sPSite = new SPSite(properties.Site.Url))
                            {
                                using (SPWeb sPWeb = sPSite.OpenWeb())
                                {
                                    SPList sPList = sPWeb.Lists[properties.ListId];
                                    SPListItem listItem = sPList.Items.GetItemById(properties.ListItemId);
                                    foreach (SPField sPField in listItem.Fields)
                                    {
                                        if (!sPField.FromBaseType)
                                        {
                                            // Every field not inherited from the base type is
                                            // reassigned its current value before the item is
                                            // saved.
                                            listItem[sPField.InternalName] = listItem[sPField.InternalName];
                                        }
                                    }
                                    listItem[FieldNames.IsDeactivated] = true;
                                    listItem[FieldNames.eMail] = listItem[FieldNames.eMail];
                                    // CancelNoError stops the deletion without an error page, so
                                    // the item stays in the list as deactivated. Update then saves
                                    // the changed values.
                                    properties.Status = SPEventReceiverStatus.CancelNoError;
                                    listItem.Update();
                                }
                            }
                        }
                    }
                    // This line runs only when nothing was thrown. The five shared clients are
                    // closed in the finally block in every case.
                    directoryService.Close();
                }
            }
            catch (Exception ex)
            {
                // The delete is cancelled with CancelNoError. The status-bar text prefers the
                // report's CancelMessage and falls back to a message for the list the item came
                // from.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, new object[]
                {
                    ex.StackTrace
                });
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
                if (this.statusReport != null && !string.IsNullOrEmpty(this.statusReport.CancelMessage))
                {
                    Notification.AddStatusBarNotification(properties, this.statusReport.CancelMessage, Notification.DisplayMessageType.Error);
                }
                else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Student).ToString().ToUpper())
                {
                    Notification.AddStatusBarNotification(properties, "Beim Entfernen eines Schülers ist ein Fehler aufgetreten.", Notification.DisplayMessageType.Error);
                }
                else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Teacher).ToString().ToUpper())
                {
                    Notification.AddStatusBarNotification(properties, "Beim Entfernen eines Lehrers ist ein Fehler aufgetreten.", Notification.DisplayMessageType.Error);
                }
                else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Benutzeranfrage).ToString().ToUpper())
                {
                    Notification.AddStatusBarNotification(properties, "Beim Entfernen einer Benutzeranfrage ist ein Fehler aufgetreten.", Notification.DisplayMessageType.Error);
                }
            }
            finally
            {
                // Runs on every call, including events for lists this handler ignores, so these
                // shared clients from WebServicesConfiguration are closed each time.
                WebServicesConfiguration.ComputerDirectoryServiceClient.Close();
                WebServicesConfiguration.GroupDirectoryServiceClient.Close();
                WebServicesConfiguration.PrinterDirectoryServiceClient.Close();
                WebServicesConfiguration.RoomDirectoryServiceClient.Close();
                WebServicesConfiguration.UserDirectoryServiceClient.Close();
            }
        }

        /// <summary>
        /// An item was updated.
        /// </summary>
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Student).ToString().ToUpper())
                {
                    // A student update that sets TimerJobCreation to true deletes the item. A
                    // missing or false value lets the update end normally.
                    if (properties.AfterProperties["TimerJobCreation"] != null)
                    {
                        if (Convert.ToBoolean(properties.AfterProperties["TimerJobCreation"]))
                        {
                            // The stored item now has TimerJobCreation true, which is one of the
                            // conditions that lead ItemDeleting into its full-removal branch.
                            properties.ListItem.Delete();
                            base.ItemDeleted(properties);
                        }
                        else
                        {
                            base.ItemUpdated(properties);
                        }
                    }
                    else
                    {
                        base.ItemUpdated(properties);
                    }
                    return;
                }
                // Teacher and user-request updates only run the base handler; other lists are
                // ignored.
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Teacher).ToString().ToUpper())
                {
                    base.ItemUpdated(properties);
                    return;
                }
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Benutzeranfrage).ToString().ToUpper())
                {
                    base.ItemUpdated(properties);
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, new object[]
                {
                    ex.StackTrace
                });
                // As in ItemDeleted, the error is traced and the event status is set to
                // CancelNoError.
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }
        }

        /// <summary>
        /// An item is being updated
        /// </summary>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            try
            {
                // User-request updates go through with an info notice. Lists other than these
                // three are left alone.
                if (spValueHelper.GetListId(properties) != ListItemId.GetListByUrl(properties.Web, FieldNames.Student).ToString().ToUpper() && spValueHelper.GetListId(properties) != ListItemId.GetListByUrl(properties.Web, FieldNames.Teacher).ToString().ToUpper())
                {
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Benutzeranfrage).ToString().ToUpper())
                    {
                        base.ItemUpdating(properties);
                        Notification.AddStatusBarNotification(properties, "Benutzeranfrage wurde aktualisiert.", Notification.DisplayMessageType.Info);
                        return;
                    }
                }
                else
                {
                    SharePointService sharePointService = new SharePointService();
                    DirectoryService directoryService = new DirectoryService();
                    statusReport = new StatusReport();
                    StatusHelper statusHelper = new StatusHelper();
                    // An empty Benutzername value throws here, and the catch turns that into a
                    // cancelled update.
                    string s = properties.ListItem["Benutzername"].ToString();
                    // The directory update runs before the base call. Both caches are then cleared
                    // whether the item is a student or a teacher.
                    statusReport = directoryService.updateUser(properties);
                    this.CommonService.RemoveCache("obvoTixStudentsCacheKey");
                    this.CommonService.RemoveCache("obvoTixTeacherCacheKey");
                    // StatusHelper acts on the directory report here, before the base handler and
                    // the notice.
                    statusHelper.HandleStatusReport(properties, statusReport);
                    base.ItemUpdating(properties);
                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Student).ToString().ToUpper())
                    {
                        string itemName = spValueHelper.GetItemName(properties, SPFieldNames.UserName, "Schüler");
                        // The notice says deactivated when the new IsDeactivated value is true,
                        // and updated otherwise.
                        if (Convert.ToBoolean(properties.AfterProperties[FieldNames.IsDeactivated]))
                        {
                            Notification.AddStatusBarNotification(properties, string.Format("{0} wurde deaktiviert.", itemName), Notification.DisplayMessageType.Info);
                            return;
                        }
                        Notification.AddStatusBarNotification(properties, string.Format("{0} wurde aktualisiert.", itemName), Notification.DisplayMessageType.Info);
                        return;
                    }
                    else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Teacher).ToString().ToUpper())
                    {
                        string itemName2 = spValueHelper.GetItemName(properties, SPFieldNames.UserName, "Lehrer");
                        if (Convert.ToBoolean(properties.AfterProperties[FieldNames.IsDeactivated]))
                        {
                            Notification.AddStatusBarNotification(properties, string.Format("{0} wurde deaktiviert.", itemName2), Notification.DisplayMessageType.Info);
                            return;
                        }
                        Notification.AddStatusBarNotification(properties, string.Format("{0} wurde aktualisiert.", itemName2), Notification.DisplayMessageType.Info);
                    }
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, new object[]
                {
                    ex.StackTrace
                });
                // Errors cancel the update with CancelNoError. The notice uses the report's
                // CancelMessage if it is set, and otherwise a per-list text with the exception
                // message appended.
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
                if (this.statusReport != null && !string.IsNullOrEmpty(this.statusReport.CancelMessage))
                {
                    Notification.AddStatusBarNotification(properties, this.statusReport.CancelMessage, Notification.DisplayMessageType.Error);
                }
                else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Student).ToString().ToUpper())
                {
                    Notification.AddStatusBarNotification(properties, "Beim Aktualisieren eines Schülers ist ein Fehler aufgetreten: " + ex.Message, Notification.DisplayMessageType.Error);
                }
                else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Teacher).ToString().ToUpper())
                {
                    Notification.AddStatusBarNotification(properties, "Beim Aktualisieren eines Lehrers ist ein Fehler aufgetreten: " + ex.Message, Notification.DisplayMessageType.Error);
                }
                else if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Benutzeranfrage).ToString().ToUpper())
                {
                    Notification.AddStatusBarNotification(properties, "Beim Aktualisieren einer Benutzeranfrage ist ein Fehler aufgetreten: " + ex.Message, Notification.DisplayMessageType.Error);
                }
            }
            finally
            {
                // As in ItemDeleting, the five directory clients are closed on every path, whether
                // or not this list was handled.
                WebServicesConfiguration.ComputerDirectoryServiceClient.Close();
                WebServicesConfiguration.GroupDirectoryServiceClient.Close();
                WebServicesConfiguration.PrinterDirectoryServiceClient.Close();
                WebServicesConfiguration.RoomDirectoryServiceClient.Close();
                WebServicesConfiguration.UserDirectoryServiceClient.Close();
            }
        }
    }
}
