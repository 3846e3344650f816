/*
 * Holds string names for SharePoint lists and fields, server-relative list URLs, and navigation
 * and site branding values. It also holds the NavLevel and NavType enums that NavigationHandler
 * switches on. Members are expression-bodied properties, so each value is produced on every read
 * rather than stored. GetListByUrl resolves one of these URL fragments to a list ID in a given
 * web.
 */
using Microsoft.SharePoint;
using System;
using Microsoft.SharePoint.Navigation;

namespace obvoTix.Shared.Enums
{
    public static class SPFieldNames
    {
        /// <summary>
        /// Internal constants are visible only inside this assembly; UserName further down exposes
        /// Username's value publicly.
        /// </summary>
        internal const string ResetPassword = "Kennwortzuruecksetzen";

        internal const string Username = "Benutzername";

        public static string Basiseinstellungen => "Basiseinstellungen";

        public static string Class => "Klassen";

        public static string ClassList => "/schulkonsole/Lists/Klassen";

        public static string Classroom => "Raeume";

        public static string ClassMode => "Klassenarbeitsmodus";

        public static string DefaultiPingGateway => "DefaultPingGateway";

        public static string Description => "Beschreibung";

        public static string DisplayName => "Vollständiger Name";

        public static string eMail => "EMail";

        public static string en_Title => "Title";

        public static string FirstName => "FirstName";

        public static string Group => "Gruppe";

        public static string HostName => "HostName";

        public static string InternetAccessLock => "Internetsperre";

        public static string IpAdress => "IpAdresse";

        public static string LastName => "Nachname";

        public static string LoginName => "LoginName";

        public static string MacAdress => "MAC Adresse";

        public static string Name => "Name";

        public static string NetworkDrive => "Netzlaufwerk";

        public static string NetworkShare => "Netzlaufwerk";

        public static string Password => "Passwort";

        public static string Project => "Projekt";

        public static string ProjectList => "/schulkonsole/Lists/Projekte";

        public static string Room => "Raum";

        public static string SchoolType => "Schulart";

        public static string StandardGateway => "StandardGateway";

        public static string Student => "Schueler";

        public static string StudentList => "/schulkonsole/Lists/Schueler";

        public static string SubnetMask => "SubnetMask";

        public static string Teacher => "Lehrer";

        public static string TeacherList => "/schulkonsole/Lists/Lehrer";

        public static string Title => "Title";

        public static string Url => "Internetadresse";

        public static string User => "Benutzer";

        public static string UserName => Username;

        public static string KlassenWhitelist => "KlassenWhitelist";

        public static string KlassenBlacklist => "KlassenBlacklist";

        public static string ProjekteWhitelist => "ProjekteWhitelist";

        public static string ProjekteBlacklist => "ProjekteBlacklist";

        public static string Printersist => "Drucker";

        public static string QuickLaunchLinksSource => "\\MOQuickLaunchLinks\\QuickLaunchLinksSource.xml";

        public static string TopNavigationBar => "TopNavigationBar";

        public static string NodeZuletztverwendet => "Zuletzt verwendet";

        public static string NodeInstallationsdateien => "NodeInstallationsdateien";

        public static string TopNavigationBarTitle => "obvoTix Schulkonsole";

        public static string SiteLogoUrl => "/Style%20Library/WELLANO-klein.png";

        public static string DefaultPageUrl => "CustomPage.aspx";

        public static string Websiteinhalte => "Websiteinhalte";

        /// <summary>
        /// Each read creates a fresh array, so callers may change the result without affecting
        /// later reads.
        /// </summary>
        public static string[] DefaultListsToDelete => new string[] { "Dokumente", "Websiteobjekte" };

        /// <summary>
        /// Gathers 17 list titles, mixing literals with references to other properties. Because
        /// those properties are evaluated at read time, it does not matter that some are declared
        /// further down.
        /// </summary>
        public static string[] Lists => new string[]
        { Student, Teacher, Class, Projects,
          SchoolTypes, Classroom, Benutzeranfrage,Computer,
            "Drucker","Rechteverwaltung","WindowsProfiles",
        "Domanen",KlassenBlacklist,KlassenWhitelist,ProjekteWhitelist,ProjekteBlacklist,Benutzernamenschemata};

        /// <summary>
        /// Places a quick-launch node: Header goes to the top level, Child goes under the most
        /// recently added header in DeployNavigation.
        /// </summary>
        public enum NavLevel
        {
            Header,
            Child
        }

        /// <summary>
        /// Selects which of the web's two navigation collections a node is added to.
        /// </summary>
        public enum NavType
        {
            TopNavigationBar,
            QuickLaunch
        }

        public static string Computer => "Computer";

        public static string GlobalBlackList => "Globale Blacklist";

        public static string GlobalWhitelist => "Globale Whitelist";

        public static string Benutzeranfrage => "Benutzeranfragen";

        public static string Benutzernamenschemata => "Benutzernamenschemata";

        public static string Projects => "Projekte";

        public static string SchoolTypes => "Schularten";

        public static string FirewallCategories => "FirewallKategorien";

        /// <summary>
        /// Returns the ID of the first list, in the web's enumeration order, whose root folder URL
        /// ends with url, ignoring case.
        /// </summary>
        public static Guid GetListByUrl(SPWeb web, string url)
        {
            // Lowercasing both sides makes the match case-insensitive; a null url throws
            // NullReferenceException here.
            url = url.ToLower();
            var suche = web.Lists.GetEnumerator();

            while (suche.MoveNext())
            {
                SPList liste = (SPList)suche.Current;
                // This is a suffix test, so the argument "lists/klassen" matches both
                // "Lists/Klassen" and "x/Lists/Klassen", and the first hit wins.
                if (liste.RootFolder.Url.ToLower().EndsWith(url))
                    return liste.ID;
            }

            // Guid.Empty tells the caller that no list matched.
            return Guid.Empty;
        }
    }
}
