/*
 * Reports reachability and load for the backend systems in BackendSystems. A constructor fixes the
 * system, the host to measure and a table of SQL Server instances mapped to database names, but it
 * probes nothing. Probing happens on each read of IsOnline, ProcessorUsage and MemoryUsage. These
 * dispatch to private checks (SharePoint objects, an HTTP service call, a domain account lookup, a
 * file write, database logins) or to performance counters on MachineName. GetFullStatusReport
 * builds one instance per enum value, and the two static limit methods read alarm thresholds from
 * settings.
 */
using Microsoft.VisualBasic.Devices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using obvoTix.Service.Controllers.SharePoint;
using obvoTix.Service.Helper;
using obvoTix.Service.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Threading;

namespace obvoTix.Service.Models
{
    /// <summary>
    /// Backend-Systeme und aktuelle Auslastungswerte
    /// </summary>
    public class SystemStatus
    {
        private BackendSystems _System;
        private string _MachineName;
        /// <summary>
        /// Maps SQL Server instance names to the database checked on each; the Database status
        /// opens one connection per entry.
        /// </summary>
        private Dictionary<string, string> _DatabaseDictionary;

        /// <summary>
        /// Systemstatus des Systems erstellen
        /// </summary>
        /// <param name="BackendSystem">Backend-System</param>
        public SystemStatus(BackendSystems BackendSystem)
        {
            LoadSettings(BackendSystem);
        }

        /// <summary>
        /// Systemstatus des Systems erstellen
        /// </summary>
        /// <param name="DatabaseInstance">Datenbankinstanz</param>
        /// <param name="BackendSystem">Backend-System</param>
        public SystemStatus(string DatabaseInstance, BackendSystems BackendSystem = BackendSystems.Database)
        {
            LoadSettings(BackendSystem);
            // Keeps only the entry whose instance matches DatabaseInstance, ignoring case. With no
            // match all six entries stay, so an unknown name checks every database.
            var Selected = _DatabaseDictionary.Where(d => string.Equals(d.Key, DatabaseInstance, StringComparison.OrdinalIgnoreCase)).ToDictionary(d => d.Key, d => d.Value);
            if (Selected.Count > 0)
                _DatabaseDictionary = Selected;
        }

        /// <summary>
        /// Called by both constructors. It resets the database table to its fixed six entries and
        /// picks the host whose load is measured.
        /// </summary>
        private void LoadSettings(BackendSystems BackendSystem)
        {
            _System = BackendSystem;

            _DatabaseDictionary = new Dictionary<string, string>();
            _DatabaseDictionary.Add("SP01\\SQLEXPRESS", "SharePoint_Config");
            _DatabaseDictionary.Add("SCHULKONSOLE", "SP_Web_Schule");
            _DatabaseDictionary.Add("ARBEITSBEREICHE", "SP_Web_Arbeitsbereiche");
            _DatabaseDictionary.Add("KLASSENARBEITEN", "SP_Web_Klassenarbeiten");
            _DatabaseDictionary.Add("MEINESCHULE", "SP_Web_MeineSchule");
            _DatabaseDictionary.Add("MYSITES", "SP_Web_MySites");

            switch (BackendSystem)
            {
                case BackendSystems.ActiveDirectory:
                    _MachineName = "dc01";
                    break;

                case BackendSystems.Database:
                    // For databases, the host is read from the SqlServer setting on each
                    // construction, so the settings store must be reachable here.
                    _MachineName = new SettingsRepository().Find("SqlServer").Value.ToLower();
                    break;

                case BackendSystems.Firewall:
                    _MachineName = "octo.octo";
                    break;

                default:
                    // Every other system, SharePoint included, is measured on sp01, which the
                    // usage methods treat as the local machine.
                    _MachineName = "sp01";
                    break;
            }
        }

        /// <summary>
        /// Backend-System des Systemstatus
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public BackendSystems System { get { return _System; } }

        /// <summary>
        /// HTTP-Status des Systemstatus
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public OnlineStatus IsOnline
        {
            // Each read runs a fresh, possibly slow check against the system; no result is cached.
            get
            {
                if (_System == BackendSystems.SharePoint)
                    return GetSharePointStatus();

                if (_System == BackendSystems.DirectoryService)
                    return GetServiceStatus("obvoTix.DirectoryService");

                if (_System == BackendSystems.ActiveDirectory)
                    return GetActiveDirectoryStatus();

                if (_System == BackendSystems.Filesystem)
                    return GetFileshareStatus();

                // MLService and Firewall report Online without any check.
                if (_System == BackendSystems.MLService)
                    return OnlineStatus.Online;

                if (_System == BackendSystems.Firewall)
                    return OnlineStatus.Online;

                if (_System == BackendSystems.Database)
                {
                    // Combines the per-database results: none offline gives Online, some offline
                    // gives Partial, all offline gives Offline. With six entries and two failed
                    // logins, OfflineCount is 2, which lies between 0 and 6, so the result is
                    // Partial. With the table narrowed to one instance, only Online or Offline can
                    // come out.
                    List<OnlineStatus> DatabaseResults = new List<OnlineStatus>();
                    foreach (var Database in _DatabaseDictionary)
                        DatabaseResults.Add(GetDatabaseStatus(Database.Key, Database.Value));

                    int OfflineCount = DatabaseResults.Where(db => db == OnlineStatus.Offline).Count();
                    if (OfflineCount > 0 && OfflineCount < _DatabaseDictionary.Count())
                        return OnlineStatus.Partial;

                    if (OfflineCount == 0)
                        return OnlineStatus.Online;

                    return OnlineStatus.Offline;
                }
                // Any system value not handled above reports Offline.
                return OnlineStatus.Offline;
            }
        }

