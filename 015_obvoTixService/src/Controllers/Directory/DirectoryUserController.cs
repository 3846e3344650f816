/*
 * Manages Active Directory user accounts: it lists users, creates, deletes and updates single
 * attributes. Creation runs AddUser, then _CreateUserAccount, then _CreateDirectoryUserAccount.
 * Along the way the login name comes from a policy template, is truncated and gets a numeric
 * suffix through GetValidAccountName and DoesUserExists, and the account goes into the OU from
 * GetRelativeUserPath, which is created if missing. Password length, OU names, domain and FQDN are
 * read from SettingsRepository by key. Instance methods share one settings repository, one
 * ConnectionController and one domain PrincipalContext, while the static name helpers open their
 * own contexts. RemoveUser and UpdateUser log failures and return false, but creation lets
 * exceptions escape to the caller.
 */
using objectClass = obvoTix.Shared.Enums.objectClass;
using obvoTix.Service.Models;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DirectoryServices = System.DirectoryServices;

namespace obvoTix.Service.Controllers.Directory
{
    public class DirectoryUserController
    {
        /// <summary>
        /// Settings source for key lookups such as "PasswordLength"; _Connection does OU
        /// enumeration and creation; _ctx is the domain context used to find accounts for deletion.
        /// </summary>
        Repositories.SettingsRepository _Settings;
        ConnectionController _Connection;
        DirectoryServices.AccountManagement.PrincipalContext _ctx;
        
        /// <summary>
        /// _ctx is bound to the domain of the running machine, with no explicit container or
        /// credentials.
        /// </summary>
        public DirectoryUserController()
        {
            this._Settings = new Repositories.SettingsRepository();
            this._Connection = new ConnectionController();
            this._ctx = new DirectoryServices.AccountManagement.PrincipalContext(DirectoryServices.AccountManagement.ContextType.Domain);
        }

        /// <summary>
        /// Alle Benutzer des Domänencontrollers aufrufen
        /// </summary>
        /// <returns>Eine Aufzählung von Benutzern</returns>
        public IEnumerable<T> GetUsers<T>() 
        {
            // Returns every object of class user found below the connection's root path, mapped to
            // T by EnumerateOU.
            return this._Connection.EnumerateOU<T>(this._Connection.Path, objectClass.user);
        }

        /// <summary>
        /// Erstellt einen neuen Benutzer im Active Directory
        /// </summary>
        /// <returns>Der neue Benutzer</returns>
        public Models.User AddUser(Models.User item)
        {
            // A caller-supplied name is stripped of special characters here; an empty name is left
            // empty so that _CreateUserAccount builds one from the template.
            if (!String.IsNullOrEmpty(item.Username))
                item.Username = Helper.Common.RemoveSpecialCharactersFromAccounts(item.Username);
            return _CreateUserAccount(item);
        }

        /// <summary>
        /// Entfernt einen Benutzer aus dem Active Directory via Benutzername
        /// </summary>
        /// <returns>True, wenn der Benutzer erfolgreich entfernt wurde, ansonsten false</returns>
        public bool RemoveUser(string Username)
        {
            // Wraps the name in a bare User so that lookup and deletion share one code path.
            Models.User item = new Models.User();
            item.Username = Username;
            return this.RemoveUser(item);
        }

