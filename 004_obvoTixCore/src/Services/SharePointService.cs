using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using obvoTix.Core.Configuration;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.Shared.Communication;
using obvoTix.Shared.Models;

namespace obvoTix.Core.Services
{
    internal class SharePointService
    {
        private static string _SchoolClassUrl = "";
        private IEnumerable<Student> _Students;
        private IEnumerable<Teacher> _Teacher;


        internal SharePointService()
        {
            _SchoolClassUrl = WebServicesConfiguration.CommonService.GetSchoolUrl();
            if (_SchoolClassUrl == "")
                throw new Exception("Could not retrieve school console url!");
        }

        /// <summary>
        /// Retrieves a school class from sharepoint by id
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        internal SPListItem getClassById(int itemId)
        {
            SPListItem classItem = null;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (var site = new SPSite(_SchoolClassUrl))
                {
                    using (var web = site.OpenWeb())
                    {
                        SPList list = web.Lists["Klassen"];
                        classItem = list.GetItemById(itemId);
                    }
                }
            }
               );
            return classItem;
        }

        /// <summary>
        /// Retrieves a school from sharepoint by id
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        internal SPListItem getSchoolById(int itemId)
        {
            SPListItem schoolItem = null;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (var site = new SPSite(_SchoolClassUrl))
                {
                    using (var web = site.OpenWeb())
                    {
                        SPList list = web.Lists["Schularten"];
                        schoolItem = list.GetItemById(itemId);
                    }
                }
            }
               );
            return schoolItem;
        }

        /// <summary>
        /// Retrieves a list of ad groups to be created for school classes
        /// </summary>
        /// <returns></returns>
        internal List<SPListItem> getUserGroups()
        {
            List<SPListItem> userGroups = new List<SPListItem>();
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (var site = new SPSite(_SchoolClassUrl))
                {
                    using (var web = site.OpenWeb())
                    {
                        SPList list = web.Lists["Benutzergruppen"];
                        foreach (SPListItem listItem in list.Items)
                        {
                            userGroups.Add(listItem);
                        }
                    }
                }
            }
               );
            return userGroups;
        }

        /// <summary>
        /// Retrieves a list of permission ad groups to be created for school classes
        /// </summary>
        /// <returns></returns>
        internal List<SPListItem> getPermissionGroups()
        {
            List<SPListItem> permissions = new List<SPListItem>();
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (var site = new SPSite(_SchoolClassUrl))
                {
                    using (var web = site.OpenWeb())
                    {
                        SPList list = web.Lists["Rechteverwaltung"];
                        foreach (SPListItem listItem in list.Items)
                        {
                            if ((bool)listItem["CreateADGroup"])
                                permissions.Add(listItem);
                        }
                    }
                }
            }
               );
            return permissions;
        }

        /// <summary>
        /// Retrieves a sharepoint list of sschool types
        /// </summary>
        /// <returns></returns>
        internal List<SPListItem> getSchoolTypes()
        {
            List<SPListItem> schools = new List<SPListItem>();
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (var site = new SPSite(_SchoolClassUrl))
                {
                    using (var web = site.OpenWeb())
                    {
                        SPList list = web.Lists["Schularten"];
                        foreach (SPListItem listItem in list.Items)
                        {
                            schools.Add(listItem);
                        }
                    }
                }
            }
               );
            return schools;

        }

        /// <summary>
        /// Returns all classes of a schooltype
        /// </summary>
        /// <param name="schoolType"></param>
        /// <returns></returns>
        internal List<SPListItem> getClassesOfSchooltype(SPListItem schoolType)
        {
            List<SPListItem> classesOfSchooltype = new List<SPListItem>();
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (var site = new SPSite(_SchoolClassUrl))
                {
                    using (var web = site.OpenWeb())
                    {
                        SPList list = web.Lists["Klassen"];
                        foreach (SPListItem listItem in list.Items)
                        {
                            if (listItem["Schulart"] == null)
                            {

                            }

                            else
                            {


                                SPFieldLookupValue slv_classtype = new SPFieldLookupValue(listItem["Schulart"].ToString());


                            if (slv_classtype.LookupId == schoolType.ID)
                                classesOfSchooltype.Add(listItem);
                        }
                    }
                }
            }
            }
               );
            return classesOfSchooltype;

        }


        internal IEnumerable<DtoStudent> getStudentsOfClass(string SchoolClass,string School)
        {
            ServiceConnector _svc = new ServiceConnector();
            DtoSchoolClass students = _svc.GetSchoolClass(SchoolClass,School);
            var test = students.Students;
         return test;
        }

        internal IEnumerable<Teacher> getTeacherOfSchool(int schoolId)
        {
            _Teacher = WebServicesConfiguration.CommonService.GetTeacher();
            return _Teacher.Where(p => p.SchoolId.Equals(schoolId));
        }
    }
}
