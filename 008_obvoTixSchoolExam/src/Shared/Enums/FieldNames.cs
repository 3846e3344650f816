using Microsoft.SharePoint;

namespace obvoTix.School.Exam.Shared.Enums
{
    /// <summary>
    /// Contains various name field names of SharePoint lists, as display or view names.
    /// </summary>
    internal static class FieldNames
    {

        internal static string Blacklist
        {
            get { return "Blackliste"; }
        }

        internal static string BlacklistView
        {
            get { return "Blacklist0"; }
        }

        internal static string Class
        {
            get { return "Klassen"; }
        }

        internal static string Description
        {
            get { return "Beschreibung"; }
        }

        internal static string DisplayName
        {
            get { return "Vollständiger Name"; }
        }


        internal static string eMail
        {
            get { return "EMail"; }
        }

        internal static string en_Title
        {
            get { return "Title"; }
        }

        internal static string FirstName
        {
            get { return "FirstName"; }
        }

        internal static string Group
        {
            get { return "Gruppe"; }
        }

        internal static string InternetAccessLock
        {
            get { return "Internetsperre"; }
        }

        internal static string IpAdress
        {
            get { return "IpAdresse"; }
        }

        internal static string LastName
        {
            get { return "Nachname"; }
        }

        internal static string MacAdress
        {
            get { return "MAC Adresse"; }
        }

        internal static string Name
        {
            get { return "Name"; }
        }

        internal static string NetworkDrive
        {
            get { return "Netzlaufwerk"; }
        }

        internal static string Password
        {
            get { return "Passwort"; }
        }

        internal const string ResetPassword = "Kennwortzuruecksetzen";

        internal static string Room
        {
            get { return "Raum"; }
        }

        internal static string SchoolType
        {
            get { return "Schulart"; }
        }

        internal static string Teacher
        {
            get { return "Lehrer"; }
        }

        internal static string Title
        {
            get { return "Titel"; }
        }

        internal static string Url
        {
            get { return "Internetadresse"; }
        }

        internal const string Username = "Benutzername";

        internal static string Whitelist
        {
            get { return "Whiteliste"; }
        }

        internal static string WhitelistView
        {
            get { return "Whitelist0"; }
        }
        internal static string Klassenarbeiten
        {
            get { return "Klassenarbeiten"; }
        }
        internal static string AusteilbareDokumenteUrl
        {
            get { return "Austeilbare Dokumente"; }
        }
        internal static string[] KlassenarbeitenLists
        {
            get
            {
                return new[] { Klassenarbeiten};
            }
        }
        internal static string[] KlassenarbeitenDefaultListsToDelete
        {
            get
            {
                return new[] { "Dokumente"};
            }
        }
        internal static string QuickLaunchLinksSource
        {
            get { return "\\MOQuickLaunchLinks\\QuickLaunchLinksSource.xml"; }
        }
        internal static string Websiteinhalte
        {
            get { return "Websiteinhalte"; }
        }
        public static string SiteLogoUrl
        {
            get { return "Style%20Library/WELLANO-klein.png"; }
        }
        public static string DefaultPageUrl
        {
            get { return "CustomPage.aspx"; }
        }

       internal enum NavLevel
        {
            Header = 0,
            /// <summary>
            /// The child
            /// </summary>
            Child = 1
        }
        internal enum NavType
        {
            /// <summary>
            /// The top navigation bar
            /// </summary>
            TopNavigationBar = 0,
            /// <summary>
            /// The quick launch
            /// </summary>
            QuickLaunch = 1
        }

        public static string NodeZuletztverwendet
        {
            get { return "Zuletzt verwendet"; }
        }
        public static string NodeInstallationsdateien
        {
            get { return "NodeInstallationsdateien"; }
        }

        /// <summary>
        /// Gets the list by URL.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        internal static System.Guid GetListByUrl(SPWeb web, string url)
        {
            url = url.ToLower();
            foreach (SPList list in web.Lists)
                if (list.RootFolder.Url.ToLower().EndsWith(url))
                    return list.ID;

            return System.Guid.Empty;
        }

        internal static string ExamNoInternetGroup
        {
            get { return "G_Klassenarbeiten"; }
        }

        internal static string ActiveExam
        {
            get { return "Aktiv"; }
        }
    }
}
