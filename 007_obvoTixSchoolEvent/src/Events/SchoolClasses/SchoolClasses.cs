/*
 * Handles list events for school classes: on add it cleans the title, prefixes it with the school
 * type's Kuerzel and fills missing firewall categories from the first settings item. On update and
 * delete it reads the stored title, takes the part after the first underscore as the class name
 * and, together with the school type's lookup text, calls ServiceConnector to update or delete the
 * class. Every before-event shows a status-bar message and sets CancelWithError on failure, so a
 * failed service call blocks the list change. The after-events only call the base class.
 */
using System;
using Microsoft.SharePoint;
using System.Security.Permissions;
using obvoTix.Shared.Communication;
using obvoTix.Shared.Enums;
using obvoTix.Shared.Models;
using obvoTix.School.Controls.ControlHelper;
using obvoTix.School.Event.Helper;
using obvoTix.School.Event.Enums;
using obvoTix.School.Event.Communication;

namespace obvoTix.School.Event.Events.SchoolClasses
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class SchoolClasses : SPItemEventReceiver
    {
        /// <summary>
        /// An item is being added.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            try
            {
                DirectoryService directoryService = new DirectoryService();
                // The lookup value is converted with Convert.ToInt32, so a null lookup becomes id
                // 0 and non-numeric text throws FormatException, which the catch turns into a
                // cancelled add.
                SPListItem schoolTypeItem = directoryService.getSchoolTypeByID(Convert.ToInt32(properties.AfterProperties[FieldNames.SchoolTypeLookup]));

                if (schoolTypeItem != null)
                {
                    // The cleaned title is then prefixed: a school type Kuerzel of "gs" and a
                    // cleaned title of "3a" give "GS_3a". Update and delete depend on this
                    // underscore layout.
                    if (properties.AfterProperties["Title"] != null) properties.AfterProperties["Title"] = DirectoryService.RemoveSpecialCharacters(properties.AfterProperties["Title"].ToString());
                    properties.AfterProperties["Title"] = schoolTypeItem["Kuerzel"].ToString().ToUpper() + "_" + properties.AfterProperties["Title"].ToString();

                    // Only a field that is present but empty is filled in; when the field is
                    // absent (null) it stays absent.
                    if (properties.AfterProperties[FieldNames.FirewallCategories] != null)
                    {
                        string firewallCategories = properties.AfterProperties[FieldNames.FirewallCategories].ToString();

                        if (string.IsNullOrEmpty(firewallCategories))
                        {
                            // The defaults come from item id 1 of the "Basiseinstellungen" list,
                            // read from the current web.
                            SPListItem firewallItem = properties.Web.Lists["Basiseinstellungen"].Items.GetItemById(1);
                            properties.AfterProperties[FieldNames.FirewallCategories] = firewallItem[FieldNames.FirewallCategories].ToString(); 
                        }
                    }
                }
                else
                {
                    // A missing school type aborts the add; the catch shows this message and
                    // cancels the item.
                    throw new Exception("Die übergeordnete Schule der Klasse " + properties.AfterProperties["Title"].ToString() + " konnte nicht gefunden werden.");
                }

                // The success message is posted before base.ItemAdding, while the item is still in
                // its adding event.
                Notification.AddStatusBarNotification(properties, "Die Klasse " + properties.AfterProperties["Title"].ToString() + " wurde erfolgreich angelegt. Die Strukturen werden später von der Job Queue angelegt...", Notification.DisplayMessageType.INFO);
                base.ItemAdding(properties);
            }
            catch (Exception ex)
            {
                Notification.AddStatusBarNotification(properties, "Die Klasse " + properties.AfterProperties["Title"].ToString() + " konnte nicht hinzugefügt werden: " + ex.Message, Notification.DisplayMessageType.ERROR);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;
            }
        } //EventReceiverMethod: ItemAdding


        public override void ItemUpdating(SPItemEventProperties properties)
        {
            try
            {
                ServiceConnector serviceConnector = new ServiceConnector();

                // A missing or empty FirewallPriorities value is replaced with "200" before
                // anything else, so the stored item always gets a value.
                if ((properties.AfterProperties[FieldNames.FirewallPriorities] == null)
                    || (properties.AfterProperties[FieldNames.FirewallPriorities].ToString() == String.Empty))
                {
                    properties.AfterProperties[FieldNames.FirewallPriorities] = (200).ToString();
                }

                // Uses the stored title, not the incoming one: "GS_3a" splits to ["GS", "3a"] and
                // "3a" is the class name. For "GS_3a_b" only "3a" is used, and a title without an
                // underscore throws IndexOutOfRangeException, cancelling the update.
                string[] Values = properties.ListItem.Title.Split('_');
                // The stored lookup field holds text like "1;#Name"; SPFieldLookupValue parses it
                // and LookupValue yields the display part.
                DtoSchoolClass dtoSchoolClass = serviceConnector.GetSchoolClass(Values[1], 
                    (new SPFieldLookupValue(properties.ListItem[FieldNames.SchoolTypeLookup].ToString())).LookupValue);
                DtoSchoolClass dtoSchoolClassOld = dtoSchoolClass;

                string firewallProfiles = string.Empty;
                string firewallProfileNames = string.Empty;

                if (properties.AfterProperties[FieldNames.FirewallCategories] != null)
                {
                    firewallProfiles = properties.AfterProperties[FieldNames.FirewallCategories].ToString();

                    SPFieldLookupValueCollection profileCollection = new SPFieldLookupValueCollection(firewallProfiles);
                    if ((profileCollection != null) && (profileCollection.Count > 0))
                    {
                        foreach (SPFieldLookupValue profileName in profileCollection)
                        {
                            firewallProfileNames = firewallProfileNames + profileName.LookupValue +",";
                        }
                    }
                }

                // FirewallDescription receives the raw lookup text from the form, ids and
                // separators included, and is left unchanged when the field is absent.
                if (properties.AfterProperties[FieldNames.FirewallCategories] != null)
                    dtoSchoolClass.FirewallDescription = firewallProfiles;
                // A missing InternetAccessLock value converts to false, so the class is reported
                // as not locked.
                dtoSchoolClass.IsInternetLocked = Convert.ToBoolean(properties.AfterProperties[FieldNames.InternetAccessLock]);
                if (properties.AfterProperties[FieldNames.RechteLaufwerk] != null)
                    dtoSchoolClass.FileshareSecurity = properties.AfterProperties[FieldNames.RechteLaufwerk].ToString();

                // The class is written back under the same name and the School value that came
                // from GetSchoolClass.
                serviceConnector.UpdateSchoolClass(Values[1], dtoSchoolClass.School, dtoSchoolClass);

                Notification.AddStatusBarNotification(properties, "Die Klasse " + properties.ListItem.Title.ToString() + " wurde erfolgreich aktualisiert.", Notification.DisplayMessageType.INFO);
                base.ItemUpdating(properties);
            }
            catch (Exception ex)
            {
                // Setting CancelWithError in this before-event keeps the list item from being
                // updated when the service call fails.
                Notification.AddStatusBarNotification(properties, "Die Klasse " + properties.ListItem.Title.ToString() + " konnte nicht aktualisiert werden: " + ex.Message, Notification.DisplayMessageType.ERROR);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;
            }
        } //EventReceiverMethod: ItemUpdating

        public override void ItemDeleting(SPItemEventProperties properties)
        {
            try
            {
                ServiceConnector serviceConnector = new ServiceConnector();

                // Uses the same title split as ItemUpdating, so the name after the first
                // underscore plus the school type's lookup text identify the class to delete.
                string[] Values = properties.ListItem.Title.Split('_');
                serviceConnector.DeleteSchoolClass(Values[1],
                    (new SPFieldLookupValue(properties.ListItem[FieldNames.SchoolTypeLookup].ToString())).LookupValue);

                Notification.AddStatusBarNotification(properties, "Die Klasse " + properties.ListItem.Title.ToString() + " wurde erfolgreich gelöscht!", Notification.DisplayMessageType.INFO);
                base.ItemDeleting(properties);
            }
            catch (Exception ex)
            {
                // A failure cancels the deletion, so the list item stays when the service could
                // not delete the class.
                Notification.AddStatusBarNotification(properties, "Die Klasse " + properties.ListItem.Title.ToString() + " konnte nicht gelöscht werden: " + ex.Message, Notification.DisplayMessageType.ERROR);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;
            }
        } //EventReceiverMethod: ItemDeleting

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
