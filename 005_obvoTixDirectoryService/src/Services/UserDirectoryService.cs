/*
 * Exposes user, group, class, project and school administration as calls that return a
 * StatusReport or a list, combining directory changes made through User, Group, Connection and
 * UserPrincipal with folder work delegated to FolderManager. Each call builds the helper objects
 * it needs from the instance's Configuration and Connection, and exceptions are caught and turned
 * into a canceled report, or into null for getGroups. Where an account and its folder are both
 * involved, the order matters. Accounts are created before their folders so the folder can use the
 * final user name, and folders are removed using the school type and class read from the account
 * before the account is deleted. Only addtoGroup, removeFromGroup and addUser pass exceptions to
 * ErrorLogHandling; the other catch blocks only put the error into the report.
 */
namespace obvoTix.DirectoryService.Services
{
    #region << Using >>

    using System;
    using System.Collections.Generic;
    using System.DirectoryServices.AccountManagement;
    using System.Text;
    using System.Text.RegularExpressions;

    using obvoTix.Shared;
    using obvoTix.Shared.Classes;
    using obvoTix.Shared.Enums;
    using obvoTix.Shared.ErrorHandling;

    using obvoTix.DirectoryService.Classes;
    using obvoTix.DirectoryService.Common;
    using obvoTix.DirectoryService.Interfaces;

    #endregion

    public class UserDirectoryService : IUserDirectoryService
    {
        #region << Private Member >>

        private Configuration _Configuration;
        private Connection _Connection;

        private static ErrorLogHandling errorLogHandling;
        /// <summary>
        /// Static and reassigned by every constructor, so all instances use the most recently
        /// created StatusReport; addUser writes UserInfo on this shared object before building its
        /// report.
        /// </summary>
        private static StatusReport statusReport;

        #endregion

        public UserDirectoryService()
        {
            _Configuration = new Configuration();
            _Connection = new Connection(_Configuration);
            errorLogHandling = new ErrorLogHandling();
            statusReport = new StatusReport();
        }

        /// <summary>
        /// A false folder result and an exception both return a canceled report.
        /// </summary>
        public StatusReport AddClass(string className, string schoolType, string year)
        {
            try
            {
                // FolderManager receives schoolType first and className second, the reverse of
                // this method's parameter order.
                if (FolderManager.AddClassFolder(schoolType, className, year))
                {
                    return statusReport.CreateSuccessFullStatusReport($"Klasse {className} in der Schule {schoolType} wurde erfolgreich erstellt.");
                }
                else
                {
                    return statusReport.CreateCanceledStatusReport($"Klasse {className} in der Schule {schoolType} konnte  nicht erstellt werden.");
                }                
            }
            catch (Exception e)
            {                
                // Interpolating {e} embeds the full exception text including the stack trace,
                // unlike the user methods, which use only e.Message.
                return statusReport.CreateCanceledStatusReport($"Klasse {className} in der Schule {schoolType} konnte  nicht erstellt werden.\n{e}");
            }
        }

        public StatusReport AddProject(string schoolType, string projectName)
        {
            try
            {
                if (FolderManager.AddProjectFolder(schoolType, projectName))
                {
                    return statusReport.CreateSuccessFullStatusReport($"Projekt {projectName} wurde erfolgreich erstellt.");
                }
                else
                {
                    return statusReport.CreateCanceledStatusReport($"Projekt {projectName} konnte  nicht erstellt werden.");
                }
            }
            catch (Exception e)
            {
                return statusReport.CreateCanceledStatusReport($"Projekt {projectName} konnte  nicht erstellt werden.\n{e}");
            }
        }

