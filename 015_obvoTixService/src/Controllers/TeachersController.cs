/*
 * Serves teacher accounts over Web API. Listing goes through CacheManager with a 30-minute expiry,
 * while lookup, create, update and delete each build a fresh TeacherRepository and turn its result
 * into an HTTP status. Separate routes run a repository sync, a cleanup pass over the cached list,
 * and account-name generation from first and last name. MoveTeacherToNewSchool is not routed: it
 * swaps the school security group, rewrites the profile path, moves the data folder and then the
 * directory entry, and reports Completed or Error instead of throwing.
 */
using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Helper;
using obvoTix.Service.Models;
using obvoTix.Service.Repositories;
using obvoTix.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace obvoTix.Service.Controllers
{
    public class TeachersController : ApiController
    {
        // GET: Teachers
        public IEnumerable<Teacher> Get()
        {
            // Passes GetTeachersStatic and an absolute expiry of 30 minutes from now, in UTC,
            // under TeachersCacheKey.
            return CacheManager<IEnumerable<Teacher>>.Get(TeacherRepository.TeachersCacheKey, TeacherRepository.GetTeachersStatic, DateTime.UtcNow.AddMinutes(30));
        }

        [HttpGet]
        [Route("Sync/Teachers")]
        public IEnumerable<Teacher> SyncTeachers()
        {
            return new TeacherRepository().SyncTeachers();
        }

        [HttpGet]
        [Route("Cleanup/Teachers")]
        public IHttpActionResult ProcessTeachersCleanup()
        {
            // A new controller is built only to reuse the cached Get, so cleanup may see a list up
            // to 30 minutes old; each Teacher is up-cast to User for ProcessUserCleanup<Teacher>.
            Cleanup.ProcessUserCleanup<Teacher>(new TeachersController().Get().ToList<User>());
            return Ok();
        }

        // GET api/Teachers/name
        [ResponseType(typeof(Teacher))]
        public IHttpActionResult Get(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                // A null or empty name is rejected before any repository is created.
                return BadRequest("Bitte geben Sie einen Benutzernamen an!");
            }

            var repo = new TeacherRepository();
            // Whatever Find yields is wrapped in Ok, so an unknown name returns 200 with a null
            // body, unlike Put's NotFound.
            return Ok(repo.Find(name));
        }

        [HttpGet]
        [Route("GetTeacherUsername/{firstname}/{lastname}")]
        public IHttpActionResult GetAccountManagementInfos(string firstname, string lastname)
        {
            // Trimming first means " Smith " and "Smith" produce the same account name.
            firstname = firstname.Trim();
            lastname = lastname.Trim();
            Helper.UserType userType = Helper.UserType.Teacher;

            var username = DirectoryUserController.GetValidAccountName(firstname, lastname, userType);

            return Ok(username);
        }

        [ResponseType(typeof(Teacher))]
        // POST api/Teachers
        public IHttpActionResult Post([FromBody]Teacher value)
        {
            if (value == null)
            {
                return BadRequest();
            }

            try
            {
                var repo = new TeacherRepository();
                var result = repo.Add(value);
                return Ok(result);
            }

            catch (Exception e)
            {
                // Failures from Add come back as 500 with the exception attached; unlike Put,
                // nothing is logged here.
                return InternalServerError(e);
            }
        }

        // PUT api/Teachers/name
        public IHttpActionResult Put(string name, [FromBody]Teacher value)
        {
            if (value == null || string.IsNullOrEmpty(name))
            {
                return BadRequest();
            }

            var repo = new TeacherRepository();
            var user = repo.Find(name);
            if (user == null)
            {
                // An unknown name returns 404 before any property is touched.
                return NotFound();
            }
            try
            {
                // Reflects over Teacher's public properties. A value is copied only when settings
                // map the property to a name or it is one of the three special cases below.
                var properties = value.GetType().GetProperties();
                foreach (var property in properties)
                {
                    var settingsRepo = new SettingsRepository();
                    var propertyListIdName = settingsRepo.GetSharePointPropertyName(property.Name);
                    // These three names override whatever settings returned, so these fields are
                    // copied even without a settings entry.
                    if (property.Name == nameof(value.SchoolLong))
                    {
                        propertyListIdName = "school";
                    }

                    if (property.Name == nameof(value.Password))
                    {
                        propertyListIdName = "passwort";
                    }

                    if (property.Name == nameof(value.SecurityGroups))
                    {
                        propertyListIdName = "securitygroups";
                    }


                    // Properties with no mapped name are skipped and keep their stored value.
                    if (!string.IsNullOrEmpty(propertyListIdName))
                    {
                        var propertyValue = property.GetValue(value);
                        if (propertyValue != null)
                        {
                            if (propertyValue.GetType() == typeof(string))
                            {
                                // An empty string counts as "not supplied": Password "" leaves the
                                // stored password unchanged. Non-string values are always copied
                                // when non-null, including an empty SecurityGroups list or a
                                // default number.
                                if (!string.IsNullOrEmpty((string)propertyValue))
                                {
                                    property.SetValue(user, propertyValue);
                                }
                            }

                            else
                            {
                                property.SetValue(user, propertyValue);
                            }
                        }
                    }
                }

                // Saves once, after every property has been applied.
                user.Update(true);
            }

            catch (Exception e)
            {
                LogService.WriteError(e);
                // The error is logged and returned as 500; Ok is reached only when Update
                // succeeds.
                return InternalServerError(e);
            }

            return Ok();
        }

        // DELETE api/Teachers/name
        public IHttpActionResult Delete(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return BadRequest();
            }

            var repo = new TeacherRepository();
            // Find's result goes straight to Remove, and Ok follows whatever Find returned.
            repo.Remove(repo.Find(name));

            return Ok();
        }

        [NonAction]
        public MLTaskStatus MoveTeacherToNewSchool(Teacher oldTeacher)
        {
            try
            {
                // Reloads the teacher by username, so newTeacher.School gives the target school
                // while oldTeacher.School still names the source.
                var newTeacher = new Teacher(oldTeacher.Username);
                var targetSchool = new School(newTeacher.School);
                var sourceSchool = new School(oldTeacher.School);

                // Both schools are checked before any change is made, so a missing school ends
                // with Error and nothing altered.
                if (string.IsNullOrEmpty(targetSchool.ShortName))
                {
                    throw new Exception("Dem Lehrer wurde keine Zielschule zugeordnet!");
                }

                if (string.IsNullOrEmpty(sourceSchool.ShortName))
                {
                    throw new Exception("Dem Lehrer wurde keine Quellschule zugeordnet!");
                }

                LogService.WriteLog("Versetzen", "VERSETZEN", "Der Lehrer " + oldTeacher.Username + " wird von der Schule " + sourceSchool.Title + " in die Schule " + targetSchool.Title + " versetzt...", LogLevels.Info, LogTypes.Filesystem);
                LogService.WriteLog("Versetzen", "VERSETZEN", " - Anpassungen an den Sicherheitsgruppen werden durchgeführt...", LogLevels.Info, LogTypes.Filesystem);
                // Group names follow the short name: moving from "A" to "B" removes G_Lehrer_A and
                // adds G_Lehrer_B.
                newTeacher.SecurityGroups.Remove("G_Lehrer_" + sourceSchool.ShortName);
                newTeacher.SecurityGroups.Add("G_Lehrer_" + targetSchool.ShortName);

                var settingsRepo = new SettingsRepository();
                // The setting is concatenated without a separator and uses the full School value
                // rather than ShortName.
                newTeacher.ProfilePath = settingsRepo.Find("ProfilePath").Value + "Lehrer\\" + newTeacher.School;

                // Group and profile changes are saved before the folder move, so a later failure
                // leaves them already applied.
                newTeacher.Update(false);

                LogService.WriteLog("Versetzen", "VERSETZEN", " - Anpassungen im Dateisystem werden durchgeführt...", LogLevels.Info, LogTypes.Filesystem);
                // Paths are root + Benutzer\Lehrer\<short name>\<username>; the root is
                // concatenated directly.
                string sourceDirectory = FolderManager.GetRootFolder();
                // Gets the old Directory
                var oldTeacherDataFolder = sourceDirectory + @"Benutzer\Lehrer\" + sourceSchool.ShortName + @"\" + newTeacher.Username;
                // Gets the target Directory
                var newTeacherDataFolder = sourceDirectory + @"Benutzer\Lehrer\" + targetSchool.ShortName + @"\" + newTeacher.Username;

                FolderManager.MoveTeacherFolderAndPermission(oldTeacherDataFolder, newTeacherDataFolder, newTeacher.Username, sourceSchool.ShortName, targetSchool.ShortName);

                LogService.WriteLog("Versetzen", "VERSETZEN", " - Organisationszuordnung im Active Directory wird aktualisiert...", LogLevels.Info, LogTypes.Filesystem);
                var connectionController = new ConnectionController();
                // The directory move is the last step, done only after the folders have moved.
                connectionController.MoveUserToSchool(newTeacher);

                LogService.WriteLog("Versetzen", "VERSETZEN", "=== VERSETZUNG WURDE ERFOLGREICH ABGESCHLOSSEN ===", LogLevels.Info, LogTypes.Filesystem);
                return MLTaskStatus.Completed;
            }

            catch (Exception e)
            {
                // Any exception becomes Error after being written to both logs; earlier steps are
                // not undone.
                LogService.WriteError(e);
                LogService.WriteLog("Versetzen", "VERSETZEN", e.Message, LogLevels.Error, LogTypes.Filesystem);
                return MLTaskStatus.Error;
            }
        }
    }
}