        /// <summary>
        /// Maschinenname in Namenauflösung
        /// </summary>
        public string MachineName { get { return _MachineName; } }

        /// <summary>
        /// Aktuelle Prozessorauslastung des letzen Messzeitraumes in Prozent
        /// </summary>
        public int ProcessorUsage
        {
            // Each read blocks for about a second while the counter takes its two samples.
            get { return GetProcessorUsage(_MachineName); }
        }

        /// <summary>
        /// Aktueller Arbeitsspeicher des letzen Messzeitraumes in Prozent
        /// </summary>
        public double MemoryUsage
        {
            get { return GetMemoryUsage(_MachineName); }
        }

        /// <summary>
        /// Alarmstufe für Arbeitsspeicherauslastung in Prozent
        /// </summary>
        /// <returns>Grenzwert in Prozent</returns>
        public static int GetMemoryLimit()
        {
            // The setting value goes through Convert.ToInt32, so it must hold a whole number; a
            // parse error is not caught here.
            return Convert.ToInt32(new SettingsRepository().Find("MemoryLoadLimit").Value);
        }

        /// <summary>
        /// Alarmstufe für Prozessorauslastung in Prozent
        /// </summary>
        /// <returns>Grenzwert in Prozent</returns>
        public static int GetProcessorLimit()
        {
            return Convert.ToInt32(new SettingsRepository().Find("ProcessorLoadLimit").Value);
        }

        /// <summary>
        /// Vollständigen Systemstatusbericht erstellen
        /// </summary>
        /// <returns>Liste mit Statusberichten</returns>
        public static List<SystemStatus> GetFullStatusReport()
        {
            List<SystemStatus> status = new List<SystemStatus>();
            // Creates one instance per enum value through the one-argument constructor, so the
            // Database entry covers all six databases. The entries are probed only when their
            // properties are read.
            foreach (BackendSystems System in Enum.GetValues(typeof(BackendSystems)))
                status.Add(new SystemStatus(System));
            return status;
        }

        /// <summary>
        /// Auslasutung des Prozessors
        /// </summary>
        /// <param name="MachineName">Maschinenname des Zielsystems</param>
        /// <returns>Auslastung in Prozent</returns>
        public static int GetProcessorUsage(string MachineName)
        {
            try
            {
                PerformanceCounter pcCores = new PerformanceCounter();
                pcCores.CategoryName = "Processor";
                pcCores.CounterName = "% Processor Time";
                pcCores.InstanceName = "_Total";

                // An empty name or sp01 leaves the counter on the local machine; any other name
                // targets that remote host.
                if (!string.IsNullOrEmpty(MachineName) && MachineName.ToLower() != "sp01")
                    pcCores.MachineName = MachineName;

                // The first NextValue of a rate counter has no earlier sample to compare with and
                // returns 0. The counter is therefore read once, the thread waits a second, and
                // the second read gives the average over that second.
                pcCores.NextValue();
                Thread.Sleep(1000);
                var usage = pcCores.NextValue();

                return (int)usage;
            }
            catch
            {
                // Any failure, such as an unreachable host or a missing counter, returns 0, which
                // looks the same as an idle processor.
                return 0;
            }
        }

