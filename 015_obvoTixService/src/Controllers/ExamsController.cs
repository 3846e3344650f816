/*
 * Web API controller for exams and their log entries, stored through an Entity Framework context
 * owned by each controller instance. Reads filter exams by teacher or substitute and order them
 * newest first. Creating an exam turns participant claims into plain account names and adds exam
 * accounts through ExamHelper. It also creates a firewall whitelist and queues a background job
 * that creates the exam file share, and only then saves the row. Deleting queues jobs that remove
 * the file share and the exam users before the row is removed. Activating or deactivating toggles
 * Enabled, logs users off through the helper and saves through PutExam.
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
using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Helper;
using obvoTix.Service.Models;
using obvoTix.Service.Repositories;
using Newtonsoft.Json;

namespace obvoTix.Service.Controllers
{
    public class ExamsController : ApiController
    {
        /// <summary>
        /// All actions of one controller instance share this context, so an entity loaded by
        /// GetExam is already tracked when PutExam later saves it in the same request; Dispose
        /// releases it.
        /// </summary>
        private ExamContext db = new ExamContext();

        // GET: api/ExamLogs
        [HttpGet, Route("ExamLogs")]
        public IQueryable<ExamLog> GetExamLogs()
        {
            // The query is returned unexecuted and runs when the response is serialized, while the
            // context is still alive.
            return db.ExamLogs;
        }

        // GET: api/ExamLogs/5
        [HttpGet, Route("ExamLogs/{id}")]
        public IHttpActionResult GetExamLog(System.Guid id)
        {
            // Find looks up the primary key and returns an entity already tracked by this context
            // without a second query.
            ExamLog examLog = db.ExamLogs.Find(id);
            if (examLog == null)
            {
                return NotFound();
            }

            return Ok(examLog);
        }

        // GET: Exams/{ExamId}/Logs
        [Route("Exams/{ExamId}/Logs")]
        public IQueryable<ExamLog> GetLogsFromExam(System.Guid ExamId)
        {
            // Only logs of the given exam are returned, newest first.
            return db.ExamLogs.Where(e => e.ExamID == ExamId).OrderByDescending(e => e.Timestamp);
        }

        // POST: api/ExamLogs
        [HttpPost, Route("ExamLogs")]
        public IHttpActionResult PostExamLog([FromBody]ExamLog log)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // An empty Guid means the client sent no exam id, so the request is rejected before
            // any lookup.
            if (log.ExamID == default(Guid))
            {
                return BadRequest("Es wurde keine Klassenarbeit angegeben");
            }

            // The server sets the id and the local timestamp, overwriting any values sent by the
            // client.
            log.ID = Guid.NewGuid();
            log.Timestamp = DateTime.Now;
            try
            {
                // GetExam throws when the exam does not exist, so an unknown ExamID ends in the
                // catch block below, where it is logged and returned as a server error.
                if (GetExam(log.ExamID) != null)
                {
                    db.ExamLogs.Add(log);
                    db.SaveChanges();

                    return Ok(log);
                }
                else
                {
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return InternalServerError(ex);
            }
        }

        // GET: api/Exams
        public IQueryable<Exam> GetExams()
        {
            StudentsController StudentsController = new StudentsController();
            string currentUser = StudentsController.GetCurrentUser();

            // The current user matches either as the teacher or as the substitute; the substitute
            // value has a fixed claim prefix for one domain removed before the comparison.
            return db.Exams.Where(e => (e.Teacher == currentUser || (e.Substitude != null && e.Substitude.Replace("i:0#.w|musterschule\\", "") == currentUser))).OrderByDescending(e => e.Created);
        }

        // GET: AllExams
        [Route("AllExams")]
        public IQueryable<Exam> GetAllExams()
        {
            // Returns every exam regardless of teacher, newest first.
            return db.Exams.OrderByDescending(e => e.Created);
        }

        // GET: api/Exams/5
        [ResponseType(typeof(Exam))]
        public Exam GetExam(Guid id)
        {
            Exam exam = db.Exams.Find(id);
            if (exam == null)
            {
                // Throws instead of returning null, so callers depend on their own catch blocks to
                // turn a missing exam into an error response.
                throw new NullReferenceException("Klassenarbeit wurde nicht gefunden");
            }

            return exam;
        }

        // POST: Exams/{id}/Active
        [HttpPost, Route("Exams/{id}/Active")]
        public IHttpActionResult SetExamActive(Guid id)
        {
            try
            {
                Exam exam = GetExam(id);
                // Enabled is set before the helper runs, so the helper sees the new state when it
                // looks up computers per user and logs them off.
                exam.Enabled = true;
                ExamHelper h = new ExamHelper();
                h.GetComputerPerUserAndLogoff(exam);

                exam.Update();
                // PutExam marks the entity modified and saves it; its result is not passed on, so
                // this action answers Ok unless an exception is thrown.
                PutExam(id, exam);

                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // POST: Exams/{id}/Inactive
        [HttpPost, Route("Exams/{id}/Inactive")]
        public IHttpActionResult SetExamInactive(Guid id)
        {
            try
            {
                Exam exam = GetExam(id);
                exam.Enabled = false;
                ExamHelper h = new ExamHelper();
                h.GetComputerPerUserAndLogoff(exam);

                exam.Update();
                PutExam(id, exam);


                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // PUT: api/Exams/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutExam(Guid id, Exam exam)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must equal the body id; otherwise the request is rejected.
            if (id != exam.ID)
            {
                return BadRequest();
            }

            // Marking the whole entity as modified writes every column, not only the changed ones.
            db.Entry(exam).State = EntityState.Modified;

            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure becomes 404 when the row no longer exists; any other
                // concurrency failure is rethrown.
                if (!ExamExists(id))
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

        // POST: api/Exams
        [ResponseType(typeof(Exam))]
        public IHttpActionResult PostExam(Exam exam)
        {
            try
            {
                exam.ID = Guid.NewGuid();
                // Created is set in UTC by the server, while logs and the job timestamps use other
                // clocks.
                exam.Created = DateTime.UtcNow; // Server create timestamp
                if (string.IsNullOrEmpty(exam.Teacher))
                {
                    StudentsController StudentsController = new StudentsController();
                    exam.Teacher = StudentsController.GetCurrentUser();
                }
                // Validation runs after Teacher has been filled in, so it checks the defaulted
                // value.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }

                // Several participants arrive as claims separated by ';'; each is decoded and
                // stripped to its account name, so "i:0#.w|CORP\anna;i:0#.w|CORP\ben" becomes
                // "anna;ben".
                if (!string.IsNullOrEmpty(exam.Participants) && exam.Participants.Contains(';'))
                {
                    // Generate list of accounts instead of claims
                    string[] claims = exam.Participants.Split(';');
                    List<string> users = new List<string>();
                    Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager mgr = Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local;
                    foreach (string claim in claims)
                    {
                        string domain = (mgr.DecodeClaim(claim)).Value;
                        domain = System.Text.RegularExpressions.Regex.Replace(domain, @".*\\(.*)", "$1");
                        users.Add(domain);
                    }
                    exam.Participants = string.Join(";", users);
                }

                // Handles a single participant without a separator; a list converted above still
                // contains ';' and skips this block.
                if (!string.IsNullOrEmpty(exam.Participants) && !exam.Participants.Contains(';'))
                {
                    string domain = (Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local.DecodeClaim(exam.Participants)).Value;
                    domain = System.Text.RegularExpressions.Regex.Replace(domain, @".*\\(.*)", "$1");
                    exam.Participants = domain;
                }

                ExamHelper h = new ExamHelper();
                // The helper returns the exam, which replaces the local reference so the later
                // steps use what it returns.
                exam = h.AddExamAccounts(exam);

                FirewallController fwController = new FirewallController();

                // The whitelist name is "KA_" plus the exam id in "N" format, which is 32 hex
                // digits with no hyphens.
                fwController.CreateWhitelist("KA_" + exam.ID.ToString("N"), exam.WhitelistUrls);

                JobsController jobsController = new JobsController();
                MLJob job = new MLJob();
                job.ID = Guid.NewGuid();
                job.JobType = JobTypes.Add;
                job.TimeStamp = DateTime.Now.ToUniversalTime();
                job.ModelType = UserType.Exam;
                job.Title = "Klassenarbeit " + exam.Title + " erstellen";
                // Serializing with TypeNameHandling.All embeds type names, so the job processor
                // can restore the exam with its concrete type.
                job.Item = JsonConvert.SerializeObject(exam, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
                job.Tasks = new List<MLTask>();
                job.Tasks.Add(new MLTask { ID = Guid.NewGuid(), Title = "Erstellung Klassenarbeitsordner", Priority = 0, RunCount = 0, LastRunTime = DateTime.Now.ToUniversalTime(), Status = MLTaskStatus.Pending, Methods = new TaskActionRepository().GetByAction(TaskActions.AddExamFileshare) });
                if (job.Tasks.Count > 0) { jobsController.PostMLJob(job); }

                // The row is saved only after the whitelist and the job have been created; if
                // saving throws, those steps are not undone, and the error is logged and returned
                // as 500.
                db.Exams.Add(exam);
                db.SaveChanges();

                return Ok(exam);
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return InternalServerError(ex);
            }
        }

        // DELETE: api/Exams/5
        [ResponseType(typeof(Exam))]
        public IHttpActionResult DeleteExam(Guid id)
        {
            Exam exam = db.Exams.Find(id);
            if (exam == null)
            {
                return NotFound();
            }

            JobsController jobsController = new JobsController();
            MLJob job = new MLJob();
            job.ID = Guid.NewGuid();
            job.JobType = JobTypes.Delete;
            job.TimeStamp = DateTime.Now.ToUniversalTime();
            job.ModelType = UserType.Exam;
            job.Title = "Klassenarbeit " + exam.Title + " löschen";
            // The exam is serialized into the job before it is removed, so the queued tasks still
            // get its full data.
            job.Item = JsonConvert.SerializeObject(exam, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
            job.Tasks = new List<MLTask>();
            job.Tasks.Add(new MLTask { ID = Guid.NewGuid(), Title = "Löschen Klassenarbeitsordner", Priority = 0, RunCount = 0, LastRunTime = DateTime.Now.ToUniversalTime(), Status = MLTaskStatus.Pending, Methods = new TaskActionRepository().GetByAction(TaskActions.DeleteExamFileshare) });
            // A second task is queued that removes the exam user accounts, after the one that
            // removes the file share.
            job.Tasks.Add(new MLTask { ID = Guid.NewGuid(), Title = "Löschen Klassenarbeitsbenutzer", Priority = 0, RunCount = 0, LastRunTime = DateTime.Now.ToUniversalTime(), Status = MLTaskStatus.Pending, Methods = new TaskActionRepository().GetByAction(TaskActions.DeleteExamUser) });
            if (job.Tasks.Count > 0) { jobsController.PostMLJob(job); }

            // The database row is removed now, while the queued cleanup tasks run later through
            // the job system.
            db.Exams.Remove(exam);
            db.SaveChanges();

            return Ok(exam);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool ExamExists(Guid id)
        {
            // Counts matching rows in the database, so it detects a row deleted by another
            // request.
            return db.Exams.Count(e => e.ID == id) > 0;
        }
    }
}
