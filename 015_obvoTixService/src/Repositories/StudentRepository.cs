/*
 * Keeps the student records in the directory and the SharePoint portal list in step, and queues
 * the jobs that create, check and delete student accounts. SyncStudents is the main path. A lock
 * file stops two runs from overlapping. Each run first works off the existing job queue and drops
 * pending student and class jobs. It then walks every directory student, adding new ones through
 * _SyncAdd or updating existing ones, and removes portal items that have no directory match.
 * Finally it repairs the school classes it touched and hands the synced students to the cleanup
 * routines. Add and _SyncAdd queue checkup jobs and finish the class, mail and group work on a
 * background task. Remove builds one delete job with prioritized tasks.
 */
using Microsoft.SharePoint;
using Newtonsoft.Json;
using obvoTix.Service.Controllers;
using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Controllers.SharePoint;
using obvoTix.Service.Helper;
using obvoTix.Service.Interfaces;
using obvoTix.Service.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace obvoTix.Service.Repositories
{
    public class StudentRepository : IStudentRepository
    {
        /// <summary>
        /// SyncStudents deletes the cache entry under this key before it reloads students from the
        /// directory, so any cached student list is dropped at the start of every sync run.
        /// </summary>
        public static string StudentsCacheKey = "obvoTixStudentsCacheKey";

        /// <summary>
        /// Created once per repository instance. SyncStudents uses it to map logical names such as
        /// "SchoolClass" and "SchoolYear" to the field names used on the portal list items.
        /// </summary>
        private SettingsRepository _Settings;

        public StudentRepository()
        {
            _Settings = new SettingsRepository();
        }

        /// <summary>
        /// Builds a throwaway repository for callers without an instance. Each call also constructs
        /// a new SettingsRepository through the constructor.
        /// </summary>
        public static IEnumerable<Student> GetStudentsStatic()
        {
            StudentRepository _Repo = new StudentRepository();
            return _Repo.GetStudents();
        }

        /// <summary>
        /// Reads straight from the directory through a new DirectoryUserController on every call.
        /// Nothing here is cached.
        /// </summary>
        public IEnumerable<Student> GetStudents()
        {
            DirectoryUserController DirectoryController = new DirectoryUserController();
            return DirectoryController.GetUsers<Student>();
        }

        /// <summary>
        /// Returns null without doing anything when the lock file already exists. Otherwise it
        /// returns the students that were added or updated. Students that were skipped or failed
        /// are left out of the result, and so are left out of the user cleanup at the end.
        /// </summary>
        public IEnumerable<Student> SyncStudents()
        {
            LogService.WriteInformation("obvoTix Synchronisations-Vorgang wurde gestartet!");
            LogService.WriteInformation("Prüfe, ob obvoTix Synchronisations-Vorgang bereits ausgeführt wird...");

            // Only the presence of the file counts as "running". Its content is never read.
            if (File.Exists(@"D:\obvoTix\_api\sync.lock"))
            {
                LogService.WriteWarning("obvoTix Synchronisation wird bereits ausgeführt! Vorgang wird abgebrochen!");
                return null;
            }

            // The file is written before the try, so the finally below deletes it even when a
            // later step throws, and the next run is not blocked.
            File.WriteAllText(@"D:\obvoTix\_api\sync.lock", "LOCK");
            try
            {

            JobsController JobController = new JobsController();

            LogService.WriteInformation("Alle bestehenden Jobs in der Job-Queue werden ausgeführt...");
            // This first fetch is replaced at the top of every pass. The loop keeps going until a
            // pass ends with an empty list, after jobs without tasks have been removed from it.
            List<MLJob> Jobs = JobController.GetMLJobs().ToList();

            do
            {
                Jobs = JobController.GetMLJobs().ToList();

                for (int i = 0; i < Jobs.Count(); i++)
                {
                    MLJob Job = Jobs[i];
                    LogService.WriteInformation($" - Verarbeite Job {Job.Title} ({Job.ID})...");

                    // A job whose task list is empty is removed from the local list and deleted
                    // from the queue. The inner loop then does nothing for it because its task
                    // count is zero.
                    if (Job.Tasks.Count() == 0)
                    {
                        Jobs.Remove(Job);
                        JobController.DeleteMLJob(Job.ID);
                    }

                    for (int j = 0; j < Job.Tasks.Count(); j++)
                    {
                        MLTask Task = Job.Tasks[j];
                        // Only tasks that are neither Error nor Completed and whose priority is
                        // not 2 are run. Every other task, priority 2 included, is taken off the
                        // job and the shortened job is saved back with PutMLJob. For example, a
                        // job holding one Error task loses it here and is deleted as empty on a
                        // later pass.
                        if (Task.Status != Helper.MLTaskStatus.Error && Task.Status != Helper.MLTaskStatus.Completed && Task.Priority != 2)
                        {
                            JobController.RunMLTask(Job.ID, Task.ID);
                        }
                        else
                        {
                            Job.Tasks.Remove(Task);
                            JobController.PutMLJob(Job.ID, Job);
                        }
                    }
                }
            } while (Jobs.Count() > 0);

            DirectoryUserController DirectoryController = new DirectoryUserController();

            LogService.WriteInformation($"Schüler-Jobs werden in der Job-Queue bereinigt...");
            // Dropped before the directory is read again, so no stale student list survives the
            // sync.
            CacheManager.Delete(StudentsCacheKey);
            List<MLJob> StudentJobs = new List<MLJob>();
            List<SchoolClass> SchoolClasses = new List<SchoolClass>();

            // Matching jobs are copied into StudentJobs first and deleted in a second loop. That
            // way no deletion runs while the query over GetMLJobs is still being enumerated.
            foreach (MLJob job in JobController.GetMLJobs().Where(j => j.ModelType == Helper.UserType.Student || j.ModelType == Helper.UserType.SchoolClass))
            {
                StudentJobs.Add(job);
            }

            foreach (MLJob job in StudentJobs)
            {
                JobController.DeleteMLJob(job.ID);
            }

            LogService.WriteInformation($"Lade Schüler aus dem Active Directory...");
            // StudentsAD is read twice: in the add/update loop, and again for every portal item in
            // the removal pass.
            IEnumerable<Student> StudentsAD = DirectoryController.GetUsers<Student>();
            List<Student> SyncedStudents = new List<Student>();

            // A failure anywhere in the SharePoint part is logged below. The run then carries on
            // with class repair and cleanup, using whatever students were synced up to that point.
            try
            {
                using (SharePointController SharePointController = new SharePointController())
                {
                    LogService.WriteInformation($"Lade SharePoint-Benutzer in den Zwischenspeicher...");
                    // Loaded once and used only by the removal pass. Per-student lookups in the
                    // loop go through GetStudentByName instead.
                    IEnumerable<SPListItem> studentsSP = SharePointController.GetStudents();

                    foreach (Student student in StudentsAD)
                    {
                        // A single failing student is logged as a warning and the loop moves on.
                        // That student is not added to SyncedStudents.
                        try
                        {
                            // Skipped students are still in StudentsAD. They therefore count as
                            // matched in the removal pass, and their portal items are kept.
                            if (string.IsNullOrEmpty(student.School))
                            {
                                LogService.WriteWarning($"Dem Schüler {student.Username} wurde keiner Schulart zugewiesen. Der Schüler wird übersprungen...");
                                continue;
                            }

                            LogService.WriteInformation($"Analysiere Benutzer {student.Username}...");
                            SPListItem item = SharePointController.GetStudentByName(student.Username);
                            // No portal item means a new student. _SyncAdd returns null when it
                            // fails, so only successful adds are counted.
                            if (item == null)
                            {
                                if (_SyncAdd(student) != null)
                                    SyncedStudents.Add(student);
                            }
                            else
                            {
                                LogService.WriteInformation($"Führe Checkup für Benutzer {student.Username} durch...");
                                // Existing students get checkup jobs of type Update, queued before
                                // any of their fields are changed below.
                                PreflightCheck Check = new PreflightCheck(student);
                                new JobsController().AddCheckupJobs(student, Check, JobTypes.Update);

                                LogService.WriteInformation($"Lade Schule {student.School} für Benutzer {student.Username}...");
                                School School = new School(student.School);

                                // A null ShortName means the school lookup found nothing, so the
                                // school is created from the student's short and long names. The
                                // student's school fields are then overwritten with the stored
                                // values.
                                if (School.ShortName == null)
                                {
                                    School = School.CreateSchool(student.School, student.SchoolLong);
                                }

                                student.School = School.ShortName;
                                student.SchoolLong = School.Title;

                                LogService.WriteInformation($"Lade Schulklasse {student.SchoolClass} für Benutzer {student.Username}...");
                                // Built from the directory values and collected for the class
                                // repair pass after the loop.
                                SchoolClass Class = new SchoolClass(student.SchoolClass, student.School, student.SchoolYear, false);
                                SchoolClasses.Add(Class);

                                string name = string.Empty;
                                int id = 0;
                                string oldSchool = string.Empty;
                                string schoolYear = string.Empty;

                                LogService.WriteInformation($"Prüfe Versetzen für Benutzer {student.Username}...");
                                // Reads the class lookup currently stored on the portal item.
                                // SPFieldLookupValue parses the stored "id;#value" text into
                                // LookupId and LookupValue, so id stays 0 when the field is empty.
                                if (item[_Settings.GetSharePointPropertyName("SchoolClass")] != null)
                                {
                                    id = new SPFieldLookupValue(item[_Settings.GetSharePointPropertyName("SchoolClass")].ToString()).LookupId;
                                    name = new SPFieldLookupValue(item[_Settings.GetSharePointPropertyName("SchoolClass")].ToString()).LookupValue;
                                }

                                if (item[_Settings.GetSharePointPropertyName("SchoolYear")] != null)
                                {
                                    schoolYear = item[_Settings.GetSharePointPropertyName("SchoolYear")].ToString();
                                }

                                // School year falls back in three steps: the portal value, then
                                // the directory value, then Common.CurrentSchoolYear. For example,
                                // if both the portal and the directory are empty, the student ends
                                // up with the current school year.
                                if (string.IsNullOrEmpty(schoolYear))
                                {
                                    schoolYear = student.SchoolYear;
                                }

                                if (string.IsNullOrEmpty(schoolYear))
                                {
                                    schoolYear = Common.CurrentSchoolYear;
                                }

                                student.SchoolYear = schoolYear;

                                // The old class is loaded only when the portal held a class
                                // lookup. Its school, long name, title and year are copied into
                                // the student's _Old fields before Update, and the class also
                                // joins SchoolClasses so it is repaired later.
                                if (id != 0 && schoolYear != string.Empty)
                                {
                                    try
                                    {
                                        LogService.WriteInformation($"Lade alte Klasse (ID: {id}) für Benutzer {student.Username}...");
                                        SchoolClass oldClass = new SchoolClass(id, schoolYear, false);
                                        SchoolClasses.Add(oldClass);

                                        if (oldClass != null)
                                        {
                                            student._OldSchool = oldClass.School;
                                            student._OldSchoolLong = oldClass.SchoolLong;
                                            student._OldSchoolClass = oldClass.Title;
                                            student._OldSchoolYear = oldClass.SchoolYear;
                                        }
                                    }
                                    catch { }
                                }

                                LogService.WriteInformation($"Prüfe Gruppen für Benutzer {student.Username}...");
                                // Each group is added only when it is missing, so repeated syncs
                                // don't add duplicate entries.
                                if (!student.SecurityGroups.Contains(FieldNames.StudentSecurityGroup))
                                {
                                    student.SecurityGroups.Add(FieldNames.StudentSecurityGroup);
                                }

                                if (!student.SecurityGroups.Contains(Class.FirewallGroup))
                                {
                                    student.SecurityGroups.Add(Class.FirewallGroup);
                                }

                                if (!student.SecurityGroups.Contains(Class.SecurityGroup))
                                {
                                    student.SecurityGroups.Add(Class.SecurityGroup);
                                }

                                LogService.WriteInformation($"Aktualisiere Schüler: {JsonConvert.SerializeObject(student)}...");
                                // The student is counted as synced only after the update
                                // finishes, and exceptions from it reach the catch block below.
                                student.Update(false);
                                SyncedStudents.Add(student);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Message and stack trace go into a warning rather than an error, so
                            // one bad student does not end the loop.
                            LogService.WriteWarning($"Der Schüler {student.Username} konnte nicht aktualisiert werden:\n\n{ex.Message}{ex.StackTrace}");
                        }
                    }

                    LogService.WriteInformation($"Synchronisationsvorgang mit den SharePoint-Benutzern wird gestartet...");

                    // Matching runs against the full directory list, including students skipped
                    // above for having no school, so those students' portal items stay.
                    for (int i = 0; i < studentsSP.Count(); i++)
                    {
                        // Portal and directory usernames are both lower-cased before comparing.
                        // A portal item with an empty user
                        // name never matches, so it ends up in the removal branch.
                        IEnumerable<Student> matches = StudentsAD.Where(s => studentsSP.ElementAt(i)["Benutzername"] != null && studentsSP.ElementAt(i)["Benutzername"].ToString().ToLower() == s.Username?.ToLower());
                        if (matches == null || matches.Count() == 0)
                        {
                            try
                            {
                                // When the user name field is null, ToString throws here and the
                                // empty catch below skips the item, so nothing is removed for it.
                                LogService.WriteInformation($"Lösche Benutzer {studentsSP.ElementAt(i)["Benutzername"].ToString()}...");
                                // The lower-cased name is passed on, and RemoveSharePointUser
                                // looks the item up by that value.
                                RemoveSharePointUser(studentsSP.ElementAt(i)["Benutzername"].ToString().ToLower());
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The lock is still removed in the finally block even though this catch lets the
                // method continue.
                LogService.WriteError(ex);
            }

            LogService.WriteInformation($"Schulklassen werden analysiert und repariert...");
            // Many students share one class, so the list holds repeats. For example, three
            // students in the same class add three entries with equal Title, School and
            // SchoolYear, and one entry remains.
            SchoolClasses = SchoolClasses.DistinctBy(s => new { s.Title, s.School, s.SchoolYear }).ToList();
            foreach (SchoolClass item in SchoolClasses)
            {
                LogService.WriteInformation($" - Verarbeite Schulklasse {item.School} {item.Title}...");
                // A fresh SchoolClass is built from the deduplicated key and updated, rather than
                // reusing the instance collected in the loop.
                SchoolClass _Class = new SchoolClass(item.Title, item.School, item.SchoolYear, true);
                _Class.Update(true);
            }

            LogService.WriteInformation($"Bereinigungsprozess wird gestartet...");
            Cleanup.ProcessSchoolClassCleanup();
            // Cleanup receives only the students added or updated in this run.
            Cleanup.ProcessUserCleanup<Student>(SyncedStudents.ToList<User>());
            // The grouping reduces the synced students to their distinct school short names. For
            // example, schools A, A and B give the list A, B.
            Cleanup.ProcessSchoolCleanup<Student>(SyncedStudents.GroupBy(p => p.School).ToList().Select(s => s.Key).ToList());

            LogService.WriteInformation($"Entferne Sync-Lock...");
            // Removed here on the normal path. The finally repeats the same guarded delete, and
            // the File.Exists check keeps that second attempt from failing.
            if (File.Exists(@"D:\obvoTix\_api\sync.lock"))
            {
                File.Delete(@"D:\obvoTix\_api\sync.lock");
            }
            LogService.WriteInformation("obvoTix Synchronisations-Vorgang wurde beendet!");

            return SyncedStudents;
            }
            finally
            {
                if (File.Exists(@"D:\obvoTix\_api\sync.lock"))
                {
                    File.Delete(@"D:\obvoTix\_api\sync.lock");
                }
            }
        }

        /// <summary>
        /// Unlike _SyncAdd, this creates the directory account itself. A null SchoolClass makes
        /// Contains throw, and the catch below then logs the error and returns null.
        /// </summary>
        public Student Add(Student item)
        {
            try
            {
                // The class name is captured before the split below, so the background task builds
                // its SchoolClass from the unsplit value.
                string SchoolClass = item.SchoolClass;
                School _School = new School(item.School);

                if (_School.ShortName == null)
                {
                    _School = School.CreateSchool(item.School, item.SchoolLong);
                }

                // Keeps the second segment of an underscore name. For example, "X_5a" becomes
                // "5a", and "A_B_C" becomes "B".
                if (item.SchoolClass.Contains('_'))
                {
                    var array = item.SchoolClass.Split(new char[] { '_' });

                    item.SchoolClass = array[1];
                }

                DirectoryUserController DirectoryController = new DirectoryUserController();
                // The instance returned by AddUser replaces item from here on, including inside
                // the background task.
                item = (Student)DirectoryController.AddUser(item);

                PreflightCheck Check = new PreflightCheck(item);
                new JobsController().AddCheckupJobs(item, Check, JobTypes.Add);

                // Task.Run is not awaited. The method returns item before this work finishes, and
                // exceptions thrown inside the task do not reach the catch below.
                Task.Run(() =>
                {
                    SchoolClass _Class = new SchoolClass(SchoolClass, item.School, "", true);
                    _Class.Update(true);

                    // The class is built with an empty year, while the student is stamped with the
                    // current school year.
                    item.SchoolYear = Common.CurrentSchoolYear;

                    // A mail address is generated only when none is set and StudentMailEnabled
                    // reads as true. The suffix is appended with no separator, so username u1 with
                    // suffix s gives "u1s".
                    if (string.IsNullOrEmpty(item.eMail))
                    {
                        SettingsRepository Settings = new SettingsRepository();
                        bool MailEnabled = Convert.ToBoolean(Settings.Find("StudentMailEnabled").Value);
                        if (MailEnabled)
                        {
                            string Suffix = Settings.Find("StudentMailSuffix").Value;
                            item.eMail = item.Username + Suffix;
                        }
                    }

                    item.Update(false);

                    if (!string.IsNullOrEmpty(item.School))
                    {
                        ConnectionController _conn = new ConnectionController();
                        // The school group name is "G_Schueler_" plus the upper-cased short name.
                        // For example, school "abc" gives "G_Schueler_ABC".
                        _conn.AddUserToGroup(item.Username, $"G_Schueler_{item.School.ToUpper()}");
                        _conn.AddUserToGroup(item.Username, FieldNames.StudentSecurityGroup);
                        _conn.AddUserToGroup(item.Username, _Class.FirewallGroup);
                        _conn.AddUserToGroup(item.Username, _Class.SecurityGroup);
                    }
                });

                // Runs on the calling thread and can finish before the background task above.
                _School.AddStudentToGroup(item.Username);
                return item;
            }
            catch (Exception e)
            {
                LogService.WriteError(e);
                return null;
            }
        }

        /// <summary>
        /// Same flow as Add, but without creating a directory account, since sync students already
        /// come from the directory. Groups are written into item.SecurityGroups before Update
        /// instead of being added through ConnectionController. SyncStudents counts the student as
        /// synced as soon as this returns.
        /// </summary>
        private Student _SyncAdd(Student item)
        {
            try
            {
                string SchoolClass = item.SchoolClass;
                School _School = new School(item.School);

                if (_School.ShortName == null)
                {
                    _School = School.CreateSchool(item.School, item.SchoolLong);
                }

                if (item.SchoolClass.Contains('_'))
                {
                    var array = item.SchoolClass.Split(new char[] { '_' });

                    item.SchoolClass = array[1];
                }

                PreflightCheck Check = new PreflightCheck(item);
                new JobsController().AddCheckupJobs(item, Check, JobTypes.Add);

                Task.Run(() =>
                {
                    SchoolClass _Class = new SchoolClass(SchoolClass, item.School, "", true);
                    _Class.Update(true);

                    item.SchoolYear = Common.CurrentSchoolYear;

                    // Added without a Contains check, unlike the update path in SyncStudents.
                    item.SecurityGroups.Add(FieldNames.StudentSecurityGroup);
                    item.SecurityGroups.Add(_Class.FirewallGroup);
                    item.SecurityGroups.Add(_Class.SecurityGroup);

                    if (string.IsNullOrEmpty(item.eMail))
                    {
                        SettingsRepository Settings = new SettingsRepository();
                        bool MailEnabled = Convert.ToBoolean(Settings.Find("StudentMailEnabled").Value);
                        if (MailEnabled)
                        {
                            string Suffix = Settings.Find("StudentMailSuffix").Value;
                            item.eMail = item.Username + Suffix;
                        }
                    }

                    item.Update(false);
                });

                _School.AddStudentToGroup(item.Username);
                return item;
            }
            catch (Exception e)
            {
                LogService.WriteError(e);
                return null;
            }
        }

        public Student Find(string Username)
        {
            // Builds a Student straight from the username, without listing all directory users.
            return new Student(Username);
        }

        public Student Find(int ID)
        {
            // Loads every directory student and filters them in memory. Returns null when no ID
            // matches.
            return GetStudents().Where(s => s.ID == ID).FirstOrDefault();
        }

        public MLTaskStatus RemoveSharePointUser(string Username)
        {
            try
            {
                using (SharePointController SharePointController = new SharePointController())
                {
                    SPListItem item = SharePointController.GetStudentByUsernameFromSharePoint(Username);
                    // A student already missing from the portal counts as Completed, so removing
                    // the same user twice does not report an error.
                    if (item == null)
                    {
                        LogService.WriteWarning($"Schüler {Username} konnte nicht in der obvoTix gefunden werden. Vorgang wird übersprungen...");
                        return MLTaskStatus.Completed;
                    }

                    // Unsafe updates are enabled on both the web and the site only around the
                    // delete, and switched off again afterwards.
                    item.Web.AllowUnsafeUpdates = true;
                    item.Web.Site.AllowUnsafeUpdates = true;

                    // The delete runs inside the EventFiring scope, which is disposed straight
                    // after it.
                    using (new EventFiring())
                    {
                        item.Delete();
                    }

                    item.Web.AllowUnsafeUpdates = false;
                    item.Web.Site.AllowUnsafeUpdates = false;

                    return MLTaskStatus.Completed;
                }
            }
            catch (Exception e)
            {
                LogService.WriteError(e);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// A directory account, if present, is removed right away. Portal, MySite and file share
        /// removal are only queued as tasks of one Delete job. Completed is returned even when no
        /// job is posted.
        /// </summary>
        public MLTaskStatus Remove(Student user)
        {
            try
            {
                string Username = user.Username;

                JobsController _Jobs = new JobsController();

                PreflightCheck Check = new PreflightCheck(user);

                if (Check.IsInPrincipalDirectory)
                {
                    DirectoryUserController DirectoryController = new DirectoryUserController();
                    DirectoryController.RemoveUser(Username);
                }

                MLJob Job = new MLJob();
                Job.ID = Guid.NewGuid();
                Job.JobType = JobTypes.Delete;

                // This compares the exact runtime type, so a subclass of Student leaves ModelType
                // at its default.
                if (user.GetType() == typeof(Student))
                {
                    Job.ModelType = UserType.Student;
                }
                else if (user.GetType() == typeof(Teacher))
                {
                    Job.ModelType = UserType.Teacher;
                }

                Job.TimeStamp = DateTime.Now;

                // With first name A, last name B and username u1, the title is "A B (u1) löschen".
                // With an empty username, it is "A B löschen".
                if (string.IsNullOrEmpty(Username))
                {
                    Job.Title = user.Firstname + " " + user.Lastname + " löschen";
                }
                else
                {
                    Job.Title = user.Firstname + " " + user.Lastname + " (" + Username + ") löschen";
                }
                // TypeNameHandling.All keeps the runtime type in the JSON, so the serialized user
                // carries its concrete class.
                Job.Item = JsonConvert.SerializeObject(user, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
                Job.Tasks = new List<MLTask>();

                if (Check.IsInObvoTix)
                {
                    // Only the first configured method gets the username as its parameters. With
                    // no configured methods, the task is still added with an empty method list.
                    List<DtoMethods> Methods = new TaskActionRepository().GetByAction(TaskActions.DeleteObvoTixUser);
                    if (Methods.Count > 0)
                        Methods[0].Params = JsonConvert.SerializeObject(Username, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });

                    // The obvoTix account task has priority 0. MySite and file share tasks have
                    // priority 1.
                    Job.Tasks.Add(new MLTask()
                    {
                        ID = Guid.NewGuid(),
                        Title = "Löschen obvoTix Benutzer",
                        Priority = 0,
                        RunCount = 0,
                        LastRunTime = DateTime.Now.ToUniversalTime(),
                        Status = MLTaskStatus.Pending,
                        Methods = Methods
                    });
                }

                if (Check.IsMySiteReady)
                {
                    // Looked up as a Student MySite. The task is added only when a site exists,
                    // and its URL becomes the method parameter.
                    SPSite MySite = SharePointController.IsExistingMySite(Username, UserType.Student);
                    if (MySite != null)
                    {
                        List<DtoMethods> Methods = new TaskActionRepository().GetByAction(TaskActions.DeleteMySite);
                        if (Methods.Count > 0)
                            Methods[0].Params = JsonConvert.SerializeObject(MySite.Url, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });

                        Job.Tasks.Add(new MLTask()
                        {
                            ID = Guid.NewGuid(),
                            Title = "Löschen Benutzer-MySite",
                            Priority = 1,
                            RunCount = 0,
                            LastRunTime = DateTime.Now.ToUniversalTime(),
                            Status = MLTaskStatus.Pending,
                            Methods = Methods
                        });
                    }
                }

                if (Check.IsFileshareReady)
                {
                    FileshareRepository _Fileshares = new FileshareRepository();

                    // One priority 1 task is added for each file share owned by the account.
                    foreach (Fileshare _Fileshare in _Fileshares.GetByAccount<Student>(user.Username))
                    {
                        List<DtoMethods> Methods = new TaskActionRepository().GetByAction(TaskActions.DeleteFileshare);
                        if (Methods.Count > 0)
                            Methods[0].Params = JsonConvert.SerializeObject(_Fileshare, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });

                        Job.Tasks.Add(new MLTask()
                        {
                            ID = Guid.NewGuid(),
                            Title = $"Löschen Benutzerordner {_Fileshare.Name}",
                            Priority = 1,
                            RunCount = 0,
                            LastRunTime = DateTime.Now.ToUniversalTime(),
                            Status = MLTaskStatus.Pending,
                            Methods = Methods
                        });
                    }
                }

                // A job with no tasks is not posted, so the queue never holds an empty delete job
                // from here.
                if (Job.Tasks.Count > 0)
                {
                    _Jobs.PostMLJob(Job);
                }

                return MLTaskStatus.Completed;
            }
            catch (Exception e)
            {
                LogService.WriteError(e);
                return MLTaskStatus.Error;
            }
        }

        public void Update(Student item)
        {
        }
    }
}
