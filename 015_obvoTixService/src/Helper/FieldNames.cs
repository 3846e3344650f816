/*
 * Keeps in one place the SharePoint list names, field names and directory group names that other
 * code uses, such as the lists and fields Cleanup reads. The values are literal strings that must
 * match the names used in SharePoint and the directory.
 */
using System.Collections.Generic;
using System.Web;

namespace obvoTix.Service.Helper
{
    /// <summary>
    /// Constants describing the field names on our list
    /// </summary>
    internal static class FieldNames
    {
        // For user creation
        internal const string ResetPassword = "Kennwortzuruecksetzen";
        /// <summary>
        /// These two are const, so their values are embedded at each place of use when compiled.
        /// The remaining members are properties evaluated at run time.
        /// </summary>
        internal const string Username = "Benutzername";

        // List names
        internal static string Class { get { return "Klassen"; } }
        internal static string ClassLookup { get { return "KlassenLookup"; } }
        internal static string ProjectLookup { get { return "ProjectLookup"; } }
        internal static string FirewallCategories { get { return "FirewallKategorie"; } }
        internal static string FirewallPriorities { get { return "FirewallPriorities"; } }
        internal static string RoomLookup { get { return "RaumLookup"; } }
        internal static string Project { get { return "Projekte"; } }
        /// <summary>
        /// Cleanup scans this list for duplicates, grouping its items by the Kuerzel field.
        /// </summary>
        internal static string SchoolTypes { get { return "Schularten"; } }
        internal static string ClassRoom { get { return "Raeume"; } }
        internal static string Computer { get { return "Computer"; } }
        internal static string Printer { get { return "Drucker"; } } 
        internal static string Benutzeranfrage { get { return "Benutzeranfragen"; } }
        internal static string Student { get { return "Schueler"; } }

        // Field internal names
        internal static string Description { get { return "Beschreibung"; } }
        /// <summary>
        /// The value contains a space and an umlaut, so it must be passed exactly as written.
        /// </summary>
        internal static string DisplayName { get { return "Vollständiger Name"; } }
        internal static string RightsManagement { get { return "Rechteverwaltung"; } }
        internal static string UsergroupMgmt { get { return "Benutzergruppen"; } }
        internal static string eMail { get { return "EMail"; } }
        internal static string en_Title { get { return "Title"; } }
        internal static string FirstName { get { return "FirstName"; } }
        internal static string Group { get { return "Gruppe"; } }
        internal static string InternetAccessLock { get { return "Internetsperre"; } }
        internal static string IpAdress { get { return "IpAdresse"; } }
        internal static string LastName { get { return "Nachname"; } }
        internal static string MacAdress { get { return "MAC Adresse"; } }
        internal static string Name { get { return "Name"; } }
        /// <summary>
        /// ProcessSchoolClassCleanup treats a null or empty value of this field as "class has no
        /// drive".
        /// </summary>
        internal static string NetworkDrive { get { return "Netzlaufwerk"; } }
        internal static string RechteLaufwerk { get { return "RechteLaufwerk"; } }
        internal static string Password { get { return "Passwort"; } }
        internal static string Room { get { return "Raum"; } }
        internal static string SchoolType { get { return "Schulart"; } }
        internal static string SchoolTypeLookup { get { return "SchulartenLookup"; } }
        internal static string Teacher { get { return "Lehrer"; } }
        /// <summary>
        /// Title and en_Title return the same "Title", and Teacher and TeacherGroup both return
        /// "Lehrer". Changing one does not change its twin.
        /// </summary>
        internal static string Title { get { return "Title"; } }
        internal static string Url { get { return "Internetadresse"; } }
        /// <summary>
        /// Grouping key for detecting duplicate school types.
        /// </summary>
        internal static string Kuerzel { get { return "Kuerzel"; } }
        /// <summary>
        /// These six are declared public, but the internal class still limits their use to this
        /// assembly.
        /// </summary>
        public static string KlassenWhitelist { get { return "KlassenWhitelist"; } }
        public static string KlassenBlacklist { get { return "KlassenBlacklist"; } }
        public static string ProjekteWhitelist { get { return "ProjekteWhitelist"; } }
        public static string ProjekteBlacklist { get { return "ProjekteBlacklist"; } }
        public static string GlobalWhitelist { get { return "Schul-Whitelist"; } }
        public static string GlobalBlacklist { get { return "Schul-Blacklist"; } }
        internal static string IsDeactivated { get { return "IstDeaktiviert"; } }
        internal static string ProjectLeader { get { return "Projektleiter"; } }
        internal static string ProjectMember { get { return "Projektteilnehmer"; } }
        internal static string ExamMemberGroup { get { return "Mitglieder von Klassenarbeiten"; } }
        internal static string TeacherGroup { get { return "Lehrer"; } }
        /// <summary>
        /// Cleanup builds per-school groups from the same bases by appending an underscore and the
        /// school code, e.g. "G_Lehrer_GS".
        /// </summary>
        internal static string TeacherSecurityGroup { get { return "G_Lehrer"; } }
        internal static string StudentSecurityGroup { get { return "G_Schueler"; } }
        /// <summary>
        /// The OCTO_PC groups are computer groups, while the G_ groups below are user or project
        /// groups.
        /// </summary>
        internal static string ComputerNoInternetGroup { get { return "OCTO_PC_Kein_Internet"; } }
        internal static string ComputerInternetGroup { get { return "OCTO_PC_Internet"; } }
        internal static string SchoolDeviceGroup { get { return "OCTO_PC_Schuleigen"; } }
        internal static string UserInternetGroup { get { return "G_Internet"; } }
        internal static string UserNoInternetGroup { get { return "G_Kein_Internet"; } }
        internal static string ProjectInternetGroup { get { return "G_Projekte"; } }
    }
}
