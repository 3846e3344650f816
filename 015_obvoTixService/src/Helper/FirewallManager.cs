/*
 * Writes URL lists for a firewall as files in a configured folder. The constructors read the
 * folder, prefixes and release-flag suffix from the application's config file. The title-based
 * constructor also derives a list file name and a flag file name from the title and list type.
 * CreateFilesWithUrls writes the list, then an empty file whose name adds the flag suffix. Only
 * the two-argument constructor sets the file names.
 */
using obvoTix.DirectoryService.Classes;
using obvoTix.Service.Helper;
using obvoTix.Service.Models;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace obvoTix.Service.Helper
{
    public class FirewallManager
    {
        /// <summary>
        /// Read from AppSettings, so FirewallPrefix here is the config-file value, not the
        /// SettingsRepository value behind Common.FirewallPrefix.
        /// </summary>
        public string FirewallPath;
        public string FirewallPrefix;
        public string FirewallFileReleaseFlag;
        public string FirewallWhitelistPrefix;
        public string FirewallBlacklistPrefix;

        private string Filename;
        private string FilenameWithReleaseFlag;

        public FirewallManager()
        {
            FirewallPath = ConfigurationManager.AppSettings["FirewallPath"];
            FirewallPrefix = ConfigurationManager.AppSettings["FirewallPrefix"];
            FirewallFileReleaseFlag = ConfigurationManager.AppSettings["FirewallFileReleaseFlag"];
            FirewallWhitelistPrefix = ConfigurationManager.AppSettings["FirewallWhitelistPrefix"];
            FirewallBlacklistPrefix = ConfigurationManager.AppSettings["FirewallBlacklistPrefix"];
        }

        public FirewallManager(string Title, FirewallType Firewall)
        {
            FirewallPath = ConfigurationManager.AppSettings["FirewallPath"];
            FirewallPrefix = ConfigurationManager.AppSettings["FirewallPrefix"];
            FirewallFileReleaseFlag = ConfigurationManager.AppSettings["FirewallFileReleaseFlag"];
            FirewallWhitelistPrefix = ConfigurationManager.AppSettings["FirewallWhitelistPrefix"];
            FirewallBlacklistPrefix = ConfigurationManager.AppSettings["FirewallBlacklistPrefix"];
            GetFilenames(Title, Firewall);
        }

        /// <summary>
        /// With blacklist prefix "bl", FirewallPrefix "fw_" and flag "ready", title "5a" gives
        /// "bl.fw_5a" and "bl.fw_5a.ready". The global blacklist title gives "bl" and "bl.ready".
        /// </summary>
        private void GetFilenames(string Title, FirewallType Firewall)
        {
            if (Firewall == FirewallType.Blacklist)
            {
                // Only these exact titles select the global file, which has no FirewallPrefix or
                // title part.
                if (Title == "GlobalSchoolBlacklist")
                {
                    Filename = string.Format("{0}", FirewallBlacklistPrefix);
                    FilenameWithReleaseFlag = string.Format("{0}.{1}", FirewallBlacklistPrefix, FirewallFileReleaseFlag);
                }
                else
                {
                    Filename = string.Format("{0}.{1}{2}", FirewallBlacklistPrefix, FirewallPrefix, Title);
                    FilenameWithReleaseFlag = string.Format("{0}.{1}{2}.{3}", FirewallBlacklistPrefix, FirewallPrefix, Title, FirewallFileReleaseFlag);
                }
            }
            else if(Firewall == FirewallType.Whitelist)
            {
                if (Title == "GlobalSchoolWhitelist")
                {
                    Filename = string.Format("{0}", FirewallWhitelistPrefix);
                    FilenameWithReleaseFlag = string.Format("{0}.{1}", FirewallWhitelistPrefix, FirewallFileReleaseFlag);
                }
                else
                {
                    Filename = string.Format("{0}.{1}{2}", FirewallWhitelistPrefix, FirewallPrefix, Title);
                    FilenameWithReleaseFlag = string.Format("{0}.{1}{2}.{3}", FirewallWhitelistPrefix, FirewallPrefix, Title, FirewallFileReleaseFlag);
                }
            }
            else
            {
                // Any other FirewallType makes the title-based constructor throw.
                throw new Exception("Firewall Type is not supported");
            }
        }

        public void CreateFilesWithUrls(IEnumerable<string> URLs)
        {
            try
            {
                // The content starts with a line break and puts each URL on its own line. A null
                // or empty list yields a file holding only one line break.
                string urlString = Environment.NewLine;

                if (URLs != null)
                {
                    foreach (string url in URLs)
                    {
                        urlString += url + Environment.NewLine;
                    }
                }

                // The list is written before the flag file, so a failed list write skips the flag.
                // Every exception is passed to LogService.WriteError and not rethrown.
                File.WriteAllText(FirewallPath + "\\" + Filename, urlString, Encoding.UTF8);
                File.WriteAllText(FirewallPath + "\\" + FilenameWithReleaseFlag, "", Encoding.UTF8);
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
            }
        }
    }
}
