/*
 * Loads the service settings once per instance: every appSettings key from the web configuration,
 * followed by fixed fields read from item 1 of a SharePoint list when a SchoolUrl key exists. Find
 * looks settings up by name, ignoring case, and takes the first match, so an appSettings key
 * shadows a SharePoint setting of the same name. The class also maps model property names to
 * SharePoint field names and to Active Directory attribute names for callers that translate
 * between the three.
 */
using obvoTix.Service.Interfaces;
using obvoTix.Service.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using Microsoft.SharePoint;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Configuration;

namespace obvoTix.Service.Repositories
{
    /// <summary>
    /// Repo für die Einstellungen
    /// </summary>
    public class SettingsRepository : ISettingsRepository
    {
        #region Fields

        /// <summary>
        /// Static and never changed here; GetCacheKey only hands it out.
        /// </summary>
        private static string _settingsCacheKey = "obvoTixSettingsCacheKey";
        /// <summary>
        /// Filled once by the constructor and never refreshed, so configuration changes are only
        /// seen by instances created afterwards.
        /// </summary>
        private List<Setting> _settings;
        /// <summary>
        /// Model property names as keys, SharePoint field names as values. Keys must stay unique,
        /// because Dictionary.Add throws on a duplicate and would make every construction fail.
        /// </summary>
        private Dictionary<string, string> sharePointMapping;
        
        #endregion Fields

        #region Constructors

        public SettingsRepository()
        {
            User u = new User();
            Student s = new Student();
            Teacher t = new Teacher();
            // Configuration loads before the mappings are built, so a loading error throws from
            // the constructor and no instance is created.
            _settings = GetConfiguration();
            sharePointMapping = new Dictionary<string, string>();

            sharePointMapping.Add("Username", "Benutzername");
            sharePointMapping.Add("Firstname", "FirstName");
            sharePointMapping.Add("Lastname", "Nachname");
            sharePointMapping.Add("ID", "StudentID");
            sharePointMapping.Add("eMail", "EMail");
            sharePointMapping.Add("MySite", "Netzlaufwerk");
            sharePointMapping.Add("School", "SchulartenLookup");
            sharePointMapping.Add("Enabled", "IstDeaktiviert");
            sharePointMapping.Add("UserCannotChangePassword", "KennwortAenderbar");
            sharePointMapping.Add("ExpirePasswordNow", "Kennwortzuruecksetzen");
            sharePointMapping.Add("PasswordNeverExpires", "PasswordNeverExpires");
            sharePointMapping.Add("IsInternetLocked", "Internetsperre");
            sharePointMapping.Add("SchoolYear", "Schuljahr");
            sharePointMapping.Add("SchoolClass","KlassenLookup");
        }

        /// <summary>
        /// The live dictionary is returned, so a caller that edits it changes later lookups on this
        /// instance.
        /// </summary>
        public Dictionary<string, string> GetSharePointProperties()
        {
            return sharePointMapping;
        }

        public string GetSharePointPropertyName(string PropertyName)
        {
            try
            {
                // Keys are matched ignoring case, so username gives Benutzername. With no match,
                // FirstOrDefault yields the default KeyValuePair and the result is null, not
                // empty. Only a null PropertyName throws inside and returns string.Empty.
                var k = sharePointMapping.Where(m => m.Key.ToLower() == PropertyName.ToLower()).FirstOrDefault();
                return k.Value;
            }
            catch
            {
                return string.Empty;
            }
        }

        public string GetSharePointPropertyName<T>(string PropertyName)
        {
            try
            {
                // GetProperty is case-sensitive and sees only public properties, so the lookup
                // runs only when T has a property spelled exactly so; otherwise the result is
                // null. The mapping lookup itself ignores case, as in the overload above.
                if(typeof(T).GetProperty(PropertyName) != null)
                {
                    var k = sharePointMapping.Where(m => m.Key.ToLower() == PropertyName.ToLower()).FirstOrDefault();
                    return k.Value;
                }
                return null;
            }
            catch
            {
                return string.Empty;
            }
        }

