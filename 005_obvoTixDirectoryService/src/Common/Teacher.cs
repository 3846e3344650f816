/*
 * Loads teachers from a SharePoint list on the school site and caches them for one day.
 * TeacherRepository's constructor asks CacheManager under TeacherCacheKey, with LoadFromSharePoint
 * as the loader. The loader gets the site URL from CommonService, walks every list item and keeps
 * only items that have a username.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.SharePoint;
using obvoTix.DirectoryService.Services;

namespace obvoTix.DirectoryService.Common
{
    public class Teacher
    {
        public int ID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public int SchoolId { get; set; }
        public string Username { get; set; }
        public string NetworkDrive { get; set; }
    }

    public class TeacherRepository
    {
        public static string TeacherCacheKey = "obvoTixTeacherCacheKey";

        private List<Teacher> _cacheTeacher;

        public List<Teacher> CacheTeacher
        {
            get { return _cacheTeacher; }
        }

        public TeacherRepository()
        {
            _cacheTeacher = CacheManager<List<Teacher>>.Get
                (
                    TeacherCacheKey,
                    LoadFromSharePoint,
                    DateTime.UtcNow.AddDays(1)
                );
        }

        private static List<Teacher> LoadFromSharePoint()
        {
            Log.WriteInformation("Loading teachers to cache... (Cache expires in 1 day)");

            List<Teacher> teachers = new List<Teacher>();

            CommonService commonService = new CommonService();

            using (SPSite schoolSite = new SPSite(commonService.GetSchoolUrl()))
            using (SPWeb schoolWeb = schoolSite.OpenWeb())
            {
                SPList list = schoolWeb.GetList("/schulkonsole/Lists/Lehrer");

                foreach (SPListItem item in list.Items)
                {
                    Teacher teacher = new Teacher();

                    // The SharePoint item ID becomes the teacher ID.
                    teacher.ID = item.ID;

                    // Rows without a username are skipped entirely; the remaining fields are
                    // optional and stay null, or 0 for SchoolId, when empty.
                    if (item["Benutzername"] != null)
                    {
                        teacher.Username = item["Benutzername"].ToString();

                        if (item["Vorname"] != null)
                            teacher.Firstname = item["Vorname"].ToString();

                        if (item["Nachname"] != null)
                            teacher.Lastname = item["Nachname"].ToString();

                        if (item["Netzlaufwerk"] != null)
                            teacher.NetworkDrive = item["Netzlaufwerk"].ToString();

                        // The lookup field's raw text has the form id;#value, and
                        // SPFieldLookupValue parses the id out of it, so a value starting with
                        // "3;#" gives SchoolId 3.
                        if (item["SchulartenLookup"] != null)
                            teacher.SchoolId = new SPFieldLookupValue(item["SchulartenLookup"].ToString()).LookupId;

                        teachers.Add(teacher);
                    }
                }
            }

            return teachers;
        }
    }
}
