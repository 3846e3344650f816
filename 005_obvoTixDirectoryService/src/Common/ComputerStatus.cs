/*
 * Describes one computer together with its live state and the remote actions it can run. The
 * constructor copies the stored record of the computer whose name matches ignoring case, then
 * pings the host once to set Online. RunAction loads a PowerShell control script whose path comes
 * from the settings and reads two credential files. It then runs the script, adds one command
 * chosen by the action and invokes it; only getBlockLogin yields a result. BlockStatus ties these
 * together: reading it on an online computer performs a getBlockLogin call against the server
 * named in the OPSIServer setting.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Management.Automation;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.IO;

namespace obvoTix.DirectoryService.Common
{
    [DataContract()]
    public class ComputerStatus : Computer
    {
        /// <summary>
        /// Actions RunAction understands; for lockWorkstation and logoffCurrentUser the enum name
        /// itself is sent as the remote method name, so renaming those members changes what the
        /// client receives.
        /// </summary>
        public enum ComputerAction
        {
            hostControlSafe_start,
            hostControlSafe_reboot,
            hostControlSafe_shutdown,
            lockWorkstation,
            setBlockLogin,
            setUnblockLogin,
            getBlockLogin,
            logoffCurrentUser
        }

        /// <summary>
        /// Calls GetComputer on a new CommonService on every construction and takes the first
        /// computer whose name equals Name after lowercasing both, e.g. "PC01" finds "pc01". The
        /// Name kept is the argument as given, not the stored spelling.
        /// </summary>
        public ComputerStatus(string Name)
        {
            this.Name = Name;
            Computer comp = new Services.CommonService().GetComputer().Where(c => c.Name.ToLower() == Name.ToLower()).FirstOrDefault();
            this.ComputerLock = comp.ComputerLock;
            this.ID = comp.ID;
            this.InternetLock = comp.InternetLock;
            this.IP = comp.IP;
            this.MAC = comp.MAC;
            this.Room = comp.Room;
            this.RoomId = comp.RoomId;
            this.User = comp.User;
            
            try
            {                
                // Sends one echo with a 1000 ms timeout; any non-success status such as TimedOut,
                // and any exception such as an unresolvable name, leave Online false.
                var pingSender = new Ping();
                var reply = pingSender.Send(this.Name, 1000);
                if (reply.Status == IPStatus.Success)
                {
                    this.Online = true;
                }
                else
                    this.Online = false;
            }
            catch (Exception e)
            {
                this.Online = false;
            }
        }

        /* PropertyMember */
        [DataMember()]
        public string FullComputerName
        {
            // Appends the fixed domain suffix, e.g. Name "pc01" gives
            // "pc01.musterschule.schule.obvotix". The setter is empty, so a deserialized value is
            // dropped.
            get
            {
                return this.Name + ".musterschule.schule.obvotix";
            }
            set { }
        }

        [DataMember()]
        public bool Online { get; set; }



        /// <summary>
        /// Computed on each read, including during serialization. An offline computer gives false
        /// without contacting the server, because &amp;&amp; stops before RunAction, while an
        /// online one runs the full remote call. The empty setter drops any value supplied by a
        /// client.
        /// </summary>
        [DataMember()]
        public bool BlockStatus
        {
            get
            {
                return this.Online && RunAction(new Services.CommonService().GetSettingItem("OPSIServer").ToString(), ComputerStatus.ComputerAction.getBlockLogin);
            }
            set { }
        }

        /* Computer Runs/Invokes */
        public bool RunAction(string Url, ComputerStatus.ComputerAction action)
        {
            // Returns true only for getBlockLogin when the server reports a true result; every
            // other action returns false whether or not it worked, so callers cannot learn success
            // from the return value. BlockStatus passes the OPSIServer setting as Url. The control
            // script path is read from the settings on each call.
            string command = LoadScript(new Services.CommonService().GetSettingItem("OPSIControlScript").ToString());

            string sAction = action.ToString();

            // Load Passwords for obvotix-admin users
            string p_opsi = System.IO.File.ReadAllText("D:\\obvoTix\\_api\\opsi.adminuser.txt", System.Text.Encoding.Default).Trim();
            string p_win = System.IO.File.ReadAllText("D:\\obvoTix\\_api\\opsi.administrator.txt", System.Text.Encoding.Default).Trim();

            // Both credential files must be non-empty after trimming; otherwise the call stops
            // here, before any runspace is created.
            if (string.IsNullOrEmpty(p_opsi) || string.IsNullOrEmpty(p_win))
            {
                throw new FileNotFoundException("Passwortdateien konnten nicht geladen werden!");
            }

            // create Powershell runspace
            Runspace runspace = RunspaceFactory.CreateRunspace();

            // set to default runspace 
            Runspace.DefaultRunspace = runspace;

            // open it
            runspace.Open();

            // create a pipeline and feed it the script text
            using (RunspaceInvoke invoker = new RunspaceInvoke(runspace))
            using (PowerShell ps = PowerShell.Create())
            {
                // The script text is invoked on its own first, before any command is queued. When
                // its file can't be read, LoadScript returns an error message instead of script
                // text, and that message is what gets invoked.
                ps.AddScript(command);
                ps.Invoke();
                // Block, unblock, wake, reboot and shutdown send a wellano_ method to Url +
                // "/extend/obvotix" with the lowercased full name and adminuser credentials. Lock
                // and logoff use CallClientJSON with the administrator credentials and the enum
                // name as the method. getBlockLogin passes only the short lowercased name. Every
                // current enum value has its own branch, so the final else is reached only by
                // values added later.
                if (action == ComputerAction.setBlockLogin)
                    ps.AddCommand("CallJSON")
                        .AddParameter("urlJSON", Url + "/extend/obvotix")
                        .AddParameter("PCName", this.FullComputerName.ToLower())
                        .AddParameter("authUser", "adminuser")
                        .AddParameter("authPass", p_opsi)
                        .AddParameter("method", "wellano_blockPC");
                else if (action == ComputerAction.setUnblockLogin)
                    ps.AddCommand("CallJSON")
                        .AddParameter("urlJSON", Url + "/extend/obvotix")
                        .AddParameter("PCName", this.FullComputerName.ToLower())
                        .AddParameter("authUser", "adminuser")
                        .AddParameter("authPass", p_opsi)
                        .AddParameter("method", "wellano_unblockPC");
                else if (action == ComputerAction.getBlockLogin)
                    ps.AddCommand("CallJSON")
                        .AddParameter("PCName", this.Name.ToLower())
                        .AddParameter("method", "wellano_isblockedPC");
                else if (action == ComputerAction.lockWorkstation)
                    ps.AddCommand("CallClientJSON")
                        .AddParameter("urlJSON", Url)
                        .AddParameter("PCName", this.FullComputerName)
                        .AddParameter("authUser", "administrator")
                        .AddParameter("authPass", p_win)
                        .AddParameter("method", sAction);
                else if (action == ComputerAction.logoffCurrentUser)
                    ps.AddCommand("CallClientJSON")
                        .AddParameter("urlJSON", Url)
                        .AddParameter("PCName", this.FullComputerName)
                        .AddParameter("authUser", "administrator")
                        .AddParameter("authPass", p_win)
                        .AddParameter("method", sAction);
                else if (action == ComputerAction.hostControlSafe_start)
                    ps.AddCommand("CallJSON")
                        .AddParameter("urlJSON", Url + "/extend/obvotix")
                        .AddParameter("PCName", this.FullComputerName.ToLower())
                        .AddParameter("authUser", "adminuser")
                        .AddParameter("authPass", p_opsi)
                        .AddParameter("method", "wellano_wolPC");
                else if (action == ComputerAction.hostControlSafe_reboot)
                    ps.AddCommand("CallJSON")
                        .AddParameter("urlJSON", Url + "/extend/obvotix")
                        .AddParameter("PCName", this.FullComputerName.ToLower())
                        .AddParameter("authUser", "adminuser")
                        .AddParameter("authPass", p_opsi)
                        .AddParameter("method", "wellano_rebootPC");
                else if (action == ComputerAction.hostControlSafe_shutdown)
                    ps.AddCommand("CallJSON")
                        .AddParameter("urlJSON", Url + "/extend/obvotix")
                        .AddParameter("PCName", this.FullComputerName.ToLower())
                        .AddParameter("authUser", "adminuser")
                        .AddParameter("authPass", p_opsi)
                        .AddParameter("method", "wellano_shutdownPC");
                else
                    ps.AddCommand("CallJSON")
                        .AddParameter("urlJSON", Url)
                        .AddParameter("PCName", this.FullComputerName)
                        .AddParameter("authUser", "adminuser")
                        .AddParameter("authPass", p_opsi)
                        .AddParameter("method", sAction);
                
                // Failures do not escape: an exception becomes a single output object holding its
                // message, and the error stream is read and discarded.
                Collection<PSObject> output = new Collection<PSObject>();
                Collection<ErrorRecord> errorOutput = new Collection<ErrorRecord>();
                try
                {
                    output = ps.Invoke();
                    ps.Streams.Error.ReadAll();
                }
                catch(Exception e) 
                {
                    output.Add(new PSObject(e.Message));
                }

                // A result counts only when the first output object carries a "result" property
                // that converts to true, e.g. result "True" gives true. An exception message
                // object has no such property and gives false, as does empty output.
                if (action == ComputerAction.getBlockLogin && output.Count > 0)
                {
                    return output[0].Properties["result"] != null && Convert.ToBoolean(output[0].Properties["result"].Value);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the file text with every line ended by "\n", so CRLF files come back with LF
        /// only and the last line gains a trailing newline. Any read error is caught and returned
        /// as a message starting "The file could not be read:", so callers receive text either way
        /// and cannot tell failure by type.
        /// </summary>
        public static string LoadScript(string filename)
        {
            try
            {
                // Open the file to read from.
                using (StreamReader sr = new StreamReader(filename))
                {
                    StringBuilder sBuilder = new StringBuilder();

                    string s = "";
                    while ((s = sr.ReadLine()) != null)
                    {
                        sBuilder.Append(s + "\n");
                    }

                    return sBuilder.ToString();
                }
            }
            catch (Exception e)
            {
                string message = "The file could not be read:" + e.Message + "\n";
                return message;
            }            
        }
    }
}
