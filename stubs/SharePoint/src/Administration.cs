// Stand-in for the SharePoint 2013 server object model (not part of the product): timer jobs and
// diagnostics logging. A job definition is kept in the farm on Update(); the farm's command line
// runs a registered job's Execute (spfarm runjob <name>), as the timer service would on its
// schedule. Trace lines go to the file named by SharePointLog / SHAREPOINT_LOG (default: uls.log
// in the farm folder).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Farm;

namespace Microsoft.SharePoint.Administration
{
    public enum SPJobLockType
    {
        None, ContentDatabase, Job
    }

    public class SPServer
    {
    }

    public abstract class SPSchedule
    {
    }

    public class SPMinuteSchedule : SPSchedule
    {
        public int BeginSecond { get; set; }
        public int EndSecond { get; set; }
        public int Interval { get; set; }

        public override string ToString() => "every " + Interval + " minutes";
    }

    public class SPDailySchedule : SPSchedule
    {
        public int BeginHour { get; set; }
        public int BeginMinute { get; set; }
        public int BeginSecond { get; set; }
        public int EndHour { get; set; }
        public int EndMinute { get; set; }
        public int EndSecond { get; set; }

        public override string ToString() => "daily between " + BeginHour + ":" + BeginMinute.ToString("00") + " and " + EndHour + ":" + EndMinute.ToString("00");
    }

    public class SPJobDefinition
    {
        public SPJobDefinition() { }

        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            Name = name;
            WebApplication = webApplication;
        }

        public string Name { get; set; }

        public string Title { get; set; }

        public SPWebApplication WebApplication { get; internal set; }

        public SPSchedule Schedule { get; set; }

        public virtual void Execute(Guid targetInstanceId) { }

        /// <summary>
        /// Registers the job in the farm, replacing one of the same name.
        /// </summary>
        public void Update()
        {
            var data = new JobData { Name = Name, Title = Title, Type = GetType().AssemblyQualifiedName, WebApplication = WebApplication?.Authority, Schedule = Schedule?.ToString() };
            FarmStore.Change(farm =>
            {
                farm.Jobs.RemoveAll(j => j.Name == data.Name);
                farm.Jobs.Add(data);
            });
        }

        public void Delete()
        {
            string name = Name;
            FarmStore.Change(farm => farm.Jobs.RemoveAll(j => j.Name == name));
        }

        /// <summary>
        /// Runs a registered job as the timer service does: made through its parameterless constructor.
        /// </summary>
        public static void Run(string name)
        {
            JobData data = FarmStore.Load().Jobs.FirstOrDefault(j => j.Name == name) ?? throw new SPException("No timer job " + name);
            var job = (SPJobDefinition)Activator.CreateInstance(Type.GetType(data.Type, true), true);
            job.Name = data.Name;
            job.Title = data.Title;
            job.WebApplication = new SPWebApplication(data.WebApplication);
            job.Execute(Guid.Empty);
        }
    }

    public class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        private readonly string authority;

        internal SPJobDefinitionCollection(string authority)
        {
            this.authority = authority;
        }

        public IEnumerator<SPJobDefinition> GetEnumerator() => FarmStore.Load().Jobs.Where(j => j.WebApplication == authority)
            .Select(j => new SPJobDefinition { Name = j.Name, Title = j.Title, WebApplication = new SPWebApplication(authority) }).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum TraceSeverity
    {
        None = 0, Unexpected = 10, Monitorable = 15, High = 20, Medium = 50, Verbose = 100, VerboseEx = 200
    }

    public enum EventSeverity
    {
        None = 0, ErrorCritical = 1, Error = 10, Warning = 50, Information = 80, Verbose = 100
    }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceSeverity, EventSeverity eventSeverity)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class SPDiagnosticsService
    {
        public static SPDiagnosticsService Local { get; } = new SPDiagnosticsService();

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            string file = FarmStore.Setting("SharePointLog", "SHAREPOINT_LOG", Path.Combine(FarmStore.Folder, "uls.log"));
            string text = data == null || data.Length == 0 ? output : output + " " + string.Join(" ", data);
            lock (Local)
                File.AppendAllText(file, DateTime.Now.ToString("s") + "\t" + category.Name + "\t" + severity + "\t" + text + Environment.NewLine);
        }
    }
}
