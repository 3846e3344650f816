/*
 * Finds a list in a web by matching the end of its root folder URL, ignoring case.
 */
using Microsoft.SharePoint;
using System;

namespace obvoTix.School.SPRibbon.Helper
{
    internal static class ListItemId {

        internal static Guid GetListByUrl(SPWeb web, string url)
        {
            url = url.ToLower();

            foreach (SPList list in web.Lists)
            {
                // This is a suffix match, so the first list enumerated wins, e.g. "tasks" also
                // matches "mytasks".
                if (list.RootFolder.Url.ToLower().EndsWith(url))
                    return list.ID;
            }

            // Guid.Empty means no list matched.
            return Guid.Empty;
        }

    }

}
