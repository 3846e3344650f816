using obvoTix.DirectoryService.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.IO;
using obvoTix.Service.Helper;
using obvoTix.Service.Models;
using obvoTix.Service.Repositories;
using obvoTix.Service.Controllers.SharePoint;
using Microsoft.SharePoint;
using DirectoryServices = System.DirectoryServices.AccountManagement;

namespace obvoTix.Service.Controllers.Directory
{
    /// <summary>
    /// Dieser Controller verwaltet die Einstellungen und Liste der Firewall
    /// </summary>
    public class FirewallController
    {
        ConnectionController _ctx;

        /// <summary>
        /// Standardkonstruktor des FirewallController
        /// </summary>
        public FirewallController()
        {
            this._ctx = new ConnectionController();
        }

        /// <summary>
        /// Mit dieser Methode wird die Whitelist aktualisiert. Dabei wird über den Dateimanager
        /// zuerst die alten Dateien entfernt und bei Vorhandensein die neue Whitelist gesetzt.
        /// </summary>
        /// <param name="URLs">Die Aufzählung von Strings, welche die Webseitenelemente enthält. 
        /// Wenn die Aufzählung Null ist, werden alle Dateien entfernt.</param>
        public MLTaskStatus CreateWhitelist(string Title, IEnumerable<string> URLs)
        {
            try
            {
                FirewallManager manager = new FirewallManager(Title, FirewallType.Whitelist);
                manager.CreateFilesWithUrls(URLs);
                return MLTaskStatus.Completed; //Der Task ist abgeschlossen
            }
            catch (Exception ex)
            {
                LogService.WriteError("Whitelist konnte nicht erstellt werden: " + ex.Message);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Mit dieser Methode wird die Firewall-Blacklist aktualisiert. Dabei wird über den Dateimanager
        /// zunächst die alten Dateien entfernt und bei Vorhandensein die neue Blacklist gesetzt.
        /// </summary>
        /// <param name="URLs">Die Aufzählung von Strings, welche die Webseitenelemente enthält. 
        /// Wenn die Aufzählung Null ist, werden alle Dateien entfernt.</param>
        public MLTaskStatus CreateBlacklist(string Title, IEnumerable<string> URLs)
        {
            try
            {
                FirewallManager manager = new FirewallManager(Title, FirewallType.Blacklist);
                manager.CreateFilesWithUrls(URLs);
                return MLTaskStatus.Completed; //Der Task ist abgeschlossen
            }
            catch (Exception ex)
            {
                LogService.WriteError("Blacklist konnte nicht erstellt werden: " + ex.Message);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Mit dieser Methode wird die Whitelist entfernt. Dabei werden über den Dateimanager
        /// alle Dateien der Whitelist entfernt.
        /// </summary>
        public MLTaskStatus RemoveWhitelist(string Title)
        {
            try
            {
                FirewallManager manager = new FirewallManager(Title, FirewallType.Whitelist);
                // Null means only the existing list files are removed and none are written, as
                // described for CreateWhitelist.
                manager.CreateFilesWithUrls(null);
                return MLTaskStatus.Completed; //Der Task ist abgeschlossen
            }
            catch (Exception ex)
            {
                LogService.WriteError("Whitelist konnte nicht entfernt werden: " + ex.Message);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Mit dieser Methode wird die Blacklist entfernt. Dabei werden über den Dateimanager
        /// alle Dateien der Blacklist entfernt.
        /// </summary>
        public MLTaskStatus RemoveBlacklist(string Title)
        {
            try
            {
                FirewallManager manager = new FirewallManager(Title, FirewallType.Blacklist);
                manager.CreateFilesWithUrls(null);
                return MLTaskStatus.Completed; //Der Task ist abgeschlossen
            }
            catch (Exception ex)
            {
                LogService.WriteError("Blacklist konnte nicht entfernt werden: " + ex.Message);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Setzt den Whitelist-Only Modus mittels einer Chiffre in der Beschreibung der Firewall-Gruppe
        /// </summary>        
        public MLTaskStatus EnableWhitelistOnlyMode(string GroupTitle)
        {
            try
            {
                // A missing firewall group is created with an empty description so the mode marker
                // can be stored on it.
                if (!_ctx.GroupExists(GroupTitle)) _ctx.AddGroup(GroupTitle, String.Empty, GroupType.Firewall);
                string description = _ctx.GetGroup(GroupTitle).Description ?? String.Empty;
                // The mode lives as comma-separated markers in the group description, matched by
                // case-sensitive substring tests. allow-all is replaced rather than kept, so the
                // two markers stay exclusive. For example, "x,allow-all" becomes
                // "x,whitelist-only" and "x" becomes "x,whitelist-only".
                if(description.Contains("allow-all")) description = description.Replace("allow-all", "whitelist-only");
                if(!description.Contains("whitelist-only"))description += ",whitelist-only";
                _ctx.UpdateGroup(GroupTitle, description);
                return MLTaskStatus.Completed; //Der Task ist abgeschlossen
                
            }
            catch (Exception ex)
            {
                LogService.WriteError("Whitelist-Only Modus konnte nicht aktiviert werden: " + ex.Message);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Entfernt den Whitelist-Only Modus mittels einer Chiffre in der Beschreibung der Firewall-Gruppe
        /// </summary>
        public MLTaskStatus DisableWhitelistOnlyMode(string GroupTitle)
        {
            try
            {
                if (!_ctx.GroupExists(GroupTitle))
                    _ctx.AddGroup(GroupTitle, String.Empty, GroupType.Firewall);
                DirectoryServices.GroupPrincipal firewallGroup = this._ctx.GetGroup(GroupTitle);                
                // The result depends on SharePoint categories. If any category title appears in
                // the description, the whitelist marker is only dropped and allow-all is not set.
                string description = firewallGroup.Description ?? String.Empty;
                
                //Falls es schulspezifische Kategorien im SharePoint gibt, ist der "Allow-all"-Flag irrelevant.
                if (AreFirewallCategoriesActivated(firewallGroup))
                {                     
                    // Only the marker preceded by a comma is removed, e.g. "x,whitelist-only"
                    // becomes "x".
                    if (description.Contains(",whitelist-only")) description = description.Replace(",whitelist-only", "");                    
                }
                //ansonsten (wenn NUR allgemeine Kategorien verwendet werden) allow-all setzen
                else
                {                    
                    // For example, "x,whitelist-only" becomes "x,allow-all", and "x" becomes
                    // "x,allow-all".
                    if (description.Contains("whitelist-only")) description = description.Replace("whitelist-only", "allow-all");
                    if (!description.Contains("allow-all")) description += ",allow-all";
                }
                this._ctx.UpdateGroup(GroupTitle, description);
                return MLTaskStatus.Completed; //Der Task ist abgeschlossen

            }
            catch (Exception ex)
            {
                LogService.WriteError("Whitelist-Only Modus konnte nicht deaktiviert werden: " + ex.Message);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// True when the group description contains the title of any item in the FirewallKategorien
        /// list, compared case-insensitively as substrings. An empty list gives false. The
        /// SharePoint connection is released by the using block.
        /// </summary>
        private bool AreFirewallCategoriesActivated(DirectoryServices.GroupPrincipal firewallGroup)
        {
            string description = firewallGroup.Description ?? String.Empty;
            using (SharePointController ctx = new SharePointController())
            {
                SPWeb sp = ctx.Web;

                foreach (SPListItem item in sp.GetList("/schulkonsole/Lists/FirewallKategorien").Items)
                    if (description.ToLower().Contains(item.Title.ToLower())) return true;
            }
            return false;
        }
    }
}
