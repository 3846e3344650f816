/*
 * Serves student accounts and the school/class structure derived from them over Web API routes.
 * Student reads go through a 30-minute cache or straight to StudentRepository. School year and
 * school groupings are built by deduplicating the classes named on students. Class and school
 * changes are applied through SchoolClass and School objects, whose errors are logged and returned
 * as 500. Student updates copy only populated incoming properties that the settings map to a key.
 * MoveStudentToNewClass reloads a student, rewrites its security groups and profile path, then
 * moves folders and directory placement.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Helper;
using obvoTix.Service.Models;
using obvoTix.Service.Repositories;
using obvoTix.Shared;
using obvoTix.Shared.Enums;
using RestSharp;

#endregion

namespace obvoTix.Service.Controllers
{
    public class StudentsController : ApiController
    {
        public IEnumerable<Student> Get()
        {
            // Passes StudentRepository.GetStudentsStatic as the loader and an absolute expiry 30
            // minutes from now in UTC, under StudentRepository.StudentsCacheKey.
            return CacheManager<IEnumerable<Student>>.Get(StudentRepository.StudentsCacheKey, StudentRepository.GetStudentsStatic, DateTime.UtcNow.AddMinutes(30));
        }

        [HttpGet()]
        [Route("Sync/Students")]
        public IEnumerable<Student> SyncStudents()
        {
            var studentRepository = new StudentRepository();
            // Goes straight to a new repository's SyncStudents instead of through CacheManager.
            return studentRepository.SyncStudents();
        }

        [HttpGet()]
        [Route("CurrentUser")]
        public string GetCurrentUser()
        {
            // Lowercases the login name and removes every "domain\" occurrence; with Common.Domain
            // "AD", "AD\JDoe" becomes "jdoe".
            return RequestContext.Principal.Identity.Name.ToLower().Replace(Helper.Common.Domain.ToLower() + "\\", "");
        }

        [HttpGet()]
        [Route("SchoolYears")]
        public IEnumerable<SchoolYearGroup> GetSchoolYearStructure()
        {
            var studentRepository = new StudentRepository();
            var schoolClasslist = new List<SchoolClass>();
            // Uses the cached list from Get(), so the result can be up to 30 minutes old.
            var students = Get();
            foreach (var student in students)
            {
                // If SchoolClass and School and SchoolYear are all null or empty skip this Item.
                if (string.IsNullOrEmpty(student.SchoolClass) && string.IsNullOrEmpty(student.School) && string.IsNullOrEmpty(student.SchoolYear)) continue;
                // A student with only some of the three fields set still yields a class, e.g. an
                // empty Title with a SchoolYear.
                var schoolClass = new SchoolClass();
                schoolClass.Title = student.SchoolClass;
                schoolClass.School = student.School;
                schoolClass.SchoolYear = student.SchoolYear;

                if (schoolClass == null) continue;
                // If distinct param doesn't match any class of the list add class to global list.
                if (schoolClasslist.Where(sc => sc.Title == schoolClass.Title && sc.School == schoolClass.School).Count() == 0)
                {
                    // The duplicate test compares Title and School only, so when "5a" at one
                    // school appears with two years, only the first-seen year is kept.
                    schoolClasslist.Add(schoolClass);
                }
            }

            // GroupBy keeps first-seen order of years and of classes within each year.
            return
                schoolClasslist.Distinct().GroupBy(s => s.SchoolYear, (key, group) => new SchoolYearGroup
                {
                    SchoolYear = key,
                    SchoolClasses = group.ToList()
                });
        }

        [HttpGet()]
        [Route("Schools")]
        public IEnumerable<SchoolGroup> GetSchoolStructure()
        {
            var studentRepository = new StudentRepository();
            var schoolClasslist = new List<SchoolClass>();
            // Unlike GetSchoolYearStructure, this reads students from the repository directly
            // rather than from the cache.
            var students = studentRepository.GetStudents();
            foreach (var student in students)
            {
                // If SchoolClass and School and SchoolYear are all null or empty skip this Item.
                if (string.IsNullOrEmpty(student.SchoolClass) && string.IsNullOrEmpty(student.School) && string.IsNullOrEmpty(student.SchoolYear))
                {
                    continue;
                }
                // This build uses the four-argument constructor with false, where
                // GetSchoolYearStructure sets properties on an empty instance.
                var schoolClass = new SchoolClass(student.SchoolClass, student.School, student.SchoolYear, false);
                // Same Title plus School duplicate rule as the school-year grouping.
                if (schoolClass != null && !schoolClasslist.Any(sc => sc.Title == schoolClass.Title && sc.School == schoolClass.School))
                {
                    schoolClasslist.Add(schoolClass);
                }
            }

            // Classes are grouped under their School value in first-seen order.
            return
                schoolClasslist.GroupBy(s => s.School, (key, group) => new SchoolGroup
                {
                    School = key,
                    SchoolClasses = group.ToList()
                });
        }

        [HttpGet()]
        [Route("Schools/{ShortName}")]
        public School GetSchool(string ShortName)
        {
            // The School is built only from the short name in the route.
            var currentSchool = new School(ShortName);
            if (currentSchool != null) return currentSchool;
            return null;
        }

        [HttpGet()]
        [Route("Schools/{School}/SchoolClasses/{SchoolClass}")]
        public SchoolClass GetSchoolClass(string School, string SchoolClass)
        {
            // GET and POST build the class the same way except for the last constructor argument,
            // false here and true in POST.
            var currentSchoolClass = new SchoolClass(SchoolClass, School, string.Empty, false);
            return currentSchoolClass;
        }

        [HttpPost()]
        [Route("Schools/{School}/SchoolClasses/{SchoolClass}")]
        public SchoolClass PostSchoolClass(string School, string SchoolClass)
        {
            var newSchoolClass = new SchoolClass(SchoolClass, School, string.Empty, true);
            return newSchoolClass;
        }

        [HttpPut()]
        [Route("Schools/{School}/SchoolClasses/{SchoolClass}")]
        public IHttpActionResult PutSchoolClass(string School, string SchoolClass, [FromBody()]SchoolClass value)
        {
            try
            {
                // Only FirewallDescription, IsInternetLocked and FileshareSecurity are taken from
                // the body; the class is identified by the route values, and other body fields are
                // ignored.
                var currentSchoolClass = new SchoolClass(SchoolClass, School, "", true);
                currentSchoolClass.FirewallDescription = value.FirewallDescription;
                currentSchoolClass.IsInternetLocked = value.IsInternetLocked;
                currentSchoolClass.FileshareSecurity = value.FileshareSecurity;
                currentSchoolClass.Update(false);
            }
            catch (Exception ex)
            {
                // Any failure while building or updating is logged and returned as 500 carrying
                // the exception.
                LogService.WriteError(ex);
                return InternalServerError(ex);
            }
            return Ok();
        }

        [HttpDelete()]
        [Route("Schools/{School}/SchoolClasses/{SchoolClass}")]
        public IHttpActionResult DeleteSchoolClass(string School, string SchoolClass)
        {
            try
            {
                var currentSchoolClass = new SchoolClass(SchoolClass, School, string.Empty, false);
                // The class is identified only by route values, with an empty school year.
                currentSchoolClass.Delete(false);
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return InternalServerError(ex);
            }
            return Ok();
        }

        [HttpDelete()]
        [Route("Schools/{School}")]
        public IHttpActionResult DeleteSchool(string School)
        {
            try
            {
                var currentSchool = new School(School);
                // Failures from building or deleting the school are logged and returned as 500.
                currentSchool.Delete();
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return InternalServerError(ex);
            }
            return Ok();
        }

        [HttpGet()]
        [Route("Cleanup/Students")]
        public IHttpActionResult ProcessStudentsCleanup()
        {
            // Cleanup receives the cached student list viewed as User objects.
            Helper.Cleanup.ProcessUserCleanup<Student>(new StudentsController().Get().ToList<User>());
            return Ok();
        }

        // GET /api/Students/{name}
        [ResponseType(typeof(Student))]
        public IHttpActionResult Get(string name)
        {
            // The German message is returned as the 400 body.
            if (string.IsNullOrEmpty(name))
                return BadRequest("Bitte geben Sie einen Benutzernamen an!");

            var usersManagement = new StudentRepository();
            var user = usersManagement.Find(name);
            return Ok(user);
        }

        [HttpGet()]
        [Route("GetStudentUsername/{firstname}/{lastname}")]
        public IHttpActionResult GetAccountManagementInfos(string firstname, string lastname)
        {
            // Remove Whitespaces at the End and Beginning of the String.
            firstname = firstname.Trim();
            // Both names are trimmed before the account name is derived.
            lastname = lastname.Trim();

            var userType = Helper.UserType.Student;

            // The student user type is passed so the name is derived under student rules.
            var Username = DirectoryUserController.GetValidAccountName(firstname, lastname, userType);
            return Ok(Username);
        }

        // POST /api/Students
        [ResponseType(typeof(Student))]
        public IHttpActionResult Post([FromBody()]Student value)
        {
            // A missing or unparseable body arrives as null and is rejected with 400.
            if (value == null)
                return BadRequest();

            try
            {
                var userRepository = new StudentRepository();
                // The body is passed to the repository as is, and the repository's returned user
                // is sent back in the 200 body.
                var user = userRepository.Add(value);
                return Ok(user);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // PUT /api/Students/{name}
        [ResponseType(typeof(Student))]
        public IHttpActionResult Put(string name, [FromBody()]Student value)
        {
            if (value == null || string.IsNullOrEmpty(name))
                return BadRequest();

            var userManagement = new StudentRepository();
            // The stored user is loaded first; incoming values are copied onto it rather than
            // replacing it.
            var user = userManagement.Find(name);

            if (user == null)
                return NotFound();

            try
            {
                if (!string.IsNullOrEmpty(value.SchoolClass) && value.SchoolClass.Contains('_'))
                {
                    var ArrValue = value.SchoolClass.Split('_');
                    // A class value with an underscore keeps only its second segment: "ABC_5a"
                    // becomes "5a", and "A_B_C" becomes "B".
                    value.SchoolClass = ArrValue[1];
                }

                // Walks every public property of the incoming object's runtime type and copies it
                // onto the stored user.
                foreach (PropertyInfo p in value.GetType().GetProperties())
                {
                    // "Initialize" the settings repository for every run, because of caching.
                    var settingsRepository = new SettingsRepository();

                    // The mapped name only decides whether the property is copied; an empty result
                    // skips the property.
                    var key = settingsRepository.GetSharePointPropertyName(p.Name);

                    // SchoolLong and Password are always copied (subject to the value checks
                    // below), whatever the settings mapping returns.
                    if(p.Name == "SchoolLong")
                    {
                        key = "school";
                    }

                    if(p.Name == "Password")
                    {
                        key = "passwort";
                    }

                    if (!string.IsNullOrEmpty(key))
                    {
                        var value2 = p.GetValue(value);

                        if (value2 != null)
                        {
                            // Strings are copied only when non-empty, so sending "" or leaving a
                            // field out never clears a stored value.
                            if (value2.GetType() == typeof(string))
                            {
                                if (!string.IsNullOrEmpty((string)value2))
                                {
                                    p.SetValue(user, value2);
                                }
                            }
                            else
                            {
                                // Non-string values such as bool always overwrite when their
                                // mapped name is non-empty, because they are never null; a false
                                // in the body replaces a stored true.
                                p.SetValue(user, value2);
                            }


                        }
                    }
                }

                // The user is saved once, after all properties have been copied.
                user.Update(true);
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return InternalServerError(ex);
            }
            return Ok();
        }

        // DELETE /api/Students/{name}
        [ResponseType(typeof(bool))]
        public IHttpActionResult Delete(string name)
        {
            if (string.IsNullOrEmpty(name))
                return BadRequest();

            var usersManagement = new StudentRepository();
            // Removes whatever Find returns for the name and always answers true.
            usersManagement.Remove(usersManagement.Find(name));
            return Ok(true);
        }

        /// <summary>
        /// NonAction keeps Web API from exposing this method as a route.
        /// </summary>
        [System.Web.Http.NonAction()]
        // Internal Only
        // Used for Class Change and Class Upgrade.
        public MLTaskStatus MoveStudentToNewClass(Student oldStudent)
        {
            try
            {
                // Fetch New Student Data from SharePoint.
                var newStudent = new Student(oldStudent.Username);

                // The old year is captured before any change, because it identifies the source
                // class and the source folders later on.
                string oldSchoolYear = oldStudent.SchoolYear;

                // Create new SchoolClass Object.
                var targetClassItem = new SchoolClass(newStudent.SchoolClass, newStudent.School, "", true);

                // The class update is started on the thread pool and not awaited, so this method
                // continues before it finishes, and its exceptions do not reach the catch below.
                Task.Run(() => { targetClassItem.Update(true); });

                // Create SchoolClass Object of SourceClass
                var sourceClassItem = new SchoolClass(oldStudent.SchoolClass, oldStudent.School, oldSchoolYear, true);

                // The source class is built with the old year, while the target class gets an
                // empty year.
                Task.Run(() => { sourceClassItem.Update(true); });

                LogService.WriteLog("Versetzen", "VERSETZEN", string.Format("Der Schüler {0} wird von der Klasse {1} ({2}) in die Klasse {3} ({4}) versetzt...", newStudent.Username, oldStudent.SchoolClass, oldStudent.School, newStudent.SchoolClass, newStudent.School), LogLevels.Verbose, Helper.LogTypes.Filesystem);
                LogService.WriteLog("Versetzen", "VERSETZEN", " - Aktuelles Schuljahr des Schülers: " + oldSchoolYear + ", Neues Schuljahr: " + Common.CurrentSchoolYear, LogLevels.Verbose, Helper.LogTypes.Filesystem);

                // The student's year is moved to the current school year only when it differs.
                if(oldSchoolYear != Common.CurrentSchoolYear)
                {
                    newStudent.SchoolYear = Common.CurrentSchoolYear;
                }

                LogService.WriteLog("Versetzen", "VERSETZEN", " - Anpassungen an den Sicherheitsgruppen werden durchgeführt...", LogLevels.Verbose, Helper.LogTypes.Filesystem);

                LogService.WriteLog("Versetzen", "VERSETZEN", "     - " + newStudent.Username + " wird aus der Sicherheitsgruppe G_Schueler_" + sourceClassItem.School + " entfernt...", LogLevels.Verbose, Helper.LogTypes.Filesystem);

                // Remove Value from the SchoolWide user group
                LogService.WriteLog("Versetzen", "VERSETZEN", "     - " + newStudent.Username + " wird aus der Sicherheitsgruppe " + sourceClassItem.SecurityGroup + " entfernt...", LogLevels.Verbose, Helper.LogTypes.Filesystem);
                // Groups are removed before the new ones are added, so when source and target
                // school are the same, the school-wide group is removed and then added back.
                newStudent.SecurityGroups.Remove("G_Schueler_" + sourceClassItem.School);
                // Remove Value from the SourceClass
                newStudent.SecurityGroups.Remove(sourceClassItem.SecurityGroup);

                // If FirewallIntegration is activated. Remove from old Security Group.
                if (Common.IsFirewallActivated())
                {
                    LogService.WriteLog("Versetzen", "VERSETZEN", "     - " + newStudent.Username + " wird aus der Sicherheitsgruppe " + sourceClassItem.FirewallGroup + " entfernt...", LogLevels.Verbose, Helper.LogTypes.Filesystem);
                    newStudent.SecurityGroups.Remove(sourceClassItem.FirewallGroup);
                }

                // The student becomes a full member of the target class group and of the
                // school-wide group, and a member of the source class group with the "_Lesend"
                // suffix.
                LogService.WriteLog("Versetzen", "VERSETZEN", "     - " + newStudent.Username + " wird der Sicherheitsgruppe G_Schueler_" + targetClassItem.School + " hinzugefügt...", LogLevels.Verbose, Helper.LogTypes.Filesystem);
                LogService.WriteLog("Versetzen", "VERSETZEN", "     - " + newStudent.Username + " wird der Sicherheitsgruppe " + targetClassItem.SecurityGroup + " hinzugefügt...", LogLevels.Verbose, Helper.LogTypes.Filesystem);
                // Add Value to the SchoolWide user group
                newStudent.SecurityGroups.Add("G_Schueler_" + targetClassItem.School);

                // Add Value to the SourceClass as Read Only Member
                newStudent.SecurityGroups.Add(sourceClassItem.SecurityGroup + "_Lesend");

                // Add User to Security Group of new class.
                newStudent.SecurityGroups.Add(targetClassItem.SecurityGroup);

                LogService.WriteLog("Versetzen", "VERSETZEN", "     - Sicherheitsgruppe " + sourceClassItem.SecurityGroup + "_Lesend wird der Klassen-MySite " + sourceClassItem.MySite + " hinzugefügt...", LogLevels.Verbose, Helper.LogTypes.Filesystem);
                // The "_Lesend" group is granted Reader on the source class MySite, so the student
                // keeps read access to the former class site.
                SharePoint.SharePointController.AddMySiteSecurityGroup(sourceClassItem.SecurityGroup + "_Lesend", sourceClassItem.MySite, Microsoft.SharePoint.SPRoleType.Reader);

                // If FirewallIntegration is activated. Add to new Security Group.
                if (Common.IsFirewallActivated())
                {
                    LogService.WriteLog("Versetzen", "VERSETZEN", "     - " + newStudent.Username + " wird der Sicherheitsgruppe " + targetClassItem.FirewallGroup + " hinzugefügt...", LogLevels.Verbose, Helper.LogTypes.Filesystem);
                    // The firewall group swap runs only while the firewall integration is on,
                    // matching the removal above.
                    newStudent.SecurityGroups.Add(targetClassItem.FirewallGroup);
                }

                // The profile path is the ProfilePath setting followed by "Schueler\" and the
                // school, with no separator added: a setting of "\\srv\p\" and school "GS" gives
                // "\\srv\p\Schueler\GS".
                var formValue = new SettingsRepository();

                // Set the profile path of the new school.
                newStudent.ProfilePath = formValue.Find("ProfilePath").Value + @"Schueler\" + newStudent.School;

                // Update User Information in SharePoint.
                newStudent.Update(false);

                // The student record is saved before folders are moved; the folder move uses the
                // old year for the source and the current year for the target.
                LogService.WriteLog("Versetzen", "VERSETZEN", " - Anpassungen im Dateisystem werden durchgeführt...", LogLevels.Verbose, Helper.LogTypes.Filesystem);

                // Reset Homedirectories.
                FolderManager.UpgradeClass(sourceClassItem.School, sourceClassItem.Title, oldSchoolYear, targetClassItem.School, targetClassItem.Title, Common.CurrentSchoolYear,newStudent.Username);

                LogService.WriteLog("Versetzen", "VERSETZEN", " - Organisationszuordnung im Active Directory wird aktualisiert...", LogLevels.Verbose, Helper.LogTypes.Filesystem);

                // The directory placement is updated last, from the already reloaded and changed
                // student.
                var connectionController = new ConnectionController();
                connectionController.MoveUserToSchool(newStudent);



                LogService.WriteLog("Versetzen", "VERSETZEN", "=== VERSETZUNG WURDE ERFOLGREICH ABGESCHLOSSEN ===", LogLevels.Verbose, Helper.LogTypes.Filesystem);
                // Return OK
                return MLTaskStatus.Completed;
            }
            catch (Exception exception)
            {
                // Any failure is logged twice and reported as Error; steps that already ran are
                // not undone.
                LogService.WriteError(exception);
                LogService.WriteLog("Versetzen", "VERSETZEN", exception.Message, LogLevels.Error, LogTypes.Filesystem);
                return MLTaskStatus.Error;
            }
        }
    }
}