        public StatusReport AddSchoolType(string schoolType)
        {
            try
            {
                // The school type is escaped before it becomes an RDN, so a name such as "A, B"
                // turns into OU=A\, B and cannot split the distinguished name at its comma.
                string schoolTypeRdn = $"OU={EscapeRdnValue(schoolType)}";
                // The parent paths are built by joining StudentOU or TeacherOU, UserOU and FQDN
                // with commas, so those configuration values must already be distinguished-name
                // fragments.
                string studentParent = $"{_Configuration.StudentOU},{_Configuration.UserOU},{_Configuration.FQDN}";
                string teacherParent = $"{_Configuration.TeacherOU},{_Configuration.UserOU},{_Configuration.FQDN}";
                string studentOU = $"{schoolTypeRdn},{studentParent}";
                string teacherOU = $"{schoolTypeRdn},{teacherParent}";

                // The existence checks make a repeated call skip OUs that are already there, for
                // example when an earlier run created the student OU but failed before the teacher
                // OU.
                if (!_Connection.Exists(studentOU))
                {
                    _Connection.CreateOU(studentParent, schoolTypeRdn);
                }

                if (!_Connection.Exists(teacherOU))
                {
                    _Connection.CreateOU(teacherParent, schoolTypeRdn);
                }

                // The folder step runs only after both OUs exist; if it returns false, the report
                // is canceled but the OUs just created stay in place.
                if (FolderManager.AddSchoolFolder(schoolType))
                {
                    return statusReport.CreateSuccessFullStatusReport($"Schule {schoolType} wurde erfolgreich erstellt.");
                }
                else
                {
                    return statusReport.CreateCanceledStatusReport($"Schule {schoolType} konnte  nicht erstellt werden.");
                }
            }
            catch (Exception e)
            {
                return statusReport.CreateCanceledStatusReport($"Schule {schoolType} konnte  nicht erstellt werden.\n{e}");
            }
        }

        /// <summary>
        /// Escapes a value so it can stand as one RDN value inside a distinguished name that is
        /// built by string concatenation.
        /// </summary>
        private static string EscapeRdnValue(string value)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // The characters , + " \ < > ; = get a backslash anywhere, # or a space only at
                // the start, and a space also at the end; for example "#a b " becomes "\#a b\ ",
                // while the inner space stays as it is.
                if (",+\"\\<>;=".IndexOf(c) >= 0
                    || (i == 0 && (c == '#' || c == ' '))
                    || (i == value.Length - 1 && c == ' '))
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < 0x20)
                {
                    sb.Append('\\').Append(((int)c).ToString("X2"));
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        public StatusReport addStudent(string FirstName, string LastName, string Username, string Password, string eMail, string SchoolType, string SchoolClass)
        {
            // The class is passed through unchanged, so an empty SchoolClass makes addUser take
            // its teacher branch even though the type is student.
            return addUser(FirstName, LastName, Username, Password, eMail, SchoolType, SchoolClass, userType.student);
        }

        public StatusReport addTeacher(string FirstName, string LastName, string Username, string Password, string eMail, string SchoolType)
        {
            // The empty class alone would already route addUser to the teacher branch, in addition
            // to the teacher type.
            return addUser(FirstName, LastName, Username, Password, eMail, SchoolType, "", userType.teacher);
        }

        public StatusReport addtoGroup(string UserName, string GroupName)
        {
            try
            {
                // The User is built with only the connection and configuration; the user and group
                // are named in the AddToGroup call instead of being loaded first.
                User user = new User(_Connection, _Configuration);
                user.AddToGroup(UserName, GroupName);
                
                return statusReport.CreateSuccessFullStatusReport($"Benutzer {UserName} wurde erfolgreich der Gruppe {GroupName} hinzugefügt.");
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, Shared.Enums.ErrorAuthorType.User);
                return statusReport.CreateCanceledStatusReport($"Benutzer {UserName} konnte nicht der Gruppe {GroupName} hinzugefügt werden:\n{e.Message}");
            }
        }

