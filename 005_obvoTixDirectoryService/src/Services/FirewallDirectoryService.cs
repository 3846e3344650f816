/*
 * Manages web filter lists and a group's filter mode, and reports each outcome as a StatusReport
 * with a German message. Whitelists and blacklists are created or removed through FirewallManager,
 * keyed by title and list type. The filter mode is stored as comma-separated tokens in a directory
 * group's description, where "whitelist-only" and "allow-all" are the two mode tokens. Disabling
 * whitelist-only mode consults a SharePoint category list to decide whether to simply drop the
 * token or switch to allow-all. Every public method catches all exceptions and turns them into a
 * canceled report instead of throwing.
 */
using System;
using obvoTix.DirectoryService.Classes;
using obvoTix.DirectoryService.Common;
using obvoTix.Service.Helper;
using obvoTix.Shared;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;

namespace obvoTix.DirectoryService.Services
{
    public class FirewallDirectoryService : Interfaces.IFirewallDirectoryService
    {

        #region "Declaration"
        /// <summary>
        /// Static, so the field is shared by every instance. Each public method assigns a new
        /// report before using it.
        /// </summary>
        private static StatusReport statusReport;
        private Configuration _Configuration;
        private Connection _Connection;
        #endregion

        #region "New"
        public FirewallDirectoryService()
        {
            _Configuration = new Configuration();
            // The one directory connection, together with the configuration, is handed to every
            // Group built by the mode methods.
            _Connection = new Connection(_Configuration);
            statusReport = new StatusReport();
        }
        #endregion

        #region "Public Functions"
        public StatusReport CreateWhitelist(string Title, string[] URLs)
        {
            statusReport = new StatusReport();
            try
            {
                FirewallManager FirewallManager = new FirewallManager(Title, FirewallType.Whitelist);
                FirewallManager.CreateFilesWithUrls(URLs);
                return statusReport.CreateSuccessFullStatusReport("Whitelist wurde erfolgreich erstellt!");
            }
            catch (Exception ex)
            {
                return statusReport.CreateCanceledStatusReport("Whitelist konnte nicht erstellt werden: " + ex.Message);
            }

        }

        public StatusReport CreateBlacklist(string Title, string[] URLs)
        {
            statusReport = new StatusReport();
            try
            {
                FirewallManager FirewallManager = new FirewallManager(Title, FirewallType.Blacklist);
                FirewallManager.CreateFilesWithUrls(URLs);
                return statusReport.CreateSuccessFullStatusReport("Blacklist wurde erfolgreich erstellt!");
            }
            catch (Exception ex)
            {
                return statusReport.CreateCanceledStatusReport("Blacklist konnte nicht erstellt werden: " + ex.Message);
            }
        }

        public StatusReport RemoveWhitelist(string Title)
        {
            statusReport = new StatusReport();

            try
            {
                FirewallManager FirewallManager = new FirewallManager(Title, FirewallType.Whitelist);
                // Removal reuses the creating call and passes null as the URL list.
                FirewallManager.CreateFilesWithUrls(null);
                return statusReport.CreateSuccessFullStatusReport("Whitelist wurde erfolgreich entfernt!");
            }
            catch (Exception ex)
            {

                return statusReport.CreateCanceledStatusReport("Whitelist konnte nicht entfernt werden: " + ex.Message);
            }

        }

        public StatusReport RemoveBlacklist(string Title)
        {
            statusReport = new StatusReport();

            try
            {
                FirewallManager FirewallManager = new FirewallManager(Title, FirewallType.Blacklist);
                FirewallManager.CreateFilesWithUrls(null);
                return statusReport.CreateSuccessFullStatusReport("Blacklist wurde erfolgreich entfernt!");
            }
            catch (Exception ex)
            {
                return statusReport.CreateCanceledStatusReport("Blacklist konnte nicht entfernt werden: " + ex.Message);
            }
        }