        /// <summary>
        /// Prozentuale Auslastung des Arbeitsspeicher
        /// </summary>
        /// <param name="MachineName">Maschinenname des Zielsystems</param>
        /// <returns>Auslastung in Prozent</returns>
        public static double GetMemoryUsage(string MachineName)
        {
            try
            {
                bool local = false;
                if (string.IsNullOrEmpty(MachineName) || MachineName.ToLower() == "sp01")
                    local = true;

                // Available MBytes gives free memory in megabytes; the usage is derived from it
                // and from the total physical memory.
                PerformanceCounter pcCores = new PerformanceCounter("Memory", "Available MBytes");
                if (!local)
                    pcCores.MachineName = MachineName;

                double total = 0;
                if (!local)
                {
                    // With a null user name, WMI connects with the identity of the running
                    // process.
                    var cs = new ConnectionOptions();
                    cs.Username = null;
                    var scope = new ManagementScope(@"\\" + MachineName + "\\root\\CIMV2", cs);
                    var quary = new ObjectQuery("select TotalPhysicalMemory from Win32_ComputerSystem");
                    var searcher = new ManagementObjectSearcher(scope, quary);

                    // Sums TotalPhysicalMemory, in bytes, over the returned Win32_ComputerSystem
                    // objects, parsing it with the invariant culture.
                    foreach (ManagementObject WniPART in searcher.Get())
                        total += Convert.ToDouble(WniPART["TotalPhysicalMemory"], global::System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                    total = new ComputerInfo().TotalPhysicalMemory;

                // Free megabytes become bytes, then percent free, then percent used. For example,
                // 2048 MB free of 8589934592 bytes gives 2048·1048576·100/8589934592 = 25, so the
                // result is 75.00.
                double usage = pcCores.NextValue() * 1024 * 1024 * 100;
                usage /= total;
                return Math.Round(Math.Abs(100.0 - usage), 2);
            }
            catch
            {
                // Any failure returns 0, which cannot be told apart from no load.
                return 0;
            }
        }

        /// <summary>
        /// A missing site or web throws into the catch, which logs and returns Offline; a reachable
        /// site whose teacher query returns null gives Partial.
        /// </summary>
        private OnlineStatus GetSharePointStatus()
        {
            try
            {
                using (var obvoTix = new SharePointController())
                {
                    if (obvoTix.Site == null)
                        throw new Exception("Schulkonsole ist nicht verfügbar!");

                    if (obvoTix.Web == null)
                        throw new Exception("Schulkonsole ist nicht verfügbar!");

                    if (obvoTix.GetTeachers() != null)
                        return OnlineStatus.Online;

                    return OnlineStatus.Partial;
                }
            }
            catch (Exception x)
            {
                LogService.WriteError(x);
                return OnlineStatus.Offline;
            }
        }

        private OnlineStatus GetDatabaseStatus(string Instance, string Database)
        {
            // Uses Windows integrated security, so the login runs as the process account; only
            // opening the connection is tested.
            using (var con = new SqlConnection("Data Source=" + Instance.ToUpper() + ";" + "Initial Catalog=" + Database + ";" + "Integrated Security=SSPI;"))
            {
                try
                {
                    con.Open();
                    return OnlineStatus.Online;
                }
                catch
                {
                    LogService.WriteError(new Exception("Die Datenbank " + Database + " in der Instanz " + Instance + " ist nicht verfügar!"));
                    return OnlineStatus.Offline;
                }
            }
        }

        private OnlineStatus GetServiceStatus(string ServiceType)
        {
            try
            {
                string URL = string.Empty;
                // ServiceType is matched ignoring case. An unmatched value leaves URL empty, so
                // WebRequest.Create throws and the result is Offline.
                if (ServiceType.ToLower() == "obvotix.directoryservice")
                    URL = "https://sp01:43123/Services/Core.svc/Settings/SystemAccounts";
                if (ServiceType.ToLower() == "obvotix.service")
                    URL = "https://sp01:43000/Settings";
                if (ServiceType.ToLower() == "firewall")
                    URL = "http://octo.octo/";
                var dService = WebRequest.Create(URL);
                // The default Windows credentials of the process are sent, so the target must
                // accept that identity.
                dService.Credentials = CredentialCache.DefaultCredentials;
                dService.Method = "GET";
                // The response is closed right away; any error status or connection failure throws and
                // gives Offline.
                dService.GetResponse().Close();
                return OnlineStatus.Online;
            }
            catch
            {
                return OnlineStatus.Offline;
            }
        }

        private OnlineStatus GetActiveDirectoryStatus()
        {
            //  https://msdn.microsoft.com/en-us/library/bb268079(v=vs.110).aspx
            try
            {
                // Binds to the domain of the current machine; if no domain controller answers, the
                // constructor or the lookup throws and the catch returns Offline.
                using (var principalContext = new PrincipalContext(ContextType.Domain))
                {
                    // Finding a fixed service account counts as proof that the directory answers;
                    // a missing account gives Offline even when the domain is up.
                    var SirUp = UserPrincipal.FindByIdentity(principalContext, "spdirservice");
                    if (SirUp != null)
                        return OnlineStatus.Online;
                    else
                        return OnlineStatus.Offline;
                }
            }
            catch
            {
                return OnlineStatus.Offline;
            }
        }

        /// <summary>
        /// Checks write access by creating and deleting a probe file in the root folder; a missing
        /// folder, a denied write or a failed delete all give Offline.
        /// </summary>
        private OnlineStatus GetFileshareStatus()
        {
            try
            {
                var RootFolder = FolderManager.GetRootFolder();
                if (Directory.Exists(RootFolder))
                {
                    FileStream FI = File.Create(RootFolder + "\\StatusTest.txt");
                    if (FI != null)
                    {
                        FI.Close();
                        File.Delete(RootFolder + "\\StatusTest.txt");
                        return OnlineStatus.Online;
                    }
                }

                return OnlineStatus.Offline;
            }
            catch
            {
                return OnlineStatus.Offline;
            }
        }
    }
}
