using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration.Claims;

namespace obvoTix.DirectoryService.Common
{
    /// <summary>
    /// Die SharePoint-Liste "Computer" einlesen und Caching steuern. The cache key is the one
    /// that UpdateComputer patches and that 015 fills from the same list.
    /// </summary>
    public class ComputerRepository
    {
        public static string ComputerCacheKey = "obvoTixComputerCacheKey";
        private List<Computer> _cacheComputer;

        public ComputerRepository()
        {
            _cacheComputer = CacheManager<List<Computer>>.Get(ComputerCacheKey, LoadFromSharePoint, DateTime.UtcNow.AddMinutes(10));
        }

        public List<Computer> CacheComputer
        {
            get
            {
                return _cacheComputer;
            }
        }

        #region helper
        private static List<Computer> LoadFromSharePoint()
        {
            Log.WriteInformation("Loading computers to cache... (Cache expires in 10 minutes)");
            List<Computer> newCacheEntry = new List<Computer>();

            using (SPSite site = new SPSite(new Services.CommonService().GetSchoolUrl()))
            using (SPWeb web = site.OpenWeb())
            {
                foreach (SPListItem item in web.GetList("/schulkonsole/Lists/Computer").Items)
                {
                    Computer computer = new Computer();
                    computer.ID = item.ID;
                    computer.Name = item.Title;
                    if (item["IpAdresse"] != null) { computer.IP = item["IpAdresse"].ToString(); }
                    if (item["MACAdresse"] != null) { computer.MAC = item["MACAdresse"].ToString(); }
                    if (item["Internetsperre"] != null) { computer.InternetLock = Convert.ToBoolean(item["Internetsperre"]); }
                    if (item["Benutzersperre"] != null) { computer.ComputerLock = Convert.ToBoolean(item["Benutzersperre"]); }
                    if (item["Benutzer"] != null)
                    {
                        SPFieldUserValue fieldUser = new SPFieldUserValue(web, item["Benutzer"].ToString());
                        string login = fieldUser.User != null ? SPClaimProviderManager.Local.DecodeClaim(fieldUser.User.LoginName).Value : fieldUser.LookupValue;
                        computer.User = Regex.Replace(login, @".*\\(.*)", "$1");
                    }
                    if (item["RaumLookup"] != null)
                    {
                        SPFieldLookupValue room = new SPFieldLookupValue(item["RaumLookup"].ToString());
                        computer.Room = room.LookupValue;
                        computer.RoomId = room.LookupId;
                    }
                    newCacheEntry.Add(computer);
                }
            }
            return newCacheEntry;
        }
        #endregion
    }
}
