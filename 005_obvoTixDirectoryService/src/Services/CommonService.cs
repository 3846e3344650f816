/*
 * Serves cached settings and directory lists by reading cache properties from newly constructed
 * Settings and repository objects, and writes computer entries into a cache through CacheManager.
 * Every read method follows one pattern: any exception is passed to Log.WriteError, and an empty
 * string or empty list is returned in its place, so failures show up as empty results rather than
 * exceptions. Setting lookups search Settings.Cache by exact, case-sensitive name, because
 * string.Equals with no comparer is ordinal.
 */
using System;
using obvoTix.DirectoryService.Common;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using System.Collections.Generic;
using System.Linq;



namespace obvoTix.DirectoryService.Services
{

    public class CommonService : Interfaces.ICommonService
    {


        public CommonService()
        {
        }

        #region Cache

        /// <summary>
        /// Takes the first item named SchoolUrl. When none exists, FirstOrDefault yields null, the
        /// Value dereference throws, and the catch returns string.Empty, so a missing setting and a
        /// failed read look the same to callers.
        /// </summary>
        public string GetSchoolUrl()
        {
            try
            {
                SettingsItem schoolUrlNode = new Settings().Cache.Where(p => p.Name.Equals("SchoolUrl")).FirstOrDefault();

                return schoolUrlNode.Value.ToString();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Same lookup as GetSchoolUrl, but for the Domain item, and the value is upper-cased with
        /// the current culture's rules before it is returned.
        /// </summary>
        public string GetDomain()
        {
            try
            {
                SettingsItem schoolUrlNode = new Settings().Cache.Where(p => p.Name.Equals("Domain")).FirstOrDefault();

                return schoolUrlNode.Value.ToString().ToUpper();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// General form of the two lookups above. The name must match exactly, so a differently
        /// cased name, or a null one, ends in string.Empty.
        /// </summary>
        public string GetSettingItem(string Setting)
        {
            try
            {
                SettingsItem schoolUrlNode = new Settings().Cache.Where(p => p.Name.Equals(Setting)).FirstOrDefault();

                return schoolUrlNode.Value.ToString();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex);
                return string.Empty;
            }
        }

        public List<SettingsItem> GetConfiguration()
        {
            try
            {
                return new Settings().Cache;

            }
            catch (Exception ex)
            {
                Log.WriteError(ex);
                return new List<SettingsItem>();
            }
        }

        /// <summary>
        /// Each list getter below returns the cache property of a new repository instance. On an
        /// exception it logs and returns a new empty list, so an empty result can mean either no
        /// entries or a failure.
        /// </summary>
        public List<Student> GetStudents()
        {
            try
            {
                return new StudentRepository().CacheStudents;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex);
                return new List<Student>();
            }
        }

        public List<Teacher> GetTeacher()
        {
            try
            {
                return new TeacherRepository().CacheTeacher;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex);
                return new List<Teacher>();
            }
        }

        public List<SchoolClass> GetSchoolClasses()
        {
            try
            {
                return new SchoolClassRepository().CacheSchoolClasses;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex);
                return new List<SchoolClass>();
            }
        }

        public List<Common.Computer> GetComputer()
        {
            try
            {
                return new ComputerRepository().CacheComputer;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex);
                return new List<Common.Computer>();
            }
        }

        public List<Common.Room> GetRooms()
        {
            try
            {
                return new RoomRepository().CacheRooms;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex);
                return new List<Common.Room>();
            }
        }

        public List<Exam> GetExams()
        {
            try
            {
                return new ExamRepository().CacheExams;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex);
                return new List<Exam>();
            }
        }
        public void RemoveCache(string key)
        {
            CacheManager.Delete(key);
        }

        public void UpdateComputer(string ComputerName, string IPAddress, string MACAddress, string Username)
        {
            Common.Computer Computer = new Common.Computer();
            Computer.Name = ComputerName;
            Computer.IP = IPAddress;
            Computer.MAC = MACAddress;
            Computer.User = Username;


            // The entry is handed over under a fixed cache key with an absolute expiry ten minutes
            // after the current UTC time, and NoSlidingExpiration means reads do not extend that
            // lifetime. Unlike the getters, this method has no try block, so a failure reaches the
            // caller.
            CacheManager<List<Common.Computer>>.UpdateComputer("obvoTixComputerCacheKey", Computer, DateTime.UtcNow.AddMinutes(10), System.Web.Caching.Cache.NoSlidingExpiration, null);

        }


        #endregion



    }
}
