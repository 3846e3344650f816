/*
 * Exposes create, read, update and delete over HTTP for ShareFile records stored through an Entity
 * Framework context. Every action on one controller instance shares the same context, and Dispose
 * releases it at the end of the request. Update and insert failures are turned into 404 or 409
 * answers when a follow-up existence check explains them; any other failure is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using obvoTix.Service.Models;

namespace obvoTix.Service.Controllers
{
    public class ShareFilesController : ApiController
    {
        /// <summary>
        /// One context per controller instance; every action and ShareFileExists go through it, and
        /// Dispose releases it.
        /// </summary>
        private ShareFileContext db = new ShareFileContext();

        // GET: api/ShareFiles
        public IQueryable<ShareFile> GetShareFiles()
        {
            // The IQueryable is not run here; the query executes when the response is serialized,
            // so the context must still be open then.
            return db.ShareFiles;
        }

        // GET: api/ShareFiles/5
        [ResponseType(typeof(ShareFile))]
        public ShareFile GetShareFile(Guid id)
        {
            // Find looks up by primary key and checks entities the context already tracks before
            // querying the database.
            ShareFile shareFile = db.ShareFiles.Find(id);
            if (shareFile == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return shareFile;
        }

        // PUT: api/ShareFiles/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutShareFile(Guid id, ShareFile shareFile)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id and the body ID must match, otherwise 400 is returned with no model
            // errors.
            if (id != shareFile.ID)
            {
                return BadRequest();
            }

            // Attaching as Modified writes every column on SaveChanges without loading the stored
            // row first.
            db.Entry(shareFile).State = EntityState.Modified;

            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure means no row was affected; if the row is gone the answer
                // is 404, otherwise the exception propagates.
                if (!ShareFileExists(id))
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

        // POST: api/ShareFiles
        [ResponseType(typeof(ShareFile))]
        public IHttpActionResult PostShareFile(ShareFile shareFile)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            db.ShareFiles.Add(shareFile);

            try
            {
                db.SaveChanges();
            }
            catch (DbUpdateException)
            {
                // An insert failure whose ID already exists (a duplicate Guid) becomes 409
                // Conflict; any other cause is rethrown.
                if (ShareFileExists(shareFile.ID))
                {
                    return Conflict();
                }
                else
                {
                    throw;
                }
            }

            // The Location header is built from the "DefaultApi" route with the new ID.
            return CreatedAtRoute("DefaultApi", new { id = shareFile.ID }, shareFile);
        }

        // DELETE: api/ShareFiles/5
        [ResponseType(typeof(ShareFile))]
        public IHttpActionResult DeleteShareFile(Guid id)
        {
            ShareFile shareFile = db.ShareFiles.Find(id);
            if (shareFile == null)
            {
                return NotFound();
            }

            db.ShareFiles.Remove(shareFile);
            db.SaveChanges();

            // The removed entity is returned in the 200 body.
            return Ok(shareFile);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool ShareFileExists(Guid id)
        {
            // Runs a COUNT query against the database rather than checking tracked entities.
            return db.ShareFiles.Count(e => e.ID == id) > 0;
        }
    }
}