        public string GetDirectoryPropertyName(string PropertyName)
        {
            // The Active Directory mapping is rebuilt on every call. Lookups follow the same rules
            // as GetSharePointPropertyName: SchoolClass gives department, an unknown name gives
            // null and a null name gives string.Empty.
            Dictionary<string, string> ADProps = new Dictionary<string, string>();
            User u = new User();
            Student s = new Student();
            Teacher t = new Teacher();
            ADProps.Add("Username", "sAMAccountName");
            ADProps.Add("Firstname", "givenName");
            ADProps.Add("Lastname", "sn");
            ADProps.Add("ID", "employeeID");
            ADProps.Add("Role", "employeeType");
            ADProps.Add("eMail", "mail");
            ADProps.Add("Birthday", "description");
            ADProps.Add("HomeDirectory", "homeDirectory");
            ADProps.Add("MySite", "homeDrive");
            ADProps.Add("ProfilePath", "profilePath");
            ADProps.Add("School", "businessCategory");
            ADProps.Add("SchoolLong", "company");
            ADProps.Add("SecurityGroups", "securityGroups");
            ADProps.Add("WorkspaceUrls", "labeledURI");
            ADProps.Add("Password", "password");
            ADProps.Add("Enabled", "Enabled");
            ADProps.Add("PasswordNeverExpires", "PasswordNeverExpires");
            ADProps.Add("ExpirePasswordNow", "ExpirePasswordNow");
            ADProps.Add("UserCannotChangePassword", "UserCannotChangePassword");
            ADProps.Add("InternetLockInfo", "altSecurityIdentities");
            ADProps.Add("IsInternetLocked", "wwwHomePage");
            ADProps.Add("SchoolYear", "departmentNumber");
            ADProps.Add("SchoolClass", "department");
            ADProps.Add("Initials", "initials");

            try
            {
                var k = ADProps.Where(m => m.Key.ToLower() == PropertyName.ToLower()).FirstOrDefault();
                return k.Value;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Holt einzelne Einstellung
        /// </summary>
        /// <param name="Name">Name der gesuchten Einstellung</param>
        /// <returns>Setting</returns>
        public Setting Find(string Name)
        {
            // Returns the first match by Name, ignoring case, or null when there is none. Callers
            // such as the fileshare code read .Value at once and so throw NullReferenceException
            // for a missing setting.
            return _settings.Where(s => s.Name.ToLower() == Name.ToLower()).FirstOrDefault();
        }

        /// <summary>
        /// Holt alle Einstellungen
        /// </summary>
        /// <returns>IEnumerable/Setting</returns>
        public List<Setting> GetAll()
        {
            // Returns the internal list itself, so a caller's edits show up in later Find calls.
            return _settings;
        }

        public string GetCacheKey()
        {
            return _settingsCacheKey;
        }

        /// <summary>
        /// Holt die Konfiguration ab
        /// </summary>
        /// <returns>List/Setting</returns>
        private static List<Setting> GetConfiguration()
        {
            // Base settings come first, so Find prefers an appSettings key over a SharePoint
            // setting of the same name, for example SchoolYear.
            List<Setting> settings = new List<Setting>();
            settings.AddRange(GetBaseConfiguration());
            settings.AddRange(GetSchoolConfiguration());

            return settings;
        }

        /// <summary>
        /// Holt die config-Keys aus
        /// </summary>
        /// <returns>List/Setting</returns>
        private static List<Setting> GetBaseConfiguration()
        {
            List<Setting> settings = new List<Setting>();
            // Without any appSettings keys, loading fails with NullReferenceException and the
            // repository cannot be built.
            if (!WebConfigurationManager.AppSettings.HasKeys())
            {
                throw new NullReferenceException("Konfiguration konnte nicht geladen werden!");
            }
            foreach (string settingName in WebConfigurationManager.AppSettings.Keys)
            {
                Setting s = new Setting();
                s.Name = settingName;

                // GetValues returns every value stored under the key. Only the first is kept, and
                // a key with no values leaves Value unset.
                if (WebConfigurationManager.AppSettings.GetValues(settingName) != null)
                {
                    s.Value = WebConfigurationManager.AppSettings.GetValues(settingName)[0];
                }
                settings.Add(s);
            }
            return settings;
        }

        private static List<Setting> GetSchoolConfiguration()
        {
            List<Setting> settings = new List<Setting>();
            // Without a SchoolUrl key, only appSettings are used and no SharePoint call is made.
            if(WebConfigurationManager.AppSettings["SchoolUrl"] == null)
            {
                return new List<Setting>();
            }
            // Opening the site with SPUserToken.SystemAccount reads the list with the system
            // account's rights, not the current user's; the using blocks dispose the site and the
            // web.
            using (SPSite site = new SPSite(WebConfigurationManager.AppSettings["SchoolUrl"], SPUserToken.SystemAccount))
            {

                using (SPWeb web = site.OpenWeb())
                {
                    // All school settings come from the single item with ID 1 in the
                    // Basiseinstellungen list, which is addressed relative to the site.
                    SPListItem settingsItem = web.GetList("/schulkonsole/Lists/Basiseinstellungen").Items.GetItemById(1);
                    if(settingsItem == null)
                    {
                        return null;
                    }
                    Setting s = new Setting();
                    
                    s.Name = "SchoolYear";
                    // Every field is read with Convert.ToString(), so an empty field gives an
                    // empty value.
                    s.Value = Convert.ToString(settingsItem["Schuljahr"]);
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "FirewallEnabled";
                    s.Value = Convert.ToString(settingsItem["Firewallaktivieren"]);
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "FirewallCategory";
                    s.Value = Convert.ToString(settingsItem["FirewallKategorie"]);
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "FirewallPrefix";
                    s.Value = Convert.ToString(settingsItem["FirewallPrefix"]);
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "TeacherMailEnabled";
                    s.Value = Convert.ToString(settingsItem["MailTeacherEnabled"]);
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "TeacherMailSuffix";
                    s.Value = Convert.ToString(settingsItem["MailSuffixTeacher"]);
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "TeacherUsernamePolicy";
                    // Lookup fields hold their text in the id;#value form. SPFieldLookupValue
                    // parses that form and LookupValue keeps only the text part, while an empty
                    // field gives string.Empty.
                    s.Value = settingsItem["BenutzernameLehrer"] == null ? string.Empty : new SPFieldLookupValue(settingsItem["BenutzernameLehrer"].ToString()).LookupValue;
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "TeacherDefaultPassword";
                    s.Value = Convert.ToString(settingsItem["PasswortLehrer"]);
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "StudentMailEnabled";
                    s.Value = Convert.ToString(settingsItem["MailStudentEnabled"]);
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "StudentMailSuffix";
                    s.Value = Convert.ToString(settingsItem["MailSuffixStudent"]);
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "StudentUsernamePolicy";
                    s.Value = settingsItem["BenutzernameSchueler"] == null ? string.Empty : new SPFieldLookupValue(settingsItem["BenutzernameSchueler"].ToString()).LookupValue;
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "StudentDefaultPassword";
                    s.Value = Convert.ToString(settingsItem["PasswortSchueler"]);
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "PasswordLength";
                    // Numeric fields such as the password length are stored as the text
                    // Convert.ToString produces.
                    s.Value = Convert.ToString(settingsItem["Kennwortlaenge"]);
                    settings.Add(s);

                    s = new Setting();
                    s.Name = "PasswordPolicy";
                    s.Value = Convert.ToString(settingsItem["KennwortRichtlinie"]);
                    settings.Add(s);
                    
                }
            }
            return settings;
        }

        #endregion Methods
    }
}
