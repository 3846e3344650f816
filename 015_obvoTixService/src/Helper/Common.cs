/*
 * Gives static access to values kept in SettingsRepository, plus string helpers for names and for
 * school-year numbers. Each setting property creates a new repository and performs a fresh Find on
 * every read, so no value is cached between calls. The school-year helpers differ only in where
 * the digits must sit: at the end of a group name, at the start of a URL segment, or after a path
 * separator.
 */
using obvoTix.Service.Models;
using System;
using System.Web;
using RestSharp;
using Newtonsoft.Json;
using obvoTix.Service.Controllers;
using System.Web.UI;
using System.Text.RegularExpressions;
using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Repositories;

using System.Net.NetworkInformation;
using Microsoft.SharePoint;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using Directory = System.IO.Directory;
using Microsoft.VisualBasic.FileIO;
using obvoTix.Service.Controllers.SharePoint;
using System.Management;
using System.Security.Policy;
using System.Security.Cryptography;

namespace obvoTix.Service.Helper
{
    public static class Common
    {
        public static string Domain
        {
            get
            {
                return new SettingsRepository().Find("Domain").Value;
            }
        }

        /// <summary>
        /// Extension method that first spells out German umlauts and ß, then strips every character
        /// that is not an ASCII letter or digit. "Müller-Groß 5a" becomes "MuellerGross5a".
        /// </summary>
        public static string RemoveSpecialCharacters(this string input)
        {
            input = input.Replace("ä", "ae");
            input = input.Replace("ü", "ue");
            input = input.Replace("ö", "oe");
            input = input.Replace("ß", "ss");
            input = input.Replace("Ä", "Ae");
            input = input.Replace("Ö", "Oe");
            input = input.Replace("Ü", "Ue");

            return Regex.Replace(input, "[^a-zA-Z0-9]", string.Empty);
        }

        /// <summary>
        /// Same spelling rules, but dot and hyphen survive the filter. "Anna-Lena.Müller" becomes
        /// "Anna-Lena.Mueller".
        /// </summary>
        public static string RemoveSpecialCharactersFromAccounts(string input)
        {
            input = input.Replace("ä", "ae");
            input = input.Replace("ü", "ue");
            input = input.Replace("ö", "oe");
            input = input.Replace("ß", "ss");
            input = input.Replace("Ä", "Ae");
            input = input.Replace("Ö", "Oe");
            input = input.Replace("Ü", "Ue");

            return Regex.Replace(input, "[^a-zA-Z0-9.-]", string.Empty);
        }

        public static string FirewallPrefix
        {
            get
            {
                return new SettingsRepository().Find("FirewallPrefix").Value;
            }
        }

        public static bool IsFirewallActivated()
        {
            // Convert.ToBoolean accepts "true" or "false" in any case and returns false for a null
            // value. Any other text throws FormatException.
            return Convert.ToBoolean(new SettingsRepository().Find("FirewallEnabled").Value);
        }

        public static string CurrentSchoolYear
        {
            get
            {
                return new SettingsRepository().Find("SchoolYear").Value;
            }
        }

        public static string SchoolUrl
        {
            get
            {
                return new SettingsRepository().Find("SchoolUrl").Value;
            }
        }

        public static string WorkspaceUrl
        {
            get
            {
                return new SettingsRepository().Find("WorkUrl").Value;
            }
        }

        public static string MySiteUrl
        {
            get
            {
                return new SettingsRepository().Find("MySiteUrl").Value;
            }
        }

        public static string ExamUrl
        {
            get
            {
                return new SettingsRepository().Find("ExamUrl").Value;
            }
        }

        public static string GetSchoolYearFromGroup(string Group)
        {
            // Matches an underscore followed by digits at the end. "Klasse5a_1920" gives "1920", a
            // name without a trailing underscore gives "", and "Klasse_" also gives "" because the
            // digits are optional.
            Regex regex = new Regex(@"_\d*$");
            Match match = regex.Match(Group);

            if (match.Success)
            {
                return match.Value.Replace("_", "");
            }

            return "";
        }

        public static string GetSchoolYearFromUrl(string Url)
        {
            if (string.IsNullOrEmpty(Url))
            {
                return "";
            }

            // Takes the digits before an underscore at the very start. "1920_5a" gives "1920", and
            // "5a_x" gives "".
            Regex regex = new Regex(@"^\d*_");
            Match match = regex.Match(Url);

            if (match.Success)
            {
                return match.Value.Replace("_", "");
            }

            return "";
        }

        public static string GetSchoolYearFromString(string Text)
        {
            // Accepts the digits-plus-underscore pattern at the start or right after a slash or
            // backslash, and only the first occurrence counts. "share\1920_5a\x" gives "1920".
            Regex regex = new Regex(@"(^\d*_|\\\d*_|\/\d*_)");
            Match match = regex.Match(Text);

            if (match.Success)
            {
                return match.Value.Replace("_", "").Replace(@"\", "").Replace(@"/", "");
            }

            return "";
        }
    }
}
