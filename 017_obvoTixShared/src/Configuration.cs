using System.Configuration;

namespace obvoTix.Shared
{
    /// <summary>
    ///     Verwaltet die Konfigurationseinstellungen über die <see cref="SPList" />.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// These are const, so their values are compiled into calling assemblies, which must be
        /// rebuilt when the values change.
        /// </summary>
        public const string ListName = "Einstellungen";
        public const string SettingColumn = "Einstellung";

        /// <summary>
        /// The constructor only sets defaults. Settable properties can be overwritten after
        /// construction.
        /// </summary>
        public Configuration()
        {
            Administrator = "spdirservice";
            Password = "<PASSWORD>";
            IP = "dc01";
            // 389 is the standard unencrypted LDAP port.
            Port = 389;
            // OU values hold only the relative part, such as "OU=Schueler", without the DC
            // components found in FQDN.
            StudentOU = "OU=Schueler";
            UserOU = "OU=Benutzer";
            GroupOU = "OU=Sicherheitsgruppen";
            TeacherOU = "OU=Lehrer";
            ComputerOU = "OU=Computer";
            PrinterOU = "OU=Drucker";
        }

        /// <summary>
        /// Domain and FQDN are getter-only and fixed, so they cannot be changed by settings and
        /// must be kept matching each other by hand.
        /// </summary>
        public string Domain { get { return "MUSTERSCHULE"; } }

        /// <summary>
        ///     IP-Adresse/Name des Domaincontrollers.
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        ///     Port des Ldap-Dienstes (389).
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        ///     Administrator (spdirservice).
        /// </summary>
        public string Administrator { get; set; }

        /// <summary>
        ///     Passwort für das LDAP Bind
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        ///     Fully-Qualified-Domain-Name.
        /// </summary>
        public string FQDN
        {
            get { return "DC=musterschule,DC=schule,DC=obvotix"; }
        }

        public string StudentOU { get; set; }

        public string UserOU
        {
            get; set;
        }

        public string TeacherOU { get; set; }

        public string PrinterOU { get; set; }

        public string ComputerOU { get; set; }

        public string GroupOU { get; set; }
        /// <summary>
        ///     Ermittelt den vollständigen Login (eg. MUSTERSCHULE\spdirservice).
        /// </summary>
        /// <returns></returns>
        public string GetFullLogin()
        {
            // The verbatim string is one backslash, giving "MUSTERSCHULE\spdirservice" with the
            // default Administrator.
            return Domain + @"\" + Administrator;
        }
    }
}
