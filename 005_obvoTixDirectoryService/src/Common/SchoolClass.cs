/*
 * Lists school classes from a SharePoint list and serves them through a shared cache under a fixed
 * key with a one-day expiry. Items without a title are skipped. The optional internet lock,
 * network drive and school type columns fill their fields only when present, and the school year
 * is derived from the network drive path. This loader never fills Students.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Text.RegularExpressions;

namespace obvoTix.DirectoryService.Common
{
    public class SchoolClass
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public bool InternetLock { get; set; }

        public string NetworkDrive { get; set; }

        public string SchoolYear { get; set; }

        public int SchoolId { get; set; }

        public string SchoolName { get; set; }

        public IEnumerable<Student> Students { get; set; }
    }

    /// <summary>
    /// Lehnt sich direkt an die AD an, da bei den Klassen die Mitglieder sehr einfach ausgelesen werden können
    /// </summary>
    public class SchoolClassRepository
    {
        public static string SchoolClassCacheKey = "obvoTixSchoolClassCacheKey";
        private List<SchoolClass> _cacheSchoolClasses;

        public SchoolClassRepository()
        {
            _cacheSchoolClasses = CacheManager<List<SchoolClass>>.Get(SchoolClassCacheKey, LoadFromSharePoint, DateTime.UtcNow.AddDays(1));
        }

        public List<SchoolClass> CacheSchoolClasses
        {
            get
            {
                return _cacheSchoolClasses;
            }
        }

        #region helper
        private static List<SchoolClass> LoadFromSharePoint()
        {
            Log.WriteInformation("Loading classes to cache... (Cache expires in 1 day)");
            List<SchoolClass> newCacheEntry = new List<SchoolClass>();

            // Request school id
            using (SPSite site = new SPSite(new Services.CommonService().GetSchoolUrl()))
            using (SPWeb web = site.OpenWeb())
            {
                SPList list = web.GetList("/schulkonsole/Lists/Klassen");

                foreach (SPListItem item in list.Items)
                {
                    SchoolClass cl = new SchoolClass();

                    cl.ID = item.ID;
                    if (item.Title != null)
                    {
                        cl.Name = item.Title.ToString();

                        if (item["Internetsperre"] != null)
                        {
                            // Convert.ToBoolean accepts a stored bool or text such as "True"; any
                            // other text throws and stops the whole load.
                            cl.InternetLock = Convert.ToBoolean(item["Internetsperre"]);
                        }
                        if (item["Netzlaufwerk"] != null)
                        {
                            cl.NetworkDrive = item["Netzlaufwerk"].ToString();
                            cl.SchoolYear = GetSchoolYearFromUrl(item["Netzlaufwerk"].ToString());
                        }
                        // The lookup field is stored as "id;#value", e.g. "3;#Realschule" gives
                        // SchoolId 3 and SchoolName "Realschule".
                        if (item["SchulartenLookup"] != null)
                        {
                            cl.SchoolId = new SPFieldLookupValue(item["SchulartenLookup"].ToString()).LookupId;
                            cl.SchoolName = new SPFieldLookupValue(item["SchulartenLookup"].ToString()).LookupValue;
                        }

                        newCacheEntry.Add(cl);
                    }
                }
            }
            return newCacheEntry;
        }

        /// <summary>
        /// Returns the digits right before the first underscore the pattern reaches:
        /// "\\srv\klassen\2019_5a" gives "2019". Because \d* may match no digits, "share_x\2019_5a"
        /// gives "" from its first underscore, and a path with no underscore at all also gives "".
        /// </summary>
        private static string GetSchoolYearFromUrl(string Url)
        {
            Regex reg = new Regex(@"\d*_");
            System.Text.RegularExpressions.Match match = reg.Match(Url);
            if (match.Success)
            {
                return match.Value.Replace("_", "");
            }
            else
                return "";
        }
        #endregion
    }

}
