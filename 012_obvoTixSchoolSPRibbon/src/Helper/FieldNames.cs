namespace obvoTix.School.SPRibbon.Helper
{
    static class FieldNames
    {
        
        internal const string ResetPassword = "Kennwortzuruecksetzen";
        internal const string Username = "Benutzername";

        #region Listen
        internal static string Blacklist { get { return "Blackliste"; } }
        internal static string BlacklistView { get { return "Blacklist0"; } }
        internal static string Class { get { return "Klasse"; } }
        internal static string ClassListUrl { get { return "Klassen"; } }
        internal static string Project { get { return "Projekte"; } }
        internal static string SchoolTypes { get { return "Schularten"; } }
        internal static string ClassRoom { get { return "Raeume"; } }
        internal static string Computer { get { return "Computer"; } }
        internal static string Benutzeranfrage { get { return "Benutzeranfragen"; } }
        internal static string Student { get { return "Schueler"; } }
        #endregion


        #region Listenfelder
        internal static string Description { get { return "Beschreibung"; } }
        internal static string DisplayName { get { return "Vollständiger Name"; } }
        internal static string eMail { get { return "EMail"; } }
        internal static string en_Title { get { return "Title"; } }
        internal static string FirstName { get { return "FirstName"; } }
        internal static string Group { get { return "Gruppe"; } }
        internal static string InternetAccessLock { get { return "Internetsperre"; } }
        internal static string IpAdress { get { return "IpAdresse"; } }
        internal static string LastName { get { return "Nachname"; } }
        internal static string MacAdress { get { return "MAC Adresse"; } }
        internal static string Name { get { return "Name"; } }
        internal static string NetworkDrive { get { return "Netzlaufwerk"; } }
        internal static string Password { get { return "Passwort"; } }
        internal static string Room { get { return "Raum"; } }
        internal static string RoomLookup { get { return "RaumLookup"; } }
        internal static string SchoolType { get { return "Schulart"; } }
        internal static string Teacher { get { return "Lehrer"; } }
        internal static string Title { get { return "Title"; } }
        internal static string Url { get { return "Internetadresse"; } }
        internal static string Whitelist { get { return "Whiteliste"; } }
        internal static string WhitelistView { get { return "Whitelist0"; } }
        internal static string IsDeactivated { get { return "IstDeaktiviert"; } }

        #endregion
    }
}
