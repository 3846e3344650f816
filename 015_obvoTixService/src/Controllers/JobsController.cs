/*
 * Exposes Web API endpoints over an Entity Framework context of MLJob records. Each record holds a
 * JSON item (a Student, Teacher or SchoolClass serialized with type names) and a list of MLTask
 * entries, whose DtoMethods name a class and method to call. AddCheckupJobs builds a job from a
 * preflight check, adding one task per missing piece, and passes it to PostMLJob to be stored.
 * Jobs run either task by task (RunMLTask, also driven in bulk by priority) or whole (the private
 * RunMLJob). Both paths call each method through RunAction by reflection, save the status after
 * each step, and delete the job once every task reports Completed. All actions share the one db
 * context, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using obvoTix.Service.Models;
using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using obvoTix.Service.Helper;
using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Repositories;

namespace obvoTix.Service.Controllers
{
    public class JobsController : ApiController
    {
        /// <summary>
        /// Every action in a controller instance shares this context. Entities loaded in one method
        /// stay tracked, so a SaveChanges or DeleteMLJob called from another method works on the
        /// same tracked graph.
        /// </summary>
        private MLJobContext db = new MLJobContext();

        // GET: api/Jobs
        public IQueryable<MLJob> GetMLJobs()
        {
            // Returns a query that has not run yet. The Include eager-loads tasks and their
            // methods, so the serialized response carries the full graph.
            return db.MLJobs.Include(j => j.Tasks.Select(t => t.Methods));

        }

        // GET: api/Jobs/a4109468-7e4d-441e-9c11-ac65ae771d47
        [ResponseType(typeof(MLJob))]
        public IHttpActionResult GetMLJob(Guid name)
        {
            // FirstOrDefault yields null when no job has this ID, and that becomes a 404.
            MLJob mLJob = db.MLJobs.Include(j => j.Tasks.Select(t => t.Methods)).Where(j => j.ID == name).FirstOrDefault();
            if (mLJob == null)
            {
                return NotFound();
            }

            return Ok(mLJob);
        }

        // GET: api/jobs/username
        [Route("Jobs/{username}")]
        [HttpGet]
        public List<MLJob> GetMLJobsByUser(string username)
        {
            List<MLJob> jobList = new List<MLJob>();

            // Every job is loaded and filtered in memory, because the owning user is only known
            // after the Item JSON is deserialized.
            foreach (MLJob job in db.MLJobs.Include(j => j.Tasks.Select(t => t.Methods)))
            {
                // TypeNameHandling.All makes the deserializer use the $type written by
                // AddCheckupJobs, so a user item comes back as a Student or Teacher instance. Any
                // other item type fails the check below and is skipped.
                dynamic user = JsonConvert.DeserializeObject(job.Item, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
                if (user != null && (user.GetType() == typeof(Student) || user.GetType() == typeof(Teacher)))
                {
                    if (!string.IsNullOrEmpty(user.Username))
                    {
                        // Only the argument is trimmed and lowercased; the stored Username is
                        // compared as stored. So " Anna " matches a stored "anna" but not a stored
                        // "Anna".
                        if (user.Username == username.Trim().ToLower())
                        {
                            jobList.Add(job);
                        }
                    }
                }
            }
            return jobList;
        }

        /// <summary>
        /// NonAction keeps this helper out of routing. PostMLJob uses it to find existing
        /// school-class jobs with the same title.
        /// </summary>
        [NonAction]
        public List<MLJob> GetMLJobsByTitle(string Title)
        {
            List<MLJob> jobList = new List<MLJob>();

            foreach (MLJob job in db.MLJobs.Include(j => j.Tasks.Select(t => t.Methods)))
            {
                // Titles are matched case-insensitively, which needs a non-null Title on both the
                // job and the argument.
                if (job.Title.ToLower() == Title.ToLower())
                {
                    jobList.Add(job);
                }

            }
            return jobList;
        }

        [NonAction]
        public List<MLJob> GetMLJobsBySchoolClass(SchoolClass schoolClass)
        {
            List<MLJob> jobList = new List<MLJob>();

            foreach (MLJob job in db.MLJobs.Include(j => j.Tasks.Select(t => t.Methods)))
            {
                // Only jobs whose item deserializes to a SchoolClass can match. They match when
                // Title and School both agree, ignoring case.
                dynamic jobItem = JsonConvert.DeserializeObject(job.Item, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
                if (jobItem.GetType() == typeof(SchoolClass))
                {
                    var cls = jobItem as SchoolClass;
                    if (cls.Title.ToLower() == schoolClass.Title.ToLower() && cls.School.ToLower() == schoolClass.School.ToLower())
                    {
                        jobList.Add(job);
                    }
                }
            }
            return jobList;
        }

        // GET: api/jobs/7a1669cd-f74b-43cf-bc66-82ba89753832/tasks
        [Route("Jobs/{JobId}/Tasks")]
        [HttpGet]
        public IQueryable<List<MLTask>> GetMLTasksByJobId(Guid JobId)
        {
            // Projects each job with this ID to its Tasks list. The result is one list per
            // matching job, or empty when none match.
            var result = db.MLJobs.Include(j => j.Tasks.Select(t => t.Methods)).Where(j => j.ID == JobId).Select(j => j.Tasks);
            return result;
        }

        // GET: api/jobs/GetById/4e38bc26-32b3-464e-aa18-341d1b3165ba
        [Route("Jobs/GetById/{id:guid}")]
		[HttpGet]
		public IHttpActionResult GetMLJobById(Guid id)
        {
			// Same lookup as GetMLJob, but on an attribute route that only accepts a guid.
			MLJob job = db.MLJobs.Include(j => j.Tasks.Select(t => t.Methods)).Where(j => j.ID == id).FirstOrDefault();
			if (job != null)
			{
				return Ok(job);
			}
            return NotFound();
		}

		// GET: api/jobs/GetByPriority/4
		[Route("Jobs/GetByPriority/{priority}")]
        [HttpGet]
        public List<Tuple<Guid, Guid>> GetMLTasksByPriority(int priority)
        {
            List<Tuple<Guid, Guid>> result = new List<Tuple<Guid, Guid>>();
            // ToList loads all jobs first, so the nested loops run in memory. The result holds a
            // (job ID, task ID) pair for every task with this priority in any job, completed ones
            // included. Priority 1, for example, returns one pair for each fileshare task created
            // by AddCheckupJobs.
            List<MLJob> firstFilter = db.MLJobs.Include(m => m.Tasks.Select(tm => tm.Methods)).ToList();
            foreach (MLJob job in firstFilter)
            {
                foreach (MLTask item in job.Tasks)
                {
                    if (item.Priority == priority)
                    {
                        result.Add(new Tuple<Guid, Guid>(job.ID, item.ID));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// checks if user is already in pädML and sharepoint directory and starts new job
        /// </summary>
        [NonAction]
        internal User AddCheckupJobs(User user, PreflightCheck result, JobTypes jobType)
        {
            // The German verb is appended to the job title. Add is the default; Update and Delete
            // get their own verb.
            string verb = "hinzufügen";
            if (jobType == JobTypes.Update) { verb = "aktualisieren"; }
            if (jobType == JobTypes.Delete) { verb = "löschen"; }

            // When the preflight reports the user missing from the principal directory, the user
            // is added through DirectoryUserController. The returned object, cast back to its
            // concrete type, replaces the caller's user. A user of any other type is not added.
            if (result.IsInPrincipalDirectory == false)
            {
                //User add to directory
                DirectoryUserController directoryUserController = new DirectoryUserController();
                if (user.GetType() == typeof(Student))
                {
                    user = (Student)directoryUserController.AddUser(user);
                }
                else if (user.GetType() == typeof(Teacher))
                {
                    user = (Teacher)directoryUserController.AddUser(user);
                }

            }
            // Each job gets a fresh Guid. ModelType is set only for Student and Teacher.
            MLJob job = new MLJob();
            job.ID = Guid.NewGuid();
            job.JobType = jobType;

            if (user.GetType() == typeof(Student))
            {
                job.ModelType = UserType.Student;
            }
            else if (user.GetType() == typeof(Teacher))
            {
                job.ModelType = UserType.Teacher;
            }
            job.TimeStamp = DateTime.Now.ToUniversalTime();
            if (string.IsNullOrEmpty(user.Username))
            {
                job.Title = user.Firstname + " " + user.Lastname + " " + verb;
            }
            else
            {
                // With Firstname "F", Lastname "L", Username "u" and JobTypes.Update, the title
                // becomes "F L (u) aktualisieren"; without a username it is "F L aktualisieren".
                job.Title = user.Firstname + " " + user.Lastname + " (" + user.Username + ") " + verb;
            }

            // The item is written with type names so that GetMLJobsByUser and RunAction (through
            // method.Params) get the concrete Student or Teacher back.
            job.Item = JsonConvert.SerializeObject(user, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
            job.Tasks = new List<MLTask>();

            // A task is added only for each piece the preflight found missing. Priorities are 0
            // for the obvoTix user, 1 for the fileshare and 2 for MySite. RunMLJob runs tasks in
            // ascending priority, and RunMLTasksByPriority lets a caller run one tier at a time.
            if (result.IsInObvoTix == false)
            {

                if (user.GetType() == typeof(Student))
                {
                    // The methods come from TaskActionRepository for the action that matches the
                    // user type.
                    job.Tasks.Add(new MLTask
                    {
                        ID = Guid.NewGuid(),
                        Title = "Erstellung obvoTix Benutzer",
                        Priority = 0,
                        RunCount = 0,
                        LastRunTime = DateTime.Now.ToUniversalTime(),
                        Status = MLTaskStatus.Pending,
                        Methods = new TaskActionRepository().GetByAction(TaskActions.AddObvoTixStudent)
                    });
                }
                else if (user.GetType() == typeof(Teacher))
                {

                    job.Tasks.Add(new MLTask
                    {
                        ID = Guid.NewGuid(),
                        Title = "Erstellung obvoTix Benutzer",
                        Priority = 0,
                        RunCount = 0,
                        LastRunTime = DateTime.Now.ToUniversalTime(),
                        Status = MLTaskStatus.Pending,
                        Methods = new TaskActionRepository().GetByAction(TaskActions.AddObvoTixTeacher)
                    });
                }

            }

            if (result.IsFileshareReady == false)
            {
                job.Tasks.Add(new MLTask
                {
                    ID = Guid.NewGuid(),
                    Title = "Erstellung Fileshare",
                    RunCount = 0,
                    Priority = 1,
                    LastRunTime = DateTime.Now.ToUniversalTime(),
                    Status = MLTaskStatus.Pending,
                    Methods = new TaskActionRepository().GetByAction(TaskActions.AddFileshare)
                });
            }

            if (result.IsMySiteReady == false)
            {
                job.Tasks.Add(new MLTask
                {
                    ID = Guid.NewGuid(),
                    Title = "Erstellung MySite",
                    RunCount = 0,
                    Priority = 2,
                    LastRunTime = DateTime.Now.ToUniversalTime(),
                    Status = MLTaskStatus.Pending,
                    Methods = new TaskActionRepository().GetByAction(TaskActions.AddMySite)
                });
            }
            // Nothing is stored when the preflight found nothing missing. PostMLJob's result is
            // discarded, so a validation failure or conflict is not reported to this method's
            // caller.
            if (job.Tasks.Count > 0)
            {
                PostMLJob(job);
            }

            // Returns the user as replaced by the directory step, or the original one.
            return user;
        }

        // GET: api/jobs/run/ByPriority/4
        [Route("Jobs/Run/ByPriority/{priority}")]
        [HttpGet]
        public IHttpActionResult RunMLTasksByPriority(int priority)
        {
			try
			{
                LogService.WriteInformation("Jobs werden nach Priorität " + priority + " ausgeführt...");
                List<Tuple<Guid, Guid>> tasks = GetMLTasksByPriority(priority);
                LogService.WriteInformation(" - Es wurden "+tasks.Count + " Aufgaben gefunden!");
                // Tasks run one after another in the order found. RunMLTask catches its own errors
                // and its result is ignored here, so a failing task neither stops the rest nor
                // changes the 200 response.
                foreach (var task in tasks)
                {
                    RunMLTask(task.Item1, task.Item2);
                }
                return Ok();
            }
			catch (Exception ex)
			{
                LogService.WriteError(new Exception("Fehler beim Ausführen der Aufgaben nach Priorität: " + ex.Message + ex.StackTrace));
                return InternalServerError(ex);
			}
        }

        // GET: api/jobs/Run/4e38bc26-32b3-464e-aa18-341d1b3165ba
        [Route("Jobs/Run/{id:guid}")]
        [HttpGet]
        public IHttpActionResult RunMLJob(Guid id)
        {
            try
            {
                // For an unknown id this yields null, the dereference below throws, and the catch
                // answers 500 instead of 404.
                MLJob result = db.MLJobs.Include(j => j.Tasks.Select(t => t.Methods)).Where(j => j.ID == id).FirstOrDefault();
                dynamic item = JsonConvert.DeserializeObject(result.Item, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
                // The private overload's bool result is not checked, so Ok is returned even when
                // it logged an error. The returned job shows the updated task statuses.
                RunMLJob(result);
                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // GET: api/jobs/Run/8ca53050-7e53-4830-9ed9-8999cb0a3647/tasks/eac24b7b-da60-4c20-aa0b-ff9c2528cfe3
        [Route("Jobs/Run/{mLJobId:guid}/Tasks/{TaskId:guid}")]
        [HttpGet]
        public IHttpActionResult RunMLTask(Guid mLJobId, Guid TaskId)
        {
            try
            {
                // Status of both backends is read once per call, before the task is touched.
                SystemStatus databaseStatus = new SystemStatus(BackendSystems.Database);
                SystemStatus sharepointStatus = new SystemStatus(BackendSystems.SharePoint);
                MLJob mLJob = db.MLJobs.Include(j => j.Tasks.Select(t => t.Methods)).Where(j => j.ID == mLJobId).FirstOrDefault();

                if (mLJob == null)
                {
                    // A missing job or task throws here. The catch below logs it and returns 500.
                    throw new Exception("Job mit der ID " + mLJobId.ToString() + " wurde nicht gefunden!");
                }
                MLTask mLTask = mLJob.Tasks.Where(t => t.ID == TaskId).FirstOrDefault();
                if (mLTask == null)
                {
                    throw new Exception("Task mit der ID " + TaskId.ToString() + " wurde nicht gefunden!");
                }

				// A completed task is never rerun; the job is returned unchanged.
				if (mLTask.Status == MLTaskStatus.Completed)
				{
                    return Ok(mLJob);
				}
                // Run bookkeeping is set before the resource check, so a delayed attempt still
                // raises RunCount and LastRunTime.
                mLTask.LastRunTime = DateTime.Now.ToUniversalTime();
                mLTask.RunCount++;
                mLTask.Status = MLTaskStatus.InProgress;

                // The task is marked Delayed only when all five conditions hold; it is then saved
                // without running any method. If any single condition fails, the methods run.
                if (databaseStatus.IsOnline == OnlineStatus.Online
                    && sharepointStatus.IsOnline == OnlineStatus.Online
                    && databaseStatus.MemoryUsage > SystemStatus.GetMemoryLimit()
                    && sharepointStatus.MemoryUsage > SystemStatus.GetMemoryLimit()
                    && sharepointStatus.ProcessorUsage > SystemStatus.GetProcessorLimit())
                {
					mLTask.Status = MLTaskStatus.Delayed;
                    db.SaveChanges();
                    return Ok(mLJob);
                }
                db.SaveChanges();
                // Methods run in stored order. An empty Params takes the job's Item JSON, and that
                // value is saved on the method. Each method's status overwrites the task status,
                // so the task ends with the last method's result, and the first Error stops the
                // loop.
                foreach (DtoMethods method in mLTask.Methods)
                {
                    if (string.IsNullOrEmpty(method.Params))
                    {
                        method.Params = mLJob.Item;
                    }
                    mLTask.Status = RunAction(method);
                    db.SaveChanges();
                    if (mLTask.Status == MLTaskStatus.Error)
                    {
                        break;
                    }
                }

                // Once every task of the job is Completed, DeleteMLJob removes the job. The
                // response still carries the job object that was just deleted.
                bool allMLTasksCompleted = !mLJob.Tasks.Exists(t => t.Status != MLTaskStatus.Completed);
                if (allMLTasksCompleted == true)
                {
                    DeleteMLJob(mLJob.ID);
                    return Ok(mLJob);
                }
                else
                {
                    return Ok(mLJob);
                }
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Runs every unfinished task of an already loaded job in ascending Priority. Returns false
        /// only when an exception escapes; it returns true even when tasks end Delayed or in Error.
        /// </summary>
        private bool RunMLJob(MLJob mLJob)
        {
            try
            {
                // Both snapshots are read once for the whole run, so every method check below sees
                // the same values.
                SystemStatus databaseStatus = new SystemStatus(BackendSystems.Database);
                SystemStatus sharepointStatus = new SystemStatus(BackendSystems.SharePoint);
                foreach (MLTask mLTask in mLJob.Tasks.OrderBy(t => t.Priority))
                {
                    if (mLTask.Status != MLTaskStatus.Completed)
                    {
                        mLTask.LastRunTime = DateTime.Now.ToUniversalTime();
                        mLTask.RunCount++;
                        mLTask.Status = MLTaskStatus.InProgress;
                        db.SaveChanges();
                        foreach (DtoMethods method in mLTask.Methods)
                        {
                            // Here each method is checked and runs only while all usages are below
                            // their limits. Because the snapshot never changes, either every
                            // method of every task runs or every task ends Delayed. There is no
                            // break on Error, so later methods still run and the last status wins.
                            if (databaseStatus.IsOnline == OnlineStatus.Online
                                && sharepointStatus.IsOnline == OnlineStatus.Online
                                && databaseStatus.MemoryUsage < SystemStatus.GetMemoryLimit()
                                && sharepointStatus.MemoryUsage < SystemStatus.GetMemoryLimit()
                                && sharepointStatus.ProcessorUsage < SystemStatus.GetProcessorLimit())
                            {
                                if (string.IsNullOrEmpty(method.Params))
                                {
                                    method.Params = mLJob.Item;
                                }
                                mLTask.Status = RunAction(method);
                            }
                            else
                            {
                                mLTask.Status = MLTaskStatus.Delayed;
                            }
                            db.SaveChanges();
                        }

                    }
                }

                // A job whose tasks are all Completed is deleted, and true is returned either way.
                bool allMLTasksCompleted = !mLJob.Tasks.Exists(t => t.Status != MLTaskStatus.Completed);
                if (allMLTasksCompleted == true)
                {
                    DeleteMLJob(mLJob.ID);
                    return true;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return false;
            }
        }





        /// <summary>
        /// Resolves the class by name with Type.GetType, which needs an assembly-qualified name for
        /// types outside the executing assembly and mscorlib. It then creates an instance through
        /// the public parameterless constructor and finds the method by name. Params is
        /// deserialized with type names and passed as the single argument, and the return value is
        /// cast to MLTaskStatus. An unknown type, a missing constructor, an overloaded or
        /// mismatched method, or an exception inside the called method all land in the catch and
        /// become Error.
        /// </summary>
        private MLTaskStatus RunAction(DtoMethods dtoMethod)
        {
            try
            {
                Type type = Type.GetType(dtoMethod.ClassName);

                ConstructorInfo ci = type.GetConstructor(Type.EmptyTypes);
                MethodInfo mi = type.GetMethod(dtoMethod.Method);
                object myObject = ci.Invoke(null);
				dynamic parm = JsonConvert.DeserializeObject(dtoMethod.Params, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
                return (MLTaskStatus)mi.Invoke(myObject, new object[] { parm });
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }

        // PUT: api/Jobs/a4109468-7e4d-441e-9c11-ac65ae771d47
        [ResponseType(typeof(void))]
        public IHttpActionResult PutMLJob(Guid name, MLJob mLJob)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must equal the body's ID; otherwise the request is rejected before
            // anything is attached.
            if (name != mLJob.ID)
            {
                return BadRequest();
            }

            // The whole job is attached as Modified, so SaveChanges writes all of its scalar
            // columns from the request body.
            db.Entry(mLJob).State = EntityState.Modified;

            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure on a row that no longer exists becomes a 404. Any other
                // concurrency failure is rethrown.
                if (!MLJobExists(name))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        // POST: api/Jobs
        [ResponseType(typeof(MLJob))]
        public IHttpActionResult PostMLJob(MLJob mLJob)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

			// Only the $type of the item is inspected here, without full deserialization. Student,
			// Teacher and unrecognised items are always inserted. For a SchoolClass item, jobs
			// with the same title are looked up. A Delete job first removes all of them and is
			// then inserted itself; any other job type returns 200 without inserting when such
			// jobs already exist.
			if (!string.IsNullOrEmpty(mLJob.Item))
			{
				Type jobItemType = GetJobItemType(mLJob.Item);

				if (jobItemType != typeof(Student) && jobItemType != typeof(Teacher))
				{
					if (jobItemType == typeof(SchoolClass))
					{
						List<MLJob> schoolClassJobs = GetMLJobsByTitle(mLJob.Title);

						if (mLJob.JobType == JobTypes.Delete)
						{
							foreach (MLJob job in schoolClassJobs)
							{
								DeleteMLJob(job.ID);
							}
						}
						//Wenn es die Tasks schon gibt brauchen die nciht noch einmal angelegt werden.
						else if (schoolClassJobs.Count > 0)
						{
							return Ok();
						}
					}
				}
            }
            db.MLJobs.Add(mLJob);

            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateException)
            {
                // A failed insert whose ID already exists answers 409; any other failure is
                // rethrown.
                if (MLJobExists(mLJob.ID))
                {
                    return Conflict();
                }
                else
                {
                    throw;
                }
            }

            // The Location header is built from the route named "DefaultApi" with the new job's
            // ID.
            return CreatedAtRoute("DefaultApi", new { id = mLJob.ID }, mLJob);
        }

        // DELETE: api/Jobs/a4109468-7e4d-441e-9c11-ac65ae771d47
        [Route("Jobs/{id:guid}")]
        [HttpDelete]
        [ResponseType(typeof(MLJob))]
        public IHttpActionResult DeleteMLJob(Guid id)
        {
            // The job is loaded with its tasks and methods before removal. RunMLTask, RunMLJob and
            // PostMLJob also call this and ignore its result.
            MLJob mLJob = db.MLJobs.Include(j => j.Tasks.Select(t => t.Methods)).Where(j => j.ID == id).FirstOrDefault();
            if (mLJob == null)
            {
                return NotFound();
            }

            try
            {
                // Any failure in removing or saving is logged and answered with 500.
                db.MLJobs.Remove(mLJob);
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return InternalServerError(ex);
            }
            return Ok();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The shared context is released together with the controller, which Web API
                // disposes after each request.
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads only the $type property written by TypeNameHandling.All. For "$type":
        /// "Some.Namespace.Student, SomeAssembly", the text before the first comma is compared with
        /// each FullName. JSON that is not an object, or has no $type, maps to object. Text that is
        /// not valid JSON makes JToken.Parse throw, and PostMLJob does not catch that.
        /// </summary>
        private static Type GetJobItemType(string item)
        {
            JToken token = JToken.Parse(item);
            string typeName = token.Type == JTokenType.Object ? (string)token["$type"] : null;
            if (typeName == null) { return typeof(object); }
            string name = typeName.Split(',')[0].Trim();
            if (name == typeof(Student).FullName) { return typeof(Student); }
            if (name == typeof(Teacher).FullName) { return typeof(Teacher); }
            if (name == typeof(SchoolClass).FullName) { return typeof(SchoolClass); }
            return typeof(object);
        }

        private bool MLJobExists(Guid id)
        {
            // The count runs as a database query. After a failed save it tells a missing row (404
            // in PutMLJob) apart from a duplicate ID (409 in PostMLJob).
            return db.MLJobs.Count(e => e.ID == id) > 0;
        }
    }
}
