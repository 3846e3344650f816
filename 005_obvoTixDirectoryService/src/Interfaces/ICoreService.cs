using obvoTix.DirectoryService.Common;
using obvoTix.DirectoryService.Services;
using obvoTix.Shared.Enums;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using static obvoTix.DirectoryService.Common.Objects;
using obvoTix.DirectoryService.Classes;

namespace obvoTix.DirectoryService.Interfaces
{
    /// <summary>
    /// Interface for the core service, containing methods for use in the admin application
    /// </summary>
    [ServiceContract(Name = "obvoTix")]
    public interface ICoreService
    {
        #region computers

        /// <summary>
        /// Gets computer informations, seach in all computers in all rooms
        /// </summary>
        /// <param name="computerName">
        /// Name of the computer for which the information should be retrieved.</param>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Computers/{computerName}")]
        Common.Computer GetComputer(string computerName);

        /// <summary>
        /// Removes cache
        /// </summary>
        /// <param name="cacheName">Name of the cache to delete</param>
        [OperationContract]
        [WebInvoke(Method = "GET", RequestFormat = WebMessageFormat.Json, UriTemplate = "Settings/Cache/{cacheName}")]
        void RemoveCache(string cacheName);

        /// <summary>
        /// Gets the a computer user
        /// </summary>
        /// <param name="computerName">
        /// Name of the computer for which the information should be retrieved.</param>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Computers/{computerName}/User")]
        Objects.User GetComputerUser(string computerName);

        /// <summary>
        /// Gets the information about a sceen sharing session of a client
        /// </summary>
        /// <param name="computerName">
        /// Name of the computer from which the session information should be retrieved.</param>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Computers/{computerName}/Session")]
        Session GetSessionInformation(string computerName);

        /// <summary>
        /// Takes a screenshot of another pc
        /// </summary>
        /// <param name="computerName">
        /// Name of the computer from which the screenshot should be taken.</param>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Computers/{computerName}/Screenshot")]
        string GetClientScreenshot(string computerName);

