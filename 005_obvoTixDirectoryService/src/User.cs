/*
 * Wraps one Active Directory user account for a school setting: it either opens an existing
 * account by sAMAccountName or creates a new one, then reads and writes its attributes, group
 * memberships, enabled state and location. Creation runs from a constructor through
 * _AutoCreateUserAccount or _AutoCreateUserAccountWithExistingUsername into
 * _CreateSimpleUserAccount. Generated names come from _CreateValidUserName, which applies a
 * pattern taken from the SharePoint-backed settings and falls back to a numbered variant when the
 * name is taken. The account is held twice, as a UserPrincipal and as a DirectoryEntry. Attributes
 * the principal API lacks, such as profilePath, department and company, are written through the
 * entry, and Close releases both handles, the connection and the shared domain context.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using obvoTix.DirectoryService.Common;
using obvoTix.DirectoryService.Services;
using obvoTix.Shared;
using obvoTix.Shared.Enums;
using Configuration = obvoTix.Shared.Configuration;

namespace obvoTix.DirectoryService
{
    /// <summary>
    /// Basisklasse User zur Verwaltung von Benutzerkonten im Active Directory.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Bit values of the AD userAccountControl attribute; _IsEnabled tests
        /// ADS_UF_ACCOUNTDISABLE, and _Enable and _Disable change the same bit through the literal
        /// 0x2.
        /// </summary>
        public enum ADS_USER_FLAG
        {
            ADS_UF_SCRIPT = 0x0001,
            ADS_UF_ACCOUNTDISABLE = 0x0002,
            ADS_UF_HOMEDIR_REQUIRED = 0x0008,
            ADS_UF_LOCKOUT = 0x0010,
            ADS_UF_PASSWD_NOTREQD = 0x0020,
            ADS_UF_PASSWD_CANT_CHANGE = 0x0040,
            ADS_UF_ENCRYPTED_TEXT_PASSWORD_ALLOWED = 0x0080,
            ADS_UF_TEMP_DUPLICATE_ACCOUNT = 0x0100,
            ADS_UF_NORMAL_ACCOUNT = 0x0200,
            ADS_UF_INTERDOMAIN_TRUST_ACCOUNT = 0x0800,
            ADS_UF_WORKSTATION_TRUST_ACCOUNT = 0x1000,
            ADS_UF_SERVER_TRUST_ACCOUNT = 0x2000,
            ADS_UF_DONT_EXPIRE_PASSWD = 0x10000,
            ADS_UF_MNS_LOGON_ACCOUNT = 0x20000,
            ADS_UF_SMARTCARD_REQUIRED = 0x40000,
            ADS_UF_TRUSTED_FOR_DELEGATION = 0x80000,
            ADS_UF_NOT_DELEGATED = 0x100000,
            ADS_UF_USE_DES_KEY_ONLY = 0x200000,
            ADS_UF_DONT_REQUIRE_PREAUTH = 0x400000,
            ADS_UF_PASSWORD_EXPIRED = 0x800000,
            ADS_UF_TRUSTED_TO_AUTHENTICATE_FOR_DELEGATION = 0x1000000
        }

        /// <summary>
        /// Supplies the OU names (StudentOU, TeacherOU, UserOU) from which the LDAP container paths
        /// are built.
        /// </summary>
        private Configuration _Configuration;
        /// <summary>
        /// Used for Move, Exists, CreateOU and SearchAll, and closed by Close.
        /// </summary>
        private Connection _Connection;
        /// <summary>
        /// Principal handle of the account; set only by the lookup constructor or by
        /// _CreateSimpleUserAccount, so after the two-argument constructor it stays null and the
        /// members that use it need one of the other constructors.
        /// </summary>
        private UserPrincipal _UserAccount;
        /// <summary>
        /// Raw LDAP entry of the same account, set at the same points as _UserAccount; Path,
        /// Enabled, Update, Delete, Rename and GetNewPath all work through it.
        /// </summary>
        private DirectoryEntry _UserEntry;
        /// <summary>
        /// Chooses the username policy in getUsernameConfig and the profile path in
        /// _CreateSimpleUserAccount; the lookup constructor leaves it at the enum default.
        /// </summary>
        private userType _CurrentUserType;
        /// <summary>
        /// Default-domain context used by the instance's lookups by name; _CreateSimpleUserAccount
        /// makes its own context bound to the target OU instead.
        /// </summary>
        private PrincipalContext ctx = new PrincipalContext(ContextType.Domain);

        /// <summary>
        /// Erstellt ein User-Objekt ohne zugeordnetes Benutzerkonto.
        /// </summary>
        public User(Connection Connection, Configuration Configuration)
        {
            // Only stores the dependencies; no account is bound, so this object is usable for
            // calls like AddToGroup that take a user name as a parameter.
            _Connection = Connection;
            _Configuration = Configuration;
        }

        /// <summary>
        /// Legt ein neues User-Objekt anhand von Vorname und Nachname an. Das Benutzerkonto wird mit dem Passwort angelegt.
        /// Die Angabe einer Klasse ist optional.
        /// </summary>
        public User(Connection Connection, Configuration Configuration, string FirstName, string LastName, string Password, string schoolType, userType userType, string ClassName)
        {
            _Connection = Connection;
            _Configuration = Configuration;
            // Set before creation because _CreateValidUserName reads it through getUsernameConfig
            // to pick the name policy.
            _CurrentUserType = userType;

            _AutoCreateUserAccount(FirstName, LastName, Password, ClassName, schoolType, userType);
        }

        /// <summary>
        /// Legt ein neues User-Objekt anhand von Vorname und Nachname an. Das Benutzerkonto wird mit dem Passwort angelegt.
        /// Die Angabe einer Klasse ist optional.
        /// </summary>
        public User(Connection Connection, Configuration Configuration, string FirstName, string LastName, string Username, string Password, string schoolType, userType userType, string ClassName)
        {
            _Connection = Connection;
            _Configuration = Configuration;
            _CurrentUserType = userType;
            // The override changes the local parameter and _CurrentUserType, so the profile path
            // in _CreateSimpleUserAccount follows the exam type, the same as the OU.
            if (schoolType == "Klassenarbeiten" && ClassName == "Klassenarbeiten")
                userType = userType.studentWork;
            _CurrentUserType = userType;

            // The caller's name is kept if it is free, otherwise a numbered variant is used.
            _AutoCreateUserAccountWithExistingUsername(FirstName, LastName, Username, Password, ClassName, schoolType, userType);
        }

        /// <summary>
        /// Legt ein neues User-Objekt anhand von Vorname und Nachname an. Das Benutzerkonto wird mit dem Passwort angelegt.
        /// Die Angabe einer Klasse ist optional.
        /// </summary>
        public User(Connection Connection, Configuration Configuration, string FirstName, string LastName, string Password, string schoolType, userType userType)
        {
            _Connection = Connection;
            _Configuration = Configuration;
            _CurrentUserType = userType;

            // An empty class means no department attribute is written in _CreateSimpleUserAccount.
            _AutoCreateUserAccount(FirstName, LastName, Password, "", schoolType, userType);
        }

        /// <summary>
        /// Legt ein neues User-Objekt anhand von Vorname und Nachname an. Das Benutzerkonto wird mit dem Passwort angelegt.
        /// Die Angabe einer Klasse ist optional.
        /// </summary>
        public User(Connection Connection, Configuration Configuration, string FirstName, string LastName, string Username, string Password, string schoolType, userType userType)
        {
            _Connection = Connection;
            _Configuration = Configuration;
            _CurrentUserType = userType;

            // Same as the overload above but without a class, so the department attribute is left
            // unset.
            _AutoCreateUserAccountWithExistingUsername(FirstName, LastName, Username, Password, "", schoolType, userType);
        }

        /// <summary>
        /// Öffnet ein bereits vorhandene User-Objekt anhand seines AD-Username.
        /// </summary>
        /// <param name="UserName">sAMAccountname des User-Kontos im AD</param>
        public User(Connection Connection, Configuration Configuration, string UserName)
        {
            _Connection = Connection;
            _Configuration = Configuration;

            // Looks the account up in the default domain; the distinguished name then gives the
            // LDAP path for the DirectoryEntry handle.
            _UserAccount = UserPrincipal.FindByIdentity(ctx, UserName);
            _UserEntry = new DirectoryEntry("LDAP://" + _UserAccount.DistinguishedName);

            // Each property is read in its own try block so a failing read leaves only that
            // property empty instead of aborting the constructor.
            try
            {
                this.UserName = _UserAccount.SamAccountName;
            }
            catch
            {
                this.UserName = "";
            }

            try
            {
                this.DisplayName = _UserAccount.DisplayName;
            }
            catch
            {
                this.DisplayName = "";
            }

            try
            {
                this.FirstName = _UserAccount.GivenName;
            }
            catch
            {
                this.FirstName = "";
            }

            try
            {
                this.LastName = _UserAccount.Surname;
            }
            catch
            {
                this.LastName = "";
            }

            try
            {
                this.eMail = _UserAccount.EmailAddress;
            }
            catch
            {
                this.eMail = "";
            }

            try
            {
                // department and company are not exposed by UserPrincipal, so they are read from
                // the raw entry; Value is null when the attribute is unset, which lands in the
                // catch and yields "".
                this.SchoolClass = _UserEntry.Properties["department"].Value.ToString();
            }
            catch
            {
                this.SchoolClass = "";
            }

            try
            {
                this.SchoolType = _UserEntry.Properties["company"].Value.ToString();
            }
            catch
            {
                this.SchoolType = "";
            }
        }

        /// <summary>
        /// anzeigename
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// E-Mailadresse
        /// </summary>
        public string eMail { get; set; }

        /// <summary>
        /// liefert True wenn der Account aktiviert ist
        /// </summary>
        public bool Enabled
        {
            // Computed on every read from userAccountControl; no value is cached in the object.
            get { return _IsEnabled(); }
            set
            {
                // false sets the disable bit and true clears it, each committed immediately.
                if (value == false) _Disable();
                else _Enable();
            }
        }

        /// <summary>
        /// Vorname
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Nachname
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// SchoolClass
        /// </summary>
        public string SchoolClass { get; set; }

        /// <summary>
        /// Kürzel der Schule
        /// </summary>
        public string SchoolType { get; set; }

        /// <summary>
        /// sAMAccountname
        /// </summary>
        public string UserName { get; set; }


        /// <summary>
        /// liefert immer False; das Setzen hat keine Wirkung
        /// </summary>

        public bool Locked
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        /// <summary>
        /// LDAP-Pfad
        /// </summary>
        public string Path
        {
            get
            {
                return _UserEntry.Path;
            }
        }

        /// <summary>
        /// setzt ein neues Passwort
        /// </summary>
        /// <param name="Password">Ungeschütztes Passwort</param>
        public void SetPassword(string Password)
        {
            // SetPassword alone does not persist; Save writes the change to the directory.
            _UserAccount.SetPassword(Password);
            _UserAccount.Save();
        }

        /// <summary>
        /// setzt das Flag "Änderung bei der nächsten Anmeldung erforderlich"
        /// </summary>
        public void needToChangePassword(bool change)
        {
            // In AD, pwdLastSet 0 forces a password change at next logon, and -1 stamps the
            // current time, which clears that requirement.
            if (change) _UserEntry.Properties["pwdLastSet"].Value = 0;
            else _UserEntry.Properties["pwdLastSet"].Value = -1;
            _UserEntry.CommitChanges();
        }

        /// <summary>
        /// Schliesst die offene Verbindung zu einem Active-Directory. 
        /// </summary>
        public void Close()
        {
            // After Close every handle is released, so the object must not be used again.
            _UserEntry.Close();
            _UserAccount.Dispose();
            _Connection.Close();
            ctx.Dispose();
        }

        /// <summary>
        /// Speichert Änderungen im Verzeichnis.
        /// </summary>
        public void Update()
        {
            // Writes the in-memory properties back; DisplayName is not written from its own
            // property but rebuilt from FirstName and LastName.
            _UserEntry.Properties["givenName"].Value = this.FirstName;
            _UserEntry.Properties["sn"].Value = this.LastName;
            _UserEntry.Properties["displayName"].Value = this.FirstName + " " + this.LastName;
            // An empty eMail leaves the stored mail attribute as it is.
            if (eMail != string.Empty)
                _UserEntry.Properties["mail"].Value = this.eMail;

            // A non-empty class marks a student, so the profile path goes under Schueler; an empty
            // class is treated as a teacher and goes under Lehrer.
            if (SchoolClass != string.Empty)
            {
                _UserEntry.Properties["department"].Value = this.SchoolClass;
                _UserEntry.Properties["profilePath"].Value = ConfigurationManager.AppSettings["ProfilePath"] + @"Schueler\" + this.SchoolType; //ProfilePath der Schüler
            }
            else
            {
                _UserEntry.Properties["profilePath"].Value = ConfigurationManager.AppSettings["ProfilePath"] + @"Lehrer\" + this.SchoolType; //ProfilePath der Lehrer
            }

            _UserEntry.Properties["company"].Value = this.SchoolType;

            // Attributes are committed before the move because Move works on the entry's current
            // path.
            _UserEntry.CommitChanges();
            // GetNewPath picks the target OU for the school type from where the account sits now
            // and, for teachers, commits profilePath and company again.
            Move(GetNewPath(this.SchoolType));
        }

        /// <summary>
        /// Löscht ein Benutzerkonto
        /// </summary>
        /// <returns></returns>
        public bool Delete()
        {
            try
            {
                // Deletes the object by removing it from its parent container; any failure is
                // printed and reported as false.
                _UserEntry.Parent.Children.Remove(_UserEntry);
                return true;
            }
            catch (Exception E)
            {
                Console.WriteLine(E.Message);
                return false;
            }
        }

        /// <summary>
        /// Umbenennen eines Benutzerkontos 
        /// </summary>
        /// <param name="newName"></param>
        public void Rename(string newName)
        {
            _UserEntry.Properties["sAMAccountName"].Value = newName;
            // The UPN suffix comes from the FQDN setting, e.g. newName "mmuster" gives "mmuster@"
            // plus that value.
            _UserEntry.Properties["userPrincipalName"].Value = newName + "@" + new CommonService().GetSettingItem("FQDN");
            // The attributes are committed before Rename changes the RDN to CN=newName.
            _UserEntry.CommitChanges();
            _UserEntry.Rename("CN=" + newName);
        }

        /// <summary>
        /// Benutzerkonto innerhalb des Verzeichnisses verschieben.
        /// </summary>
        /// <param name="targetPath">LDAP-Pfad in geschützter Notation (z.B. CN=mmuster,OU=Schueler,DC=schule,DC=example).</param>
        public void Move(string targetPath)
        {
            // Source is the entry's full LDAP path; what targetPath must look like is decided by
            // Connection.Move.
            _Connection.Move(_UserEntry.Path, targetPath);
        }

        /// <summary>
        /// Fügt das Benutzerkonto einer globalen Gruppe hinzu
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="GroupName"></param>
        public void AddToGroup(string UserName, string GroupName)
        {
            try
            {
                // Adds the account named by the UserName parameter, not necessarily the one this
                // object holds; an unknown user name is silently skipped, as is an existing
                // membership.
                if (GroupPrincipal.FindByIdentity(ctx, GroupName) != null)
                {
                    GroupPrincipal grp = GroupPrincipal.FindByIdentity(ctx, GroupName);
                    UserPrincipal u = UserPrincipal.FindByIdentity(ctx, UserName);
                    if (u != null && !u.IsMemberOf(grp))
                    {
                        grp.Members.Add(u);
                        grp.Save();
                    }
                }
                else
                {
                    // When no group of that name is found, a Group is constructed with
                    // groupType.global and the group is looked up again before the member is
                    // added.
                    new Group(_Connection, _Configuration, GroupName, groupType.global);
                    GroupPrincipal grp = GroupPrincipal.FindByIdentity(ctx, GroupName);
                    UserPrincipal u = UserPrincipal.FindByIdentity(ctx, UserName);
                    if (u != null && !u.IsMemberOf(grp))
                    {
                        grp.Members.Add(u);
                        grp.Save();
                    }
                }
            }
            catch (DirectoryServicesCOMException E)
            {
                // Only directory COM errors are caught and printed; other exceptions reach the
                // caller.
                Console.WriteLine(E.Message);
            }
        }

        /// <summary>
        /// Entfernt das Benutzerkonto aus einer globalen Gruppe
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="GroupName"></param>
        public void RemoveFromGroup(string UserName, string GroupName)
        {
            try
            {
                // Does nothing if the group or user is not found or the user is not a member.
                if (GroupPrincipal.FindByIdentity(ctx, GroupName) != null)
                {
                    GroupPrincipal grp = GroupPrincipal.FindByIdentity(ctx, GroupName);
                    UserPrincipal u = UserPrincipal.FindByIdentity(ctx, UserName);
                    if (grp != null && u != null && u.IsMemberOf(grp))
                    {
                        grp.Members.Remove(u);
                        grp.Save();
                    }
                }
            }
            catch (DirectoryServicesCOMException E)
            {
                Console.WriteLine(E.Message);
            }
        }

        /// <summary>
        /// gibt alle Gruppenzugehörigkeiten eines Accounts zurück
        /// </summary>
        /// <param name="UserName">AD-sAMAccountname</param>
        /// <param name="recursive">wird nicht ausgewertet</param>
        /// <returns></returns>
        public static List<Principal> GetGroups(string UserName, bool recursive)
        {
            // Static, so it opens its own domain context instead of using the instance's ctx.
            PrincipalContext ctx = new PrincipalContext(ContextType.Domain);
            PrincipalSearchResult<Principal> groups = UserPrincipal.FindByIdentity(ctx, IdentityType.SamAccountName, UserName).GetGroups();
            return groups.ToList<Principal>();
        }

        /// <summary>
        /// Generiert einen validen Benutzernamen anhand des konfigurierten Benutzernamensschemas.
        /// </summary>
        /// <returns></returns>
        private string _CreateValidUserName(string FirstName, string LastName)
        {
            // Both name parts are reduced to lowercase ASCII letters and digits before the pattern
            // is applied.
            FirstName = RemoveSpecialCharacters(FirstName);
            LastName = RemoveSpecialCharacters(LastName);
            // The policy list holds exactly one pattern, student or teacher, depending on
            // _CurrentUserType.
            List<string> usernameConfig = getUsernameConfig();
            string _User = "";
            bool validUsername = false;
            StringBuilder username = new StringBuilder();

            int currentFirstChar = 0;
            int currentLastChar = 0;
            // Pattern letters: V is the whole first name, N the whole last name, v and n take the
            // next single character of first or last name, and anything else is copied literally;
            // e.g. "vN" with "Max" and "Müller" gives "mmueller", and "vvN" gives "mamueller".
            foreach (string policy in usernameConfig)
            {
                for (int i = 0; i < policy.Length; i++)
                {
                    char p = policy[i];
                    switch (p)
                    {
                        case 'V':
                            username.Append(FirstName);
                            break;

                        case 'N':
                            username.Append(LastName);
                            break;

                        case 'v':
                            if (currentFirstChar < FirstName.Length)
                                username.Append(FirstName[currentFirstChar]);
                            // The index advances even past the end of the name, so surplus v
                            // letters add nothing instead of throwing.
                            currentFirstChar++;
                            break;

                        case 'n':
                            if (currentLastChar < LastName.Length)
                                username.Append(LastName[currentLastChar]);
                            currentLastChar++;
                            break;

                        default:
                            username.Append(p);
                            break;
                    }
                }

                _User = username.ToString();
                // Names over 19 characters are cut to their first 18, e.g. a 22-character result
                // becomes 18 characters, while a name of exactly 19 is kept.
                if (_User.Length > 19)
                    _User = _User.Remove(18);

                // A free name is used as generated; only a taken name goes on to the numbered
                // search below.
                if (checkValidAccountName(_User))
                    validUsername = true;
            }

            if (!validUsername)
                _User = getValidAccountName(_User, 0);

            return _User;
        }

        /// <summary>
        /// remove special chars from usernames. Special umlauts are replaced.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string RemoveSpecialCharacters(string input)
        {
            // Lowercasing runs first, so the lowercase umlaut replacements also catch uppercase
            // input, e.g. "Ärger" becomes "aerger".
            input = input.ToLower();
            input = input.Replace("ä", "ae");
            input = input.Replace("ü", "ue");
            input = input.Replace("ö", "oe");
            input = input.Replace("ß", "ss");

            input = input.Replace("Ä", "Ae");
            input = input.Replace("Ö", "Oe");
            input = input.Replace("Ü", "Ue");


            // Everything outside ASCII letters and digits is dropped, e.g. "Jean-Luc" becomes
            // "jeanluc" and "René" becomes "ren".
            return Regex.Replace(input, @"[^a-zA-Z0-9]", string.Empty);
        }

        /// <summary>
        /// Get the configured username structure and user type for username generator
        /// </summary>
        /// <returns></returns>
        private List<string> getUsernameConfig()
        {
            List<string> policy = new List<string>();

            CommonService commonService = new CommonService();
            // SPFieldLookupValue parses a SharePoint lookup string of the form "id;#value", and
            // LookupValue is the text part, which is the pattern used by _CreateValidUserName.
            SPFieldLookupValue studentUsernamePolicy = new SPFieldLookupValue(commonService.GetSettingItem("StudentUsernamePolicy").ToString());
            SPFieldLookupValue teacherUsernamePolicy = new SPFieldLookupValue(commonService.GetSettingItem("TeacherUsernamePolicy").ToString());

            string student = string.Empty;
            string teacher = string.Empty;
            if (studentUsernamePolicy != null && teacherUsernamePolicy != null)
            {
                student = studentUsernamePolicy.LookupValue;
                teacher = teacherUsernamePolicy.LookupValue;
            }
            // Student and exam-work users use the student policy, teachers the teacher policy.
            // Any other user type that reaches username generation throws here.
            if (_CurrentUserType == userType.student || _CurrentUserType == userType.studentWork)
                policy.Add(student);
            else if (_CurrentUserType == userType.teacher)
                policy.Add(teacher);
            else
                throw new Exception("Benutzernamensschema konnte nicht geladen werden");

            // Returns a single-element list.
            return policy;
        }

        /// <summary>
        /// Prüft ob ein sAMAccountname bereits vergeben ist.
        /// </summary>
        /// <param name="UserName"></param>
        /// <returns></returns>
        private bool checkValidAccountName(string UserName)
        {
            try
            {
                // Applies the same 18-character cut as the callers so the lookup checks the name
                // that would actually be stored.
                if (UserName.Length > 19)
                    UserName = UserName.Remove(18);

                // Returns true only when no account with that sAMAccountName exists; a failed
                // lookup counts as taken.
                Principal result = UserPrincipal.FindByIdentity(ctx, IdentityType.SamAccountName, UserName);
                if (result != null)
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Generiert einen sAMAccountname, der bisher noch nicht im Verzeichnis vergeben ist.
        /// </summary>
        /// <param name="UserName">Username der geprüft werden soll.</param>
        /// <param name="count">Zähler</param>
        /// <returns></returns>
        private string getValidAccountName(string UserName, int count = 0)
        {
            // Recursive search for a free name: the first call checks the base name itself, and
            // each later call appends count + 1, e.g. "mmuster" taken, then "mmuster2" checked,
            // then "mmuster3", until a lookup finds nothing.
            UserPrincipal user = null;
            int increment = 0;
            increment += 1;
            increment += count;
            if (UserName.Length > 19)
                UserName = UserName.Remove(18);

            // The untruncated-suffix base is kept so each recursion appends one number to the base
            // rather than stacking digits like "mmuster23".
            string User = UserName;
            if (count > 0)
                UserName = UserName + increment;

            // Lookup errors are swallowed, leaving user null, so on failure the current candidate
            // is returned as free.
            try
            {
                user = UserPrincipal.FindByIdentity(ctx, IdentityType.SamAccountName, UserName);
                _Connection.SearchAll("(&(objectCategory=Person)(objectClass=user)(sAMAccountName=" + EscapeLdapFilterValue(UserName) + "))");
            }
            catch
            {
            }

            // A hit recurses with the current increment as the new count, so the next suffix is
            // one higher.
            if (user != null)
                UserName = getValidAccountName(User, increment);

            return UserName;
        }

        /// <summary>
        /// Maskiert Sonderzeichen eines Wertes für die Verwendung in einem LDAP-Filter.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            // Replaces the characters that are special in LDAP filters with a backslash and their
            // two-digit hex code, e.g. "a*b" becomes "a\2ab"; all other characters pass through.
            var escaped = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Legt ein Benutzerkonto an und generiert dabei einen eindeutigen Benutzernamen.
        /// </summary>
        /// <param name="FirstName"></param>
        /// <param name="LastName"></param>
        /// <param name="Password"></param>
        /// <param name="SchoolClass"></param>
        /// <returns></returns>
        private bool _AutoCreateUserAccount(string FirstName, string LastName, string Password, string SchoolClass, string SchoolType, userType userType)
        {
            string _ldapPath;

            // The name is generated before the path is built, so a user type without a name policy
            // fails in getUsernameConfig before the switch.
            string Username = _CreateValidUserName(FirstName, LastName);

            // Students and teachers go into an OU named after the school type under their own base
            // OU; exam and studentWork accounts all go into the fixed Klassenarbeiten OU
            // regardless of SchoolType.
            switch (userType)
            {
                case userType.student:
                    _ldapPath = "OU=" + SchoolType + "," + _Configuration.StudentOU + "," + _Configuration.UserOU + "," + new CommonService().GetSettingItem("LDAPFQDN");

                    break;

                case userType.teacher:

                    _ldapPath = "OU=" + SchoolType + "," + _Configuration.TeacherOU + "," + _Configuration.UserOU + "," + new CommonService().GetSettingItem("LDAPFQDN");

                    break;

                case userType.exam:
                case userType.studentWork:

                    _ldapPath = "OU=Klassenarbeiten," + _Configuration.StudentOU + "," + _Configuration.UserOU + "," + new CommonService().GetSettingItem("LDAPFQDN");

                    break;

                default: throw new NotSupportedException();
            }

            return _CreateSimpleUserAccount(_ldapPath, Username, Password, FirstName, LastName, SchoolType, SchoolClass);
        }

        /// <summary>
        /// Legt ein Benutzerkonto an für welche ein eigenes Benutzername vergeben werden soll
        /// </summary>
        /// <param name="FirstName"></param>
        /// <param name="LastName"></param>
        /// <param name="Username"></param>
        /// <param name="Password"></param>
        /// <param name="SchoolClass"></param>
        /// <param name="SchoolType"></param>
        /// <param name="userType"></param>
        /// <returns></returns>
        private bool _AutoCreateUserAccountWithExistingUsername(string FirstName, string LastName, string Username, string Password, string SchoolClass, string SchoolType, userType userType)
        {
            string _ldapPath;

            // A supplied name gets the same 18-character cut as a generated one before the
            // uniqueness check.
            if (Username.Length > 19)
                Username = Username.Remove(18);

            // A taken name is replaced by the first free numbered variant of it.
            if (!checkValidAccountName(Username))
                Username = getValidAccountName(Username, 0);

            switch (userType)
            {
                case userType.student:
                    _ldapPath = "OU=" + SchoolType + "," + _Configuration.StudentOU + "," + _Configuration.UserOU + "," + new CommonService().GetSettingItem("LDAPFQDN");

                    break;

                case userType.teacher:

                    _ldapPath = "OU=" + SchoolType + "," + _Configuration.TeacherOU + "," + _Configuration.UserOU + "," + new CommonService().GetSettingItem("LDAPFQDN");

                    break;

                case userType.exam:
                case userType.studentWork:

                    _ldapPath = "OU=Klassenarbeiten," + _Configuration.StudentOU + "," + _Configuration.UserOU + "," + new CommonService().GetSettingItem("LDAPFQDN");

                    break;

                default: throw new NotSupportedException();
            }

            return _CreateSimpleUserAccount(_ldapPath, Username, Password, FirstName, LastName, SchoolType, SchoolClass);
        }

        /// <summary>
        /// Anlegen eines Benutzerkontos
        /// </summary>
        /// <param name="Path"></param>
        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <param name="SchoolClass"></param>
        /// <param name="SchoolType"></param>
        /// <param name="Firstname"></param>
        /// <param name="Lastname"></param>
        /// <returns></returns>
        private bool _CreateSimpleUserAccount(string Path, string UserName, string Password, string Firstname, string Lastname, string SchoolType, string SchoolClass = "")
        {
            // If the target OU is missing, it is created under the parent part of the path, which
            // is everything after the first comma; e.g. "OU=RS,OU=Schueler,DC=x" gives parent
            // "OU=Schueler,DC=x" and the new OU "OU=" plus SchoolType.
            if (!_Connection.Exists(Path))
            {
                var lDap = Path.Substring((Path.IndexOf(',') + 1), (Path.Length - Path.IndexOf(',') - 1));
                _Connection.CreateOU(lDap, "OU=" + SchoolType);
            }

            // This local context is bound to the target container, so Save creates the account
            // inside that OU; it shadows the instance field ctx.
            var ctx = new PrincipalContext(ContextType.Domain, new CommonService().GetDomain(), Path);
            // The last argument creates the principal as enabled.
            var up = new UserPrincipal(ctx, UserName, Password, true);

            up.SamAccountName = UserName;
            up.SetPassword(Password);
            up.Enabled = true;
            up.DisplayName = Firstname + " " + Lastname;
            up.GivenName = Firstname;
            up.Surname = Lastname;
            up.UserPrincipalName = UserName + "@" + new CommonService().GetSettingItem("FQDN");

            up.Save(ctx);

            // A DirectoryEntry on the new DN is needed to set profilePath, department and company,
            // which UserPrincipal does not expose.
            var ldapUser = new DirectoryEntry("LDAP://" + up.DistinguishedName);
            // The profile folder is the ProfilePath app setting plus a subfolder for the user type
            // and the school type; for userType.exam no branch matches and no profilePath is
            // written.
            if (_CurrentUserType == userType.teacher)
                ldapUser.Properties["profilePath"].Value = ConfigurationManager.AppSettings["ProfilePath"] + @"Lehrer\" + SchoolType; //ProfilePath Lehrer
            else if (_CurrentUserType == userType.student)
                ldapUser.Properties["profilePath"].Value = ConfigurationManager.AppSettings["ProfilePath"] + @"Schueler\" + SchoolType; //ProfilePath der Schüler
            else if (_CurrentUserType == userType.studentWork)
                ldapUser.Properties["profilePath"].Value = ConfigurationManager.AppSettings["ProfilePath"] + @"Klassenarbeiten\" + SchoolType; //ProfilePath der Klassenarbeiten

            if (SchoolClass != "")
            {
                //SchulJahr der eingebenen Schulklasse hinzufügen
                SchoolClass = new CommonService().GetSettingItem("SchoolYear") + "_" + SchoolClass;
                // The stored department, and the SchoolClass property set below, carry the prefix,
                // e.g. SchoolYear setting "Y1" and class "5a" give "Y1_5a".
                ldapUser.Properties["department"].Value = SchoolClass;
            }

            ldapUser.Properties["company"].Value = SchoolType;

            // All three extra attributes are written in this one commit after the principal was
            // saved.
            ldapUser.CommitChanges();
            // From here the object is bound to the new account, so Path, Enabled, Update and the
            // rest work on it.
            _UserAccount = up;
            _UserEntry = ldapUser;
            this.UserName = UserName;
            this.FirstName = Firstname;
            this.LastName = Lastname;
            this.DisplayName = Firstname + " " + Lastname;
            this.SchoolClass = SchoolClass;
            this.SchoolType = SchoolType;
            return true;
        }

        /// <summary>
        /// Gibt das enthaltene Schuljahr des übergebenen Strings zurück.
        /// </summary>
        /// <param name="Text">Gruppenname</param>
        /// <returns>Schuljahr</returns>
        private static string GetSchoolYearFromString(string Text)
        {
            // Matches digits followed by an underscore at the start or right after a backslash,
            // e.g. "123_abc" and "share\123_abc" both give "123"; since \d* allows zero digits, a
            // leading "_" matches and gives "".
            Regex rx = new Regex(@"(^\d*_|\\\d*_)");
            Match regEx = rx.Match(Text);

            if (regEx.Success)
            {
                return regEx.Value.Replace("_", "").Replace("\\", "");
            }
            else
            {
                // A text with no match is logged as an error and yields "" instead of throwing.
                Log.WriteLog("Fehler", "JAHREZAHL", "Jahreszahl konnte im Text " + Text + " nicht erkannt werden! (obvoTix.DirectoryService.Classes.FolderManager - GetSchoolYearFromString())", LogLevels.Error, LogTypes.Filesystem);
                return "";
            }
        }

        /// <summary>
        /// Method um LDAPPath für einen Benutzer zuzuordnen
        /// </summary>
        /// <param name="SchoolType">Typ der Schule</param>
        /// <returns></returns>
        public string GetNewPath(string SchoolType)
        {
            // The OU is found by substring match on the current path, and the teacher OU is
            // checked first, so a path that contains both names counts as teacher.
            string _ldapPath = _UserEntry.Path;
            if (_ldapPath.Contains(_Configuration.TeacherOU))
            {
                // For teachers, profilePath and company are rewritten for the new school type and
                // committed before the target path is returned.
                _UserEntry.Properties["profilePath"].Value = ConfigurationManager.AppSettings["ProfilePath"] + @"Lehrer\" + SchoolType;
                _UserEntry.Properties["company"].Value = SchoolType;
                _UserEntry.CommitChanges();
                return "LDAP://OU=" + SchoolType + "," + _Configuration.TeacherOU + "," + _Configuration.UserOU + "," + new CommonService().GetSettingItem("LDAPFQDN");
            }
            if (_ldapPath.Contains(_Configuration.StudentOU))
            {
                return "LDAP://OU=" + SchoolType + "," + _Configuration.StudentOU + "," + _Configuration.UserOU + "," + new CommonService().GetSettingItem("LDAPFQDN");
            }
            // Paths in neither OU yield "", which Update then passes on to Move.
            return "";
        }

        /// <summary>
        /// liefert True wenn der Account aktiviert ist
        /// </summary>
        private bool _IsEnabled()
        {
            // An entry without a NativeGuid is treated as disabled without reading its flags.
            if (_UserEntry.NativeGuid == null) return false;
            int flags = (int)_UserEntry.Properties["userAccountControl"].Value;
            // The account is enabled when bit 0x2 is clear; e.g. 0x200 is enabled, and 0x202 is
            // disabled.
            if (!Convert.ToBoolean(flags & (int)ADS_USER_FLAG.ADS_UF_ACCOUNTDISABLE))
                return true;
            else
                return false;
        }

        private void _Enable()
        {
            try
            {
                int exp = (int)_UserEntry.Properties["userAccountControl"].Value;
                // Clearing bit 0x2 leaves every other flag in place, e.g. 0x202 becomes 0x200.
                _UserEntry.Properties["userAccountControl"].Value = exp & ~0x2;
                _UserEntry.CommitChanges();
            }
            catch (DirectoryServicesCOMException E)
            {
                Console.WriteLine(E.Message);
            }
        }

        private void _Disable()
        {
            try
            {
                int exp = (int)_UserEntry.Properties["userAccountControl"].Value;
                // Setting bit 0x2 leaves every other flag in place, e.g. 0x200 becomes 0x202;
                // errors are printed and not rethrown.
                _UserEntry.Properties["userAccountControl"].Value = exp | 0x2;
                _UserEntry.CommitChanges();
            }
            catch (DirectoryServicesCOMException E)
            {
                Console.WriteLine(E.Message);
            }
        }
    }
}