        /// <summary>
        /// Entfernt einen Benutzer aus dem Active Directory
        /// </summary>
        /// <param name="item">Das Objekt der Benutzers, der entfernt werden soll</param>
        /// <returns>True, wenn der Benutzer erfolgreich entfernt wurde, ansonsten false</returns>
        public bool RemoveUser(Models.User item)
        {
            try
            {
                // FindByIdentity returns null when nothing matches, so Delete then throws
                // NullReferenceException, which the catch turns into false.
                using (DirectoryServices.AccountManagement.UserPrincipal UserAccount = DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(_ctx, item.Username))
                {
                    UserAccount.Delete();
                    return true;
                }
            }

            catch (Exception ex)
            {
                Models.LogService.WriteError(ex);
                return false;
            }
        }
        /// <summary>
        /// Aktualisiert ein benutzerobjekt
        /// </summary>
        /// <param name="UserAccount">Ein Active Directory Benutzerobjekt</param>
        public bool UpdateUser(DirectoryServices.AccountManagement.UserPrincipal UserAccount, string Property, object Value)
        {
            try
            {
                // A null value is rejected before any directory access, so none of the cases below
                // has to handle null.
                if (Value == null) return false;
                using (DirectoryEntry de = new DirectoryEntry("LDAP://" + UserAccount.DistinguishedName))
                {
                    // Matching is case-insensitive on the lowercased name, but the default branch
                    // uses Property unchanged as the LDAP attribute name.
                    switch (Property.ToLower())
                    {
                        case "securitygroups":
                            // Value must be a List<string> here; any other type fails the cast,
                            // and the catch reports false.
                            List<string> currentGroups = ConnectionController.GetGroups(UserAccount.SamAccountName);
                            List<string> newGroups = (List<string>)Value;
                            //entferne die Sicherheitsgruppen, die nicht mehr benötigt werden
                            ConnectionController ctx = new ConnectionController();
                            // Removes the user from every current group before re-adding the
                            // requested ones, so the final membership equals newGroups exactly.
                            foreach (string removeGroup in currentGroups)
                                ctx.RemoveUserFromGroup(UserAccount.SamAccountName, removeGroup);

                                         //füge die Sicherheitsgruppen hinzu
                            for (int i = 0; i < newGroups.Count; i++)
                            {
                                // A requested group that does not exist yet is created with an
                                // empty description as an ActiveDirectory group before the user is
                                // added to it.
                                if (!ctx.GroupExists(newGroups[i]))                            
                                ctx.AddGroup(newGroups[i], "", Helper.GroupType.ActiveDirectory);                                
                                ctx.AddUserToGroup(UserAccount.SamAccountName, newGroups[i]);
                            }

                            break;
                        case "homedrive":
                            // Empty strings leave the attribute unchanged. These cases only set
                            // UserPrincipal properties, and a UserPrincipal only persists once
                            // Save is called, which this method does not do.
                            if (!String.IsNullOrEmpty(Value.ToString()))
                                UserAccount.HomeDrive = Value.ToString();
                            break;
                        case "homedirectory":
                            if (!String.IsNullOrEmpty(Value.ToString()))
                                UserAccount.HomeDirectory = Value.ToString();
                            break;
                        case "description":
                            if (!String.IsNullOrEmpty(Value.ToString()))
                                UserAccount.Description = Value.ToString();
                            break;
                        case "password":
                            // Empty input and the two masked placeholder strings shown in forms
                            // mean the password is unchanged, so nothing is set.
                            if (Value == null || String.IsNullOrEmpty(Value.ToString()) || Value.ToString() == "***" || Value.ToString() == "**wird nicht angezeigt**" ) break; 
                            // With PasswordLength "8", a 6-character password throws here; the
                            // catch logs it and the method returns false.
                            if (Value.ToString().Length < Convert.ToInt32(this._Settings.Find("PasswordLength").Value))
                                throw new Exception("Das Passwort muss mindestens " + this._Settings.Find("PasswordLength").Value + " Zeichen lang sein!");
                            // SetPassword writes directly to the directory and needs no Save.
                            UserAccount.SetPassword(Value.ToString());
                            break;

                        case "mail":
                            if (!String.IsNullOrEmpty(Value.ToString()))
                                UserAccount.EmailAddress = Value.ToString();
                            break;
                        case "enabled":
                            // Convert.ToBoolean accepts bool values and strings such as "True" or
                            // "false"; any other string throws and yields false.
                            UserAccount.Enabled = Convert.ToBoolean(Value);
                            break;

                        case "usercannotchangepassword":
                            UserAccount.UserCannotChangePassword = Convert.ToBoolean(Value);
                            break;

                        case "passwordneverexpires":
                            UserAccount.PasswordNeverExpires = Convert.ToBoolean(Value);
                            break;

                        case "expirepasswordnow":
                            if (Convert.ToBoolean(Value))
                                UserAccount.ExpirePasswordNow();
                            break;

                        // Any other property is written as a string attribute through the
                        // DirectoryEntry and committed immediately.
                        default:
                            if (!String.IsNullOrEmpty(Value.ToString()))
                            {
                                de.Properties[Property].Value = Value.ToString();
                                de.CommitChanges();
                            }
                            break;
                    }
                }
                // True only means no exception occurred. Skipped empty values and
                // unknown-but-ignored cases also return true.
                return true;
            }
            catch (Exception ex)
            {
                // The property name is added to the logged message so that a failed field can be
                // identified.
                Models.LogService.WriteError(new Exception("Das Feld " + Property + " konnte im Active Directory nicht aktualisiert werden!\n\n" + ex.Message + ex.StackTrace));
                return false;
            }
        }
        /// <summary>
        /// Bestimmt den Benutzernamen (falls keiner angegeben ist anhand der Vorlage),
        /// ergänzt bei einem bereits vorhandenen Namen eine fortlaufende Nummer und legt den Benutzer an
        /// </summary>
        private Models.User _CreateUserAccount(Models.User item)
        {
            // Empty names come from the role's template. A name longer than 19 characters is cut
            // to its first 18, so a 25-character name becomes 18 characters, while a 19-character
            // one stays.
            string Username = item.Username;
            if (String.IsNullOrEmpty(Username))
            {
                //Ermittle den Benutzernamen anhand der Vorlage
                Username = GetValidAccountName(item.Firstname, item.Lastname, item.Role);
            }
            //kürze den Namen, wenn er zu lang ist
            if (Username.Length > 19)
                Username = Username.Remove(18);

            //Überprüfe, ob der Anmeldename bereits vorhanden ist und wenn ja, ergänze eine fortlaufende Nummer
            if (DoesUserExists(Username))
            {
                // Appends the first free numeric suffix, for example "max.muster" then
                // "max.muster2".
                Username = GetValidAccountName(Username);
            }
            item.Username = Username;
            // The adjusted name is written back into item, so the caller's object carries the
            // final login name.
            return _CreateDirectoryUserAccount(item);
        }

