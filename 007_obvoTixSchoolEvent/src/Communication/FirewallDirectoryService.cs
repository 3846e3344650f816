/*
 * Turns SharePoint list item events into calls on the firewall directory web service client held
 * by WebServicesConfiguration, creating or removing whitelists and blacklists. Each call first
 * builds a group title from the class, project or global setting the service was built for, and
 * for creates it also gathers the URLs to send. For whitelists outside the global whitelist list
 * it also switches whitelist-only mode, using a prefix read from the "Basiseinstellungen" list.
 * GetTitle, GetUrlsFromList, GetClass and GetProject all branch on the event type, because during
 * adding and updating the lookup comes from AfterProperties and otherwise from the stored item.
 * Close closes the shared client.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Microsoft.SharePoint;
using obvoTix.Shared.Classes;
using obvoTix.School.Event.Helper;
using obvoTix.School.Event.Enums;
using obvoTix.School.Event.Configuration;

namespace obvoTix.School.Event.Communication
{
    /// <summary>
    /// Each instance is bound to one FirewallObjectType at construction, and that value alone
    /// decides how titles and sibling URLs are resolved.
    /// </summary>
    internal class FirewallDirectoryService
    {
        /// <summary>
        /// Shared by all instances and used only to read the event's list id, which is then
        /// compared with the upper-cased id string of the global whitelist or blacklist.
        /// </summary>
        private static SPValueHelper spValueHelper = new SPValueHelper();
        private StatusReport statusReport;
        /// <summary>
        /// Class, Project and Global are the only handled values; any other makes GetUrlsFromList
        /// and GetTitle throw NotImplementedException.
        /// </summary>
        private FirewallObjectType firewallObject;
        public FirewallDirectoryService(FirewallObjectType FirewallObject)
        {
            statusReport = new StatusReport();
            firewallObject = FirewallObject;
        }

        /// <summary>
        /// URLs are gathered before the title is resolved, and the list id comparison decides
        /// between a class or project list and the global whitelist list.
        /// </summary>
        internal StatusReport CreateWhitelist(SPItemEventProperties properties)
        {
            var urlsToAdd = GetUrlsFromList(properties);
            var Title = GetTitle(properties);
            //Whitelist verkürztest Freigabemodell
            if (spValueHelper.GetListId(properties) != ListItemId.GetListByUrl(properties.Web, FieldNames.GlobalWhitelist).ToString().ToUpper()) // Nur für Klassen und Projekte freigeben
            {
                // The mode is switched before the whitelist is created and under the prefixed
                // name, while the create call uses the bare title; a missing WhitelistOnly value
                // becomes false through Convert.ToBoolean(null), which disables the mode.
                SwitchWhitelistOnlyMode(getFirewallPrefix(properties) + Title, Convert.ToBoolean(properties.AfterProperties["WhitelistOnly"]));
            }
            // With a Global service and the global whitelist list, "GlobalSchool" becomes
            // "GlobalSchoolWhitelist", so global whitelists and blacklists get distinct names.
            if(spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.GlobalWhitelist).ToString().ToUpper())
                Title = Title + "Whitelist";

            return WebServicesConfiguration.FirewallDirectoryServiceClient.CreateWhitelist(Title, urlsToAdd);
        }

        /// <summary>
        /// Unlike whitelists, blacklists never touch whitelist-only mode; only the title suffix
        /// depends on whether the event comes from the global blacklist list.
        /// </summary>
        internal StatusReport CreateBlacklist(SPItemEventProperties properties)
        {
            var urlsToAdd = GetUrlsFromList(properties); var Title = GetTitle(properties);
            if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.GlobalBlacklist).ToString().ToUpper()) //// Filtering des Blacklisttitels nur für globale Blacklist
                Title = Title + "Blacklist";

            return WebServicesConfiguration.FirewallDirectoryServiceClient.CreateBlacklist(Title, urlsToAdd);
        }

        /// <summary>
        /// Sends only the title, not URLs, but still reads WhitelistOnly from AfterProperties, so
        /// when that field is absent the removal also disables whitelist-only mode for the prefixed
        /// group.
        /// </summary>
        internal StatusReport RemoveWhitelist(SPItemEventProperties properties)
        {
            var Title = GetTitle(properties);
            //Whitelist verkürztest Freigabemodell
            if (spValueHelper.GetListId(properties) != ListItemId.GetListByUrl(properties.Web, FieldNames.GlobalWhitelist).ToString().ToUpper()) // Nur für Klassen und Projekte freigeben
            {
                SwitchWhitelistOnlyMode(getFirewallPrefix(properties) + Title, Convert.ToBoolean(properties.AfterProperties["WhitelistOnly"]));
            }

            if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.GlobalWhitelist).ToString().ToUpper())
                Title = Title + "Whitelist";

            return WebServicesConfiguration.FirewallDirectoryServiceClient.RemoveWhitelist(Title);
        }

        /// <summary>
        /// Same title rules as CreateBlacklist, and no URLs are gathered for removal.
        /// </summary>
        internal StatusReport RemoveBlacklist(SPItemEventProperties properties)
        {
            var Title = GetTitle(properties);
            if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.GlobalBlacklist).ToString().ToUpper())
                Title = Title + "Blacklist";
            return WebServicesConfiguration.FirewallDirectoryServiceClient.RemoveBlacklist(Title);
        }

        /// <summary>
        /// Expects the full group name including the firewall prefix; the bool only picks between
        /// the client's enable and disable calls.
        /// </summary>
        internal void SwitchWhitelistOnlyMode(string groupTitle, bool activated)
        {
            if(activated)
            {
                WebServicesConfiguration.FirewallDirectoryServiceClient.EnableWhitelistOnlyMode(groupTitle);
            }
            else
            {
                WebServicesConfiguration.FirewallDirectoryServiceClient.DisableWhitelistOnlyMode(groupTitle);
            }
        }

        /// <summary>
        /// Collects one URL per line from the event's new description, then adds the stored
        /// descriptions of every other item in the same list that points to the same class or
        /// project. For example, a new description "a\r\nb" and a sibling "b\nc" give a, b and c
        /// once each after Distinct.
        /// </summary>
        private string[] GetUrlsFromList(SPItemEventProperties properties)
        {
            var list = properties.List;
            var eventArgs = properties.AfterProperties;
            var urlsToAdd = new List<string>();
            // Nur hinzufügen, wenn nicht SPEventReceiverType.ItemDeleting
            if (properties.EventType != SPEventReceiverType.ItemDeleting)
            {
                var currentUrls = eventArgs[FieldNames.Description].ToString();
                // Each line of the description field counts as one URL; "\r" and "\n" both end a
                // line, and empty lines are skipped.
                urlsToAdd.AddRange(currentUrls.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            SPListItem classOrProject;
            var listItemId = properties.ListItemId;

            // For Global the parent stays null, so the sibling scan below is skipped and only the
            // event's own lines are returned.
            switch (firewallObject)
            {
                case FirewallObjectType.Class:
                    classOrProject = GetClass(properties);
                    break;
                case FirewallObjectType.Project:
                    classOrProject = GetProject(properties);
                    break;
                case FirewallObjectType.Global:
                    classOrProject = null;
                    break;
                default:
                    throw new NotImplementedException("Firewallobjekt wird nicht unterstützt");
            }
            if (classOrProject != null)
            {
                // Urls der weiteren URLs auslesen
                foreach (SPListItem item in properties.List.Items)
                {
                    // The current item is skipped because its stored description is the old value;
                    // its new value was already taken from AfterProperties.
                    if (listItemId != item.ID)
                    {
                        SPFieldLookupValue lookupValue;
                        int lookupId;
                        switch (firewallObject)
                        {
                            case FirewallObjectType.Class:
                                // The stored lookup string is parsed into id and display value for
                                // the comparison below.
                                lookupValue = new SPFieldLookupValue(item[FieldNames.ClassLookup].ToString());
                                if (properties.EventType == SPEventReceiverType.ItemAdding || properties.EventType == SPEventReceiverType.ItemUpdating) //ist Löschens / Update , so kann im classLookup keine AdLookupId, sondern eine CompleteLookupId vorhanden sein
                                {
                                    // During adding and updating the lookup in AfterProperties is
                                    // read as a plain integer id, which is why Convert.ToInt32 is
                                    // used here instead of SPFieldLookupValue.
                                    lookupId = Convert.ToInt32(eventArgs[FieldNames.ClassLookup]);
                                }
                                else
                                {
                                    lookupId = new SPFieldLookupValue(properties.ListItem[FieldNames.ClassLookup].ToString()).LookupId;
                                }
                                // A sibling counts only if both its lookup id matches the event's
                                // lookup id and its lookup text equals the parent item's Title.
                                if (lookupValue.LookupId == lookupId && lookupValue.LookupValue == classOrProject.Title)
                                {
                                    var otherUrls = item[FieldNames.Description].ToString();
                                    urlsToAdd.AddRange(otherUrls.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                                }
                                break;
                            case FirewallObjectType.Project:
                                lookupValue = new SPFieldLookupValue(item[FieldNames.ProjectLookup].ToString());
                                if (properties.EventType == SPEventReceiverType.ItemAdding || properties.EventType == SPEventReceiverType.ItemUpdating) //ist Löschens / Update , so kann im classLookup keine AdLookupId, sondern eine CompleteLookupId vorhanden sein
                                {
                                    lookupId = Convert.ToInt32(eventArgs[FieldNames.ProjectLookup]);
                                }
                                else
                                {
                                    lookupId = new SPFieldLookupValue(properties.ListItem[FieldNames.ProjectLookup].ToString()).LookupId;
                                }
                                if (lookupValue.LookupId == lookupId && lookupValue.LookupValue == classOrProject.Title)
                                {
                                    var otherUrls = item[FieldNames.Description].ToString();
                                    urlsToAdd.AddRange(otherUrls.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                                }
                                break;
                            default:
                                throw new NotImplementedException("Firewallobjekt wird nicht unterstützt");
                        }

                    }
                }
            }
            return urlsToAdd.Distinct().ToArray();
        }

        /// <summary>
        /// Runs under elevated privileges and opens its own site and web by id, disposing both
        /// through the using blocks. The value comes from the last item in "Basiseinstellungen",
        /// and it stays an empty string when that list has no items.
        /// </summary>
        private string getFirewallPrefix(SPItemEventProperties properties)
        {
            string FirewallPrefix = "";
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite elevatedSite = new SPSite(properties.SiteId))
                using (SPWeb elevatedWeb = elevatedSite.OpenWeb(properties.Web.ID))
                {
                SPList oList = elevatedWeb.Lists.TryGetList("Basiseinstellungen");
                SPListItemCollection colListItems = oList.GetItems(); // obtain reference to all list items

                foreach (SPListItem oListItem in colListItems) // iterate through the item collection
                {
                    FirewallPrefix = oListItem["FirewallPrefix"].ToString();
                }
                }
            });
            return FirewallPrefix;
        }
        /// <summary>
        /// For a class the title is the upper-cased school type abbreviation, an underscore and the
        /// cleaned class title, e.g. abbreviation "gs" and class "X_5a" give "GS_5a". Projects use
        /// their cleaned title, and Global always uses "GlobalSchool".
        /// </summary>
        private string GetTitle(SPItemEventProperties properties)
        {
            string Title = "";
            switch (firewallObject)
            {
                case FirewallObjectType.Class:
                    var classItem = GetClass(properties);
                    //Schulart ermitteln
                    var schoolTypeLookup = new SPFieldLookupValue(classItem[FieldNames.SchoolType].ToString());
                    // The school type is read from the "Schularten" list by the id stored in the
                    // class item's school type lookup.
                    var schoolType = properties.Web.Lists["Schularten"].Items.GetItemById(schoolTypeLookup.LookupId);
                    string classItemTitle= string.Empty;
                    // Filtern _ im Titel des Klassenjahres
                    if (classItem.Title.Contains('_'))
                    {
                        // Only the segment after the first underscore is kept, so "A_B_C" yields
                        // "B".
                        string[] classTitle = classItem.Title.Split('_');
                        classItemTitle = classTitle[1];
                    }
                    else
                    {
                        classItemTitle = classItem.Title;
                    }
                    // The abbreviation is upper-cased but not cleaned, while the class part goes
                    // through RemoveSpecialCharacters.
                    Title = schoolType[FieldNames.Kuerzel].ToString().ToUpper() + "_" + RemoveSpecialCharacters(classItemTitle);
                    break;
                case FirewallObjectType.Project:
                    var projectItem = GetProject(properties).Title;
                    Title = RemoveSpecialCharacters(projectItem);
                    break;
                case FirewallObjectType.Global:
                    Title = "GlobalSchool";
                    break;
                default:
                    throw new NotImplementedException("Firewallobjekt wird nicht unterstützt");
            }
            return Title;
        }

        /// <summary>
        /// Resolves the class item: during adding and updating the id comes from AfterProperties,
        /// otherwise from the stored item's lookup, and the item is then loaded from the class list
        /// by that id.
        /// </summary>
        private SPListItem GetClass(SPItemEventProperties listItem)
        {
            var resourceList = listItem.Web.Lists.TryGetList(FieldNames.Class);
            int classId;

            if (listItem.EventType == SPEventReceiverType.ItemAdding || listItem.EventType == SPEventReceiverType.ItemUpdating) //ist Löschens / Update , so kann im classLookup keine AdLookupId, sondern eine CompleteLookupId vorhanden sein
            {
                classId = Convert.ToInt32(listItem.AfterProperties[FieldNames.ClassLookup].ToString());
            }
            else
            {
                classId = Convert.ToInt32((new SPFieldLookupValue(((SPListItem) listItem.ListItem)[FieldNames.ClassLookup].ToString()).LookupId));
            }
            SPListItem resourceItem = resourceList.GetItemById(classId);
            return resourceItem;
        }

        /// <summary>
        /// Same resolution as GetClass, but through the project lookup field and the project list.
        /// </summary>
        private SPListItem GetProject(SPItemEventProperties listItem)
        {
            var resourceList = listItem.Web.Lists.TryGetList(FieldNames.Project);
            int projectId;
            if (listItem.EventType == SPEventReceiverType.ItemAdding || listItem.EventType == SPEventReceiverType.ItemUpdating) //ist Löschens / Update , so kann im classLookup keine AdLookupId, sondern eine CompleteLookupId vorhanden sein
            {
                projectId = Convert.ToInt32(listItem.AfterProperties[FieldNames.ProjectLookup].ToString());
            }
            else
            {
                projectId = Convert.ToInt32((new SPFieldLookupValue(((SPListItem) listItem.ListItem)[FieldNames.ProjectLookup].ToString()).LookupId));
            }
            SPListItem resourceItem = resourceList.GetItemById(projectId);
            return resourceItem;
        }

        /// <summary>
        /// Umlauts and ß are spelled out first so the final regex keeps them as letters. Everything
        /// else outside ASCII letters and digits is then removed, including spaces, hyphens and
        /// underscores, so "Schüler AG-1" becomes "SchuelerAG1".
        /// </summary>
        private static string RemoveSpecialCharacters(string input)
        {   //http://stackoverflow.com/questions/7274877/how-to-replace-special-characters-in-a-string
            // extend character list:
            input = input.Replace("ä", "ae");
            input = input.Replace("ü", "ue");
            input = input.Replace("ö", "oe");
            input = input.Replace("ß", "ss");
            input = input.Replace("Ä", "Ae");
            input = input.Replace("Ö", "Oe");
            input = input.Replace("Ü", "Ue");
            return Regex.Replace(input, "[^a-zA-Z0-9]", string.Empty);
        }
        /// <summary>
        /// Closes the client shared through WebServicesConfiguration, which every create, remove
        /// and mode call in this class goes through.
        /// </summary>
        public void Close()
        {
            WebServicesConfiguration.FirewallDirectoryServiceClient.Close();
        }
    }
}
