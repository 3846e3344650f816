/*
 * Keeps student list items in SharePoint in step with user accounts handled by ServiceConnector
 * and, on delete, with Active Directory. On add and update, the submitted field values are turned
 * into a DtoStudent and passed to the connector. The values the connector returns, or the settings
 * it reads, are written back into AfterProperties so SharePoint stores them with the item.
 * Deletion has two stages: if the directory account is still enabled, it is only disabled, the
 * item is flagged and the SharePoint delete is cancelled; if it is already disabled, it is purged
 * through the connector. An exception that reaches an outer catch becomes a status-bar error and
 * cancels the list operation.
 */
using System;
using System.DirectoryServices.AccountManagement;
using Microsoft.SharePoint;
using obvoTix.School.Event.Helper;
using obvoTix.Shared.Communication;
using obvoTix.Shared.Models;
using obvoTix.ServiceReferences.CommonService;
using System.Threading.Tasks;
using Notification = obvoTix.School.Controls.ControlHelper.Notification;

namespace obvoTix.School.Event.Events.Students
{
    /// <summary>
    /// User events for Students
    /// </summary>
    public class Students : SPItemEventReceiver
    {
        /// <summary>
        ///  Validate Event receiver registered with list before adding a list item.
        /// </summary>
        /// <param name="properties">AddingEventProperties</param>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            // Any exception in the steps below, including a failed conversion, ends in the catch,
            // which cancels the add so the item is not created.
            try
            {
                base.ItemAdding(properties);
                ServiceConnector connector = new ServiceConnector();
                // ConvertToMLObject builds a DtoStudent from the submitted AfterProperties. A null
                // result means the values could not be mapped and is turned into an exception.
                DtoStudent student = student = SharePoint.ConvertToMLObject<DtoStudent>(properties.Web, properties.AfterProperties);

                if (student == null) throw new Exception("Element konnte nicht zu einem Schüler konvertiert werden!");

                // A username is generated only when Benutzername was submitted as an empty string;
                // a missing (null) field or a typed value is kept as converted. Writing it back to
                // AfterProperties makes the generated name the one SharePoint saves.
                if (properties.AfterProperties["Benutzername"] != null && properties.AfterProperties["Benutzername"].ToString() == string.Empty)
                {
                    student.Username = connector.GetUsername<DtoStudent>(student.Firstname, student.Lastname);
                    properties.AfterProperties["Benutzername"] = student.Username;
                }

                // current schoolyear
                student.SchoolYear = connector.GetSetting("SchoolYear");

                // add password
                if (properties.AfterProperties["Passwort"] != null) student.Password = properties.AfterProperties["Passwort"].ToString();

                // add user with all required changes
                DtoStudent NewStudent = connector.AddUser(student);


                // The item is filled from NewStudent, the object AddUser returned, not from the
                // submitted values, so the username and school year the connector settled on are
                // the ones stored.
                properties.AfterProperties[connector.GetSharePointField("Username")] = NewStudent.Username;
                properties.AfterProperties[connector.GetSharePointField("SchoolYear")] = NewStudent.SchoolYear;
                // The clear password has already gone to AddUser, so the column keeps only the
                // "***" placeholder, which ItemUpdating treats as unchanged.
                properties.AfterProperties["Passwort"] = "***";

                // The cache removal runs on a background task with a new CommonServiceClient. It
                // is not awaited, so the add does not wait for it, and exceptions thrown inside it
                // never reach the catch below.
                Task.Run(() => {
                    var CommonService = new CommonServiceClient();
                    CommonService.RemoveCache("obvoTixStudentsCacheKey");
                });
            

                Notification.AddStatusBarNotification(properties, "Der Schüler " + NewStudent.Firstname + " " + NewStudent.Lastname + " (" + NewStudent.Username + ") wurde erfolgreich angelegt. Die Erstellung von MySite und Dateisystem wurden der Warteschlange hinzugefügt...", Notification.DisplayMessageType.Success);
            }
            catch (Exception ex)
            {
                // CancelNoError cancels the add without SharePoint's error page, so this
                // notification carries the exception text to the user.
                Notification.AddStatusBarNotification(properties, "Der Schüler konnte nicht hinzugefügt werden: " + ex.Message, Notification.DisplayMessageType.Error);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }
        }

