/*
 * Works out the URL for a new site collection under a managed path by numbering sites in sequence.
 * It enumerates every site collection of the web application whose URL contains the managed path
 * and reads the first four-digit run from each server-relative URL. It then takes the highest
 * number plus one, padded to four digits. Without any numbered site the result ends in "/0001".
 * Any exception during the scan gives an empty string, which callers must treat as failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Web;
using System.Text.RegularExpressions;
namespace obvoTix.School.Exam.Classes
{
    /// <summary>
    /// An instance of this class manages the generation of Site Collection Url for a new Site Collection
    /// </summary>
    internal class SiteCollectionUrlManager
    {
        /// <summary>
        /// Returns baseWebAppUrl + managedPath + "/" + a four-digit number, or an empty string on
        /// error.
        /// </summary>
        internal static string GetUrlForSiteCollection(string baseWebAppUrl, string baseSiteCollectionUrl, string managedPath)
        {
            Dictionary<string, string> provisioningPropertiesDictionary = new Dictionary<string, string>();

            string newSiteCollectionUrl = GetNextRangeNumber(baseWebAppUrl, baseSiteCollectionUrl, provisioningPropertiesDictionary, managedPath);

            return newSiteCollectionUrl;
        }


        internal static string GetNextRangeNumber(string baseWebAppUrl, string baseSiteCollectionUrl, Dictionary<string, string> provisioningPropertiesDictionary, string managedPath)
        {

            string finalSiteCollectionUrl = string.Empty;

            List<int> sitecollectionUrlList = new List<int>();

            try
            {
                SPWebApplication webApp = SPWebApplication.Lookup(new Uri(baseWebAppUrl));

                foreach (SPSite spSite in webApp.Sites)
                {
                    // Each SPSite yielded by webApp.Sites is disposed once it has been inspected.
                    using (spSite)
                    {
                    // This is a substring test, so the managed path can match anywhere in the full
                    // URL, not only as a prefix.
                    if(spSite.Url.Contains(managedPath))
                    {
                        FillingSiteCollectionRangeNumbers(sitecollectionUrlList, spSite);
                    }
                    }
                }

                finalSiteCollectionUrl = GenerateFinalSiteCollectionUrl(baseWebAppUrl, managedPath , provisioningPropertiesDictionary, sitecollectionUrlList);
            }
            catch
            {
                // A failed lookup or enumeration is not reported. Callers only see the empty
                // string.
                return string.Empty;
            }

            return finalSiteCollectionUrl;
        }

        private static string GenerateFinalSiteCollectionUrl(string baseWebAppUrl, string managedPath, Dictionary<string, string> provisioningPropertiesDictionary, List<int> sitecollectionUrlList)
        {
            // Example: found numbers 3 and 7 give a maximum of 7, so the result ends in "/0008".
            if (sitecollectionUrlList.Count > 0)
            {
                //get the next range number
                return PrepareSiteCollectionFullUrl(baseWebAppUrl, managedPath, sitecollectionUrlList);
            }
            else
            {
                return baseWebAppUrl + managedPath + "/" + "0001";
            }
        }

        private static void FillingSiteCollectionRangeNumbers(List<int> sitecollectionUrlList, SPSite spSite)
        {
            // Only the first run of four digits in the server-relative URL counts; 0 means none was found
            // and the site is ignored.
            int value = GetFourDigitValue(spSite.ServerRelativeUrl);

            // Sites without a four-digit run are left out. So is a site whose run is "0000",
            // because it parses to 0.
            if (value > 0)
                sitecollectionUrlList.Add(value);
        }

        
        private static string PrepareSiteCollectionFullUrl(string baseWebAppUrl, string managedPath, List<int> sitecollectionUrlList)
        {
            int newNumber = CreateNextNumber(sitecollectionUrlList);
            string CorrectRangeNumber = ManageNumberRange(newNumber);

            return baseWebAppUrl + managedPath + "/" + CorrectRangeNumber;
        }

        private static string ManageNumberRange(int newNumber)
        {
            // Pads by the length of the decimal text: 8 gives "0008", 42 gives "0042" and 512
            // gives "0512". Numbers of four or more digits are returned unchanged, so 10000 stays
            // "10000".
            if (newNumber.ToString().Length == 1)
                return WorkspacesConstants.RangeNumber000 + newNumber.ToString();
            else if (newNumber.ToString().Length == 2)
                return WorkspacesConstants.RangeNumber00 + newNumber.ToString();
            else if (newNumber.ToString().Length == 3)
                return WorkspacesConstants.RangeNumber0 + newNumber.ToString();
            else
                return newNumber.ToString();
        }


        /// <summary>
        /// Projects, sorts descending and takes the first entry, which gives the maximum. It throws
        /// on an empty list, so it is only called when the list has at least one entry.
        /// </summary>
        private static int CreateNextNumber(List<int> urlList)
        {
            int maxValue = urlList.ToArray().Select((value, index) => new { value, index })
                .OrderByDescending(vi => vi.value)
                .First().value;

            return maxValue + 1;
        }

        private static int GetFourDigitValue(string url)
        {
            // Matches the first run of four consecutive digits anywhere in the URL. "/x1234y/0012"
            // yields 1234, and a five-digit run "12345" yields 1234.
            Regex r = new Regex("[0-9]{4}", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match m = r.Match(url);
            if (m.Success)
            {
                    return int.Parse(m.Groups[0].ToString());
            }
            return 0;

        }
        

    }
}