        /// <summary>
        /// Erstellt einen neuen Benutzer im Active Directory
        /// </summary>
        /// <returns>Der neue Benutzer</returns>
        private Models.User _CreateDirectoryUserAccount(Models.User item)
        {
            //hole den DistinguishedName ab, damit der Benutzer am richtigen Speicherort angelegt wird
            string ou = GetRelativeUserPath(item);

            //Organisationseinheit anlegen, falls sie noch nicht vorhanden ist
            if (!this._Connection.Exists(ou))
            {
                // ou2 is everything after the first comma, i.e. the parent container. For
                // "OU=ABC,OU=S,DC=x", ou2 is "OU=S,DC=x" and name is "OU=ABC".
                string ou2 = ou.Substring(ou.IndexOf(',') + 1, ou.Length - ou.IndexOf(',') - 1);
                string name = ou.Replace(ou2, "").Replace(",", "");
                // Only the lowest OU level is created; the parent path is assumed to exist.
                this._Connection.CreateOU(ou2, name);
            }

            //Passwort setzen
            if (String.IsNullOrEmpty(item.Password))
            {
                // The exact runtime type selects the default password; Exam users and other types
                // get none, so they must supply one or the check below throws.
                if (item.GetType() == typeof(Student))
                    item.Password = _Settings.Find("StudentDefaultPassword").Value;
                else if (item.GetType() == typeof(Teacher))
                    item.Password = _Settings.Find("TeacherDefaultPassword").Value;
            }

            // This throws to the caller; creation has no catch of its own.
            if (String.IsNullOrEmpty(item.Password) || item.Password.Length < Convert.ToInt32(_Settings.Find("PasswordLength").Value))
                throw new Exception("Das Passwort muss mindestens " + _Settings.Find("PasswordLength").Value + " Zeichen lang sein!");

            //Kontext und Benutzer erstellen
            DirectoryServices.AccountManagement.PrincipalContext ctx = new DirectoryServices.AccountManagement.PrincipalContext(DirectoryServices.AccountManagement.ContextType.Domain, _Settings.Find("Domain").Value, ou);
            // The context is rooted at the target OU, so the principal is saved there.
            DirectoryServices.AccountManagement.UserPrincipal UserAccount = new DirectoryServices.AccountManagement.UserPrincipal(ctx, item.Username, item.Password, true)
            {
                SamAccountName = item.Username,
            };
            UserAccount.SetPassword(item.Password);
            UserAccount.Enabled = item.Enabled;
            UserAccount.DisplayName = item.Firstname + " " + item.Lastname;
            UserAccount.GivenName = item.Firstname;
            UserAccount.Surname = item.Lastname;
            // The UPN is the login name plus "@" and the FQDN setting, e.g. "mamuster@" followed
            // by the configured domain.
            UserAccount.UserPrincipalName = item.Username + "@" + _Settings.Find("FQDN").Value;
            // The account exists in the directory from here on; the model-building code below does
            // not undo it if it fails.
            UserAccount.Save(ctx);

            // If item is neither Student, Teacher nor Exam, this empty User is what gets returned.
            Models.User returnUser = new Models.User();

            //Check, welche Art Benutzer es ist, und übernimm die passenden Eigenschaften
            if (item.GetType() == typeof(Student))
            {

                // Builds a fresh Student model from the saved account name rather than reusing
                // item.
                returnUser = new Models.Student(item.Username);
                returnUser.Role = Helper.UserType.Student;
                ((Student)returnUser).SchoolClass = ((Student)item).SchoolClass;
                ((Student)returnUser).SchoolYear = Helper.Common.CurrentSchoolYear;
                // The profile path is the ProfilePath setting, then "Schueler\\" (or "Lehrer\\"
                // for teachers), then the school code.
                returnUser.ProfilePath = _Settings.Find("ProfilePath").Value + "Schueler\\" + item.School;                
                returnUser.Firstname = item.Firstname;
                returnUser.Lastname = item.Lastname;
                returnUser.School = item.School;
                returnUser.SchoolLong = item.SchoolLong;
                returnUser.eMail = item.eMail;
              
                
                if (item.PasswordNeverExpires.HasValue)
                    returnUser.PasswordNeverExpires = item.PasswordNeverExpires;
               if(item.ExpirePasswordNow.HasValue)
                    returnUser.ExpirePasswordNow = item.ExpirePasswordNow;
                returnUser.Enabled = item.Enabled;
                // Update runs on a background task that is not awaited, so the method returns
                // before it finishes and any exception there is not seen by the caller.
                Task.Run(() => { returnUser.Update(false); });
            }
            else if (item.GetType() == typeof(Teacher))
            {

                returnUser = new Models.Teacher(item.Username);
                returnUser.Role = Helper.UserType.Teacher;
                ((Teacher)returnUser).Initials = ((Teacher)item).Initials;
                returnUser.ProfilePath = _Settings.Find("ProfilePath").Value + "Lehrer\\" + item.School;                
                returnUser.Firstname = item.Firstname;
                returnUser.Lastname = item.Lastname;
                returnUser.School = item.School;
                returnUser.SchoolLong = item.SchoolLong;
                returnUser.eMail = item.eMail;
                

                if (item.PasswordNeverExpires.HasValue)
                    returnUser.PasswordNeverExpires = item.PasswordNeverExpires;
                if (item.ExpirePasswordNow.HasValue)
                    returnUser.ExpirePasswordNow = item.ExpirePasswordNow;
                returnUser.Enabled = item.Enabled;
                Task.Run(() => { returnUser.Update(false); });
            }
            else if (item.Role == Helper.UserType.Exam)
            {
                // Exam users do not get ExpirePasswordNow copied, unlike students and teachers.
                returnUser = new Models.User(Helper.UserType.Exam);
                returnUser.Username = item.Username;
                returnUser.Firstname = item.Firstname;
                returnUser.Lastname = item.Lastname;
                returnUser.School = item.School;
                returnUser.SchoolLong = item.SchoolLong;
                returnUser.eMail = item.eMail;
                
                if (item.PasswordNeverExpires.HasValue)
                    returnUser.PasswordNeverExpires = item.PasswordNeverExpires;
                returnUser.Enabled = item.Enabled;
                Task.Run(() => { returnUser.Update(false); });
            }

            // The returned object may still be mid-Update on its background task.
            return returnUser;
        }

