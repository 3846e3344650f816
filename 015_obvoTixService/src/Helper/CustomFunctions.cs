/*
 * Two helper classes. SharePointMisc finds or creates school-type and class entries in the
 * SharePoint lists Schularten and Klassen, reads usernames from user field values and splits
 * multi-line user text. ExamHelper sets up and tears down the directory accounts, groups and
 * folders for an exam. AddExamAccounts creates one account per participant and writes their names
 * into exam.LogonAccounts as a semicolon list. That value must be stored before AddExamFileshare
 * runs, since that method reloads the exam by ID. The removal and logoff methods read the same
 * list back, and the ExamHelper methods report failure by logging and returning null or
 * MLTaskStatus.Error rather than throwing.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration.Claims;
using obvoTix.Service.Models;
using obvoTix.Service.Controllers.Directory;
using RestSharp;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;


namespace obvoTix.Service.Helper
{
    /// <summary>
    /// Static helpers working on an open SPWeb; each list lookup walks the whole list item by item,
    /// comparing text case-insensitively.
    /// </summary>
    public class SharePointMisc
    {

        /// <summary>
        /// Erstellt eine Klasse in der SharePoint-Liste
        /// </summary>
        public static SPListItem AddClassIfNotExists(SPWeb _web, string ClassTitle, string SchoolName)
        {
            var ClassList = _web.Lists["Klassen"];
            // The school entry is found or created first, because a new class needs its ID and
            // title for the lookup field; AddSchool gets an empty short name, so the Kuerzel is
            // derived from the title. Callers must pass a non-empty SchoolName, which
            // GetOrCreateSchoolClass checks before calling.
            var SchoolList = GetSchool(_web, SchoolName);
            if (SchoolList == null)
            {
                //Schule nicht vorhanden --> anlegen
                SchoolList = AddSchool(_web, string.Empty, SchoolName);
            }

            foreach (SPListItem li in ClassList.Items)
            {
                //Wenn Klasse schon vorhanden, IDs zurückgeben
                if (li["Title"].ToString().ToLower() == ClassTitle.ToLower())
                {
                    // SPFieldLookupValue parses the stored id;#text form, and LookupValue is the
                    // text part, the school title; despite its name, id holds that text. This
                    // match therefore succeeds only when SchoolName is the title, while the
                    // long-form check below also covers the short name.
                    string id = new SPFieldLookupValue(li["SchulartenLookup"].ToString()).LookupValue;
                    if (!string.IsNullOrEmpty(id) && id.ToLower() == SchoolName.ToLower())
                    {
                        return li;
                    }
                }

                //Langform testen "3e_H_KA1A" --> Schulart.Kuerzel_Klasse
                if (li["Title"].ToString().ToLower() == SchoolList["Kuerzel"].ToString().ToLower() + "_" + ClassTitle.ToLower())
                {
                    return li;

                }

            }

            // With no match, a new class is created, linked to the school by ID and title, given a
            // default drive rights text and empty firewall fields, and saved by Update.
            SPListItem newItem = ClassList.Items.Add();
            newItem["Title"] = ClassTitle;
            newItem["SchulartenLookup"] = new SPFieldLookupValue(SchoolList.ID, SchoolList.Title);
            newItem["FirewallKategorie"] = "";
            newItem["FirewallPriorities"] = "";
            newItem["RechteLaufwerk"] = "Schüler lesend und schreibend";
            newItem.Update();

            return newItem;

        }

        /// <summary>
        /// Returns null for an empty school or class. Otherwise a class with the same title is
        /// matched by the school's lookup ID. This also works when School is a short name, because
        /// GetSchool matches both title and Kuerzel.
        /// </summary>
        public static SPListItem GetOrCreateSchoolClass(SPWeb _web, string School, string SchoolClass)
        {
            if (string.IsNullOrEmpty(School) || string.IsNullOrEmpty(SchoolClass)) return null;

            var schulListeItem = GetSchool(_web, School);

            if (schulListeItem == null)
            {
                schulListeItem = AddSchool(_web, string.Empty, School);
            }

            if (schulListeItem == null)
            {
                throw new NullReferenceException("Die Schule " + School + " konnte nicht erstellt werden. Vorgang wird abgebrochen!");
            }


            foreach (SPListItem item in _web.Lists["Klassen"].Items)
            {
                if (item["Title"].ToString().ToLower() == SchoolClass.ToLower())
                {
                    if (new SPFieldLookupValue(item["SchulartenLookup"].ToString()).LookupId == schulListeItem.ID)
                    {
                        return item;
                    }
                }
            }

            // The fallback repeats the scan with AddClassIfNotExists's title and long-form rules
            // and creates the class only if those fail too.
            return AddClassIfNotExists(_web, SchoolClass, School);

        }

        /// <summary>
        /// Adds a new school item on every call without checking for an existing one, so callers
        /// look it up with GetSchool first; an empty title returns null.
        /// </summary>
        public static SPListItem AddSchool(SPWeb _web, string Shortname, string SchoolTitle)
        {
            if (string.IsNullOrEmpty(SchoolTitle))
            {
                return null;
            }

            var SchulartenListe = _web.Lists["Schularten"];
            var newItem = SchulartenListe.Items.Add();
            newItem["Title"] = SchoolTitle;

            // Without a short name, the Kuerzel is derived from the title. A title of four or more
            // characters gives its first four uppercased, so Gymnasium gives GYMN. Shorter titles
            // are used as they stand, without uppercasing.
            if (string.IsNullOrEmpty(Shortname))
            {
                if (SchoolTitle.Length >= 4)
                {
                    newItem["Kuerzel"] = SchoolTitle.Substring(0, 4).ToUpper();
                }
                else
                {
                    newItem["Kuerzel"] = SchoolTitle;

                }
            }
            else
            {
                newItem["Kuerzel"] = Shortname.ToUpper();
            }
            newItem.Update();
            return newItem;
        }

        public static SPListItem GetSchool(SPWeb _web, string SchoolTitle)
        {
            if (string.IsNullOrEmpty(SchoolTitle))
            {
                return null;
            }

            var SchulartenListe = _web.Lists["Schularten"];

            // The title and the Kuerzel of each item are both compared, and the first item in list
            // order matching either wins; null when none matches.
            foreach (SPListItem item in SchulartenListe.Items)
            {
                // Vergleich mit dem Titel
                if (item[SPBuiltInFieldId.Title].ToString().ToLower() == SchoolTitle.ToLower())
                {
                    return item;
                }
                // Vergleich mit dem Kürzel
                if (item["Kuerzel"].ToString().ToLower() == SchoolTitle.ToLower())
                {
                    return item;
                }
            }

            return null;

        }

        public static string GetUsernames(SPFieldUserValue FieldUser)
        {
            var claimManager = SPClaimProviderManager.Local;
            if (FieldUser.User != null)
            {
                return Regex.Replace(claimManager.DecodeClaim(FieldUser.User.LoginName).Value, @".*\\(.*)", "$1");
            }
            else
            {
                return Regex.Replace(FieldUser.LookupValue, @".*\\(.*)", "$1");
            }
        }

        public static List<string> GetUsernames(IEnumerable<SPFieldUserValue> FieldUsers)
        {
            // Applies the single-value overload to each entry, keeping input order.
            List<string> returnlist = new List<string>();

            foreach (SPFieldUserValue fieldUser in FieldUsers)
            {
                returnlist.Add(GetUsernames(fieldUser));
            }

            return returnlist;
        }

        /// <summary>
        /// Testet einen langen Test in Hinsicht auf Usernames und gibt sie nach Möglichkeit sauber in einem String-Array wieder
        /// </summary>
        /// <param name="originalUsersField">Ein Mehrzeiliger String</param>
        /// <returns>Strings ohne Zeilenausgang, keine Leereinträge</returns>
        public static string[] ParseExamUsers(string originalUsersField)
        {
            var users = new List<string>();

            // Reading line by line handles any line ending; lines empty before trimming are
            // dropped, the rest are lowercased and trimmed. A null input makes the StringReader
            // constructor throw ArgumentNullException.
            using (StringReader reader = new StringReader(originalUsersField))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line != string.Empty) users.Add(line.ToLower().Trim());
                }

            }

            return users.ToArray();
        }


    }

    /// <summary>
    /// Holds no state; each method creates the controllers and repositories it uses.
    /// </summary>
    public class ExamHelper
    {
        public ExamHelper() { }

        public Exam AddExamAccounts(Exam exam)
        {
            // Missing exam, teacher or participants give a logged error and null; otherwise the
            // same exam object comes back with LogonAccounts filled.
            if (exam == null || exam.Teacher == null || exam.Participants == null)
            {
                LogService.WriteError(new NullReferenceException("Klassenbenutzer können nicht erstellt werden, da erforderliche Teilnehmer fehlen."));
                return null;
            }

            if (string.IsNullOrEmpty(exam.Password))
            {
                var setting = new Repositories.SettingsRepository();
                // The StudentDefaultPassword setting is written into the exam, so it becomes the
                // password of every exam account created below.
                exam.Password = setting.Find("StudentDefaultPassword").Value;
            }

            List<string> accounts = new List<string>();
            List<string> participants = new List<string>();

            //Aufsplitten, wenn mehr als ein Teilnehmer ausgewählt ist
            if (!string.IsNullOrEmpty(exam.Participants) && exam.Participants.Contains(";"))
            {
                // The two conditions exclude each other, so participants holds either the split
                // parts or the single name, and an empty string leaves it empty with no accounts
                // created. Split keeps empty segments, so a trailing semicolon adds an empty name
                // that reaches the per-student try below.
                participants = exam.Participants.Split(';').ToList();
            }

            //Wenn die Felder nicht leer sind und nichts gesplittet wurde, dem Array direkt hinzufügen
            if (!string.IsNullOrEmpty(exam.Participants) && !exam.Participants.Contains(";"))
            {
                participants.Add(exam.Participants);

            }

            ConnectionController _conController = new ConnectionController();

            //Prüfen ob "G_Klassenarbeiten" vorhanden ist
            if (!_conController.GroupExists("G_Klassenarbeiten"))
            {
                // The shared group and, with the firewall on, the exam's firewall group are
                // ensured before any account, since each account is put into them below.
                _conController.AddGroup("G_Klassenarbeiten", "", GroupType.ActiveDirectory);
            }

            if (Common.IsFirewallActivated())
            {
                //Prüfen ob FW-Gruppe bereits erstellt wurde
                if (!_conController.GroupExists(Common.FirewallPrefix + "KA_" + exam.ID.ToString("N")))
                {
                    // The firewall group name joins the prefix, KA_ and the exam ID in N format,
                    // 32 hex digits without hyphens.
                    _conController.AddGroup(Common.FirewallPrefix + "KA_" + exam.ID.ToString("N"), "octo-prio:1000, whitelist-only", GroupType.Firewall);
                }
            }

            //Klassenarbeitsbenutzer anlegen...

            foreach (string participantUsername in participants)
            {
                try
                {
                    // The Student object supplies first and last name from the participant's
                    // username; any exception for one participant is handled by the catch below.
                    var student = new Student(participantUsername);
                    var user = new User(UserType.Exam);

                    user.Firstname = student.Firstname;
                    user.Lastname = student.Lastname;
                    user.Password = exam.Password;
                    // School carries the exam ID in N format, not a school name.
                    user.School = exam.ID.ToString("N");
                    user.SchoolLong = "Klassenarbeiten";
                    user.Enabled = exam.Enabled;
                    user.ProfilePath = new obvoTix.Service.Repositories.SettingsRepository().Find("ProfilePath").Value + "Klassenarbeiten\\Klassenarbeiten";
                    //Ihm die Gruppe "G_Klassenarbeiten" zuweisen
                    user.SecurityGroups.Add("G_" + exam.ID.ToString("N"));
                    user.SecurityGroups.Add("G_Klassenarbeiten");
                    if (Common.IsFirewallActivated())
                    {
                        user.SecurityGroups.Add(Common.FirewallPrefix + "KA_" + exam.ID.ToString("N"));
                    }

                    //Erstelle userlogin aus ka.ErsteDreiBuchstabenVorname.ErsteDreiBuchstabenNachname

                    var firstNameLeadingCharacters = Common.RemoveSpecialCharacters(student.Firstname.ToLower());
                    // Truncation to three characters happens before special characters are
                    // removed, so a part can end shorter than three; first name Abcde and last
                    // name Xy give ka.abc.xy.
                    if (student.Firstname.Length > 3)
                        firstNameLeadingCharacters = Common.RemoveSpecialCharacters(student.Firstname.Substring(0, 3).ToLower());

                    var lastNameLeadingCharacters = Common.RemoveSpecialCharacters(student.Lastname.ToLower());
                    if (student.Lastname.Length > 3)
                        lastNameLeadingCharacters = Common.RemoveSpecialCharacters(student.Lastname.Substring(0, 3).ToLower());

                    user.Username = "ka." + firstNameLeadingCharacters + "." + lastNameLeadingCharacters;
                    var dirUserController = new obvoTix.Service.Controllers.Directory.DirectoryUserController();
                    // The username recorded is the one AddUser returns, which need not equal the
                    // one built above.
                    var addedUser = dirUserController.AddUser(user);
                    accounts.Add(addedUser.Username);


                }
                catch (Exception ex)
                {
                    LogService.WriteError(new Exception("Fehler beim Erstellen des Klassenbenutzers für den Schüler " + participantUsername + ": " + ex.Message));
                    // A failing student is skipped, so the accounts created for the others are
                    // still recorded in LogonAccounts and removed with the exam.
                    continue;
                }
            }

            // Semicolon list read back by the other ExamHelper methods; an empty string when no
            // account was created.
            exam.LogonAccounts = string.Join(";", accounts);

            return exam;
        }

        public MLTaskStatus AddExamFileshare(Exam exam)
        {
            try
            {
                // Domain context used to find each exam account by name.
                var context = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain);
                var examsController = new obvoTix.Service.Controllers.ExamsController();
                // Reloads the exam by ID, so LogonAccounts comes from the stored exam and other
                // changes on the passed object are ignored.
                exam = examsController.GetExam(exam.ID);

                var examUsernames = exam.LogonAccounts.Split(';').ToList();
                var conController = new obvoTix.Service.Controllers.Directory.ConnectionController();

                foreach (string examUsername in examUsernames)
                {

                    //Gruppe dem Benutzer zuweisen

                    var userPrincipal = UserPrincipal.FindByIdentity(context, examUsername);

                    // Accounts not found in the domain are skipped without a log entry.
                    if (userPrincipal != null)
                    {

                        //ProfilePath setzen
                        using (var user = new DirectoryEntry("LDAP://" + userPrincipal.DistinguishedName))
                        {
                            // ProfilePath is written through LDAP on the account's distinguished
                            // name and committed before the group changes.
                            user.Properties["ProfilePath"].Value = new obvoTix.Service.Repositories.SettingsRepository().Find("ProfilePath").Value + "Klassenarbeiten\\Klassenarbeiten";
                            user.CommitChanges();
                        }

                        // Disabled accounts are enabled temporarily so group membership and folder
                        // setup succeed, then disabled again below, also when a step fails.
                        if (!exam.Enabled)
                        {
                            userPrincipal.Enabled = true;
                            userPrincipal.Save();
                        }
                        try
                        {
                            // Membership in the exam group and the shared group; the firewall
                            // group is created here too if missing, as in AddExamAccounts.
                            conController.AddUserToGroup(examUsername, "G_" + exam.ID.ToString("N"));
                            conController.AddUserToGroup(examUsername, "G_Klassenarbeiten");

                            if (Common.IsFirewallActivated())
                            {
                                if (!conController.GroupExists(Common.FirewallPrefix + "KA_" + exam.ID.ToString("N")))
                                {
                                    conController.AddGroup(Common.FirewallPrefix + "KA_" + exam.ID.ToString("N"), "octo-prio:1000, whitelist-only", GroupType.Firewall);

                                }
                                conController.AddUserToGroup(examUsername, Common.FirewallPrefix + "KA_" + exam.ID.ToString("N"));
                            }

                            //Unterverzeichnis anlegen
                            FolderManager.AddStudentExamFolder(examUsername, exam.ID.ToString("N"));
                        }
                        finally
                        {
                            // Restores the disabled state.
                            if (!exam.Enabled)
                            {
                                userPrincipal.Enabled = false;
                                userPrincipal.Save();
                            }
                        }


                    }

                }

                return MLTaskStatus.Completed;

            }
            catch (Exception ex)
            {
                // Any exception ends the loop, so accounts after the failing one get no groups or
                // folder, and Error is returned.
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }


        public MLTaskStatus RemoveExamAccounts(Exam exam)
        {
            try
            {
                // An empty LogonAccounts removes nothing and gives Completed; the first failing
                // removal stops the rest and gives Error.
                var directoryUserController = new obvoTix.Service.Controllers.Directory.DirectoryUserController();
                List<string> studentUsernames = new List<string>();
                if (!string.IsNullOrEmpty(exam.LogonAccounts))
                {
                    studentUsernames = exam.LogonAccounts.Split(';').ToList();
                }

                //Alle u.s.w. Benutzer durchlaufen

                foreach (var studentUsername in studentUsernames)
                {
                    directoryUserController.RemoveUser(studentUsername);
                }

                return MLTaskStatus.Completed;
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }

        public MLTaskStatus RemoveExamFileshares(Exam exam)
        {
            try
            {
                List<string> studentUsernames = new List<string>();
                if (!string.IsNullOrEmpty(exam.LogonAccounts))
                {
                    studentUsernames = exam.LogonAccounts.Split(';').ToList();
                }

                //Unterverzeichnisse entfernen

                foreach (var studentUsername in studentUsernames)
                {
                    FolderManager.RemoveStudentExamFolder(studentUsername, exam.ID.ToString("N"));
                }


                //KA Gruppe löschen
                var conController = new ConnectionController();
                // The per-account folders are removed before the exam group G_ plus ID is deleted;
                // the first failure skips the remaining steps.
                var groupName = "G_" + exam.ID.ToString("N");

                conController.RemoveGroup(groupName);

                return MLTaskStatus.Completed;


            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }

        internal MLTaskStatus GetComputerPerUserAndLogoff(Exam exam)
        {
            try
            {
                // Collects the names of computers whose current user belongs to the exam and sends
                // one Logoff command covering all of them.
                ComputerControlInfo logoffObject = new ComputerControlInfo();
                var computerController = new obvoTix.Service.Controllers.ComputersController();
                var computers = computerController.Get();

                logoffObject.command = "Logoff";

                // An enabled exam targets the names in Participants, a disabled one the exam
                // accounts in LogonAccounts; a null list throws NullReferenceException, which ends
                // as Error.
                string[] relevantUsers = null;
                if (exam.Enabled)
                {
                    relevantUsers = exam.Participants.Split(';');

                }
                else
                {
                    relevantUsers = exam.LogonAccounts.Split(';');
                }

                foreach (string participant in relevantUsers)
                {
                    foreach (var computer in computers)
                    {
                        // Matching is case-insensitive and skips computers without a user; a
                        // computer matched by two names is added twice.
                        if (computer.User != null && computer.User.ToLower() == participant.ToLower())
                        {
                            logoffObject.computerNames.Add(computer.Name);
                        }
                    }
                }

                // The object is posted as JSON with the current process's default credentials; any
                // status other than 200 OK is thrown with the response body as message and
                // returned as Error.
                var client = new RestClient("https://sp01:43123/");
                client.PreAuthenticate = true;
                RestRequest request = new RestRequest("Services/Core.svc/Computers", Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.UseDefaultCredentials = true;
                request.AddJsonBody(logoffObject);

                var response = client.Execute(request);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception(response.Content);
                }

                return MLTaskStatus.Completed;
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }
    }
}
