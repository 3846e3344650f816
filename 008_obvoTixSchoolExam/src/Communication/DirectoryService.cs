/*
 * Creates, enables, disables, re-passwords and deletes the per-exam directory accounts and groups
 * for a SharePoint exam site, and can ask a REST service whether a user is a teacher.
 * createExamParticipants builds everything from a site number taken from the site URL. It creates
 * the firewall device group and the whitelist first, then one student account per participant, and
 * then puts the current user into the "G_KA_" group. Later stages either map SharePoint users to
 * bare account names by decoding their claims, or read one account name per line from a stored
 * text field. Each stage then calls the user or group directory client once per account. Group
 * names must match across stages: "G_KA_" plus site number, firewall prefix plus "KA_" plus site
 * number, and firewall prefix plus "Klassenarbeit_" plus the cleaned exam title.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.WebControls;
using obvoTix.School.Exam.Configuration;
using obvoTix.ServiceReferences.FirewallDirectoryService;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using obvoTix.School.Exam.Shared;
using System.IO;
using obvoTix.School.Exam.Classes;

namespace obvoTix.School.Exam.Communication
{
    class DirectoryService
    {
        /// <summary>
        /// Settings client created with each instance; it supplies the firewall switch, the
        /// firewall prefix, the default password and the domain used to qualify account names.
        /// </summary>
        private obvoTix.ServiceReferences.CommonService.CommonServiceClient CommonService = Configuration.WebServicesConfiguration.CommonService;
        public DirectoryService()
        {            
        }

        internal string getInternalExamName(SPItemEventProperties properties)
        {
            return "";
        }

        /// <summary>
        /// Returns the SharePoint users for the newly created accounts, in participant order. If
        /// the claim provider manager is null, the group and whitelist are still created, but no
        /// accounts are made and the list comes back empty.
        /// </summary>
        internal List<SPUser> createExamParticipants(SPItemEventProperties properties, List<SPUser> participants, string Password, string siteUrl = "")

        {
            SPClaimProviderManager cpm = SPClaimProviderManager.Local;
            List<SPUser> test = new List<SPUser>();

            // Only an exact empty string falls back to the configured default password; null is
            // passed through unchanged.
            if (Password == string.Empty)
            {
                Password = getPasswordConfig();
            }

            // The site number taken from this URL goes into every account, group and whitelist
            // name below.
            if(String.IsNullOrEmpty(siteUrl)) siteUrl = Classes.SiteCollectionUrlManager.GetUrlForSiteCollection(SharePointService.webAppUrl, SharePointService.webAppUrl, SharePointService.managedPath);
            string siteNumber = SharePointService.GetSiteNumberFromUrl(siteUrl);

            Configuration.WebServicesConfiguration.GroupDirectoryServiceClient.addGroupWithDescription(getFirewallPrefix() + "KA_" + siteNumber, "octo-prio:1000, whitelist-only", groupType.Device);

            FirewallDirectoryService firewall = new FirewallDirectoryService(FirewallObjectType.Exam);
            firewall.CreateWhitelist(properties, siteNumber);

            if (cpm != null)
            {
                foreach (SPUser newUser in participants)
                {
                    var samName = cpm.DecodeClaim(newUser.LoginName).Value;

                    // The greedy ".*" consumes everything up to the last backslash, so "corp\abc"
                    // becomes "abc". A value without a backslash does not match and is left as it
                    // is.
                    samName = Regex.Replace(samName, @".*\\(.*)", "$1", RegexOptions.None);

                    string Firstname = "";
                    string Lastname = "";
                    if (newUser.Name != null)
                    {
                        // Name is split on single spaces: a one-word name has no second part and
                        // gets an empty last name, and for names with more parts only the first two are used.
                        Firstname = newUser.Name.Split(' ')[0].ToString();
                        Lastname = newUser.Name.Contains(" ") ? newUser.Name.Split(' ')[1].ToString() : "";
                    }

                    // Truncation to three characters happens before transliteration, so "Jörg"
                    // becomes "jör" and then "joer", and a segment can end up longer than three
                    // characters.
                    string firstnameSegment = RemoveSpecialCharacters(Firstname.ToLower());
                    if (Firstname.Length > 3) firstnameSegment = RemoveSpecialCharacters(Firstname.Substring(0, 3).ToLower());

                    string lastnameSegment = RemoveSpecialCharacters(Lastname.ToLower());
                    if (Lastname.Length > 3) lastnameSegment = RemoveSpecialCharacters(Lastname.Substring(0, 3).ToLower());

                    // For a participant named "Ida Kern" on site "42", this creates login
                    // "ka.42.ida.ker" with last name "Kern (KA)". A null name gives "ka.42..". The
                    // login name that is actually used comes back in status.UserInfo.
                    StatusReport status = Configuration.WebServicesConfiguration.UserDirectoryServiceClient.addStudent(Firstname, Lastname + " (KA)", "ka." + siteNumber + "." + firstnameSegment + "." + lastnameSegment, Password, "", "Klassenarbeiten", "KA_" + siteNumber);
                    var externalUserName = status.UserInfo;
                    Configuration.WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(externalUserName, "G_Klassenarbeiten");

                    if (IsFirewallActivated())
                    {
                        Configuration.WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(externalUserName, getFirewallPrefix() + "KA_" + siteNumber);
                    }

                    // Qualifying the returned name with the domain lets SharePoint resolve the new
                    // directory account into a site user.
                    SPUser admUser = properties.Web.EnsureUser(CommonService.GetDomain() + "\\" + externalUserName);
                    test.Add(admUser);
                }
                // The user whose action raised the item event is put into the "G_KA_" group for
                // this site, and removeGroups deletes that group later.
                SPUser currentUser = properties.Web.CurrentUser;
                var samNameUser = cpm.DecodeClaim(currentUser.LoginName).Value;
                samNameUser = Regex.Replace(samNameUser, @".*\\(.*)", "$1", RegexOptions.None);
                Configuration.WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(samNameUser, "G_KA_" + siteNumber);
            }
            return test;
        }

        internal void addFirewallGroup(string ExamTitle)
        {
            if (IsFirewallActivated())
            {
                Configuration.WebServicesConfiguration.GroupDirectoryServiceClient.addGroup(Shared.Enums.FieldNames.ExamNoInternetGroup, groupType.Other);
            }
        }

        /// <summary>
        /// The firewall setting is read when this runs, not when the groups were created, so the
        /// firewall group is deleted only if the firewall is enabled at removal time.
        /// </summary>
        internal void removeGroups(string ExamTitle, string siteNumber)
        {
            Configuration.WebServicesConfiguration.GroupDirectoryServiceClient.deleteGroup("G_KA_" + siteNumber);
            if (IsFirewallActivated())
            {
                Configuration.WebServicesConfiguration.GroupDirectoryServiceClient.deleteGroup(getFirewallPrefix() + "KA_" + siteNumber);
            }
        }

        /// <summary>
        /// Adds each user's bare account name to the firewall group named from the cleaned exam
        /// title, which is the same name removeUsersFromFirewall removes from. The firewall setting
        /// is queried once per user.
        /// </summary>
        internal void addUsersToFirewall(string ExamTitle, List<SPUser> users)
        {
            SPClaimProviderManager cpm = SPClaimProviderManager.Local;
            if (cpm != null)
            {
                foreach (SPUser newUser in users)
                {
                    var samName = cpm.DecodeClaim(newUser.LoginName).Value;

                    samName = Regex.Replace(samName, @".*\\(.*)", "$1", RegexOptions.None);
                    if (IsFirewallActivated())
                    {
                        Configuration.WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(samName, getFirewallPrefix() + "Klassenarbeit_" + RemoveSpecialCharacters(ExamTitle));
                    }
                }
            }
        }

        /// <summary>
        /// Enables each user's directory account by the bare account name decoded from the
        /// SharePoint claim.
        /// </summary>
        internal void enableUsers(List<SPUser> users)
        {
            SPClaimProviderManager cpm = SPClaimProviderManager.Local;
            if (cpm != null)
            {
                foreach (SPUser newUser in users)
                {
                    var samName = cpm.DecodeClaim(newUser.LoginName).Value;
                    samName = Regex.Replace(samName, @".*\\(.*)", "$1", RegexOptions.None);
                    Configuration.WebServicesConfiguration.UserDirectoryServiceClient.enableAccount(samName);
                }
            }
        }

        internal void disableUsers(List<SPUser> users)
        {
            SPClaimProviderManager cpm = SPClaimProviderManager.Local;
            if (cpm != null)
            {
                foreach (SPUser newUser in users)
                {
                    var samName = cpm.DecodeClaim(newUser.LoginName).Value;
                    samName = Regex.Replace(samName, @".*\\(.*)", "$1", RegexOptions.None);
                    Configuration.WebServicesConfiguration.UserDirectoryServiceClient.disableAccount(samName);
                }
            }
        }

        /// <summary>
        /// Works on a user field value collection and resolves each entry through its User before
        /// decoding the claim.
        /// </summary>
        internal void removeUsersFromFirewall(string ExamTitle, SPFieldUserValueCollection users)
        {
            SPClaimProviderManager cpm = SPClaimProviderManager.Local;
            if (cpm != null)
            {
                foreach (SPFieldUserValue newUser in users)
                {
                    var samName = cpm.DecodeClaim(newUser.User.LoginName).Value;
                    samName = Regex.Replace(samName, @".*\\(.*)", "$1", RegexOptions.None);
                    if (IsFirewallActivated())
                    {
                        Configuration.WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(samName, getFirewallPrefix() + "Klassenarbeit_" + RemoveSpecialCharacters(ExamTitle));
                    }
                }
            }
        }

        #region Helper functions

        /// <summary>
        /// Convert.ToBoolean on the raw setting value; a null value reads as false.
        /// </summary>
        private bool IsFirewallActivated()
        {
            return Convert.ToBoolean(CommonService.GetSettingItem("FirewallEnabled"));
        }

        internal string getFirewallPrefix()
        {
            return CommonService.GetSettingItem("FirewallPrefix").ToString();
        }

        /// <summary>
        /// Strips the characters Windows forbids in file names, turns spaces into hyphens and
        /// transliterates German umlauts and ß. For example, "Unit 3: Ä" becomes "Unit 3 Ä", then
        /// "Unit-3-Ä", then "Unit-3-Ae".
        /// </summary>
        internal static string RemoveSpecialCharacters(string FolderName)
        {
            string stringWithRemovedSpecialChars;
            stringWithRemovedSpecialChars = Regex.Replace(FolderName, @"[\\/:*?""<>|]", string.Empty);
            stringWithRemovedSpecialChars = stringWithRemovedSpecialChars.Replace(" ", "-");
            stringWithRemovedSpecialChars = stringWithRemovedSpecialChars.Replace("ä", "ae");
            stringWithRemovedSpecialChars = stringWithRemovedSpecialChars.Replace("ö", "oe");
            stringWithRemovedSpecialChars = stringWithRemovedSpecialChars.Replace("ü", "ue");
            stringWithRemovedSpecialChars = stringWithRemovedSpecialChars.Replace("ß", "ss");
            stringWithRemovedSpecialChars = stringWithRemovedSpecialChars.Replace("Ä", "Ae");
            stringWithRemovedSpecialChars = stringWithRemovedSpecialChars.Replace("Ö", "Oe");
            stringWithRemovedSpecialChars = stringWithRemovedSpecialChars.Replace("Ü", "Ue");
            return stringWithRemovedSpecialChars;
        }

        private string getPasswordConfig()
        {
            return CommonService.GetSettingItem("StudentDefaultPassword").ToString();
        }

        #endregion
        #region Parse Exam Users for Startup

        /// <summary>
        /// Each non-empty line of the field is a bare account name, and it is qualified with the
        /// domain before being resolved to a SharePoint user. ReadLine splits on CR, LF or CRLF. A
        /// line of only spaces is not empty and is still processed.
        /// </summary>
        internal List<SPUser> ParseExamUsers(SPItemEventProperties properties, string originalUsersField)
        {
            List<SPUser> users = new List<SPUser>();
            using (System.IO.StringReader reader = new System.IO.StringReader(originalUsersField))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line != string.Empty)
                    {
                        var user = properties.Web.EnsureUser(CommonService.GetDomain() + "\\" + line);
                        users.Add(user);
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// Unlike ParseExamUsers, these methods pass each line straight to the directory client
        /// without the domain prefix.
        /// </summary>
        internal void ParseAndEnableExamUsers(SPItemEventProperties properties, string originalUsersField)
        {
            using (System.IO.StringReader reader = new System.IO.StringReader(originalUsersField))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line != string.Empty)
                        Configuration.WebServicesConfiguration.UserDirectoryServiceClient.enableAccount(line);
                }
            }
        }

        internal void ParseAndDisableExamUsers(SPItemEventProperties properties, string originalUsersField)
        {
            using (System.IO.StringReader reader = new System.IO.StringReader(originalUsersField))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line != string.Empty)
                        Configuration.WebServicesConfiguration.UserDirectoryServiceClient.disableAccount(line);
                }
            }
        }

        internal void ParseUsersAndChangePassword(SPItemEventProperties properties, string originalUsersField,string password)
        {
            using (System.IO.StringReader reader = new System.IO.StringReader(originalUsersField))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line != string.Empty)
                        Configuration.WebServicesConfiguration.UserDirectoryServiceClient.setPassword(line, password);
                }
            }
        }
        #endregion

        #region Delete Users
        internal void ParseAndDeleteExamUsers(SPItemEventProperties properties, string originalUsersField)
        {
            using (System.IO.StringReader reader = new System.IO.StringReader(originalUsersField))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line != string.Empty)
                        Configuration.WebServicesConfiguration.UserDirectoryServiceClient.deleteUser(line, userType.Researcher);
                }
            }
        }

        /// <summary>
        /// For each listed account, the account's exam folder is removed first, and then the
        /// directory account is deleted.
        /// </summary>
        internal void ParseAndDeleteExamUserDirectorys(SPItemEventProperties properties, string originalUsersField,string siteNumber)
        {
            using (System.IO.StringReader reader = new System.IO.StringReader(originalUsersField))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line != string.Empty)
                    {
                        try
                        {
                            string rootFolder = Path.GetFullPath(@"D:\MLData\Klassenarbeiten\");
                            string baseFolder = Path.GetFullPath(@"D:\MLData\Klassenarbeiten\KA_" + siteNumber + @"\");
                            // The line is resolved relative to the site folder, and the trailing
                            // separator is trimmed so that the prefix checks below compare like
                            // with like.
                            string userFolder = Path.GetFullPath(baseFolder + line).TrimEnd(Path.DirectorySeparatorChar);
                            // Deletes only a folder strictly inside this site's folder. A line
                            // such as "..\x" resolves outside it, and "." resolves to the site
                            // folder itself without its trailing separator, so both are skipped.
                            if (baseFolder.StartsWith(rootFolder, StringComparison.OrdinalIgnoreCase)
                                && baseFolder.Length > rootFolder.Length
                                && userFolder.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase)
                                && userFolder.Length > baseFolder.Length)
                            {
                                DeleteDirectory(userFolder, true);
                            }
                        }
                        catch { }

                        Configuration.WebServicesConfiguration.UserDirectoryServiceClient.deleteUser(line, userType.Researcher);
                    }
                }
            }
        }

        /// <summary>
        /// Non-recursive form: Directory.Delete fails if the folder still contains subfolders.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            DeleteDirectory(path, false);
        }

        /// <summary>
        /// Works depth first. Subfolders are emptied and removed before this folder's own files,
        /// and the folder itself is removed last, once it is empty.
        /// </summary>
        public static void DeleteDirectory(string path, bool recursive)
        {
            if (recursive)
            {
                var subfolders = Directory.GetDirectories(path);
                foreach (var s in subfolders)
                {
                    DeleteDirectory(s, recursive);
                }
            }

            var files = Directory.GetFiles(path);
            foreach (var f in files)
            {
                var attr = File.GetAttributes(f);
                // File.Delete throws on read-only files, so the read-only bit is cleared first.
                // XOR is safe here because the bit is known to be set.
                if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(f, attr ^ FileAttributes.ReadOnly);
                }
                File.Delete(f);
            }

            Directory.Delete(path);
        }

        /// <summary>
        /// Asks the REST core service for the user and returns its IsTeacher flag. The result is
        /// passed out of the void delegate through a captured local.
        /// </summary>
        internal bool IsTeacher(String Username)
        {
            bool IsTeacherValue = false;
            // Elevation makes the request run as the process identity, and UseDefaultCredentials
            // sends that identity's credentials.
            SPSecurity.RunWithElevatedPrivileges(() => {
                var userClient = new RestSharp.RestClient("https://coreservice.example:43123/Services/Core.svc");
                var userRequest = new RestSharp.RestRequest("Users/{Username}", RestSharp.Method.GET);
                userRequest.AddUrlSegment("Username", Username);
                userRequest.UseDefaultCredentials = true;
                var user = userClient.Execute<User>(userRequest);
                IsTeacherValue = user.Data.IsTeacher;
            });
            return IsTeacherValue;
        }
        #endregion
    }

    /// <summary>
    /// Target type that RestSharp fills from the core service response; only IsTeacher is read in
    /// this code.
    /// </summary>
    public class User
    {
        public int ID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public int ClassId { get; set; }
        public int SchoolId { get; set; }
        public string Username { get; set; }
        public string NetworkDrive { get; set; }
        public bool IsTeacher { get; set; }
        public bool IsStudent { get; set; }
        public bool IsExam { get; set; }

        public List<string> SecurityGroups { get; set; }
    }
}