        /// <summary>
        /// Update user
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            try
            {
                base.ItemUpdating(properties);
                ServiceConnector connector = new ServiceConnector();
                DtoStudent student = SharePoint.ConvertToMLObject<DtoStudent>(properties.Web, properties.AfterProperties);

                if (student == null) throw new Exception("Element konnte nicht zu einem Schüler konvertiert werden!");

                // current schoolyear
                student.SchoolYear = connector.GetSetting("SchoolYear");

                // A password change is taken only for real input. Null, empty, the "***"
                // placeholder written on add and the "**wird nicht angezeigt**" text all count as
                // unchanged.
                if (properties.AfterProperties["Passwort"] != null && !string.IsNullOrEmpty(properties.AfterProperties["Passwort"].ToString()) && properties.AfterProperties["Passwort"].ToString() != "***" && properties.AfterProperties["Passwort"].ToString() != "**wird nicht angezeigt**")
                {
                    student.Password = properties.AfterProperties["Passwort"].ToString();
                    properties.AfterProperties["Passwort"] = "***"; // write the hidden field value so the fields aren't desyncexception

                    // The minimum length comes from the PasswordLength setting. With a setting of
                    // "8", a 6-character entry throws here and the outer catch cancels the whole
                    // update; a non-numeric setting also throws from Convert.ToInt32.
                    if (String.IsNullOrEmpty(student.Password) || student.Password.Length < Convert.ToInt32(connector.GetSetting("PasswordLength"))) throw new Exception("Das Passwort muss mindestens " + connector.GetSetting("PasswordLength") + " Zeichen lang sein!");
                }


                try
                {
                    // The username is read from the saved ListItem, not from AfterProperties, so
                    // the account is matched by its stored name. A null value makes ToString
                    // throw.
                    student.Username = properties.ListItem[connector.GetSharePointField("Username")].ToString();
                }
                catch // swallow exception if object is an orphan
                {
                    // This catch only warns: the update is not cancelled and goes on to the check
                    // below.
                    Notification.AddStatusBarNotification(properties, "Der Schüler konnte nicht aktualisiert werden, da kein Benutzername zugeordnet war. Bitte denken Sie darüber nach das verwaiste Objekt aus SharePoint zu löschen.", Notification.DisplayMessageType.Warn);
                }

                // UpdateUser runs only when the student carries a non-empty username; otherwise
                // the item is saved without touching any account.
                if (!string.IsNullOrEmpty(student.Username))
                {
                    connector.UpdateUser(student);

                    
                    // save current schoolyear
                    properties.AfterProperties[connector.GetSharePointField("SchoolYear")] = connector.GetSetting("SchoolYear");

                    Notification.AddStatusBarNotification(properties, "Der Schüler " + student.Firstname + " " + student.Lastname + " wurde erfolgreich aktualisiert.", Notification.DisplayMessageType.Success);
                }
            }
            catch (Exception ex)
            {
                Notification.AddStatusBarNotification(properties, "Der Schüler konnte nicht aktualisiert werden: " + ex.Message, Notification.DisplayMessageType.Error);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }
        }

        /// <summary>
        ///Validates Event Receiver registered with list to attach before deleting a list item.
        /// </summary>
        /// <param name="properties">The DeletingEventProperties </param>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            try
            {
                base.ItemDeleting(properties);

                // An item without a Benutzername value returns with its status unchanged, so
                // SharePoint deletes it without touching any account.
                if(properties.ListItem["Benutzername"] == null) return;

                string Username = properties.ListItem["Benutzername"].ToString();
                if (!string.IsNullOrEmpty(Username))
                {
                    // The directory lookup and the item rewrite run elevated. A return inside the
                    // delegate leaves only the delegate, not ItemDeleting.
                    SPSecurity.RunWithElevatedPrivileges(delegate {
                            // search for object in ad
                            PrincipalContext context = new PrincipalContext(ContextType.Domain);
                            UserPrincipal user;
                            try
                            {
                                // If the account is missing or the lookup fails, the catch only
                                // warns and the delete goes on, removing the orphaned item.
                                user = UserPrincipal.FindByIdentity(context, Username);
                                if (user == null) throw new Exception("Schüler nicht vorhanden!");
                            }
                            catch (Exception ex)
                            {
                                Notification.AddStatusBarNotification(properties, ex.Message + " Der Schüler wurde aus der Schulkonsole gelöscht, da das Objekt verwaist war.", Notification.DisplayMessageType.Warn);
                                return;
                            }

                            // UserPrincipal.Enabled is a nullable bool, so only an explicitly
                            // enabled account takes this branch; false or null goes to the purge.
                            if (user.Enabled == true)
                            {
                                // if the student is active - disable it
                                user.Enabled = false;
                                user.Save();


                                // The site is opened by ID inside the elevated delegate, so the
                                // item is reloaded and saved with elevated rights.
                                using (SPSite site = new SPSite(properties.Site.ID))
                                {  
                                using (SPWeb myweb = site.OpenWeb())
                                {
                                     SPList list = myweb.Lists[properties.ListId];
                                SPListItem item = list.Items.GetItemById(properties.ListItemId);
                                // Each field not inherited from the base type is given its own
                                // current value, so Update writes those values back unchanged
                                // along with the new flag.
                                foreach (SPField field in item.Fields)
                                {
                                    if (!field.FromBaseType)
                                    {
                                        item[field.InternalName] = item[field.InternalName];
                                    }
                                }
                                // Event firing is off around Update so saving the item does not
                                // re-enter this receiver's ItemUpdating, which would call
                                // UpdateUser again.
                                this.EventFiringEnabled = false;
                                item[Enums.FieldNames.IsDeactivated] = true;
                                item[Enums.FieldNames.eMail] = item[Enums.FieldNames.eMail];
                                // CancelNoError cancels the delete. A first delete of an active
                                // student leaves the item flagged IsDeactivated and the account
                                // disabled; a second delete reaches the purge branch.
                                properties.Status = SPEventReceiverStatus.CancelNoError;
                                 item.Update();
                                this.EventFiringEnabled = true;
                                }
                                }
                                       properties.Status = SPEventReceiverStatus.CancelNoError;
                                Notification.AddStatusBarNotification(properties, "Der Schüler wurde deaktiviert und in den Papierkorb verschoben.", Notification.DisplayMessageType.Success);
                            }
                            else
                            {
                                // if already deactivated - purge it
                                ServiceConnector connector = new ServiceConnector();
                                // The status is left unchanged here, so after DeleteUser
                                // SharePoint deletes the item as well.
                                connector.DeleteUser<DtoStudent>(Username);

                                Notification.AddStatusBarNotification(properties, "Der Schüler wurde erfolgreich aus allen Systemen gelöscht.", Notification.DisplayMessageType.Success);
                            }
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the elevated delegate, such as a failing Save or DeleteUser,
                // arrive here and cancel the delete.
                Notification.AddStatusBarNotification(properties, "Der Schüler konnte nicht gelöscht werden: " + ex.Message, Notification.DisplayMessageType.Error);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }
        }

        /// <summary>
        /// The after-event overrides only call the base implementation.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            base.ItemAdded(properties);
        }

        public override void ItemUpdated(SPItemEventProperties properties)
        {
            base.ItemUpdated(properties);
        }

        public override void ItemDeleted(SPItemEventProperties properties)
        {
            base.ItemDeleted(properties);
        }
    }
}
