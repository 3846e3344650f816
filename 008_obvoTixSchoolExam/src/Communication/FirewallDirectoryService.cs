/*
 * Builds, removes and names firewall whitelists for exam sites and closes the firewall directory
 * client. CreateWhitelist and RemoveWhitelist both use the title "Klassenarbeiten_" plus site
 * number, so a whitelist created for a site can be removed with the same number. The URL list
 * comes from the item's "WhitelistUrls" field plus one fixed internal address, with duplicates
 * removed. GetTitle builds the same kind of title from the item's URL field and supports only the
 * Exam object type.
 */
using Microsoft.SharePoint;
using obvoTix.School.Exam.Configuration;
using obvoTix.ServiceReferences.FirewallDirectoryService;
using obvoTix.Shared.Classes;
using obvoTix.School.Exam.Shared.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using obvoTix.School.Exam.Shared;

namespace obvoTix.School.Exam.Communication
{
    class FirewallDirectoryService
    {
        static SPValueHelper spValueHelper = new SPValueHelper();
        StatusReport statusReport;
        FirewallObjectType firewallObject;

        public FirewallDirectoryService(FirewallObjectType FirewallObject)
        {
            statusReport = new StatusReport();
            firewallObject = FirewallObject;
        }

        internal StatusReport CreateWhitelist(SPItemEventProperties properties, string siteNumber)
        {
            var urls = GetUrlsFromList(properties);
            var title = "Klassenarbeiten_" + siteNumber;
            return WebServicesConfiguration.FirewallDirectoryServiceClient.CreateWhitelist(title, urls);
        }

        internal StatusReport RemoveWhitelist(SPItemEventProperties properties, string siteNumber)
        {
            var title = "Klassenarbeiten_" + siteNumber;

            return WebServicesConfiguration.FirewallDirectoryServiceClient.RemoveWhitelist(title);
        }

        private string[] GetUrlsFromList(SPItemEventProperties properties)
        {
            var list = properties.List;

            var itemProperties = properties.AfterProperties;

            List<string> urls = new List<string>();

            var listItemId = properties.ListItemId;

            // The field is not read during ItemDeleting events, so in that case the whitelist
            // holds only the fixed address.
            if (properties.EventType != Microsoft.SharePoint.SPEventReceiverType.ItemDeleting)
            {
                var urlsfield = Convert.ToString(itemProperties["WhitelistUrls"]);
                // Lines are split on CR and LF, trimmed, and empty entries are skipped.
                if (urlsfield != string.Empty) urls.AddRange(urlsfield.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(u => u.Trim()).Where(u => u != string.Empty));
            }

            //Interne Webadressen
            urls.Add("https://examsite.example");

            // Distinct compares exactly and is case-sensitive, so entries that differ only in case
            // both stay.
            return urls.Distinct().ToArray();
        }

        private string GetTitle(SPItemEventProperties properties)
        {
            var title = "";

            switch (firewallObject)
            {
                case FirewallObjectType.Exam:
                    // The item's URL field is stored as "url, description", and SPFieldUrlValue
                    // splits it so that only the URL is used to find the site number.
                    var url = new SPFieldUrlValue(properties.ListItem["URL"].ToString());
                    title = "Klassenarbeiten_" + SharePointService.GetSiteNumberFromUrl(url.Url);
                    break;
                default:
                    throw new NotImplementedException("Firewallobjekt wird nicht unterstützt");
            }

            return RemoveSpecialCharacters(title);
        }

        private static string RemoveSpecialCharacters(string Title)
        {
            string stringWithRemovedSpecialChars;
            stringWithRemovedSpecialChars = Regex.Replace(Title, @"[\\/:*?""<>|]", string.Empty);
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

        /// <summary>
        /// Closes the client returned by WebServicesConfiguration through its WCF communication
        /// object interface.
        /// </summary>
        public void Close()
        {
            (WebServicesConfiguration.FirewallDirectoryServiceClient as System.ServiceModel.ICommunicationObject).Close();
        }
    }
}
