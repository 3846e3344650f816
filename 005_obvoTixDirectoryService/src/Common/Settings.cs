/*
 * Builds one flat list of named settings from two sources and keeps it in CacheManager for a day.
 * The constructor asks CacheManager for the list under SettingsCacheKey and passes
 * GetConfiguration as the loader. The loader appends the app.config values first and then the
 * values read from row 1 of a SharePoint settings list. Each item pairs a Name with a Value whose
 * type depends on its source: strings from the app settings, and int, bool or string from the list
 * row. The name FirewallPrefix appears in both parts, so the combined list holds it twice, with
 * the app setting first.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Microsoft.SharePoint;

namespace obvoTix.DirectoryService.Common
{
    /// <summary>
    /// Callers build an instance and read Cache; the class itself offers no lookup by name, so
    /// callers search the list themselves.
    /// </summary>
    class Settings
    {
        /// <summary>
        /// Cache key read on each construction; every Settings instance built while it holds the
        /// same value asks CacheManager for the same entry.
        /// </summary>
        public static string SettingsCacheKey = "obvoTixSettingsCacheKey";

        /// <summary>
        /// Returns the list reference stored in _cacheSettings as received from CacheManager; no
        /// copy is made here.
        /// </summary>
        public List<SettingsItem> Cache { get { return _cacheSettings; }}

        List<SettingsItem> _cacheSettings;

        /// <summary>
        /// Internal, so only code in this assembly can create settings; the configuration sources
        /// are read only if CacheManager calls GetConfiguration.
        /// </summary>
        internal Settings()
        {
            // Expiry is computed from UtcNow at construction, one day ahead, which matches the
            // one-day note in the load log messages.
            _cacheSettings = CacheManager<List<SettingsItem>>.Get
                (
                    SettingsCacheKey,
                    GetConfiguration,
                    DateTime.UtcNow.AddDays(1)
                );
        }

        /// <summary>
        /// Loader for the cache: concatenates base and school settings in that order, so every base
        /// item comes before every school item.
        /// </summary>
        static List<SettingsItem> GetConfiguration()
        {
            List<SettingsItem> configuration = new List<SettingsItem>();

            configuration.AddRange(GetBaseConfiguration());

            configuration.AddRange(GetSchoolConfiguration());

            return configuration;
        }

        /// <summary>
        /// Copies a fixed set of 21 keys from the app settings into items; a key absent from the
        /// config file gives a null Value, not an error.
        /// </summary>
        static List<SettingsItem> GetBaseConfiguration()
        {
            Log.WriteInformation("Loading Base Configuration... (Cache expires in 1 day)");

            List<SettingsItem> configuration = new List<SettingsItem>();

            // One variable is reused, but each block assigns a fresh SettingsItem before setting
            // it, so entries already added are not overwritten.
            SettingsItem settingsItem = null;

            settingsItem = new SettingsItem();
            settingsItem.Name = "Domain";
            settingsItem.Value = ConfigurationManager.AppSettings["Domain"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "FQDN";
            settingsItem.Value = ConfigurationManager.AppSettings["FQDN"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "LDAPFQDN";
            settingsItem.Value = ConfigurationManager.AppSettings["LDAPFQDN"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "SchoolUrl";
            settingsItem.Value = ConfigurationManager.AppSettings["SchoolUrl"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "MySiteUrl";
            settingsItem.Value = ConfigurationManager.AppSettings["MySiteUrl"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "WorkUrl";
            settingsItem.Value = ConfigurationManager.AppSettings["WorkUrl"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "ExamUrl";
            settingsItem.Value = ConfigurationManager.AppSettings["ExamUrl"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "FirewallPath";
            settingsItem.Value = ConfigurationManager.AppSettings["FirewallPath"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            // This base FirewallPrefix shares its name with the school-level FirewallPrefix added
            // later, so the list ends up with two items of that name.
            settingsItem.Name = "FirewallPrefix";
            settingsItem.Value = ConfigurationManager.AppSettings["FirewallPrefix"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "FirewallFileReleaseFlag";
            settingsItem.Value = ConfigurationManager.AppSettings["FirewallFileReleaseFlag"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "FirewallWhitelistPrefix";
            settingsItem.Value = ConfigurationManager.AppSettings["FirewallWhitelistPrefix"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "FirewallBlacklistPrefix";
            settingsItem.Value = ConfigurationManager.AppSettings["FirewallBlacklistPrefix"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            // The only entry whose Name differs from its config key: the value comes from
            // FolderMappingServer but is stored as Fileserver.
            settingsItem.Name = "Fileserver";
            settingsItem.Value = ConfigurationManager.AppSettings["FolderMappingServer"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "RootFolder";
            settingsItem.Value = ConfigurationManager.AppSettings["RootFolder"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "AppsRootFolder";
            settingsItem.Value = ConfigurationManager.AppSettings["AppsRootFolder"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "ProfilePath";
            settingsItem.Value = ConfigurationManager.AppSettings["ProfilePath"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "LocalProgramPath";
            settingsItem.Value = ConfigurationManager.AppSettings["LocalProgramPath"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "ShareProgramPath";
            settingsItem.Value = ConfigurationManager.AppSettings["ShareProgramPath"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "OPSIServer";
            settingsItem.Value = ConfigurationManager.AppSettings["OPSIServer"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "OPSIControlScript";
            settingsItem.Value = ConfigurationManager.AppSettings["OPSIControlScript"];
            configuration.Add(settingsItem);

            settingsItem = new SettingsItem();
            settingsItem.Name = "SystemAccounts";
            settingsItem.Value = ConfigurationManager.AppSettings["SystemAccounts"];
            configuration.Add(settingsItem);

            return configuration;
        }

        /// <summary>
        /// Reads the per-school values from one row of a SharePoint list on the site at the
        /// SchoolUrl app setting and converts each field to int, bool or string.
        /// </summary>
        static List<SettingsItem> GetSchoolConfiguration()
        {
            Log.WriteInformation("Loading School Configuration... (Cache expires in 1 day)");

            List<SettingsItem> configuration = new List<SettingsItem>();

            // Takes SchoolUrl straight from ConfigurationManager, not from the base items; site
            // and web are disposed when the block ends, including on the early return below.
            using (SPSite schoolSite = new SPSite(ConfigurationManager.AppSettings["SchoolUrl"]))
            using (SPWeb schoolWeb = schoolSite.OpenWeb())
            {
                // Server-relative URL of the settings list inside that web.
                SPList list = schoolWeb.GetList("/schulkonsole/Lists/Basiseinstellungen");
                // The settings are read only from the row with ID 1; any other rows are ignored.
                SPListItem item = list.Items.GetItemById(1);

                // Returning null here reaches GetConfiguration, where AddRange(null) throws
                // ArgumentNullException, so no settings list is produced.
                if (item == null)
                    return null;

                SettingsItem settingsItem = null;

                settingsItem = new SettingsItem();
                settingsItem.Name = "SchoolYear";
                // Convert.ToInt32 gives 0 for an empty field and rounds a fractional number to the
                // nearest integer, halves going to the even neighbour (2.5 becomes 2).
                settingsItem.Value = Convert.ToInt32(item["Schuljahr"]);
                configuration.Add(settingsItem);

                settingsItem = new SettingsItem();
                settingsItem.Name = "FirewallEnabled";
                // Convert.ToBoolean gives false for an empty field, so an unset flag reads as
                // disabled; a string value must be "True" or "False" or a FormatException is
                // thrown.
                settingsItem.Value = Convert.ToBoolean(item["Firewallaktivieren"]);
                configuration.Add(settingsItem);

                // Text fields use Convert.ToString, so an empty field gives an empty string.
                settingsItem = new SettingsItem();
                settingsItem.Name = "FirewallCategory";
                settingsItem.Value = Convert.ToString(item["FirewallKategorie"]);
                configuration.Add(settingsItem);

                settingsItem = new SettingsItem();
                // Same name as the base FirewallPrefix item; both stay in the list, this one after
                // it.
                settingsItem.Name = "FirewallPrefix";
                settingsItem.Value = Convert.ToString(item["FirewallPrefix"]);
                configuration.Add(settingsItem);

                settingsItem = new SettingsItem();
                settingsItem.Name = "TeacherMailEnabled";
                settingsItem.Value = Convert.ToBoolean(item["MailTeacherEnabled"]);
                configuration.Add(settingsItem);

                settingsItem = new SettingsItem();
                settingsItem.Name = "TeacherMailSuffix";
                settingsItem.Value = Convert.ToString(item["MailSuffixTeacher"]);
                configuration.Add(settingsItem);

                settingsItem = new SettingsItem();
                settingsItem.Name = "TeacherUsernamePolicy";
                settingsItem.Value = Convert.ToString(item["BenutzernameLehrer"]);
                configuration.Add(settingsItem);

                settingsItem = new SettingsItem();
                settingsItem.Name = "TeacherDefaultPassword";
                // Passed through unchanged as a string, so the default password is held in the
                // cached settings in readable form.
                settingsItem.Value = Convert.ToString(item["PasswortLehrer"]);
                configuration.Add(settingsItem);

                settingsItem = new SettingsItem();
                settingsItem.Name = "StudentMailEnabled";
                settingsItem.Value = Convert.ToBoolean(item["MailStudentEnabled"]);
                configuration.Add(settingsItem);

                settingsItem = new SettingsItem();
                settingsItem.Name = "StudentMailSuffix";
                settingsItem.Value = Convert.ToString(item["MailSuffixStudent"]);
                configuration.Add(settingsItem);

                settingsItem = new SettingsItem();
                settingsItem.Name = "StudentUsernamePolicy";
                settingsItem.Value = Convert.ToString(item["BenutzernameSchueler"]);
                configuration.Add(settingsItem);

                settingsItem = new SettingsItem();
                settingsItem.Name = "StudentDefaultPassword";
                settingsItem.Value = Convert.ToString(item["PasswortSchueler"]);
                configuration.Add(settingsItem);

                settingsItem = new SettingsItem();
                settingsItem.Name = "PasswordLength";
                // Same conversion as SchoolYear: an empty length field becomes 0.
                settingsItem.Value = Convert.ToInt32(item["Kennwortlaenge"]);
                configuration.Add(settingsItem);

                settingsItem = new SettingsItem();
                settingsItem.Name = "PasswordPolicy";
                settingsItem.Value = Convert.ToString(item["KennwortRichtlinie"]);
                configuration.Add(settingsItem);
            }

            // Reached only when the row was found; holds 14 items in fixed order, giving 35 items
            // once joined with the base list.
            return configuration;
        }
    }
}
