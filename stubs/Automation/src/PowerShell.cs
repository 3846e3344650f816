// Stand-in for Windows PowerShell's hosting API (not part of the product). No PowerShell runs
// here: the scripts it was given talk to the deployment server, which is not rebuilt. Invoke()
// records each script and command with its parameters in the file named by the variable
// POWERSHELL_LOG (default: powershell.log in the working folder) and returns no output.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public class PSPropertyInfo
    {
        internal PSPropertyInfo(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class PSMemberInfoCollection
    {
        private readonly Dictionary<string, object> values;

        internal PSMemberInfoCollection(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public PSPropertyInfo this[string name] => values.ContainsKey(name) ? new PSPropertyInfo(values[name]) : null;
    }

    public class PSObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public PSObject(object obj)
        {
            BaseObject = obj;
        }

        public object BaseObject { get; }

        public PSMemberInfoCollection Properties => new PSMemberInfoCollection(properties);

        public override string ToString() => Convert.ToString(BaseObject);
    }

    public class ErrorRecord
    {
        public override string ToString() => "";
    }

    public class PSDataCollection<T> : Collection<T>
    {
        public Collection<T> ReadAll()
        {
            var all = new Collection<T>(this.ToList());
            Clear();
            return all;
        }
    }

    public class PSDataStreams
    {
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();
    }

    public class PowerShell : IDisposable
    {
        private readonly List<string> pending = new List<string>();

        private PowerShell() { }

        public static PowerShell Create() => new PowerShell();

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public PowerShell AddScript(string script)
        {
            pending.Add("script: " + script.Split('\n').FirstOrDefault());
            return this;
        }

        public PowerShell AddCommand(string cmdlet)
        {
            pending.Add("command: " + cmdlet);
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            pending[pending.Count - 1] += " -" + parameterName + " " + (parameterName.IndexOf("pass", StringComparison.OrdinalIgnoreCase) >= 0 ? "***" : Convert.ToString(value));
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            string log = Environment.GetEnvironmentVariable("POWERSHELL_LOG") ?? "powershell.log";
            File.AppendAllLines(log, pending.Select(p => DateTime.Now.ToString("s") + " " + p));
            pending.Clear();
            return new Collection<PSObject>();
        }

        public void Dispose() { }
    }
}

namespace System.Management.Automation.Runspaces
{
    public class Runspace : IDisposable
    {
        public static Runspace DefaultRunspace { get; set; }

        public void Open() { }

        public void Dispose() { }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace() => new Runspace();
    }

    public class RunspaceInvoke : IDisposable
    {
        public RunspaceInvoke(Runspace runspace) { }

        public void Dispose() { }
    }
}