        public StatusReport removeFromGroup(string UserName, string GroupName)
        {
            try
            {
                User user = new User(_Connection, _Configuration);
                user.RemoveFromGroup(UserName, GroupName);

                return statusReport.CreateSuccessFullStatusReport($"Benutzer {UserName} wurde erfolgreich aus der Gruppe {GroupName} entfernt.");
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, Shared.Enums.ErrorAuthorType.User);
                return statusReport.CreateCanceledStatusReport($"Benutzer {UserName} konnte nicht aus der Gruppe {GroupName} entfernt werden:\n{e.Message}");
            }
        }

        public StatusReport addUser(string FirstName, string LastName, string Username, string Password, string eMail, string SchoolType, string SchoolClass, userType userType)
        {
            try
            {
                // Teacher type or an empty class selects this branch, so a student with
                // SchoolClass "" is created as a teacher, while a null class is not equal to
                // string.Empty and does not select it.
                if (userType == userType.teacher || SchoolClass == string.Empty)
                {
                    User teacher;

                    // Without a given user name, the overload without Username is used and the
                    // name is left to User; either way the final name is read back from
                    // teacher.UserName below.
                    if (Username == null || Username == string.Empty)
                    {
                        teacher = new User(_Connection, _Configuration, FirstName, LastName, Password, SchoolType, userType.teacher);
                    }
                    else
                    {
                        teacher = new User(_Connection, _Configuration, FirstName, LastName, Username, Password, SchoolType, userType.teacher);
                    }

                    // The folder is named from the account's final user name, so it has to be
                    // created after the account.
                    FolderManager.AddTeacherFolder(SchoolType, teacher.UserName);

                    // UserInfo on the shared report carries the final user name back to the caller
                    // alongside the success message.
                    statusReport.UserInfo = teacher.UserName;

                    // Only an empty eMail skips the lookup and save; the mail is set in a separate
                    // step after the account exists.
                    if (eMail != "")
                    {
                        // The account is looked up again by sAMAccountName in the domain of the
                        // current context so the mail attribute can be set through UserPrincipal.
                        var filter = new PrincipalContext(ContextType.Domain);
                        var user = UserPrincipal.FindByIdentity(filter, IdentityType.SamAccountName, teacher.UserName);

                        if (Regex.IsMatch(eMail, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                        {
                            user.EmailAddress = eMail;
                        }
                        else
                        {
                            user.EmailAddress = teacher.UserName + eMail;
                        }
                        
                        // Save runs after the account and folder were created, so an exception
                        // here is caught below and reported as canceled although the account
                        // already exists.
                        user.Save();
                    }

                    return statusReport.CreateSuccessFullStatusReport($"Benutzer {teacher.UserName} wurde erfolgreich angelegt.");
                }
                else if (userType == userType.student)
                {
                    User student;
                    // Set only in the exam branch; it decides which folder helper runs below.
                    bool useExamModeAsName = false;

                    if (Username == null || Username == string.Empty)
                    {
                        student = new User(_Connection, _Configuration, FirstName, LastName, Password, SchoolType, userType.student, SchoolClass);
                    }
                    else if (SchoolType.Contains("Klassenarbeiten") && !string.IsNullOrEmpty(Username) && Username.Contains("ka."))
                    {
                        useExamModeAsName = true;
                        student = new User(_Connection, _Configuration, FirstName, LastName, Username, Password, SchoolType, userType.exam, SchoolClass);
                    }
                    else
                    {
                        student = new User(_Connection, _Configuration, FirstName, LastName, Username, Password, SchoolType, userType.student, SchoolClass);
                    }

                    // Exam accounts use AddStudentExamFolder, which takes name, class and type,
                    // whereas AddStudentFolder takes type, class and name.
                    if(useExamModeAsName)
                        FolderManager.AddStudentExamFolder(student.UserName, SchoolClass, SchoolType);
                    else
                        FolderManager.AddStudentFolder(SchoolType, SchoolClass, student.UserName);

                    statusReport.UserInfo = student.UserName;

                    // Same mail handling as the teacher branch: a full address is stored as given,
                    // anything else is appended to the user name.
                    if (eMail != "")
                    {
                        var filter = new PrincipalContext(ContextType.Domain);
                        var user = UserPrincipal.FindByIdentity(filter, IdentityType.SamAccountName, student.UserName);

                        if (Regex.IsMatch(eMail, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                        {
                            user.EmailAddress = eMail;
                        }
                        else
                        {
                            user.EmailAddress = student.UserName + eMail;
                        }
                        
                        user.Save();
                    }

                    return statusReport.CreateSuccessFullStatusReport($"Benutzer {student.UserName} wurde erfolgreich angelegt.");
                }
            }
            catch (Exception e)
            {
                // The report keeps only e.Message and names the person by first and last name,
                // because the user name may not exist yet.
                errorLogHandling.ProcessError(e, Shared.Enums.ErrorAuthorType.User);
                return statusReport.CreateCanceledStatusReport($"Benutzer {FirstName} {LastName} konnte nicht angelegt werden:\n{e.Message}");
            }

            // Reached when neither branch matched, i.e. a type other than teacher or student
            // combined with a class that is not empty.
            return statusReport.CreateCanceledStatusReport($"Benutzer {FirstName} {LastName} konnte nicht angelegt werden.");
        }

        public StatusReport DeleteClass(string className, string schoolType, string year)
        {
            try
            {
                // The group name is derived from the arguments, e.g. schoolType RS, className 5a
                // and year Y give G_Schueler_RS_5a_Y.
                DirectoryService.Group studentGroup = new DirectoryService.Group(_Connection, _Configuration, $"G_Schueler_{schoolType}_{className}_{year}");
                // The group is deleted before the folder; if the folder removal returns false or
                // throws, the group is already gone.
                studentGroup.Delete();

                if (FolderManager.RemoveClassFolder(schoolType, className, year))
                {                    
                    return statusReport.CreateSuccessFullStatusReport($"Klasse {className} in der Schule {schoolType} wurde erfolgreich gelöscht.");
                }
                else
                {
                    return statusReport.CreateCanceledStatusReport($"Klasse {className} in der Schule {schoolType} konnte  nicht gelöscht werden.");
                }
            }
            catch (Exception e)
            {
                // Unlike the other messages, this one names neither class nor school and appends
                // only e.Message.
                return statusReport.CreateCanceledStatusReport($"Klasse in der Schule konnte nicht gelöscht werden. " + e.Message);
            }
        }

        public StatusReport DeleteProject(string schoolType, string projectName)
        {
            try
            {
                if (FolderManager.RemoveProjectFolder(schoolType, projectName))
                {
                    return statusReport.CreateSuccessFullStatusReport($"Projekt {projectName} wurde erfolgreich gelöscht.");
                }
                else
                {
                    return statusReport.CreateCanceledStatusReport($"Projekt {projectName} konnte  nicht gelöscht werden.");
                }
            }
            catch (Exception e)
            {
                return statusReport.CreateCanceledStatusReport($"Projekt {projectName} konnte  nicht gelöscht werden.\n{e}");
            }
        }

        public StatusReport DeleteSchool(string schoolType)
        {
            try
            {
                if (FolderManager.RemoveSchoolFolder(schoolType))
                {
                    return statusReport.CreateSuccessFullStatusReport($"Schule {schoolType} wurde erfolgreich gelöscht.");
                }
                else
                {
                    return statusReport.CreateCanceledStatusReport($"Schule {schoolType} konnte  nicht gelöscht werden.");
                }
            }
            catch (Exception e)
            {
                return statusReport.CreateCanceledStatusReport($"Schule {schoolType} konnte  nicht gelöscht werden.\n{e}");
            }
        }

        public StatusReport deleteUser(string UserName, userType usertype)
        {
            try
            {
                // Loads the existing account by name so its stored school type and class can
                // locate the folders.
                User user = new User(_Connection, _Configuration, UserName);

                // The folder is chosen by the caller's usertype, not by anything read from the
                // account; the exam case passes the UserName argument rather than user.UserName.
                if(usertype == userType.teacher)
                {
                    FolderManager.RemoveTeacherFolder(user.SchoolType, user.UserName);
                }
                else if(usertype == userType.exam)
                {
                    FolderManager.RemoveStudentExamFolder(UserName, user.SchoolClass);
                }
                else
                {
                    FolderManager.RemoveStudentFolder(user.SchoolType, user.SchoolClass, user.UserName);
                }

                // The account is deleted only after the folder step returned without throwing; if
                // Delete returns false, the report is canceled and the folders are already
                // removed.
                if (user.Delete())
                {
                    return statusReport.CreateSuccessFullStatusReport($"Benutzer {UserName} wurde erfolgreich gelöscht.");
                }
                else
                {
                    return statusReport.CreateCanceledStatusReport($"Benutzer {UserName} konnte nicht gelöscht werden.");
                }
            }
            catch (Exception e)
            {
                return statusReport.CreateCanceledStatusReport($"Benutzer {UserName} konnte nicht gelöscht werden:\n{e.Message}");
            }
        }

        public StatusReport disableAccount(string UserName)
        {
            try
            {
                User user = new User(_Connection, _Configuration, UserName);                
                // The flag is set on the loaded User and Close follows; success is reported once
                // Close returns without throwing.
                user.Enabled = false;
                user.Close();

                return statusReport.CreateSuccessFullStatusReport($"Benutzer {UserName} wurde erfolgreich deaktiviert.");
            }
            catch (Exception e)
            {
                return statusReport.CreateCanceledStatusReport($"Benutzer {UserName} konnte nicht deaktiviert werden:\n{e.Message}");
            }
        }

        public StatusReport enableAccount(string UserName)
        {
            try
            {
                User user = new User(_Connection, _Configuration, UserName);                
                // Same pattern as disableAccount: set the flag, then Close, then report success.
                user.Enabled = true;
                user.Close();

                return statusReport.CreateSuccessFullStatusReport($"Benutzer {UserName} wurde erfolgreich aktiviert.");
            }
            catch (Exception e)
            {
                return statusReport.CreateCanceledStatusReport($"Benutzer {UserName} konnte nicht aktiviert werden:\n{e.Message}");
            }
        }

        public List<string> getGroups(string UserName)
        {
            try
            {
                List<string> groups = new List<string>();
                
                // Group names come from User.GetGroups with true as its second argument; any
                // exception returns null instead of a list, so null means failure and an empty
                // list means no groups.
                foreach (Principal group in User.GetGroups(UserName, true))
                {
                    groups.Add(group.Name);
                }

                return groups;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// With change the user must set a new password at the next logon; without, that is lifted.
        /// </summary>
        public StatusReport needToChangePassword(string UserName, bool change = true)
        {
            try
            {
                User user = new User(_Connection, _Configuration, UserName);
                // Close follows the flag change, as in the other User-based calls, and success is
                // reported once both return.
                user.needToChangePassword(change);
                user.Close();

                return statusReport.CreateSuccessFullStatusReport($"Benutzer {UserName} muss bei der nächsten Anmeldung das Passwort ändern.");
            }
            catch (Exception e)
            {
                return statusReport.CreateCanceledStatusReport($"Benutzer {UserName} konnte nicht aktualisiert werden:\n{e.Message}");
            }
        }        

        public StatusReport renameUser(string UserName, string newUserName)
        {
            try
            {
                User user = new User(_Connection, _Configuration, UserName);
                // The rename is applied to the loaded account and Close follows; the message uses
                // both names exactly as passed in.
                user.Rename(newUserName);
                user.Close();

                return statusReport.CreateSuccessFullStatusReport($"Benutzer {UserName} wurde erfolgreich in {newUserName} umbenannt.");
            }
            catch (Exception e)
            {
                return statusReport.CreateCanceledStatusReport($"Benutzer {UserName} konnte nicht umbenannt werden:\n{e.Message}");
            }
        }

        public StatusReport setPassword(string UserName, string Password)
        {
            try
            {
                // Unlike the other user calls, this goes straight to UserPrincipal in the current
                // domain without User.
                PrincipalContext ADContext = new PrincipalContext(ContextType.Domain);
                // FindByIdentity without an IdentityType matches the name against any identity
                // type; if no account is found it returns null, the next line throws, and the
                // catch reports failure.
                UserPrincipal user = UserPrincipal.FindByIdentity(ADContext, UserName);
                user.SetPassword(Password);
                user.Save();

                return statusReport.CreateSuccessFullStatusReport($"Das Passwort von Benutzer {UserName} wurde erfolgreich zurückgesetzt.");
            }
            catch (Exception e)
            {
                return statusReport.CreateCanceledStatusReport($"Das Passwort von Benutzer {UserName} konnte nicht zurückgesetzt werden:\n{e.Message}");
            }
        }

        /// <summary>
        /// An empty string means leave unchanged, so this method cannot clear a field; a null
        /// argument is not equal to string.Empty and is assigned.
        /// </summary>
        public StatusReport updateUser(string UserName, string Firstname = "", string Lastname = "", string eMail = "", string SchoolClass = "", string SchoolType = "")
        {
            try
            {
                User user = new User(_Connection, _Configuration, UserName);
                if (Firstname != string.Empty)
                {
                    user.FirstName = Firstname;
                }
                
                if (Lastname != string.Empty)
                {
                    user.LastName = Lastname;
                }
                
                if (eMail != string.Empty)
                {
                    user.eMail = eMail;
                }
                
                if (SchoolClass != string.Empty)
                {
                    user.SchoolClass = SchoolClass;
                }
                
                if (SchoolType != string.Empty)
                {
                    user.SchoolType = SchoolType;
                }

                // Every change is written in one Update call after all fields were set on the User
                // object.
                user.Update();

                return statusReport.CreateSuccessFullStatusReport($"Benutzer {UserName} wurde erfolgreich aktualisiert.");
            }
            catch (Exception e)
            {
                return statusReport.CreateCanceledStatusReport($"Benutzer {UserName} konnte nicht aktualisiert werden:\n{e.Message}");
            }
        }

        /// <summary>
        /// The filesystem log and the returned report both record success or failure.
        /// </summary>
        public StatusReport UpgradeClass(string oldSchoolType, string actualClass, string newSchoolType, string newClass, string userName)
        {
            try
            {
                // FolderManager alone decides the outcome; the same message text goes to the
                // filesystem log and into the report.
                if (FolderManager.UpgradeClass(oldSchoolType, actualClass, newSchoolType, newClass, userName))
                {
                    Log.WriteLog("Versetzen", "DATEISYSTEM", $"Klasse {actualClass} in der Schule {oldSchoolType} wurde erfolgreich in die nächste Jahrgangsstufe versetzt.", Shared.Enums.LogLevels.Success, LogTypes.Filesystem);
                    return statusReport.CreateSuccessFullStatusReport($"Klasse {actualClass} in der Schule {oldSchoolType} wurde erfolgreich in die nächste Jahrgangsstufe versetzt.");
                }
                else
                {
                    Log.WriteLog("Versetzen", "DATEISYSTEM", $"Klasse {actualClass} in der Schule {oldSchoolType} konnte  nicht in die nächste Jahrgangsstufe versetzt werden.", Shared.Enums.LogLevels.Error, LogTypes.Filesystem);
                    return statusReport.CreateCanceledStatusReport($"Klasse {actualClass} in der Schule {oldSchoolType} konnte  nicht in die nächste Jahrgangsstufe versetzt werden.");
                }
            }
            catch (Exception e)
            {
                // The log entry gets e.Message, while the report gets the full exception text
                // including the stack trace.
                Log.WriteLog("Versetzen", "DATEISYSTEM", $"Klasse {actualClass} in der Schule {oldSchoolType} konnte  nicht in die nächste Jahrgangsstufe versetzt werden. {e.Message}", Shared.Enums.LogLevels.Error, LogTypes.Filesystem);
                return statusReport.CreateCanceledStatusReport($"Klasse {actualClass} in der Schule {oldSchoolType} konnte  nicht in die nächste Jahrgangsstufe versetzt werden.\n{e}");
            }
        }

        public StatusReport MoveTeacherToSchoolType(string currentSchoolType, string newSchoolType, string userName)
        {
            try
            {
                // Success is reported whenever MoveTeacherFolder returns without throwing; the
                // bare catch discards the exception, so the canceled message carries no cause.
                FolderManager.MoveTeacherFolder(currentSchoolType, newSchoolType, userName);

                return statusReport.CreateSuccessFullStatusReport($"Das Lehrerverzeichnis wurde aus dem Bereich {currentSchoolType} gemäß der neuen Schulart {newSchoolType} umgezogen.");
            }
            catch
            {
                return statusReport.CreateCanceledStatusReport($"Das Lehrerverzeichnis konnte nicht aus dem Bereich {currentSchoolType} gemäß der neuen Schulart {newSchoolType} umgezogen werden.");
            }
        }
        public StatusReport UpdateFolderPermissions(string folder, string folderType, string schoolType, string group, string studentPermissions)
        {
            try
            {
                // All five arguments go unchanged to FolderManager; success means only that the
                // call did not throw, and failure reports only e.Message.
                FolderManager.UpdateFolderPermissions(folder, folderType, schoolType, group, studentPermissions);
                return statusReport.CreateSuccessFullStatusReport("Berechtigungen wurden erfolgreich aktualisiert");
            }
            catch (Exception e)
            {
                return statusReport.CreateCanceledStatusReport("Berechtigungen konnten nicht aktualisiert werden. " + e.Message);
            }
        }
    }
}
