/*
 * Handles list events for schools. Adding strips special characters from the Kuerzel; deleting
 * removes the school through ServiceConnector by its stored Kuerzel. Updating keeps teacher group
 * membership in step: every teacher stored on the item loses the group "G_Lehrer_" plus the
 * upper-cased Kuerzel, then every teacher in the incoming values gains it. Any failure posts a
 * status-bar error and sets CancelWithError, which stops the list change.
 */
using Microsoft.SharePoint;
using System;
using System.Security.Permissions;
using obvoTix.Shared.Communication;
using obvoTix.Shared.Enums;
using obvoTix.Shared.Models;
using obvoTix.School.Controls.ControlHelper;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.SharePoint.Administration.Claims;
using obvoTix.School.Event.Communication;

namespace obvoTix.School.Event.Events.Schools
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class Schools : SPItemEventReceiver
    {
        /// <summary>
        /// An item is being added.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            try
            {
                if (properties.AfterProperties["Kuerzel"] != null) properties.AfterProperties["Kuerzel"] = DirectoryService.RemoveSpecialCharacters(properties.AfterProperties["Kuerzel"].ToString());
                // The message uses the Kuerzel after cleaning, which is the value that gets
                // stored.
                Notification.AddStatusBarNotification(properties, "Die Schule " + properties.AfterProperties["Kuerzel"].ToString() + " wurde erfolgreich angelegt. Die Strukturen werden später von der Job Queue angelegt...", Notification.DisplayMessageType.INFO);

                base.ItemAdding(properties);
            }
            catch (Exception ex)
            {
                Notification.AddStatusBarNotification(properties, "Die Schule " + properties.AfterProperties["Kuerzel"].ToString() + " konnte nicht hinzugefügt werden: " + ex.Message, Notification.DisplayMessageType.ERROR);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;
            }
        } //EventReceiverMethod: ItemAdding


        public override void ItemUpdating(SPItemEventProperties properties)
        {
            try
            {
                // Local claim provider manager, used to turn encoded claim login names into plain
                // account names.
                SPClaimProviderManager pMgr = SPClaimProviderManager.Local;
                ServiceConnector serviceConnector = new ServiceConnector();

                // Built from the stored Kuerzel, so Kuerzel "abc" gives "G_Lehrer_ABC"; a Kuerzel
                // changed in the same update does not rename the group.
                string groupName = "G_Lehrer_" + properties.ListItem["Kuerzel"].ToString().ToUpper();

                try
                {
                    // Removal from the stored (old) teachers runs before adding the new ones, so a
                    // teacher in both lists is removed and then added again and keeps the group,
                    // while a teacher dropped from the field ends without it.
                    if (properties.ListItem["Lehrer"] != null)
                    {                        
                        foreach (SPFieldUserValue userValue in new SPFieldUserValueCollection(properties.Web, properties.ListItem["Lehrer"].ToString()))
                        {
                            string loginName = string.Empty;
                            
                            // When the value does not resolve to a user in this web, the lookup
                            // text is decoded as the claim; a value with no lookup text is
                            // skipped.
                            if (userValue.User == null)
                            {
                                if (userValue.LookupValue == null) continue;   

                                loginName = pMgr.DecodeClaim(userValue.LookupValue).Value;
                                loginName = Regex.Replace(loginName, @".*\\(.*)", "$1");
                            }
                            else
                            {
                                loginName = pMgr.DecodeClaim(userValue.User.LoginName).Value;
                                loginName = Regex.Replace(loginName, @".*\\(.*)", "$1");
                            }


                            DtoTeacher dtoTeacher = serviceConnector.GetUser<DtoTeacher>(loginName);

                            // UpdateUser is called only when the group is actually present, which
                            // avoids a write for teachers who never had it.
                            if (dtoTeacher.SecurityGroups.Contains(groupName))
                            {
                                dtoTeacher.SecurityGroups.Remove(groupName);
                                serviceConnector.UpdateUser(dtoTeacher);
                            }
                        }
                    }

                    if (properties.AfterProperties["Lehrer"] != null)
                    {
                        // The incoming teacher values are decoded in the same way as the stored
                        // ones above.
                        foreach (SPFieldUserValue userValue in new SPFieldUserValueCollection(properties.Web, properties.AfterProperties["Lehrer"].ToString()))
                        {
                            string loginName = string.Empty;

                            if (userValue.User == null)
                            {
                                if (userValue.LookupValue == null) continue;
                                
                                loginName = pMgr.DecodeClaim(userValue.LookupValue).Value;
                                loginName = Regex.Replace(loginName, @".*\\(.*)", "$1");
                            }
                            else
                            {
                                loginName = pMgr.DecodeClaim(userValue.User.LoginName).Value;
                                loginName = Regex.Replace(loginName, @".*\\(.*)", "$1");
                            }

                            DtoTeacher dtoTeacher = serviceConnector.GetUser<DtoTeacher>(loginName);

                            // Adding is guarded by Contains, so the group appears at most once per
                            // teacher.
                            if (!dtoTeacher.SecurityGroups.Contains(groupName))
                            {
                                dtoTeacher.SecurityGroups.Add(groupName);
                                serviceConnector.UpdateUser(dtoTeacher);
                            }

                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }

                // Only reached after every teacher update succeeded; an exception from any of them
                // skips straight to the outer catch.
                Notification.AddStatusBarNotification(properties, "Die Schule " + properties.ListItem["Kuerzel"].ToString() + " wurde erfolgreich aktualisiert.", Notification.DisplayMessageType.INFO);
                base.ItemUpdating(properties);
            }
            catch (Exception ex)
            {
                Notification.AddStatusBarNotification(properties, "Die Schule " + properties.ListItem["Kuerzel"].ToString() + " konnte nicht aktualisiert werden: " + ex.Message, Notification.DisplayMessageType.ERROR);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;
            }
        } //EventReceiverMethod: ItemUpdating

        public override void ItemDeleting(SPItemEventProperties properties)
        {
            try
            {
                ServiceConnector serviceConnector = new ServiceConnector();
                // The school is identified only by its stored Kuerzel.
                serviceConnector.DeleteSchool(properties.ListItem["Kuerzel"].ToString());

                Notification.AddStatusBarNotification(properties, "Die Schule " + properties.ListItem["Kuerzel"].ToString() + " wurde erfolgreich gelöscht!", Notification.DisplayMessageType.INFO);
                base.ItemDeleting(properties);
            }
            catch (Exception ex)
            {
                // Cancelling here keeps the list item when DeleteSchool fails.
                Notification.AddStatusBarNotification(properties, "Die Schule " + properties.ListItem["Kuerzel"].ToString() + " konnte nicht gelöscht werden: " + ex.Message, Notification.DisplayMessageType.ERROR);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;
            }
        } //EventReceiverMethod: ItemDeleting

    }
}
