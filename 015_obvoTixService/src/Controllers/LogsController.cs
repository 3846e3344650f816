/*
 * Serves log files over HTTP: it lists them, returns one log's text by name and writes a posted
 * entry to the file system, all through LogService; reading and writing first check that the name
 * is a bare file name.
 */
using System.IO;
using System.Net.Http;
using System.Web.Http;
using obvoTix.Service.Models;

namespace obvoTix.Service.Controllers
{
    public class LogsController : ApiController
    {
        // GET /api/Logs
        public IHttpActionResult GetAll()
        {
            return Ok(LogService.GetLogfiles());
        }

        // GET /api/Logs/Samstag20190728

        public IHttpActionResult Get(string name)
        {
            if (!IsPlainFileName(name))
                return BadRequest("Please specify a valid log name.");

            return Ok(LogService.GetTextLog(name));
        }

        // POST /api/Logs
        [HttpPost()]
        public IHttpActionResult Post([FromBody()] Log Item)
        {
            if (Item == null || !IsPlainFileName(Item.Datei))
                return BadRequest("Please specify a valid log item.");

            LogService.WriteLog(Item.Datei, Item.Vorgang, Item.Nachricht, Item.Level,Helper.LogTypes.Filesystem);
            return Ok();
        }

        private static bool IsPlainFileName(string name)
        {
            // A null name counts as plain, so it passes through unchanged to LogService.
            if (name == null)
                return true;

            // Rejects any invalid file-name character, including path separators, and the names
            // "." and "..".
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name != "."
                && name != "..";
        }
    }
}
