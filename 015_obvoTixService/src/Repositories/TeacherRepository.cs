/*
 * Synchronises teacher accounts between the directory and the SharePoint portal list, and builds
 * the queued jobs that add, update and delete them. SyncTeachers first works through the job queue
 * and then deletes the remaining teacher jobs. It then loads the directory teachers and either
 * adds each one through _SyncAdd or queues update checkups and rewrites its portal record.
 * Afterwards it removes portal users the directory no longer has and runs cleanup. Remove deletes
 * the directory account right away and turns the remaining portal, MySite and fileshare deletions
 * into one job of tasks built from TaskActionRepository entries. The portal-user task of that job
 * names this class.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using obvoTix.Service.Controllers;
using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Controllers.SharePoint;
using obvoTix.Service.Helper;
using obvoTix.Service.Interfaces;
using obvoTix.Service.Models;
using Microsoft.SharePoint;
using Newtonsoft.Json;
using RestSharp.Extensions;

#endregion

namespace obvoTix.Service.Repositories
{
    public class TeacherRepository : ITeacherRepository
    {
        /// <summary>
        /// Maps the logical property name "School" to the portal field name when SyncTeachers reads
        /// the school a portal item had before.
        /// </summary>
        private SettingsRepository _Settings;

        /// <summary>
        /// Key of the cached teacher list; SyncTeachers deletes this entry before it reloads
        /// teachers from the directory.
        /// </summary>
        public static string TeachersCacheKey = "obvoTixTeachersCacheKey";

        public TeacherRepository()
        {
            _Settings = new SettingsRepository();
        }

        /// <summary>
        /// Builds a fresh repository, which creates its own SettingsRepository, and returns the
        /// directory teachers through it.
        /// </summary>
        public static IEnumerable<Teacher> GetTeachersStatic()
        {
            var oTeacherRepository = new TeacherRepository();
            return oTeacherRepository.GetTeachers();
        }

        /// <summary>
        /// Reads teachers from the directory only; the portal list is not consulted.
        /// </summary>
        public IEnumerable<Teacher> GetTeachers()
        {
            var dirUser = new DirectoryUserController();
            return dirUser.GetUsers<Teacher>();
        }

        /// <summary>
        /// The result holds only teachers that were added or updated without error. Teachers with
        /// no school, or whose update threw, are left out. Cleanup works from this same list.
        /// </summary>
        public IEnumerable<Teacher> SyncTeachers()
        {
            var oJC = new JobsController();

            LogService.WriteInformation("obvoTix Synchronisations-Vorgang wurde gestartet!");

            LogService.WriteInformation("Alle bestehenden Jobs in der Job-Queue werden ausgeführt...");
            // This first read is replaced at the top of every pass, so only the loop's own reads
            // decide when it ends.
            var oJobs = oJC.GetMLJobs().ToList();

            // Each pass re-reads the queue and runs or prunes tasks. The loop repeats while the
            // local list still holds jobs after the pass.
            do
            {
                oJobs = oJC.GetMLJobs().ToList();

                for (int Y = 0; Y < oJobs.Count(); Y++)
                {
                    MLJob oJob = oJobs[Y];

                    LogService.WriteInformation(" - Verarbeite Job " + oJob.Title + " (" + oJob.ID + ")...");

                    // A job with no tasks is deleted from the queue and dropped from the local
                    // list.
                    if (oJob.Tasks.Count() == 0)
                    {
                        oJobs.Remove(oJob);
                        oJC.DeleteMLJob(oJob.ID);
                    }

                    for (int X = 0; X < oJob.Tasks.Count(); X++)
                    {
                        MLTask oTask = (MLTask) oJob.Tasks[X];
                        // A task runs only when it is neither Error nor Completed and its priority
                        // is not 2. Otherwise it is removed and the shortened job is written back
                        // with PutMLJob. Example: a job holding one Completed task loses that task
                        // on one pass, then is seen with zero tasks and deleted on the next.
                        if (oTask.Status != MLTaskStatus.Error && oTask.Status != MLTaskStatus.Completed &&
                            oTask.Priority != 2)
                        {
                            oJC.RunMLTask(oJob.ID, oTask.ID);
                        }
                        else
                        {
                            oJob.Tasks.Remove(oTask);
                            oJC.PutMLJob(oJob.ID, oJob);
                        }
                    }
                }
            } while (oJobs.Count() > 0);

            var oDuC = new DirectoryUserController();

            LogService.WriteInformation("Lehrer-Jobs werden in der Job-Queue bereinigt...");
            CacheManager.Delete(TeachersCacheKey);

            // Teacher jobs are collected first and deleted in a second loop, so the queue query
            // has been read in full before any deletion.
            var oJobsToDelete = new List<MLJob>();
            foreach (MLJob oJob in oJC.GetMLJobs().Where(j => j.ModelType == UserType.Teacher))
            {
                oJobsToDelete.Add(oJob);
            }
            foreach (MLJob oJob in oJobsToDelete)
            {
                oJC.DeleteMLJob(oJob.ID);
            }

            LogService.WriteInformation("Lade Lehrer aus dem Active Directory...");
            // The directory set is the reference for the rest of the sync: portal users are
            // updated, added or removed by comparing against it.
            var oTeachersAD = oDuC.GetUsers<Teacher>();
            var oTeachers = new List<Teacher>();

            try
            {
                // An exception outside the per-teacher catch, such as opening the controller or
                // loading the portal users, is logged below. Cleanup still runs with the teachers
                // collected up to that point.
                using (SharePointController oSPC = new SharePointController())
                {
                    LogService.WriteInformation("Lade SharePoint-Benutzer in den Zwischenspeicher...");
                    // The portal users are read once, before any adds or updates, and are used
                    // only by the removal loop further down.
                    var teachersSP = oSPC.GetTeachers();

                    foreach (Teacher oTeacher in oTeachersAD)
                    {
                        try
                        {
                            // A teacher with no school gets no add, no update and no result entry.
                            if (string.IsNullOrEmpty(oTeacher.School))
                            {
                                LogService.WriteWarning("Dem Lehrer " + oTeacher.Username +
                                                        " wurde keiner Schulart zugewiesen. Der Lehrer wird übersprungen...");
                                continue;
                            }

                            // No portal item under this username means the teacher is new to the
                            // portal and takes the add path.
                            SPListItem oSPUser = oSPC.GetTeacherByName(oTeacher.Username);
                            if (oSPUser == null)
                            {
                                // _SyncAdd as shown returns its argument, so the teacher joins the
                                // result once the add jobs are queued. Its portal write continues
                                // in a background task.
                                if (_SyncAdd(oTeacher) != null)
                                {
                                    oTeachers.Add(oTeacher);
                                }
                            }
                            else
                            {
                                // For a teacher already in the portal, Update checkup jobs are
                                // queued before the record is changed.
                                PreflightCheck oPF = new PreflightCheck(oTeacher);
                                var oJC2 = new JobsController();
                                oJC2.AddCheckupJobs(oTeacher, oPF, JobTypes.Update);

                                // The school is looked up by short name. When none exists
                                // (ShortName null), it is created from School and SchoolLong, and
                                // the teacher's fields are then set to the stored short name and
                                // title.
                                School oSchool = new School(oTeacher.School);
                                if (oSchool.ShortName == null)
                                {
                                    oSchool = School.CreateSchool(oTeacher.School, oTeacher.SchoolLong);
                                }
                                oTeacher.School = oSchool.ShortName;
                                oTeacher.SchoolLong = oSchool.Title;

                                // The old school id stays 0 when the portal lookup field is empty.
                                // Otherwise SPFieldLookupValue parses the id from the field's
                                // "id;#title" text.
                                int iOldSchoolId = 0;
                                if (oSPUser[_Settings.GetSharePointPropertyName("School")] != null)
                                {
                                    iOldSchoolId = new SPFieldLookupValue(oSPUser[_Settings.GetSharePointPropertyName("School")].ToString()).LookupId;
                                }
                                School oOldSchool = new School(iOldSchoolId);
                                if (oOldSchool != null)
                                {
                                    oTeacher._OldSchool = oOldSchool.ShortName;
                                    oTeacher._OldSchoolLong = oOldSchool.Title;
                                }

                                // Ensures the base teacher group and the school group exist once
                                // each. For a school with short name "GS", the second group is
                                // TeacherSecurityGroup + "_GS".
                                if (!oTeacher.SecurityGroups.Contains(FieldNames.TeacherSecurityGroup))
                                    oTeacher.SecurityGroups.Add(FieldNames.TeacherSecurityGroup);

                                if (
                                    !oTeacher.SecurityGroups.Contains(FieldNames.TeacherSecurityGroup + "_" +
                                                                      oSchool.ShortName))
                                    oTeacher.SecurityGroups.Add(FieldNames.TeacherSecurityGroup + "_" +
                                                                oSchool.ShortName);

                                // The teacher is added to the result only after the portal
                                // write has finished, and an error in it is caught by the catch
                                // below.
                                oTeacher.Update(false);

                                oTeachers.Add(oTeacher);
                            }
                        }
                        catch (Exception ex)
                        {
                            // One teacher's failure is logged with message and stack trace, the
                            // teacher is left out of the result, and the loop moves on to the next
                            // directory teacher.
                            LogService.WriteWarning("Der Lehrer " + oTeacher.Username +
                                                    " konnte nicht aktualisiert werden:\n\n" + ex.Message + ex.StackTrace);
                        }
                    }


                    // A portal user is removed when its "Benutzername" equals no directory
                    // username, ignoring case, and entries with no username never match. A
                    // failed removal is ignored, and the loop goes on with the next user.
                    for (int i = 0; i < teachersSP.Count(); i++)
                    {
                        // Compares portal entry i against every directory username.
                        var oMatchingTeachers = oTeachersAD.Where(s=> teachersSP.ElementAt(i)["Benutzername"] != null && string.Equals(teachersSP.ElementAt(i)["Benutzername"].ToString(), s.Username, StringComparison.OrdinalIgnoreCase));

                        if (oMatchingTeachers == null || oMatchingTeachers.Count() == 0)
                        {
                            try
                            {
                                LogService.WriteInformation("Lösche Benutzer " + teachersSP.ElementAt(i)["Benutzername"].ToString() + "...");
                                // The username is lowercased before RemoveSharePointUser looks the
                                // portal item up by name.
                                RemoveSharePointUser(teachersSP.ElementAt(i)["Benutzername"].ToString().ToLower());
                            }
                            catch
                            {
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors from the portal phase are logged as errors rather than warnings, and the
                // sync continues into cleanup.
                LogService.WriteError(ex);
            }

            LogService.WriteInformation("Bereinigungsprozess wird gestartet...");
            // User cleanup receives only the teachers added or updated in this run.
            Cleanup.ProcessUserCleanup<Teacher>(oTeachers.ToList<User>());
            // School cleanup receives the distinct school short names of the result; teachers in
            // schools A, A and B give ["A","B"].
            Cleanup.ProcessSchoolCleanup<Teacher>(oTeachers.GroupBy(p => p.School).ToList().Select(s => s.Key).ToList());

            LogService.WriteInformation("obvoTix Synchronisations-Vorgang wurde beendet!");
            return oTeachers;
        }

        /// <summary>
        /// Deletes only the portal list item for the user, as a queued task. Completed only when an
        /// item was found and deleted. Not found or any exception gives Error, and the error is logged.
        /// </summary>
        public MLTaskStatus RemoveSharePointUser(string Username)
        {
            try
            {
                using (SharePointController oSPC = new SharePointController())
                {
                    var oListItem = oSPC.GetTeacherByName(Username);
                    if (oListItem == null)
                    {
                        LogService.WriteError(new Exception("Lehrer konnte nicht in der obvoTix gefunden werden. Vorgang wird übersprungen..."));    
                    }

                    if (oListItem != null)
                    {
                        // Unsafe updates are switched on for both web and site around the delete,
                        // and the delete itself runs inside an EventFiring scope that is disposed
                        // right after.
                        oListItem.Web.AllowUnsafeUpdates = true;
                        oListItem.Web.Site.AllowUnsafeUpdates = true;

                        using (var ev = new EventFiring())
                        {
                            oListItem.Delete();
                        }

                        oListItem.Web.AllowUnsafeUpdates = false;
                        oListItem.Web.Site.AllowUnsafeUpdates = false;
                        return MLTaskStatus.Completed;
                    }
                    return MLTaskStatus.Error;
                }
            }
            catch (Exception oEX)
            {
                LogService.WriteError(oEX);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Sets the role, ensures the school exists, and creates the directory account, continuing
        /// with the object AddUser returns. It then queues Add checkup jobs and adds the base
        /// teacher group. The email, portal write and school group membership run in a task that is
        /// not awaited, so the item can be returned before they finish.
        /// </summary>
        public Teacher Add(Teacher item)
        {
            item.Role = UserType.Teacher;

            School oSchool = new School(item.School);
            if (oSchool.ShortName == null)
            {
                oSchool = School.CreateSchool(item.School, item.SchoolLong);
            }

            var dirUser = new DirectoryUserController();
            item = (Teacher)dirUser.AddUser(item);

            PreflightCheck oPF = new PreflightCheck(item);
            var oJC = new JobsController();
            oJC.AddCheckupJobs(item, oPF, JobTypes.Add);

            item.SecurityGroups.Add(FieldNames.TeacherSecurityGroup);

            var t1 = Task.Run(() =>
            {
                // When mail is enabled and the teacher has no address, the address is the username
                // plus the configured suffix: username "abc" with suffix "X" gives "abcX".
                // Convert.ToBoolean accepts only "True" or "False" in any case and throws
                // otherwise, inside the task.
                if (string.IsNullOrEmpty(item.eMail))
                {
                    var oSR = new SettingsRepository();
                    if (Convert.ToBoolean(oSR.Find("TeacherMailEnabled").Value))
                    {
                        var sEmailSuffix = oSR.Find("TeacherMailSuffix").Value;
                        item.eMail = item.Username + sEmailSuffix;
                    }
                }

                item.Update(false);
                oSchool.AddTeacherToGroup(item.Username);
                return;
            });

            return item;
        }

        /// <summary>
        /// Same steps as Add except that no directory account is created, because during sync the
        /// teacher was read from the directory.
        /// </summary>
        public Teacher _SyncAdd(Teacher item)
        {
            item.Role = UserType.Teacher;

            School oSchool = new School(item.School);
            if (oSchool.ShortName == null)
            {
                oSchool = School.CreateSchool(item.School, item.SchoolLong);
            }

            PreflightCheck oPF = new PreflightCheck(item);
            var oJC = new JobsController();
            oJC.AddCheckupJobs(item, oPF, JobTypes.Add);

            item.SecurityGroups.Add(FieldNames.TeacherSecurityGroup);

            var t1 = Task.Run(() =>
            {
                if (string.IsNullOrEmpty(item.eMail))
                {
                    var oSR = new SettingsRepository();
                    if (Convert.ToBoolean(oSR.Find("TeacherMailEnabled").Value))
                    {
                        var sEmailSuffix = oSR.Find("TeacherMailSuffix").Value;
                        item.eMail = item.Username + sEmailSuffix;
                    }
                }

                item.Update(false);
                oSchool.AddTeacherToGroup(item.Username);
                return;
            });

            return item;
        }

        public Teacher Find(string Username)
        {
            // The lookup by username is left to the Teacher constructor.
            return new Teacher(Username);
        }

        public Teacher Find(int ID)
        {
            return null;
        }

        /// <summary>
        /// The directory account is removed immediately when PreflightCheck finds it. The other
        /// deletions become tasks of one job. The return is Completed even when no job is posted,
        /// and Error only when an exception is caught and logged.
        /// </summary>
        public MLTaskStatus Remove(Teacher user)
        {
            try
            {
                string sUsername = user.Username;
                var oJC = new JobsController();
                var oPF = new PreflightCheck(user);

                if (oPF.IsInPrincipalDirectory)
                {
                    var dirUser = new DirectoryUserController();
                    dirUser.RemoveUser(sUsername);
                }

                var oNewJob = new MLJob();
                oNewJob.ID = Guid.NewGuid();
                oNewJob.JobType = JobTypes.Delete;

                // ModelType is set from the runtime type, so a Student passed in is recorded as
                // Student.
                if (user.GetType() == typeof (Student))
                    oNewJob.ModelType = UserType.Student;
                else if (user.GetType() == typeof (Teacher))
                    oNewJob.ModelType = UserType.Teacher;

                oNewJob.TimeStamp = DateTime.Now;
                if (string.IsNullOrEmpty(sUsername))
                    oNewJob.Title = user.Firstname + " " + user.Lastname + " löschen";
                else
                    oNewJob.Title = user.Firstname + " " + user.Lastname + " (" + sUsername + ") löschen";
                // TypeNameHandling.All writes the type names into the JSON, so the item can later
                // be read back as its concrete type.
                oNewJob.Item = JsonConvert.SerializeObject(user, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.All
                });

                oNewJob.Tasks = new List<MLTask>();
                //0 - delete obvoTix user
                if (oPF.IsInObvoTix)
                {
                    var oTaskRepository = new TaskActionRepository();
                    var lstaction = oTaskRepository.GetByAction(TaskActions.DeleteObvoTixUser);
                    if (lstaction.Count > 0)
                    {
                        // The first action is pointed at this repository, with the username as a
                        // JSON string for its parameters.
                        lstaction[0].ClassName = "obvoTix.Service.Repositories.TeacherRepository";
                        lstaction[0].Params = JsonConvert.SerializeObject(sUsername, new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.All
                        });
                    }

                    oNewJob.Tasks.Add(
                        new MLTask()
                        {
                            ID = Guid.NewGuid(),
                            Title = "Löschen obvoTix Benutzer",
                            Priority = 0,
                            RunCount = 0,
                            LastRunTime = DateTime.Now.ToUniversalTime(),
                            Status = MLTaskStatus.Pending,
                            Methods = lstaction
                        });
                }

                //1 - delete mysite
                if (oPF.IsMySiteReady)
                {
                    // The MySite task is added only when IsExistingMySite returns a site, and its
                    // parameter is that site's Url.
                    var oSite = SharePointController.IsExistingMySite(sUsername, UserType.Teacher);
                    if (oSite != null)
                    {
                        // Create task only if MySite is still intact
                        var oTaskRepository = new TaskActionRepository();
                        var lstaction = oTaskRepository.GetByAction(TaskActions.DeleteMySite);
                        if (lstaction.Count > 0)
                        {
                            lstaction[0].Params = JsonConvert.SerializeObject(oSite.Url,
                                new JsonSerializerSettings
                                {
                                    TypeNameHandling = TypeNameHandling.All
                                });
                        }

                        oNewJob.Tasks.Add(new MLTask()
                        {
                            ID = Guid.NewGuid(),
                            Title = "Löschen Benutzer-MySite",
                            Priority = 1,
                            RunCount = 0,
                            LastRunTime = DateTime.Now.ToUniversalTime(),
                            Status = MLTaskStatus.Pending,
                            Methods = lstaction
                        });
                    }
                }

                //2 - delete fileshare
                if (oPF.IsFileshareReady)
                {
                    var oFR = new FileshareRepository();
                    // One task per fileshare of the account, each with an action list fetched anew
                    // so every task carries its own parameters.
                    foreach (var Fileshare in oFR.GetByAccount<Teacher>(user.Username))
                    {
                        var oTaskRepository = new TaskActionRepository();
                        var lstaction = oTaskRepository.GetByAction(TaskActions.DeleteFileshare);
                        if (lstaction.Count > 0)
                        {
                            lstaction[0].Params = JsonConvert.SerializeObject(Fileshare,
                                new JsonSerializerSettings
                                {
                                    TypeNameHandling = TypeNameHandling.All
                                });
                        }

                        oNewJob.Tasks.Add(
                            new MLTask()
                            {
                                ID = Guid.NewGuid(),
                                Title = "Löschen Benutzerordner " + Fileshare.Name,
                                Priority = 1,
                                RunCount = 0,
                                LastRunTime = DateTime.Now.ToUniversalTime(),
                                Status = MLTaskStatus.Pending,
                                Methods = lstaction
                            });
                    }
                }

                // A job is posted only when it has at least one task. A user found only in the
                // directory has the account removed, and no job is posted.
                if (oNewJob.Tasks.Count > 0)
                {
                    oJC.PostMLJob(oNewJob);
                }

                return MLTaskStatus.Completed;
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }

        public void Update(Teacher item)
        {
        }
    }
}