        public StatusReport EnableWhitelistOnlyMode(string GroupTitle)
        {
            statusReport = new StatusReport();
            try
            {
                Group FirewallGroup = new Group(_Connection, _Configuration, GroupTitle);
                string GroupDescription = FirewallGroup.GetDescription();
                // Swaps the opposite mode token in place so the other tokens keep their positions.
                // For example, "klasse1,allow-all" becomes "klasse1,whitelist-only".
                if (GroupDescription.Contains("allow-all"))
                {
                    GroupDescription = GroupDescription.Replace("allow-all", "whitelist-only");
                }
                if (!GroupDescription.Contains("whitelist-only"))
                {
                    // Appends the token when neither mode was present. For example, "klasse1"
                    // becomes "klasse1,whitelist-only", and an empty description becomes
                    // ",whitelist-only".
                    GroupDescription += ",whitelist-only";
                }

                FirewallGroup.SetDescription(GroupDescription);
                return statusReport.CreateSuccessFullStatusReport("Whitelist-Only Modus wurde erfolgreich aktiviert!");
            }
            catch (Exception ex)
            {
                return statusReport.CreateCanceledStatusReport("Whitelist-Only Modus konnte nicht aktiviert werden: " + ex.Message);
            }
        }

        public StatusReport DisableWhitelistOnlyMode(string GroupTitle)
        {
            statusReport = new StatusReport();
            try
            {
                Group FirewallGroup = new Group(_Connection, _Configuration, GroupTitle);
                string GroupDescription = FirewallGroup.GetDescription();
                // With categories active, the token is just removed and the categories govern
                // filtering. Otherwise the group is set to allow-all.
                if (AreFirewallCategoriesActivated(FirewallGroup))
                {
                    // Tries the token with a leading comma first, then with a trailing comma, then
                    // alone, so that a separator goes with it. "news,whitelist-only" becomes
                    // "news", "whitelist-only,news" becomes "news", and "whitelist-only" becomes
                    // "".
                    if (GroupDescription.Contains(",whitelist-only"))
                    {
                        GroupDescription = GroupDescription.Replace(",whitelist-only", "");
                    }
                    else if (GroupDescription.Contains("whitelist-only,"))
                    {
                        GroupDescription = GroupDescription.Replace("whitelist-only,", "");
                    }
                    else if (GroupDescription.Contains("whitelist-only"))
                    {
                        GroupDescription = GroupDescription.Replace("whitelist-only", "");
                    }
                }
                else
                {
                    if (GroupDescription.Contains("whitelist-only"))
                    {
                        // Same swap as in EnableWhitelistOnlyMode, run the other way. If no mode
                        // token existed, ",allow-all" is appended next.
                        GroupDescription = GroupDescription.Replace("whitelist-only", "allow-all");
                    }
                    if (!GroupDescription.Contains("allow-all"))
                    {
                        GroupDescription += ",allow-all";
                    }
                }
                FirewallGroup.SetDescription(GroupDescription);
                return statusReport.CreateSuccessFullStatusReport("Whitelist-Only Modus wurde erfolgreich deaktiviert!");
            }
            catch (Exception ex)
            {
                return statusReport.CreateCanceledStatusReport("Whitelist-Only Modus konnte nicht deaktiviert werden: " + ex.Message);
            }
        }
        #endregion

        #region "Private Functions"
        /// <summary>
        /// Returns true as soon as any item title in the FirewallKategorien list of the school site
        /// occurs in the group description. The match is a case-insensitive substring test. It
        /// returns false when no item matches or the list is empty.
        /// </summary>
        private bool AreFirewallCategoriesActivated(Group firewallGroup)
        {
            string GroupDescription = firewallGroup.GetDescription();

            // The using blocks dispose the SPWeb and SPSite even on the early return inside the
            // loop.
            using (Microsoft.SharePoint.SPSite site = new Microsoft.SharePoint.SPSite(new CommonService().GetSchoolUrl()))
            {
                using (Microsoft.SharePoint.SPWeb rootWeb = site.OpenWeb())
                {
                    Microsoft.SharePoint.SPListItemCollection FirewallMenu = rootWeb.GetList("/schulkonsole/Lists/FirewallKategorien").Items;
                    foreach (Microsoft.SharePoint.SPListItem CategorieListItem in FirewallMenu)
                    {
                        if (GroupDescription.ToLower().Contains(CategorieListItem.Title.ToLower()))
                        {
                            return true;
                        }
                    }

                }
            }

            return false;
        }
        #endregion
    }
}
