using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using obvoTix.DirectoryService.Classes;
using obvoTix.DirectoryService.Common;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using static obvoTix.DirectoryService.Common.Objects;

namespace obvoTix.DirectoryService.Services
{
    /// <summary>
    /// The REST service Core.svc for the admin application and the SharePoint parts: it answers
    /// from what the other services of this part hold (CommonService's lists and caches, the
    /// directory, FolderManager, the logs and the deployment server through ComputerStatus).
    /// </summary>
    public class CoreService : Interfaces.ICoreService
    {
        private readonly CommonService commonService = new CommonService();

        #region computers
        public Common.Computer GetComputer(string computerName)
        {
            return commonService.GetComputer().FirstOrDefault(c => string.Equals(c.Name, computerName, StringComparison.OrdinalIgnoreCase));
        }

        public void RemoveCache(string cacheName)
        {
            commonService.RemoveCache(cacheName);
        }

        public Objects.User GetComputerUser(string computerName)
        {
            Common.Computer computer = GetComputer(computerName);
            return computer == null || string.IsNullOrEmpty(computer.User) ? null : GetUser(computer.User);
        }

        public Session GetSessionInformation(string computerName)
        {
            return new Session(computerName);
        }

        /// <summary>
        /// The desktop of the computer's logged-on session as a base64 JPEG, or "" without one.
        /// </summary>
        public string GetClientScreenshot(string computerName)
        {
            Common.Computer computer = GetComputer(computerName);
            StatusReport report = new ClientManager().ClientScreenShot(new ComputerInfo { Name = computerName, IPAddress = computer?.IP, ClientAction = ClientActionType.ScreenShot });
            return report.Client?.ScreenShot == null ? "" : Convert.ToBase64String(report.Client.ScreenShot.ToArray());
        }

        /// <summary>
        /// Sends a command such as "Logoff" or "Reboot" to each computer through the deployment
        /// server; the command names the ComputerAction it is part of.
        /// </summary>
        public bool ManageComputers(IEnumerable<string> computerNames, string command)
        {
            ComputerStatus.ComputerAction action = Enum.GetValues(typeof(ComputerStatus.ComputerAction)).Cast<ComputerStatus.ComputerAction>()
                .First(a => a.ToString().IndexOf(command, StringComparison.OrdinalIgnoreCase) >= 0);
            foreach (string computerName in computerNames)
                new ComputerStatus(computerName).RunAction(commonService.GetSettingItem("OPSIServer").ToString(), action);
            return true;
        }

        public ComputerStatus GetComputerStatus(string computerName)
        {
            return new ComputerStatus(computerName);
        }
        #endregion

        #region users
        public List<UserDrive> GetStudentUsernamesWithDrives()
        {
            return commonService.GetStudents().Select(s => new UserDrive { Username = s.Username, Networkdrive = s.NetworkDrive }).ToList();
        }

        public List<UserDrive> GetTeacherUsernamesWithDrives()
        {
            return commonService.GetTeacher().Select(t => new UserDrive { Username = t.Username, Networkdrive = t.NetworkDrive }).ToList();
        }

        public List<string> GetSchoolClasses()
        {
            return commonService.GetSchoolClasses().Select(c => c.Name).ToList();
        }

        /// <summary>
        /// The project folders of the exchange share (Tausch\_Projekte).
        /// </summary>
        public List<string> GetProjects()
        {
            return Directory.EnumerateDirectories(FolderManager.GetShareRootFolder() + "_Projekte").Select(Path.GetFileName).ToList();
        }

        /// <summary>
        /// A directory account with its kind (by OU), school year (from its class) and groups.
        /// </summary>
        public Objects.User GetUser(string userName)
        {
            User account = new User(new Connection(new obvoTix.Shared.Configuration()), new obvoTix.Shared.Configuration(), userName);
            string path = account.Path;
            return new Objects.User
            {
                Username = account.UserName,
                Firstname = account.FirstName,
                Lastname = account.LastName,
                IsStudent = path.IndexOf("OU=Schueler,", StringComparison.OrdinalIgnoreCase) >= 0,
                IsTeacher = path.IndexOf("OU=Lehrer,", StringComparison.OrdinalIgnoreCase) >= 0,
                IsExam = userName.StartsWith("ka."),
                SchoolYear = FolderManager.GetSchoolYearFromString(account.SchoolClass ?? ""),
                SecurityGroups = User.GetGroups(userName, true).Select(g => g.Name).ToList()
            };
        }

        public bool DeleteUser(string userName)
        {
            Objects.User user = GetUser(userName);
            return new UserDirectoryService().deleteUser(userName, user.IsTeacher ? userType.teacher : user.IsExam ? userType.exam : userType.student).SuccessStatus;
        }

        public List<string> GetMySites()
        {
            return SiteCollections(commonService.GetSettingItem("MySiteUrl").ToString());
        }

        public List<string> GetWorkspaces()
        {
            return SiteCollections(commonService.GetSettingItem("WorkUrl").ToString());
        }

        private static List<string> SiteCollections(string webApplicationUrl)
        {
            using (var site = new Microsoft.SharePoint.SPSite(webApplicationUrl))
                return site.WebApplication.Sites.Select(s => s.Url).ToList();
        }

        /// <summary>
        /// Deletes the site collection at that address (not the one above it when there is none).
        /// </summary>
        public bool DeleteMySite(string MySiteUrl)
        {
            string url = Uri.UnescapeDataString(MySiteUrl).TrimEnd('/');
            using (var site = new Microsoft.SharePoint.SPSite(url))
            {
                if (!site.Url.Equals(url, StringComparison.OrdinalIgnoreCase)) return false;
                site.Delete();
            }
            return true;
        }
        #endregion

