/*
 * Holds a user's account data and writes each changed value through to the directory and, for
 * students and teachers, to a SharePoint list item. Update walks the object's public properties by
 * reflection and hands each value to UpdateProperty. UpdateProperty normalizes the value, pushes
 * it first to the directory account and then to SharePoint, and stores it in the matching
 * underscore-prefixed backing field only when both writes succeed. When a school, class or year
 * property comes up, CreateMigrationJob compares current and remembered old values and posts a
 * move job built from the old state. After the loops, the SharePoint item and then the directory
 * account are each saved once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.DirectoryServices.AccountManagement;
using obvoTix.Service.Helper;
using obvoTix.Service.Repositories;
using obvoTix.Service.Controllers.SharePoint;
using obvoTix.Service.Controllers;
using Microsoft.SharePoint;
using obvoTix.Service.Controllers.Directory;

namespace obvoTix.Service.Models
{
    /// <summary>
    /// Student and Teacher are matched by exact type; any other type gets no SharePoint item and no
    /// migration job.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Defaults to the System role; every constructor creates empty group and workspace lists,
        /// so those two start non-null.
        /// </summary>
        public User()
        {
            this._Role = UserType.System;
            this._SecurityGroups = new List<string>();
            this._WorkspaceUrls = new List<string>();
        }
        public User(UserType userType, string Username)
        {
            _Role = userType;
            _SecurityGroups = new List<string>();
            this._WorkspaceUrls = new List<string>();
            this._Username = Username;
        }
        public User(UserType userType)
        {
            _Role = userType;
            _SecurityGroups = new List<string>();
            this._WorkspaceUrls = new List<string>();
        }

        private UserType _Role;
        private string _Username;
        private string _Firstname;
        private string _Lastname;
        private string _eMail;
        private string _School;
        /// <summary>
        /// The School setter copies the previous value here on each assignment, and
        /// CreateMigrationJob compares it with the current school.
        /// </summary>
        internal string _OldSchool;
        /// <summary>
        /// Read by CreateMigrationJob as the previous long school name when the job is built from
        /// the old state.
        /// </summary>
        internal string _OldSchoolLong;
        private string _SchoolLong;
        private string _Password;
        private bool? _Enabled;
        private bool? _ExpirePasswordNow;
        private bool? _PasswordNeverExpires;
        private bool? _UserCannotChangePassword;
        private string _ProfilePath;
        private List<string> _SecurityGroups;
        private string _HomeDirectory;
        private string _MySite;
        private List<string> _WorkspaceUrls;
        private int _ID;
        private DateTime _Birthday;
        /// <summary>
        /// Set from the argument of each Update call and read by UpdateProperty and the final save,
        /// so it only holds for that run.
        /// </summary>
        private bool _IsSharePointUpdateDisabled;

        public int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }
        public UserType Role
        {
            get
            {
                return _Role;
            }
            set
            {
                _Role = value;
            }
        }
        /// <summary>
        /// Username is the key; UpdateProperty lowercases it, and while it is empty values are
        /// assigned without any directory or SharePoint write.
        /// </summary>
        [Key]
        public string Username
        {
            get
            {
                return _Username;
            }
            set
            {
                _Username = value;
            }
        }
        public string Lastname
        {
            get
            {
                return _Lastname;
            }
            set
            {
                _Lastname = value;
            }
        }
        public string Firstname
        {
            get
            {
                return _Firstname;
            }
            set
            {
                _Firstname = value;
            }
        }
        public string eMail
        {
            get
            {
                return _eMail;
            }
            set
            {
                _eMail = value;
            }
        }
        public string School
        {
            get
            {
                return _School;
            }
            // Any assignment, even of the same value, moves the current value into _OldSchool;
            // writes made by UpdateProperty go to the field by reflection and skip this step.
            set
            {
                _OldSchool = _School;
                _School = value;
            }
        }
        public string SchoolLong
        {
            get
            {
                return _SchoolLong;
            }
            set
            {
                _SchoolLong = value;
            }
        }
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                _Password = value;
            }
        }
        public bool? Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;
            }
        }
        public bool? UserCannotChangePassword
        {
            get
            {
                return _UserCannotChangePassword;
            }
            set
            {
                _UserCannotChangePassword = value;
            }
        }
        public bool? ExpirePasswordNow
        {
            get
            {
                return _ExpirePasswordNow;
            }
            set
            {
                _ExpirePasswordNow = value;
            }
        }
        public bool? PasswordNeverExpires
        {
            get
            {
                return _PasswordNeverExpires;
            }
            set
            {
                _PasswordNeverExpires = value;
            }
        }
        public string ProfilePath
        {
            get
            {
                return _ProfilePath;
            }
            set
            {
                _ProfilePath = value;
            }
        }
        public List<string> SecurityGroups
        {
            get
            {
                return _SecurityGroups;
            }
            set
            {
                _SecurityGroups = value;
            }
        }
        public string HomeDirectory
        {
            get
            {
                return _HomeDirectory;
            }
            set
            {
                _HomeDirectory = value;
            }
        }
        public string MySite
        {
            get
            {
                return _MySite;
            }
            set
            {
                _MySite = value;
            }
        }
        public List<string> WorkspaceUrls
        {
            get
            {
                return _WorkspaceUrls;
            }
            set
            {
                _WorkspaceUrls = value;
            }
        }
        public DateTime Birthday
        {
            get
            {
                return _Birthday;
            }
            set
            {
                _Birthday = value;
            }
        }
        /// <summary>
        /// Returns true only when a move job was posted. A Student needs a non-empty old class and
        /// old school and a difference in either; a Teacher needs a non-empty old school that
        /// differs. Any other type returns false.
        /// </summary>
        private bool CreateMigrationJob()
        {
            if (this.GetType() == typeof(Student))
            {
                try
                {

                    // The old class and year are read by name from fields of the concrete Student
                    // type; a missing field makes GetValue below throw into the catch.
                    System.Reflection.FieldInfo oldSchoolClass = this.GetType().GetField("_OldSchoolClass", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
                    System.Reflection.FieldInfo oldSchoolYear = this.GetType().GetField("_OldSchoolYear", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
                    string newClass = ((Student)this).SchoolClass;
                    string newSchool = this.School;
                    string newSchoolLong = this.SchoolLong;
                    string newSchoolYear = ((Student)this).SchoolYear;

                    string oldClass = (string)oldSchoolClass.GetValue(this);
                    string oldSchool = this._OldSchool;
                    string oldSchoolLong = this._OldSchoolLong;
                    string oldYear = (string)oldSchoolYear.GetValue(this);

                    if (!string.IsNullOrEmpty(oldClass) && !string.IsNullOrEmpty(oldSchool))
                    {
                        // Case is ignored, so changing 5a to 5A posts nothing; a null new class or
                        // school throws here and ends in the catch with false.
                        if (oldClass.ToLower() != newClass.ToLower() || oldSchool.ToUpper() != newSchool.ToUpper())
                        {
                            // Datenmodel für Migrationsjob setzen

                            JobsController jobsController = new JobsController();
                            // stud is the same object as this, so the next assignments temporarily
                            // change this user.
                            Student stud = (Student)this;

                            // Student auf alte Schule setzen und dort entfernen.

                            stud.SchoolClass = oldClass;
                            // Going through the setter moves the new school into _OldSchool; the
                            // assignment after posting moves it back, so with old X and new Y the
                            // fields end as _School Y and _OldSchool X again.
                            stud.School = oldSchool;
                            stud.SchoolLong = oldSchoolLong;
                            stud.SchoolYear = oldYear;

                            // Migrationsjob generieren
                            MLJob job = new MLJob();
                            job.ID = Guid.NewGuid();
                            // The payload is the user in its old state; TypeNameHandling.All
                            // writes type names into the JSON so it can be read back as a Student
                            // rather than a plain User.
                            job.Item = Newtonsoft.Json.JsonConvert.SerializeObject(stud, new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All });
                            job.JobType = JobTypes.Update;
                            job.ModelType = UserType.Student;
                            job.TimeStamp = DateTime.Now.ToUniversalTime();
                            job.Title = "Versetzen von Schüler " + this.Firstname + " " + this.Lastname + " (" + this.Username + ")";
                            // Job-Task
                            job.Tasks.Add(new MLTask() { ID = Guid.NewGuid(), LastRunTime = DateTime.Now.ToUniversalTime(), Priority = 1, RunCount = 0, Status = MLTaskStatus.Pending, Title = "Daten aktualisieren und Verzeichnisse umziehen", Methods = new TaskActionRepository().GetByAction(TaskActions.MoveStudent) });
                            // Posted while the object still holds the old values; its single task
                            // is pending, priority 1, with zero runs, and uses the actions
                            // registered for MoveStudent.
                            jobsController.PostMLJob(job);

                            // Schüler für den Update-Job wieder zurücksetzen.
                            stud.SchoolClass = newClass;
                            stud.School = newSchool;
                            stud.SchoolLong = newSchoolLong;
                            stud.SchoolYear = newSchoolYear;
                            // True makes Update skip this check for the remaining school-related
                            // properties.
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {

                    // Errors are logged and reported as false, so Update calls again at the next
                    // school-related property.
                    LogService.WriteError(ex);
                    return false;
                }
            }
            else if (this.GetType() == typeof(Teacher))
            {
                try
                {

                    string newSchool = this.School;
                    string newSchoolLong = this.SchoolLong;
                    string oldSchool = this._OldSchool;
                    string oldschoolLong = this._OldSchoolLong;

                    // A teacher move depends on the school alone, compared without case; the long
                    // name is carried along but not compared.
                    if (!string.IsNullOrEmpty(oldSchool) && oldSchool.ToUpper() != this.School.ToUpper())
                    {
                        // Datenmodel für Migrationsjob setzen

                        JobsController jobsController = new JobsController();
                        Teacher stud = (Teacher)this;

                        // Lehrer auf alte Schule setzen und dort entfernen.


                        stud.School = oldSchool;
                        stud.SchoolLong = oldschoolLong;


                        // Migrationsjob generieren
                        MLJob job = new MLJob();
                        job.ID = Guid.NewGuid();
                        // Serialized with type names as in the student case, so the payload can be
                        // read back as a Teacher.
                        job.Item = Newtonsoft.Json.JsonConvert.SerializeObject(stud, new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All });
                        job.JobType = JobTypes.Update;
                        job.ModelType = UserType.Teacher;
                        job.TimeStamp = DateTime.Now.ToUniversalTime();
                        job.Title = "Verschieben von Lehrer " + this.Firstname + " " + this.Lastname + " (" + this.Username + ")";
                        // Job-Task
                        job.Tasks.Add(new MLTask() { ID = Guid.NewGuid(), LastRunTime = DateTime.Now.ToUniversalTime(), Priority = 1, RunCount = 0, Status = MLTaskStatus.Pending, Title = "Daten aktualisieren und Verzeichnisse umziehen", Methods = new TaskActionRepository().GetByAction(TaskActions.MoveTeacher) });
                        // Its single task uses the MoveTeacher actions; the current school values
                        // are restored right after posting.
                        jobsController.PostMLJob(job);

                        // Lehrer für den Update-Job wieder zurücksetzen.
                        stud.School = newSchool;
                        stud.SchoolLong = newSchoolLong;
                        return true;
                    }
                }
                catch (Exception ex)
                {

                    LogService.WriteError(ex);
                    return false;
                }
            }
            // Reached for other types and for students or teachers whose values are unchanged or
            // whose old values are empty.
            return false;
        }
        /// <summary>
        /// Pushes every property of this user to the directory and SharePoint. Passing true leaves
        /// SharePoint untouched, and UpdateProperty then stores no backing field value for a user
        /// with a username.
        /// </summary>
        public void Update(bool DisableSharePointUpdate = false)
        {
            System.Type t = this.GetType();
            bool hasCreatedMigrationJob = false;

            _IsSharePointUpdateDisabled = DisableSharePointUpdate;
            SPListItem spUser = null;

            LogService.WriteInformation("Führe Update für Benutzer " + this.Username + " durch...");
            // The exact type picks the SharePoint list; for any other type spUser stays null,
            // SharePoint writes report false and backing fields are not set.
            if (this.GetType() == typeof(Student))
            {
                spUser = SharePointController.GetStudentByUsernameFromSharePoint(this.Username);
            }
            else if (this.GetType() == typeof(Teacher))
            {
                spUser = SharePointController.GetTeacherByUsernameFromSharePoint(this.Username);
            }
            using (PrincipalContext domainContext = new PrincipalContext(ContextType.Domain))
            {
                // The account is found by username in the current domain; a null result makes the
                // final Save throw, which is logged.
                using (UserPrincipal account = UserPrincipal.FindByIdentity(domainContext, this.Username))
                {

                    // Properties für den konkreten Type holen
                    foreach (System.Reflection.PropertyInfo pi in t.GetProperties())
                    {
                        // GetProperties on the concrete type also lists public properties
                        // inherited from User, so the second loop visits those again.
                        UpdateProperty(pi.Name, pi.GetValue(this), spUser, account);
                        if (!hasCreatedMigrationJob)
                        {
                            // After the first call that returns true, the check is skipped for the
                            // rest of the loop.
                            if (pi.Name.ToLower() == "schoolclass" || pi.Name.ToLower() == "schoolyear" || pi.Name.ToLower() == "school")
                            {
                                hasCreatedMigrationJob = this.CreateMigrationJob();
                            }
                        }
                    }
                    // Allgemeine Properties holen
                    foreach (System.Reflection.PropertyInfo pi in t.BaseType.GetProperties())
                    {
                        UpdateProperty(pi.Name, pi.GetValue(this), spUser, account);
                    }
                    try
                    {
                        using (new EventFiring())
                        {
                            // The list item is saved once after all properties were applied;
                            // unsafe updates are switched on only around SystemUpdate.
                            if (spUser != null && !_IsSharePointUpdateDisabled)
                            {
                                // SPListItem des Benutzers speichern
                                spUser.Web.AllowUnsafeUpdates = true;
                                spUser.Web.Site.AllowUnsafeUpdates = true;
                                spUser.SystemUpdate();
                                spUser.Web.AllowUnsafeUpdates = false;
                                spUser.Web.Site.AllowUnsafeUpdates = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed save is retried once with the same steps; a second failure is
                        // logged and Update still goes on to the directory save.
                        LogService.WriteWarning("SharePoint-Speicherfehler: Benutzer " + Username + " konnte nicht aktualisiert werden! " + ex.Message);
                        try
                        {
                            using (new EventFiring())
                            {
                                if (spUser != null && !_IsSharePointUpdateDisabled)
                                {
                                    // SPListItem des Benutzers speichern
                                    spUser.Web.AllowUnsafeUpdates = true;
                                    spUser.Web.Site.AllowUnsafeUpdates = true;
                                    spUser.SystemUpdate();
                                    spUser.Web.AllowUnsafeUpdates = false;
                                    spUser.Web.Site.AllowUnsafeUpdates = false;
                                }
                            }
                        }
                        catch (Exception inner)
                        {
                            LogService.WriteError("SharePoint-Speicherfehler: Benutzer " + Username + " konnte zum 2. Mal nicht aktualisiert werden! " + inner.Message);
                        }
                    }

                    // Active Directory Benutzervariable aktualisieren.
                    try
                    {
                        // All directory changes collected on the account are written here in one
                        // save, after SharePoint.
                        account.Save();

                    }
                    catch (Exception exAd)
                    {
                        LogService.WriteError(new Exception("Active Directory-Speicherfehler: Benutzer " + Username + " konnte nicht aktualisiert werden!" + exAd.Message + exAd.StackTrace));
                    }
                }
            }

        }

        /// <summary>
        /// Null values and empty names are ignored. Strings are trimmed, School uppercased and
        /// Username lowercased, so " abc " for School becomes "ABC".
        /// </summary>
        private void UpdateProperty(string Property, object value, SPListItem SPUser, UserPrincipal UserAccount)
        {
            try
            {
                if (string.IsNullOrEmpty(Property))
                    return;
                if (value == null)
                    return;
                System.Type t = this.GetType();
                // For students and teachers the lookup starts on User; a property or field
                // declared only on the derived type falls back to the concrete type.
                if (this.GetType() == typeof(Student) || this.GetType() == typeof(Teacher))
                {
                    t = this.GetType().BaseType;
                }
                System.Reflection.PropertyInfo p = t.GetProperty(Property);
                // The backing field must be the property name with a leading underscore; otherwise
                // f stays null and the final SetValue throws into the catch.
                System.Reflection.FieldInfo f = t.GetField("_" + Property, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
                if (p == null || f == null)
                {
                    p = this.GetType().GetProperty(Property);
                    f = this.GetType().GetField("_" + Property, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
                }

                if (value != null)
                {
                    if (value.GetType() == typeof(string))
                    {
                        value = ((string)value).Trim();
                    }
                    if (Property == "School")
                    {
                        value = ((string)value).ToUpper();
                    }
                    if (Property == "Username")
                    {
                        value = ((string)value).ToLower();
                    }
                    // True swaps any case variant of G_Internet for G_Kein_Internet, false does
                    // the opposite, and the group list is written through a recursive call. The
                    // method returns before anything is stored for IsInternetLocked itself.
                    if (Property == "IsInternetLocked")
                    {
                        // ISInternetLocked wird invertiert benutzt und ist kein richtiges SecGroup-Property
                        if ((bool)value)
                        {
                            if (this.SecurityGroups.Exists(s => s.ToLower() == "g_internet"))
                                this.SecurityGroups.RemoveAll(s => s.ToLower() == "g_internet");
                            this.SecurityGroups.Add("G_Kein_Internet");
                            UpdateProperty("SecurityGroups", this.SecurityGroups, SPUser, UserAccount);
                            return;
                        }
                        else
                        {
                            if (this.SecurityGroups.Exists(s => s.ToLower() == "g_kein_internet"))
                                this.SecurityGroups.RemoveAll(s => s.ToLower() == "g_kein_internet");
                            this.SecurityGroups.Add("G_Internet");
                            UpdateProperty("SecurityGroups", this.SecurityGroups, SPUser, UserAccount);
                            return;
                        }
                    }
                }

                // With a username the value goes to the directory first, to SharePoint only if the
                // directory accepted the property, and into the field only if both report success.
                if (!string.IsNullOrEmpty(Username))
                {
                    if (UpdateUserDirectory(p.Name, value, UserAccount))
                    {
                        if (!_IsSharePointUpdateDisabled)
                        {
                            if (UpdateSharePointRepository(p.Name, value, SPUser))
                            {
                                f.SetValue(this, value);
                            }
                        }
                    }
                }
                else
                {
                    // Zuweisung ohne Update
                    f.SetValue(this, value);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so Update continues with the next property.
                LogService.WriteError(ex);
            }
        }

        /// <summary>
        /// Returns false when settings map no directory attribute to the property, which also
        /// blocks the SharePoint write and field assignment; a mapped value is handed to
        /// DirectoryUserController and true is returned.
        /// </summary>
        private bool UpdateUserDirectory(string Property, object Value, UserPrincipal UserAccount)
        {
            DirectoryUserController Directory = new DirectoryUserController();
            SettingsRepository settings = new SettingsRepository();

            string propname = settings.GetDirectoryPropertyName(Property);

            if (!string.IsNullOrEmpty(propname))
            {
                Directory.UpdateUser(UserAccount, propname, Value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false for a missing list item or a failed write, and true when the property has
        /// no SharePoint column, so directory-only properties still get stored.
        /// </summary>
        private bool UpdateSharePointRepository(string Property, object Value, SPListItem SPUser)
        {
            if (SPUser == null)
                return false;
            SettingsRepository settings = new SettingsRepository();

            string propname = settings.GetSharePointPropertyName(Property);

            if (string.IsNullOrEmpty(propname))
                return true; // not supported here...

            try
            {
                using (SharePointController SPWeb = new SharePointController())
                {
                    if (propname != "")
                    {
                        // The returned item is assigned only to the local parameter; Update keeps
                        // its own reference for the final save.
                        SPUser = SPWeb.UpdateUser((User)this, SPUser, propname, Value);
                    }
                }
            }
            catch (Exception ex)
            {

                LogService.WriteError(ex);
                return false;
            }
            return true;
        }
    }
}
