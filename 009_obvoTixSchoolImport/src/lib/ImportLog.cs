/*
 * Reads and writes the "ImportLog" list on the school site whose URL comes from the common web
 * service. Each method opens its own site and web under elevated privileges and disposes them
 * before returning. WriteLog adds one item per call with the file name, file hash, user hash and
 * the name, class and school-type values. FindUserHash checks whether any item already carries a
 * given user hash. getReportingData returns the items that a query grouped by file hash yields.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;

namespace obvoTix.School.Import.lib
{
    class ImportLog
    {
        internal static void WriteLog(string Filename, string FilenameHash, Hash User, string Vorname, string Nachname, string Klasse, string Schulart)
        {
            var CommonService = obvoTix.School.Import.Configuration.WebServicesConfiguration.CommonService;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // Lets the item be written even when the current request does not pass
                        // SharePoint's form-digest check; the flag is switched back off after
                        // Update.
                        web.AllowUnsafeUpdates = true;

                        SPList list = web.Lists["ImportLog"];

                        SPListItem newItem = list.Items.Add();

                        // The file name fills both the built-in Title column and the Dateiname
                        // column.
                        newItem[SPBuiltInFieldId.Title] = Filename;
                        newItem["Dateiname"] = Filename;
                        newItem["DateiHash"] = FilenameHash;
                        // Stores the digest computed by the caller's Hash, which FindUserHash
                        // later matches against.
                        newItem["BenutzerHash"] = User.ComputedHash;
                        newItem["Vorname"] = Vorname;
                        newItem["Nachname"] = Nachname;
                        newItem["Klasse"] = Klasse;
                        newItem["Schulart"] = Schulart;
                        newItem.Update();

                        web.AllowUnsafeUpdates = false;
                    }
                }
            });
        }

        internal static bool FindUserHash(Hash User)
        {
            var CommonService = obvoTix.School.Import.Configuration.WebServicesConfiguration.CommonService;
            // RunWithElevatedPrivileges runs the delegate synchronously, so this flag is set
            // before the return below reads it.
            bool foundUser = false;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPList list = web.Lists["ImportLog"];

                        SPQuery query = new SPQuery();
                        // Exact text match on BenutzerHash; the caller's computed hash is inserted
                        // directly into the CAML Value element.
                        query.Query = "<Where><Eq><FieldRef Name=\"BenutzerHash\" /><Value Type=\"Text\">" + User.ComputedHash + "</Value></Eq></Where>";
                        SPListItemCollection foundItems = list.GetItems(query);

                        // One match is enough; duplicates still just yield true.
                        if (foundItems.Count > 0)
                            foundUser = true;
                    }
                }
            });
            return foundUser;
        }

        internal static List<SPListItem> getReportingData()
        {
            var CommonService = obvoTix.School.Import.Configuration.WebServicesConfiguration.CommonService;
            // Filled inside the elevated delegate; stays empty when the list has no items.
            List<SPListItem> reportingData = new List<SPListItem>();

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPList list = web.Lists["ImportLog"];

                        SPQuery query = new SPQuery();
                        // GroupBy is set directly as the query text; the result is
                        // returned as list items, one per item the query yields.
                        query.Query = "<GroupBy Collapse=\"TRUE\"><FieldRef Name=\"DateiHash\" /></GroupBy>";
                        // Runs the grouped query against the ImportLog list.
                        SPListItemCollection foundItems = list.GetItems(query);

                        foreach (SPListItem item in foundItems)
                        {
                            reportingData.Add(item);
                        }
                    }
                }
            });
            return reportingData;
        }
    }
}
