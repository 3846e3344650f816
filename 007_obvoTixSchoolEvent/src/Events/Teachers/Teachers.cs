/*
 * Keeps teacher list items in SharePoint in step with user accounts handled by ServiceConnector.
 * Add and update build a DtoTeacher from the submitted field values and pass it to the connector.
 * The add writes the returned username and a masked password back into AfterProperties, and the
 * update masks a changed password. Unlike the student receiver, no school year is set and the base
 * handler is called last. Deletion has two stages and uses only the connector: an enabled teacher
 * is disabled, the item is flagged and the delete is cancelled, while a teacher who is already
 * disabled is deleted. An exception that reaches an outer catch becomes a status-bar error and
 * cancels the operation.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using obvoTix.School.Event.Helper;
using obvoTix.Shared.Communication;
using obvoTix.Shared.Models;
using obvoTix.ServiceReferences.CommonService;
using System;
using System.DirectoryServices.AccountManagement;
using System.Threading.Tasks;
using Notification = obvoTix.School.Controls.ControlHelper.Notification;

namespace obvoTix.School.Event.Events.Teachers
{
    /// <summary>
    /// Teacher event receiver
    /// </summary>
    public class Teachers : SPItemEventReceiver
    {
        /// <summary>
        /// Adding teacher
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            // An exception anywhere below cancels the add in the catch; base.ItemAdding at the end
            // runs only when every step succeeded.
            try
            {
                ServiceConnector connector = new ServiceConnector();
                DtoTeacher teacher = SharePoint.ConvertToMLObject<DtoTeacher>(properties.Web, properties.AfterProperties);

                if (teacher == null) throw new Exception("Element konnte nicht zu einem Lehrer konvertiert werden!");

                // As for students, only an empty-string Benutzername triggers a name generated
                // from first and last name; a null field is left alone.
                if (properties.AfterProperties["Benutzername"] != null && properties.AfterProperties["Benutzername"].ToString() == string.Empty)
                {
                    teacher.Username = connector.GetUsername<DtoTeacher>(teacher.Firstname, teacher.Lastname);
                    properties.AfterProperties["Benutzername"] = teacher.Username;
                }

                if (properties.AfterProperties["Passwort"] != null) teacher.Password = properties.AfterProperties["Passwort"].ToString();

                // The stored username comes from NewTeacher, the connector's result, not from the
                // submitted value.
                DtoTeacher NewTeacher = connector.AddUser(teacher);

                properties.AfterProperties[connector.GetSharePointField("Username")] = NewTeacher.Username;
                // Only AddUser sees the clear password; the item keeps "***", which ItemUpdating
                // treats as unchanged.
                properties.AfterProperties["Passwort"] = "***";

                // The cache removal on a new client is not awaited, and its exceptions do not
                // reach the catch.
                Task.Run(() =>
                {
                    var CommonService = new CommonServiceClient();
                    CommonService.RemoveCache("obvoTixTeacherCacheKey");
                });

                Notification.AddStatusBarNotification(properties, "Der Lehrer " + NewTeacher.Firstname + " " + NewTeacher.Lastname + " (" + NewTeacher.Username + ") wurde erfolgreich angelegt. Die Erstellung von MySite und Dateisystem wurden der Warteschlange hinzugefügt...", Notification.DisplayMessageType.Success);

                base.ItemAdding(properties);
            }
            catch (Exception ex)
            {
                Notification.AddStatusBarNotification(properties, "Der Lehrer konnte nicht hinzugefügt werden: " + ex.Message, Notification.DisplayMessageType.Error);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }
        }

        /// <summary>
        /// Updating teacher info
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            try
            {
                ServiceConnector connector = new ServiceConnector();
                DtoTeacher teacher = SharePoint.ConvertToMLObject<DtoTeacher>(properties.Web, properties.AfterProperties);

                if (teacher == null) throw new Exception("Element konnte nicht zu einem Lehrer konvertiert werden!");

                // Null, empty, "***" and "**wird nicht angezeigt**" mean no password change; any
                // other value is taken as a new password and masked in the item.
                if (properties.AfterProperties["Passwort"] != null && !string.IsNullOrEmpty(properties.AfterProperties["Passwort"].ToString()) && properties.AfterProperties["Passwort"].ToString() != "***" && properties.AfterProperties["Passwort"].ToString() != "**wird nicht angezeigt**")
                {
                    teacher.Password = properties.AfterProperties["Passwort"].ToString();
                    properties.AfterProperties["Passwort"] = "***"; // write the hidden field value so the fields aren't desyncexception

                    // With a PasswordLength setting of "10", a 9-character password throws here
                    // and the outer catch cancels the whole update.
                    if (String.IsNullOrEmpty(teacher.Password) || teacher.Password.Length < Convert.ToInt32(connector.GetSetting("PasswordLength"))) throw new Exception("Das Passwort muss mindestens " + connector.GetSetting("PasswordLength") + " Zeichen lang sein!");
                }

                try
                {
                    // The username comes from the saved item, so the account is matched by its
                    // stored name; a null value throws from ToString and is caught below.
                    teacher.Username = properties.ListItem[connector.GetSharePointField("Username")].ToString();
                }
                catch // swallow exception if object is an orphan
                {
                    // Only a warning: the update still proceeds, and UpdateUser is skipped below
                    // when no username is known.
                    Notification.AddStatusBarNotification(properties, "Der Lehrer konnte nicht aktualisiert werden, da kein Benutzername zugeordnet war. Bitte denken Sie darüber nach das verwaiste Objekt aus SharePoint zu löschen.", Notification.DisplayMessageType.Warn);
                }

                if (!string.IsNullOrEmpty(teacher.Username))
                {
                    connector.UpdateUser(teacher);

                    Notification.AddStatusBarNotification(properties, "Der Lehrer " + teacher.Firstname + " " + teacher.Lastname + " wurde erfolgreich aktualisiert.", Notification.DisplayMessageType.Success);
                }

                base.ItemUpdating(properties);
            }
            catch (Exception ex)
            {
                Notification.AddStatusBarNotification(properties, "Der Lehrer konnte nicht aktualisiert werden: " + ex.Message, Notification.DisplayMessageType.Error);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }
        }

        /// <summary>
        /// Deleting teacher
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            try
            {
                base.ItemDeleting(properties);
                DtoTeacher teacher = new DtoTeacher();
                ServiceConnector connector = new ServiceConnector();
                string Username = string.Empty;

                // The username read and GetUser share this try, but only a NullReferenceException
                // is handled here.
                try
                {
                    Username = properties.ListItem[connector.GetSharePointField("Username")].ToString();
                    teacher = connector.GetUser<DtoTeacher>(Username);
                }
                catch (NullReferenceException)
                {
                    // Only an item without a username is cleaned up in SharePoint alone. A failed
                    // service call goes to the outer catch, which cancels the delete, so the
                    // account is not left behind.
                    Notification.AddStatusBarNotification(properties, "Der Lehrer konnte nur innerhalb von SharePoint bereinigt werden. Ein Benutzername für das Löschen aus Active Directory und Dateisystem war nicht vorhanden.", Notification.DisplayMessageType.Warn);
                    return;
                }

                // An empty stored username skips both branches, and the delete goes through.
                if (!string.IsNullOrEmpty(Username))
                {
                    // Only Enabled == true takes this branch; any other value leads to the purge.
                    if (teacher.Enabled == true)
                    {
                        // if the teacher is active - disable it
                        teacher.Enabled = false;
                        // The account is disabled through the connector, not the directory, and
                        // without elevated privileges.
                        connector.UpdateUser(teacher);


                        // The item is reloaded from a site and web opened by ID and saved there.
                        using (SPSite site = new SPSite(properties.Site.ID))
                        {
                            using (SPWeb myweb = site.OpenWeb())
                            {
                                SPList list = myweb.Lists[properties.ListId];
                                SPListItem item = list.Items.GetItemById(properties.ListItemId);

                                // Each field not inherited from the base type gets its own current
                                // value, so Update writes those values back unchanged with the new
                                // flag.
                                foreach (SPField field in item.Fields)
                                {
                                    if (!field.FromBaseType)
                                    {
                                        item[field.InternalName] = item[field.InternalName];
                                    }
                                }
                                // Event firing is off during Update so saving does not re-enter
                                // ItemUpdating, which would call UpdateUser for this teacher
                                // again.
                                this.EventFiringEnabled = false;

                                item[Enums.FieldNames.IsDeactivated] = true;
                                item[Enums.FieldNames.eMail] = item[Enums.FieldNames.eMail];


                                // CancelNoError keeps the item. A first delete leaves it flagged
                                // IsDeactivated with the account disabled; deleting it again
                                // reaches DeleteUser.
                                properties.Status = SPEventReceiverStatus.CancelNoError;
                                item.Update();
                                this.EventFiringEnabled = true;
                            }
                        }

                        properties.Status = SPEventReceiverStatus.CancelNoError;
                        Notification.AddStatusBarNotification(properties, "Der Lehrer wurde deaktiviert und in den Papierkorb verschoben.", Notification.DisplayMessageType.Success);
                    }
                    else
                    {
                        // The status stays unchanged, so after DeleteUser SharePoint removes the
                        // item too.
                        connector.DeleteUser<DtoTeacher>(Username);

                        Notification.AddStatusBarNotification(properties, "Der Lehrer wurde erfolgreich aus allen Systemen gelöscht.", Notification.DisplayMessageType.Success);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from GetUser, UpdateUser, the item save or DeleteUser cancel the delete
                // here.
                Notification.AddStatusBarNotification(properties, "Der Lehrer konnte nicht gelöscht werden: " + ex.Message, Notification.DisplayMessageType.Error);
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