        /// <summary>
        /// Gibt den relativen (Unter-) Ordnerpfad für einen bestimmten Benutzertyp relativ zum LDAP:// zurück
        /// </summary>
        /// <param name="item">Der Benutzer</param>
        /// <returns>Der relativeUserPath</returns>
        public static string GetRelativeUserPath(Models.User item)
        {
            // Static method, so it opens its own settings repository instead of using _Settings.
            Repositories.SettingsRepository settings = new Repositories.SettingsRepository();
            Type itemType = item.GetType();
            // School is required for every role, including Exam, even though the Exam path does
            // not use it.
            if (String.IsNullOrEmpty(item.School))
                throw new NullReferenceException("Der Benutzer muss einer Schule zugeordnet sein.");
            // Student example: School "abc" gives "OU=ABC," + StudentOU + "," + UserOU + "," +
            // LDAPFQDN; the school is upper-cased. The type check is exact, so subclasses of
            // Student fall through to the role check.
            if (itemType == typeof(Models.Student))
                return "OU=" + item.School.ToUpper() + "," + settings.Find("StudentOU").Value + "," + settings.Find("UserOU").Value + "," + settings.Find("LDAPFQDN").Value;
            else if (itemType == typeof(Models.Teacher))
                return "OU=" + item.School.ToUpper() + "," + settings.Find("TeacherOU").Value + "," + settings.Find("UserOU").Value + "," + settings.Find("LDAPFQDN").Value;
            else if (item.Role == Helper.UserType.Exam)
                return "OU=Klassenarbeiten," + settings.Find("StudentOU").Value + "," + settings.Find("UserOU").Value + "," + settings.Find("LDAPFQDN").Value;
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Gibt den anhand der Konfiguration aufgestellte Benutzernamen für den angegeben Benutzertypen zurück
        /// zB. Vorname + "." + Nachname
        /// überprüft, ob der Name bereits vorhanden ist!
        /// </summary>
        /// <param name="userType">Der Benutzertyp</param>
        /// <returns>Der Benutzername</returns>
        public static string GetValidAccountName(string FirstName, string LastName, obvoTix.Service.Helper.UserType userType)
        {
            // Both names are cleaned before being fed into the template.
            FirstName = Helper.Common.RemoveSpecialCharacters(FirstName);
            LastName = Helper.Common.RemoveSpecialCharacters(LastName);

            // Only Student and Teacher have templates; any other role throws here, so new users of
            // other roles need an explicit name.
            List<string> parts = getUsernameConfig(userType);

            string userName = "";
            bool isValid = false;
            
            StringBuilder result = new StringBuilder();
            // i and s are cursors into the first and last name that persist across the template,
            // so each 'v' or 'n' takes the next character.
            int i = 0, s = 0;

            foreach (string part in parts)
            {
                for (int k = 0; k < part.Length; k++)
                {
                    char c = part[k];

                    switch (c)
                    {
                        // 'V' and 'N' insert the whole first and last name and do not move the
                        // cursors.
                        case 'V':
                            result.Append(FirstName);
                            break;
                        case 'N':
                            result.Append(LastName);
                            break;
                        // With FirstName "Max", the template "vv.N" and LastName "Muster", this
                        // case yields "ma.muster". Once the cursor passes the end of the name
                        // nothing is appended, but the cursor still advances.
                        case 'v':
                            if (i < FirstName.Length)
                                result.Append(FirstName[i]);
                            i++;
                            break;
                        case 'n':
                            if (s < LastName.Length)
                                result.Append(LastName[s]);
                            s++;
                            break;
                        default:
                            result.Append(c);
                            break;
                    }

                }

                // The result is lowercased and then cut like in _CreateUserAccount: over 19
                // characters keeps the first 18.
                userName = result.ToString().ToLower();
                if (userName.Length > 19)
                    userName = userName.Remove(18);
                
                // result is not reset between parts, but only one part is ever returned, so this
                // check runs once on the final name.
                if (!DoesUserExists(userName))
                    isValid = true;
            }

            // A taken name is handed to the numbering overload, for example "ma.muster" becoming
            // "ma.muster2".
            if (!isValid)
                userName = GetValidAccountName(userName);

            return userName;
        }

        /// <summary>
        /// Returns a one-element list with the policy string for the role, or throws for other
        /// roles.
        /// </summary>
        private static List<string> getUsernameConfig(Helper.UserType userType)
        {
            List<string> result = new List<string>();
            var settings = new obvoTix.Service.Repositories.SettingsRepository();
            // Both policies are looked up even though only one is used.
            string studentPolicy = settings.Find("StudentUsernamePolicy").Value;
            string teacherPolicy = settings.Find("TeacherUsernamePolicy").Value;

            if (userType == Helper.UserType.Student)
                result.Add(studentPolicy);
            else if (userType == Helper.UserType.Teacher)
                result.Add(teacherPolicy);
            else
                throw new Exception("Benutzernamensschema konnte nicht geladen werden");

            return result;
        }

        /// <summary>
        /// Diese Methode prüft, ob ein Benutzername bereits vorhanden ist und ergänzt diesen ggf. mit einer fortlaufenden Nummer
        /// </summary>
        /// <param name="UserName">Der Benutzername, welcher getestet werden soll</param>
        /// <param name="count">Der Instanzzähler für die (vermeintlich) fortlaufende Nummer. Sollte nicht manuell manipuliert werden.</param>
        /// <returns>Der gesäuberte Benutzername</returns>
        public static string GetValidAccountName(string UserName, int count = 0)
        {
            // count is the recursion depth. The first call tries the bare name, and call n tries
            // the name with suffix n+1, so the suffixes go 2, 3, 4 and so on.
            DirectoryServices.AccountManagement.UserPrincipal existingUser = null;
            int instanceCount = 1;
            instanceCount += count;

            // Truncation happens before the suffix is appended, so the result can be up to 18
            // characters plus the digits.
            if (UserName.Length > 19)
                UserName = UserName.Remove(18);
            string newUserName = UserName;
            // newUserName keeps the unsuffixed base so that each retry appends a single number
            // instead of stacking them.
            if (count > 0)
                UserName = UserName + instanceCount;

            try
            {
                DirectoryServices.AccountManagement.PrincipalContext ctx = new DirectoryServices.AccountManagement.PrincipalContext(DirectoryServices.AccountManagement.ContextType.Domain);
                // Looks the name up by sAMAccountName only. Any exception is treated as meaning
                // the name is free.
                existingUser = DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(ctx, DirectoryServices.AccountManagement.IdentityType.SamAccountName, UserName);
            }
            catch
            {
                //Der Benutzername ist noch nicht vorhanden
            }

            //Der Benutzername existiert bereits! Der Instanz-Zähler muss hochgezählt werden.
            if (existingUser != null)
                UserName = GetValidAccountName(newUserName, instanceCount);

            // Returns the first candidate with no existing account; the recursion ends only when a
            // free name is found.
            return UserName;
        }
       
        /// <summary>
        /// Überprüft, ob der Benutzername bereits vorhanden ist.
        /// </summary>
        /// <param name="UserName">Der Benutzername</param>
        /// <returns>True, wenn der Benutzer vorhanden ist, ansonsten false</returns>
        public static bool DoesUserExists(string UserName)
        {
            // Any lookup failure, such as an unreachable domain, counts as "does not exist".
            DirectoryServices.AccountManagement.UserPrincipal existingUser = null;
            try {
               DirectoryServices.AccountManagement.PrincipalContext ctx = new DirectoryServices.AccountManagement.PrincipalContext(DirectoryServices.AccountManagement.ContextType.Domain);
               existingUser = DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(ctx, DirectoryServices.AccountManagement.IdentityType.SamAccountName, UserName);
                if (existingUser != null) return true;
            }
            catch
            {
                // Same result as a not-found lookup, so callers cannot tell an error from a free
                // name.
                return false;
            }

            return false;
        }
    }
}
