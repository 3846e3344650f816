using Microsoft.SharePoint;
using System;

namespace obvoTix.School.Event.Enums
{
    /// <summary>
    /// Helper droductions to get relevant ids of web site objects
    /// </summary>
    internal static class ListItemId
    {
        /// <summary>
        /// Gets a list by specife url within web site
        /// </summary>
        /// <param name="web"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        internal static Guid GetListByUrl(SPWeb web, string url)
        {
            // The match is case-insensitive and by suffix, so the first list whose root folder URL
            // ends with the given text wins; a short url can match an unintended list.
            url = url.ToLower();

            foreach (SPList list in web.Lists)
            {

                if (list.RootFolder.Url.ToLower().EndsWith(url))
                {
                    return list.ID;
                }
            }

            // Guid.Empty signals that no list matched; callers must check for it.
            return Guid.Empty;
        }

        /// <summary>
        /// Gets specific user group of web site
        /// </summary>
        /// <param name="web"></param>
        /// <param name="GroupName"></param>
        /// <returns></returns>
        internal static SPGroup GetGroup(SPWeb web, string GroupName)
        {
            foreach (SPGroup group in web.Groups)
            {
                // Group names are compared exactly and case-sensitively; null is returned when
                // none matches.
                if (group.Name == GroupName)
                {
                    return group;
                }
            }

            return null;
        }
    }
}