        /// <summary>
        /// Manages the computer state
        /// </summary>
        /// <param name="computerNames">
        /// Name names of the computers to shutdown, reboot, standby
        /// </param>
        /// <param name="command">
        /// the commands "shutdown", "standby","reboot"
        /// </param>
        /// <returns>
        ///  true if succeeded
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Wrapped, UriTemplate = "Computers")]
        bool ManageComputers(IEnumerable<string> computerNames, string command);

        /// <summary>
        /// Checks if the computer is online and responds to a ping with success (for the computer status in the computer management, the bell or the quickstarter)
        /// </summary>
        /// <param name="computerName">
        /// Name of the computer to check
        /// </param>
        /// <returns>
        /// Status structure with all collected data for current scope
        /// </returns>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Computers/{computerName}/Status")]
        ComputerStatus GetComputerStatus(string computerName);

        #endregion

        #region users

        /// <summary>
        /// Gets the students username with drives.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Users/Students")]
        List<UserDrive> GetStudentUsernamesWithDrives();

        /// <summary>
        /// Gets a list of UserDrives containing all teachers and their drive letter
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Users/Teacher")]
        List<UserDrive> GetTeacherUsernamesWithDrives();

        /// <summary>
        /// Gets all shoolclasses, takes all folders in the students directory, except system folders
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Classes")]
        List<string> GetSchoolClasses();

        /// <summary>
        /// Gets projects as configured in config.xml.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Projects")]
        List<string> GetProjects();

        /// <summary>
        /// Shares the route Users/{userName} with DeleteUser, and only the HTTP method tells them
        /// apart. A GET to Users/Students or Users/Teacher matches those literal routes first, so
        /// those two names never reach this operation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Users/{userName}")]
        Objects.User GetUser(string userName);

        /// <summary>
        /// Deletes the user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        [OperationContract]
        [WebInvoke(Method = "DELETE", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Users/{userName}")]
        bool DeleteUser(string userName);

        /// <summary>
        /// Gets the sites which are owned by the users
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Sites/MySites")]
        List<string> GetMySites();

        /// <summary>
        /// Takes no input and returns the entries as plain strings. It is a counterpart to
        /// GetMySites under the Sites prefix, but the only delete route here is DeleteMySite, which
        /// is under Users/MySites.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Sites/Workspaces")]
        List<string> GetWorkspaces();

        /// <summary>
        /// Deletes the mysite
        /// </summary>
        /// <param name="MySiteUrl">URL of the mysite to delete.</param>
        [OperationContract]
        [WebInvoke(Method = "DELETE", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Users/MySites/{MySiteUrl}")]
        bool DeleteMySite(string MySiteUrl);

        #endregion

        #region logging

        /// <summary>
        /// Gets the log overview (list of the log filenames).
        /// </summary>
        /// <returns>List of the Logfilenames</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Logs")]
        IEnumerable<string> GetLogOverview();

        /// <summary>
        /// Gets the log for a given Logfilename. Either tries to read the Logfile from the event log or from the filesystem
        /// </summary>
        /// <param name="fileName">Name of the log file, either an entry from <see cref="ICoreService.GetLogOverview"/> or the name of a log file which has been created by the directory service</param>
        /// <returns>List of log entries</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Logs/{fileName}")]
        List<LoggingObject> GetLog(string fileName);

        /// <summary>
        /// Writes a log entry to the configured log dir. Depending on the application configuration file value it will either write to a file in the log dir or to the event log
        /// </summary>
        /// <param name="Filename">Name of the Logfile, either the file name when log type is <see cref="LogTypes.Filesystem"/> 
        /// or a valid folder name under the folder "Log" in the event log when the log type is <see cref="LogTypes.EventLog"/></param>
        /// <param name="Title">Log entry title</param>
        /// <param name="Message">Message</param>
        /// <param name="LogLevel">Log level (information, warning, error)</param>
        /// <param name="LogType">Log storage type (event log or file)</param>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, UriTemplate = "Logs")]
        void WriteLog(string Filename, string Title, string Message, LogLevels LogLevel, LogTypes LogType);
        #endregion

        #region cleanup

        /// <summary>
        /// UriTemplate path variables must be strings, so the cleanup method arrives as raw text
        /// from the URL and any check of its value is left to the implementation. CleanupFolderPath
        /// uses the same route shape with DELETE, so the HTTP method selects which one runs.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Cleanup/Folders/{CleanupMethod}")]
        List<FolderCleanup> GetCleanupFolderPaths(string CleanupMethod);

        /// <summary>
        /// {FolderPath} matches exactly one URL segment, so the caller must percent-encode any
        /// slashes in the path or the request matches no route. This is not the same operation as
        /// DeleteFolderPath, which is bound to the Delete/Folders prefix.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Cleanup/Folders/{FolderPath}")]
        void CleanupFolderPath(string FolderPath);

        /// <summary>
        /// The single-segment rule for the folder routes applies here too, so the file path has to
        /// be sent encoded as one segment. The return type is void, so success shows only as the
        /// absence of a fault.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Cleanup/Files/{FilePath}")]
        void DeleteFile(string FilePath);

        /// <summary>
        /// This uses a different route prefix from CleanupFolderPath, although both take a folder
        /// path by DELETE. Changing either template changes which operation a client reaches.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Delete/Folders/{FolderPath}")]
        void DeleteFolderPath(string FolderPath);

        /// <summary>
        /// The body style is Bare with a single parameter, so the request body is the quoted JSON
        /// string itself. It is not an object with a Username property, unlike WriteLog, which uses
        /// WrappedRequest.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "Cleanup/MoveStudentToTempClass")]
        void MoveSingleStudentToTempClass(string Username);

        /// <summary>
        /// Bound to GET with no path variable, so the caller passes no target and receives a list
        /// of strings back.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Cleanup/Firewall")]
        List<string> DeleteFirewallFiles();

        /// <summary>
        /// Takes one class name per call from a single URL segment, so removing several classes
        /// needs several requests.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Cleanup/Classes/{className}")]
        void DeleteClasses(string className);

        /// <summary>
        /// Returns the configured school year from a given classname
        /// </summary>
        /// <param name="className">Classname</param>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Settings/ClassYear/{className}")]
        string GetClassYearFromFolder(string className);

        /// <summary>
        /// Gets the validation rules as configured in the configuration xml file
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Settings/Validations")]
        List<FieldValidator> GetValidationRules();

        /// <summary>
        /// Gets all schoolclasses in school years
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Settings/ClassYear")]
        List<SchoolYear> GetSchoolClassesInSchoolYear();

        /// <summary>
        /// This literal route sits next to Settings/ClassYear and Settings/ClassYear/{className}.
        /// The year is returned as a string, so clients have to compare or parse it themselves.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Settings/SchoolYear")]
        string GetCurrentSchoolYear();

        /// <summary>
        /// Gets the system accounts
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Settings/SystemAccounts")]
        List<string> GetSystemAccounts();

        /// <summary>
        /// Gets the status of all systems for the dashboard
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Settings/SystemStatus")]
        List<SystemStatus> GetSystemStatus();

        /// <summary>
        /// Returns all exams in configuration
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "Exams")]
        List<Exam> GetExams();
    }
        #endregion
        }
