#region

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using obvoTix.Service.Helper;
using obvoTix.Service.Models;
using obvoTix.Service.Repositories;

#endregion

namespace obvoTix.Service.Controllers
{
    public class SettingsController : ApiController
    {
        /// <summary>
        /// Gets all settings of the settings table.
        /// </summary>
        /// <returns>Returns a list of all Settings</returns>
        public IHttpActionResult Get()
        {
            var settingsRepository = new SettingsRepository();
            return Ok(settingsRepository.GetAll());
        }

        /// <summary>
        /// Gets the value of a specific parameter.
        /// </summary>
        /// <param name="Name">The name of the parameter/property.</param>
        /// <returns>Returns the value of the specific parameter.</returns>
        [HttpGet()]
        // GET /Settings/{Name}
        public IHttpActionResult Get(string Name)
        {
            var settingsRepository = new SettingsRepository();
            // Only the setting's Value is returned, not the whole setting. An unknown name gives
            // 404.
            var currentSetting = settingsRepository.Find(Name);

            if (currentSetting == null)
                return NotFound();

            return Ok(currentSetting.Value);
        }

        
        /// <summary>
        /// Gets the names of all parameters which are responsible for the synchronization with SharePoint User Profile Service.
        /// </summary>
        /// <returns>Returns an IDictionary which indicates the corresponding SharePoint field names.</returns>
        [Route("Settings/SharePointFields", Name = "GetSharePointProperties")]
        // GET /Settings/SharePointFields
        public IHttpActionResult GetSharePointProperties()
        {
            var settingsRepository = new SettingsRepository();
            var currentSPProperty = settingsRepository.GetSharePointProperties();

            if (currentSPProperty == null)
                return NotFound();

            return Ok(currentSPProperty);
        }

        /// <summary>
        /// Gets the SharePoint field name of a parameter which is responsible for the synchronization with SharePoint User Profile Service.
        /// </summary>
        /// <param name="Parameter">The parameter for which its SharePoint field name should be returned.</param>
        /// <returns>Returns the corresponding SharePoint field name.</returns>
        [Route("Settings/SharePointFields/{Parameter}", Name = "GetSharePointPropertyByParameter")]
        // GET /Settings/SharePointFields/{Parameter}
        public IHttpActionResult GetSharePointPropertyByParameter(string Parameter)
        {
            var settingsRepository = new SettingsRepository();
            var currentSPPropertyName = settingsRepository.GetSharePointPropertyName(Parameter);

            // A mapping that exists but is empty is treated like a missing one and gives 404.
            if (string.IsNullOrEmpty(currentSPPropertyName))
                return NotFound();

            return Ok(currentSPPropertyName);
        }

        [Route("SystemStatus")]
        // GET /SystemStatus
        public IHttpActionResult GetFullStatusReport()
        {
            // The report is read through CacheManager under a fixed key, with an expiry five
            // minutes after this request. Repeated calls can therefore return the same snapshot
            // instead of a fresh probe.
            var cachedSystemStatus = CacheManager<IEnumerable<SystemStatus>>.Get("obvoTixSystemStatusCacheKey", SystemStatus.GetFullStatusReport, DateTime.UtcNow.AddMinutes(5));

            return Ok(cachedSystemStatus);
        }

        [Route("SystemStatus/CPU")]
        // GET /SystemStatus/CPU
        public IHttpActionResult GetCPULoad()
        {
            // Without a machine name in the route, the figures are taken for the host running this
            // service.
            var cpuUsage = SystemStatus.GetProcessorUsage(Environment.MachineName);
            return Ok(cpuUsage);
        }

        [Route("SystemStatus/RAM")]
        // GET /SystemStatus/RAM
        public IHttpActionResult GetMemoryUsage()
        {
            var ramUsage = SystemStatus.GetMemoryUsage(Environment.MachineName);
            return Ok(ramUsage);
        }

        /// <summary>
        /// These routes have one more segment than SystemStatus/CPU and SystemStatus/RAM. The
        /// literal routes therefore never catch a request naming a machine.
        /// </summary>
        [Route("SystemStatus/{MachineName}/CPU")]
        // GET /SystemStatus/{MachineName}/CPU
        public IHttpActionResult GetCPULoad(string MachineName)
        {
            var cpuUsage = SystemStatus.GetProcessorUsage(MachineName);
            return Ok(cpuUsage);
        }

        [Route("SystemStatus/{MachineName}/RAM")]
        // GET /SystemStatus/{MachineName}/RAM
        public IHttpActionResult GetMemoryUsage(string MachineName)
        {
            var ramUsage = SystemStatus.GetMemoryUsage(MachineName);
            return Ok(ramUsage);
        }
    }
}