        #region logging
        public IEnumerable<string> GetLogOverview()
        {
            return Log.GetLogfiles();
        }

        public List<LoggingObject> GetLog(string fileName)
        {
            return Log.GetTextLog(fileName);
        }

        public void WriteLog(string Filename, string Title, string Message, LogLevels LogLevel, LogTypes LogType)
        {
            Log.WriteLog(Filename, Title, Message, LogLevel, LogType);
        }
        #endregion

        #region cleanup
        /// <summary>
        /// Student home folders whose user has no account any more ("Students"), or every one.
        /// </summary>
        public List<FolderCleanup> GetCleanupFolderPaths(string CleanupMethod)
        {
            var ctx = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain);
            string root = FolderManager.GetClassUserRootFolder();
            var folders = new List<FolderCleanup>();
            foreach (string school in Directory.EnumerateDirectories(root))
                foreach (string schoolClass in Directory.EnumerateDirectories(school))
                    foreach (string home in Directory.EnumerateDirectories(schoolClass))
                    {
                        string user = Path.GetFileName(home);
                        string schoolName = Path.GetFileName(school), className = Path.GetFileName(schoolClass);
                        if (CleanupMethod == "All" || System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(ctx, user) == null)
                            folders.Add(new FolderCleanup { School = schoolName, SchoolClass = className, User = user, Path = root + schoolName + "\\" + className + "\\" + user });
                    }
            return folders;
        }

        public void CleanupFolderPath(string FolderPath)
        {
            FolderManager.CleanDirectory(Uri.UnescapeDataString(FolderPath));
        }

        public void DeleteFile(string FilePath)
        {
            File.Delete(Uri.UnescapeDataString(FilePath));
        }

        public void DeleteFolderPath(string FolderPath)
        {
            FolderManager.DeleteDirectory(Uri.UnescapeDataString(FolderPath));
        }

        public void MoveSingleStudentToTempClass(string Username)
        {
            User account = new User(new Connection(new obvoTix.Shared.Configuration()), new obvoTix.Shared.Configuration(), Username);
            new UserDirectoryService().UpgradeClass(account.SchoolType, account.SchoolClass, account.SchoolType, "Temp", Username);
        }

        /// <summary>
        /// Firewall list files of classes and projects that are no longer in the school's lists: listed
        /// here (GET), deleted one by one through Cleanup/Files.
        /// </summary>
        public List<string> DeleteFirewallFiles()
        {
            string folder = commonService.GetSettingItem("FirewallPath").ToString();
            string prefix = commonService.GetSettingItem("FirewallPrefix").ToString();
            List<string> known = GetSchoolClasses().Concat(GetProjects()).ToList();
            var orphaned = new List<string>();
            if (!Directory.Exists(folder)) return orphaned;
            foreach (string file in Directory.EnumerateFiles(folder))
            {
                string name = Path.GetFileName(file);
                int at = name.IndexOf(prefix, StringComparison.Ordinal);
                if (at < 0) continue;
                string title = name.Substring(at + prefix.Length).Split('.')[0];
                if (known.Contains(title)) continue;
                orphaned.Add(file);
            }
            return orphaned;
        }

        public void DeleteClasses(string className)
        {
            foreach (SchoolClass schoolClass in commonService.GetSchoolClasses().Where(c => c.Name == className))
                new UserDirectoryService().DeleteClass(schoolClass.Name, schoolClass.SchoolName, schoolClass.SchoolYear);
        }
        #endregion

        #region settings
        public string GetClassYearFromFolder(string className)
        {
            SchoolClass schoolClass = commonService.GetSchoolClasses().FirstOrDefault(c => c.Name == className);
            return schoolClass == null ? "" : FolderManager.GetClassSchoolYearFromFolder(className, schoolClass.SchoolName);
        }

        /// <summary>
        /// The rules of config.xml beside the service: &lt;Validation Field=".." Pattern=".." Message=".."/&gt;.
        /// </summary>
        public List<FieldValidator> GetValidationRules()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml");
            return XElement.Load(file).Descendants("Validation").Select(v => new FieldValidator
            {
                Field = (string)v.Attribute("Field"),
                Pattern = (string)v.Attribute("Pattern"),
                Message = (string)v.Attribute("Message")
            }).ToList();
        }

        public List<SchoolYear> GetSchoolClassesInSchoolYear()
        {
            return commonService.GetSchoolClasses().GroupBy(c => c.SchoolYear)
                .Select(g => new SchoolYear { SchoolClassYear = g.Key, SchoolClassCollection = g.ToList() }).ToList();
        }

        public string GetCurrentSchoolYear()
        {
            return commonService.GetSettingItem("SchoolYear").ToString();
        }

        public List<string> GetSystemAccounts()
        {
            return ConfigurationManager.AppSettings["SystemAccounts"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Whether the directory, SharePoint and the share answer.
        /// </summary>
        public List<SystemStatus> GetSystemStatus()
        {
            return new List<SystemStatus>
            {
                new SystemStatus { System = "ActiveDirectory", IsOnline = Check(() => new Connection(new obvoTix.Shared.Configuration()).SearchOne("(objectClass=organizationalUnit)") != null) },
                new SystemStatus { System = "SharePoint", IsOnline = Check(() => commonService.GetSchoolUrl() != "" && commonService.GetRooms() != null) },
                new SystemStatus { System = "Fileserver", IsOnline = Check(() => Directory.Exists(FolderManager.GetRootFolder())) }
            };
        }

        private static bool Check(Func<bool> probe)
        {
            try { return probe(); }
            catch { return false; }
        }

        public List<Exam> GetExams()
        {
            return commonService.GetExams();
        }
        #endregion
    }
}
