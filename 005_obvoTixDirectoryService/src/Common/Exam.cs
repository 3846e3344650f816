/*
 * Holds one class test's data and a repository that serves the list of tests from a shared cache.
 * The repository constructor asks CacheManager for the list under a fixed key with a one-minute
 * expiry and supplies LoadFromSharePoint as the loader. It keeps the returned list for CacheExams.
 * The helpers turn SharePoint user values and multi-line text fields into plain user names.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration.Claims;
using System.Text.RegularExpressions;
using System.IO;
using obvoTix.DirectoryService.Services;

namespace obvoTix.DirectoryService.Common
{
    public class Exam
    {
        public string ID
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string Teacher
        {
            get;
            set;
        }

        public string Substitude
        {
            get;
            set;
        }

        public IEnumerable<string> Participants
        {
            get;
            set;
        }

        public IEnumerable<string> LogonAccounts
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        public IEnumerable<string> WhitelistUrls
        {
            get;
            set;
        }

        public string Url
        {
            get;
            set;
        }

        public bool Active
        {
            get;
            set;
        }

    }

    /// <summary>
    /// Die Sharepoint-Liste "Klassenarbeiten" einlesen und Caching steuern
    /// </summary>
    public partial class ExamRepository
    {
        public static string ExamsCacheKey = "obvoTixExamsCacheKey";
        private List<Exam> _cacheExams;

        public ExamRepository()
        {
            _cacheExams = CacheManager<List<Exam>>.Get(ExamsCacheKey, LoadFromSharePoint, DateTime.UtcNow.AddMinutes(1));
        }

        public List<Exam> CacheExams
        {
            get
            {
                return _cacheExams;
            }
        }

        #region helper
        /// <summary>
        /// Strips everything up to the last backslash, because the pattern's leading ".*" is
        /// greedy: "SCHOOL\max" gives "max", "a\b\c" gives "c", and a name without a backslash
        /// stays as it is. A resolved user's login name is first decoded as a claim; otherwise the
        /// lookup value is used.
        /// </summary>
        private static string GetUsernames(Microsoft.SharePoint.SPFieldUserValue FieldUser)
        {
            SPClaimProviderManager spClaimMgr = SPClaimProviderManager.Local;
            if (FieldUser.User != null)
            {
                return Regex.Replace(spClaimMgr.DecodeClaim(FieldUser.User.LoginName).Value, @".*\\(.*)", "$1");
            }
            else
            {
                return Regex.Replace(FieldUser.LookupValue, @".*\\(.*)", "$1");
            }
        }

        private static List<string> GetUsernames(IEnumerable<Microsoft.SharePoint.SPFieldUserValue> FieldUsers)
        {
            List<string> ret = new List<string>();
            foreach (Microsoft.SharePoint.SPFieldUserValue fieldUser in FieldUsers)
            {
                ret.Add(GetUsernames(fieldUser));
            }
            return ret;
        }

        /// <summary>
        /// Keeps one entry per line, lowercased and trimmed, in input order; "Max\n\n Anna " gives
        /// ["max", "anna"]. The empty check runs before trimming, so a line of only spaces adds an
        /// empty string.
        /// </summary>
        internal static string[] ParseExamUsers(string originalUsersField)
        {
            List<string> ret = new List<string>();
            using (StringReader stream = new StringReader(originalUsersField))
            {
                string line;
                while ((line = stream.ReadLine()) != null)
                {
                    if (line != string.Empty)
                        ret.Add(line.ToLower().Trim());
                }
            }
            return ret.ToArray();
        }
        #endregion
    }
}
