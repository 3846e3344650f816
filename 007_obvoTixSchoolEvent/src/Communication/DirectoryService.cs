/*
 * Turns SharePoint list item events for school types, classes, students, teachers, projects,
 * rooms, computers and security groups into calls on directory web service clients, SharePoint
 * group changes and a REST logging and settings service. Handlers read submitted values from
 * AfterProperties and, on updates, stored values from ListItem. They build directory names from
 * these values with RemoveSpecialCharacters and with settings read through CommonService. Several
 * handlers write back into AfterProperties so the saved item holds what the directory received.
 * The statusReport field is shared: some handlers overwrite it, others return it as earlier calls
 * left it.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

using Microsoft.SharePoint;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using obvoTix.School.Event.Configuration;
using obvoTix.School.Event.Enums;
using obvoTix.School.Event.Helper;
using obvoTix.ServiceReferences.GroupDirectoryService;
using obvoTix.ServiceReferences.UserDirectoryService;
using obvoTix.ServiceReferences.ComputerDirectoryService;
using obvoTix.ServiceReferences.RoomDirectoryService;
using obvoTix.ServiceReferences.CommonService;
using System.Diagnostics;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Administration;
using obvoTix.Shared;
using System.Web;
using System.DirectoryServices.AccountManagement;
using RestSharp;
using obvoTix.School.Controls;

namespace obvoTix.School.Event.Communication
{
    /// <summary>
    /// One instance holds one StatusReport and one settings client. Reusing an instance across
    /// events carries statusReport over, because handleRoomInternetLock, handleClassInternetLock
    /// and deleteProject work on the report that earlier calls on the same instance left behind.
    /// </summary>
    public class DirectoryService
    {
        /// <summary>
        /// Static, so every instance shares it. It is used only to read the current list's id
        /// through GetListId, which is then compared with upper-cased list GUID strings.
        /// </summary>
        static SPValueHelper spValueHelper = new SPValueHelper();

        /// <summary>
        /// Created empty by the constructor. addRoom, addStudent, addTeacher, deleteRoom,
        /// updateComputer and updateUser replace it with service results. Other handlers call
        /// CreateSuccessFullStatusReport or CreateCanceledStatusReport on it, or return it as it
        /// is.
        /// </summary>
        StatusReport statusReport;

        /// <summary>
        /// Taken from WebServicesConfiguration when the instance is built. It supplies most
        /// settings read here, such as SchoolYear, FirewallEnabled, FirewallPrefix, the password
        /// defaults and length, the mail options and ExamUrl, plus the domain and the school site
        /// URL.
        /// </summary>
        private CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

        public DirectoryService()
        {
            this.statusReport = new StatusReport();
        }

        /// <summary>
        /// Sends one log entry to the core REST service. The five arguments are copied into a
        /// LoggingObject, which is posted as JSON to Logs with default credentials. The response
        /// content is read, but nothing from it reaches the caller, so a failed post does not stop
        /// the calling operation. MoveStudentToNewClass and SetTempClassToStudents report all their
        /// progress and errors through it.
        /// </summary>
        public static void WriteLog(string ProcessTitle, string Title, string Message, LogLevels LogLevel, LogTypes LogType)
        {
            LoggingObject logger = new LoggingObject();
            logger.Title = Title;
            logger.Filename = ProcessTitle;
            logger.Message = Message;
            logger.LogLevel = LogLevel;
            logger.LogType = LogType;

            // Inside the elevated delegate, UseDefaultCredentials sends the application pool
            // identity instead of the identity of the user who raised the event.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                RestClient restClient = new RestClient(@"https://coreservice.example:43123/Services/Core.svc");
                RestRequest restRequest = new RestRequest(@"Logs", Method.POST);
                restRequest.AddHeader("Content-Type", "application/json");
                restRequest.UseDefaultCredentials = true;
                restRequest.AddJsonBody(logger);
                IRestResponse result = restClient.Execute(restRequest);
                string content = result.Content;
            });
        }

        /// <summary>
        /// Asks the core service for the school year of a class by name, through GET
        /// Settings/ClassYear/{className}. The body is a JSON string, so its double quotes are
        /// stripped: a body "7", quotes included, becomes 7. A null body leaves the empty string.
        /// MoveStudentToNewClass and addStudent compare that result with other year values.
        /// </summary>
        public static string GetClassYearFromFolder(string className)
        {
          
            string year = "";

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                RestClient restClient = new RestClient(@"https://coreservice.example:43123/Services/Core.svc");
                RestRequest restRequest = new RestRequest(@"Settings/ClassYear/{className}", Method.GET);
                restRequest.AddHeader("Content-Type", "application/json");
                restRequest.AddUrlSegment("className", className);
                restRequest.UseDefaultCredentials = true;
                
                IRestResponse result = restClient.Execute(restRequest);

                if (result.Content != null)
                    year = result.Content.Replace("\"", "");
            });

            return year;
        }

        /// <summary>
        /// Reads a user record through GET Users/{Username}, which RestSharp deserialises into
        /// User, and returns its SchoolYear. When the call yields no data or no school year the
        /// result is the empty string, so callers cannot tell a failed call from a user without a
        /// year.
        /// </summary>
        public static string GetSchoolYear(string Username)
        {
            string year = "";

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                RestClient restClient = new RestClient(@"https://coreservice.example:43123/Services/Core.svc");
                RestRequest restRequest = new RestRequest(@"Users/{Username}", Method.GET);
                restRequest.AddHeader("Content-Type", "application/json");
                restRequest.AddUrlSegment("Username", Username);
                restRequest.UseDefaultCredentials = true;

                IRestResponse<User> response = restClient.Execute<User>(restRequest);

                if (response.Data != null)
                {
                    if (response.Data.SchoolYear != null)
                        year = response.Data.SchoolYear;
                }
            });
            
            return year;
        }

        /// <summary>
        /// Method closes all connections to active directory
        /// </summary>
        public void Close()
        {
            // Closes only the user client and the group client. The computer client and the room
            // client are not touched here; deleteRoom closes the room client itself.
            WebServicesConfiguration.UserDirectoryServiceClient.Close();
            WebServicesConfiguration.GroupDirectoryServiceClient.Close();
        }

        /// <summary>
        /// Finds the class item that a student item points to. The class list is resolved by URL to
        /// its GUID. The lookup id is a plain number when it comes from AfterProperties, and it is
        /// parsed from the id;#title form when it comes from the stored item. GetItemById throws
        /// when that class no longer exists. The stored-item branch throws when neither source
        /// holds a class.
        /// </summary>
        private SPListItem _getClassListItem(SPItemEventProperties properties)
        {
            Guid classesListID = new Guid(ListItemId.GetListByUrl(properties.Web, FieldNames.Class).ToString().ToUpper());

            SPList classesList = properties.Web.Lists.GetList(classesListID, true);

            // An update that does not carry the class reads the stored item's class.
            int classItemId = properties.AfterProperties[FieldNames.ClassLookup] != null
                ? Convert.ToInt32(properties.AfterProperties[FieldNames.ClassLookup].ToString())
                : new SPFieldLookupValue(properties.ListItem[FieldNames.ClassLookup].ToString()).LookupId;

            SPListItem schoolItem = classesList.GetItemById(classItemId);

            return schoolItem;
        }


        /// <summary>
        /// Enables the directory account named BSA when enable is true and disables it otherwise.
        /// Any exception from that call is caught and dropped, so the caller never sees a failure.
        /// The user client is closed in the finally block in both cases.
        /// </summary>
        private void CheckAndHandleBsaUser(Boolean enable)
        {
            try
            {
                if (enable)
                {
                    WebServicesConfiguration.UserDirectoryServiceClient.enableAccount("BSA");
                }
                else
                {
                    WebServicesConfiguration.UserDirectoryServiceClient.disableAccount("BSA");
                }
            }
            catch (Exception exe)
            {
                Exception e = exe;
            }
            finally
            {
                WebServicesConfiguration.UserDirectoryServiceClient.Close();
            }
        }

        /// <summary>
        /// Derives the state of the BSA account from the room list. The account is enabled when at
        /// least one room item has its BSA field set to true. It is disabled when none has, which
        /// includes an empty list. Items whose BSA field is empty count as false.
        /// </summary>
        internal void CheckClassRoomListFoBsaMode()
        {
            Boolean enable = false;

            // The school site is opened from the URL that CommonService returns, not from an event
            // context. Site and web are disposed before the directory call.
            SPSite currenSite = new SPSite(CommonService.GetSchoolUrl());
            SPWeb currentWeb = currenSite.OpenWeb();

            // The room list is addressed by its fixed server-relative URL. GetList throws when the
            // school site has no list there.
            SPList lists = currentWeb.GetList("/schulkonsole/Lists/Raeume");

            foreach (SPListItem item in lists.Items)
            {
                if (item["BSA"] != null)
                {
                    if (Convert.ToBoolean(item["BSA"]))
                    {
                        enable = true;
                        // The first enabled room decides the result, so the remaining items are
                        // not read.
                        break;
                    }
                }
            }

            currentWeb.Dispose();
            currenSite.Dispose();

            this.CheckAndHandleBsaUser(enable);
        }

        private void ValidateBsaAccount(Boolean newBsaMode)
        {
        }


        /// <summary>
        /// Creates the directory side of a newly added computer item. It resolves the chosen room,
        /// puts the computer into the firewall internet group that matches its lock flag and sets
        /// or clears its school device membership. Last, it moves the computer to the room by name
        /// and returns the report of that move. Every call addresses the computer by the Title in
        /// AfterProperties.
        /// </summary>
        internal StatusReport addComputer(SPItemEventProperties properties)
        {
            SPItemEventDataCollection afterProperties = properties.AfterProperties;
            Guid roomsListID = new Guid(ListItemId.GetListByUrl(properties.Web, FieldNames.ClassRoom).ToString().ToUpper());

            SPList roomsList = properties.Web.Lists.GetList(roomsListID, true);

            string roomName = string.Empty;

            // The room lookup must be present in AfterProperties. An empty lookup, or a room whose
            // Title is empty, stops the event with an exception before any directory call is made.
            if (!string.IsNullOrEmpty(afterProperties[FieldNames.RoomLookup].ToString()))
            {
                int roomItemId = Convert.ToInt32(afterProperties[FieldNames.RoomLookup].ToString());
                SPListItem roomItem = roomsList.GetItemById(roomItemId);
                roomName = roomItem[FieldNames.Title].ToString();
                if (roomName == string.Empty)
                    throw new Exception("Es wurde kein Raum angegeben");
            }
            else
                throw new Exception("Es wurde kein Raum angegeben");

            // Only the group that matches the lock flag is added; the other group is not touched
            // here. updateComputer both adds and removes when the flag changes later.
            if (IsFirewallActivated())
            {
                if (Convert.ToBoolean(afterProperties[FieldNames.InternetAccessLock]))
                {
                    WebServicesConfiguration.ComputerDirectoryServiceClient.addtoGroup(afterProperties[FieldNames.Title].ToString(), FieldNames.ComputerNoInternetGroup);
                }
                else
                {
                    WebServicesConfiguration.ComputerDirectoryServiceClient.addtoGroup(afterProperties[FieldNames.Title].ToString(), FieldNames.ComputerInternetGroup);
                }
            }

            // Convert.ToBoolean turns a missing Schuleigen value into false, so the computer is
            // removed from the school device group.
            if (Convert.ToBoolean(afterProperties["Schuleigen"]))
            { WebServicesConfiguration.ComputerDirectoryServiceClient.addtoGroup(afterProperties[FieldNames.Title].ToString(), FieldNames.SchoolDeviceGroup); }
            else

            { WebServicesConfiguration.ComputerDirectoryServiceClient.removeFromGroup(afterProperties[FieldNames.Title].ToString(), FieldNames.SchoolDeviceGroup); }

            return WebServicesConfiguration.ComputerDirectoryServiceClient.moveComputer(afterProperties[FieldNames.Title].ToString(), roomName);
        }

        /// <summary>
        /// Creates the room in the directory under the item's en_Title value. The service report is
        /// stored in statusReport as well as returned, so a later handleRoomInternetLock on the
        /// same instance returns this report.
        /// </summary>
        internal StatusReport addRoom(SPItemEventProperties properties)
        {
            SPItemEventDataCollection afterProperties = properties.AfterProperties;

            string roomName = afterProperties[FieldNames.en_Title].ToString();

            this.statusReport = WebServicesConfiguration.RoomDirectoryServiceClient.addRoom(roomName);

            return statusReport;
        }

        /// <summary>
        /// Copies a room's internet lock flag onto every computer item whose room lookup text
        /// equals Room, ignoring case. Computers without a room are skipped. Each matching computer
        /// is saved with Update, which raises the computer list's update events just as an edit by
        /// a user would. The returned report is the shared statusReport, left unchanged.
        /// </summary>
        internal StatusReport handleRoomInternetLock(string Room, Boolean Internetlock, SPItemEventProperties properties)
        {
            Guid computerListID = new Guid(ListItemId.GetListByUrl(properties.Web, FieldNames.Computer).ToString().ToUpper());

            SPList computerList = properties.Web.Lists.GetList(computerListID, true);

            SPListItemCollection computerItems = computerList.Items;

            foreach (SPListItem computer in computerList.Items)
            {
                if (computer[FieldNames.RoomLookup] == null)
                    continue;

                SPFieldLookupValue roomLookup = new SPFieldLookupValue(computer[FieldNames.RoomLookup].ToString());

                // Example: Room R101 and lookup text r101 both become r101 under ToLower, so that
                // computer gets the flag.
                if (roomLookup.LookupValue.ToLower() == Room.ToLower())
                {
                    computer[FieldNames.InternetAccessLock] = Internetlock;
                    computer.Update();
                }
            }

            return statusReport;
        }

        /// <summary>
        /// Rebuilds the firewall description of a class from its current category and priority
        /// settings. It writes the description to the group named by the firewall prefix plus the
        /// cleaned class name. The lock of single students is applied in updateClass.
        /// </summary>
        internal StatusReport handleClassInternetLock(string ClassName, Boolean Internetlock, SPItemEventProperties properties)
        {
            string name = ClassName;

            string description = getFirewallDescription(properties, "200");
            // Example: prefix FW_ and class name "5 a" give the group name FW_5a. The minimum
            // priority 200 is used because class items carry no priority of their own.
            WebServicesConfiguration.GroupDirectoryServiceClient.updateGroupWithDescription(getFirewallPrefix() + RemoveSpecialCharacters(name), description);

            return statusReport.CreateSuccessFullStatusReport();
        }

        /// <summary>
        /// Sets the directory flag that stops a user from changing their own password. It uses a
        /// domain context from System.DirectoryServices.AccountManagement, bound to the configured
        /// domain. A CanChangePassword value of true clears UserCannotChangePassword. Any failure,
        /// including a user that FindByIdentity cannot find (it then returns null), goes to the
        /// SharePoint trace log and is not rethrown, so creating or updating the user carries on.
        /// </summary>
        internal void UserCanChangePassword(string Username, Boolean CanChangePassword)
        {
            try
            {
                PrincipalContext dpc = new PrincipalContext(ContextType.Domain,
                CommonService.GetDomain(), "<service-account>", "<service-password>");

                UserPrincipal user = UserPrincipal.FindByIdentity(dpc, Username);

                user.UserCannotChangePassword = !CanChangePassword;
                user.Save();
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diag = SPDiagnosticsService.Local;
                SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.High, EventSeverity.ErrorCritical);
                diag.WriteTrace(0, cat, TraceSeverity.High, "Passworteinstellungen des Benutzers konnten nicht gespeichert werden! " + ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Works like UserCanChangePassword but copies the argument straight into
        /// PasswordNeverExpires. Failures are traced in the same way and are not rethrown.
        /// </summary>
        internal void PasswordNeverExpires(string Username, Boolean PasswordNeverExpires)
        {
            try
            {
                PrincipalContext dpc = new PrincipalContext(ContextType.Domain,
                CommonService.GetDomain(), "<service-account>", "<service-password>");

                UserPrincipal user = UserPrincipal.FindByIdentity(dpc, Username);

                user.PasswordNeverExpires = PasswordNeverExpires;
                user.Save();
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diag = SPDiagnosticsService.Local;
                SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.High, EventSeverity.ErrorCritical);
                diag.WriteTrace(0, cat, TraceSeverity.High, "Passworteinstellungen des Benutzers konnten nicht gespeichert werden! " + ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates the directory account for a new student item and prepares the item's values. The
        /// password is checked and masked first, then class and school type are resolved from the
        /// chosen class item and the account is created. Password flags and groups come after
        /// creation because they need the user name that the service returns. A canceled report
        /// comes back, with no directory change, for a short password or a missing or temporary
        /// class or type.
        /// </summary>
        internal StatusReport addStudent(SPItemEventProperties properties)
        {
            SPItemEventDataCollection afterProperties = properties.AfterProperties;
            SPValueHelper spListItemData = new SPValueHelper();

            // The names are trimmed inside AfterProperties, so both the directory and the saved
            // item get the trimmed value.
            if (properties.AfterProperties[FieldNames.FirstName] != null)
                properties.AfterProperties[FieldNames.FirstName] = properties.AfterProperties[FieldNames.FirstName].ToString().Trim();

            if (properties.AfterProperties[FieldNames.LastName] != null)
                properties.AfterProperties[FieldNames.LastName] = properties.AfterProperties[FieldNames.LastName].ToString().Trim();

            string Password = string.Empty;
            // A typed password must be at least getPasswordLength characters long. An empty or
            // missing password falls back to the student default, which must meet the same length.
            // Example: with PasswordLength 8, abc123 cancels the event, and an empty field uses
            // StudentDefaultPassword.
            if (afterProperties[FieldNames.Password] != null && afterProperties[FieldNames.Password].ToString().Length > 0)
            {
                if (afterProperties[FieldNames.Password].ToString().Length < getPasswordLength())
                    return statusReport.CreateCanceledStatusReport("Bitte geben Sie ein längeres Passwort ein!");

                Password = afterProperties[FieldNames.Password].ToString();
            }
            else
            {
                List<string> pwconfig = getPasswordConfig();
                // Index 0 of getPasswordConfig is the student default; addTeacher reads index 1.
                Password = pwconfig[0].ToString();
                if (Password.Length < getPasswordLength())
                    return statusReport.CreateCanceledStatusReport("Das standardmäßig hinterlegte Passwort ist zu kurz!");
            }
            // The real password stays in the local Password. The field saved with the list item
            // receives only this fixed text.
            properties.AfterProperties[FieldNames.Password] = "**wird nicht angezeigt**";

            // The Kennwortzuruecksetzen field must be present in AfterProperties, because ToString
            // is called on it. Its value is lowered before the comparison with "true" further
            // down, so True and TRUE both trigger needToChangePassword.
            string ForceToChangePassword = afterProperties["Kennwortzuruecksetzen"].ToString().ToLower();

            string schoolClass = getSchoolClass(properties);
            string schoolType = getSchoolTypeFromClass(properties);

            // getSchoolTypeFromClass and getSchoolClass throw, rather than returning empty, when
            // the class item cannot be read. These checks therefore catch only empty values stored
            // in the class or school type items. Classes whose title contains versetzen_temp_, in
            // any case, are the temporary classes made by SetTempClassToStudents.
            if (schoolType == string.Empty || schoolType == null)
                return statusReport.CreateCanceledStatusReport("Fehler: Schulart konnte nicht ermittelt werden.");
            else if (schoolClass == string.Empty)
                return statusReport.CreateCanceledStatusReport("Fehler: Schulklasse konnte nicht ermittelt werden.");
            else if (schoolClass.ToLower().Contains("versetzen_temp_"))
            {
                return statusReport.CreateCanceledStatusReport("Sie dürfen keine Schüler in temporären Klassen anlegen!");
            }
            else
            {
                string Username = "";
                if (afterProperties["Benutzername"] != null)
                {
                    Username = afterProperties["Benutzername"].ToString();
                }

                // The class's own year from the core service and the configured SchoolYear are
                // compared at the end. When they differ, the new student goes through
                // MoveStudentToNewClass.
                string classYearFromClassName = GetClassYearFromFolder(schoolClass);
                string schoolyearFromConfiguration = getSchuljahr();

                // An empty eMail is replaced by an address built from the user name as requested,
                // before the service settles the final name. The eMail field must be present in
                // AfterProperties.
                if (String.IsNullOrEmpty(afterProperties[FieldNames.eMail].ToString()))
                { properties.AfterProperties[FieldNames.eMail] = getAutomaticEmail(Username, userType.student); }

                // The name that the service reports in UserInfo replaces the requested one. It is
                // written back so the list item stores it, and every later call uses it.
                statusReport = WebServicesConfiguration.UserDirectoryServiceClient.addStudent(afterProperties[FieldNames.FirstName].ToString(), afterProperties[FieldNames.LastName].ToString(), Username, Password, properties.AfterProperties[FieldNames.eMail].ToString(), schoolType, schoolClass);
                properties.AfterProperties["Benutzername"] = statusReport.UserInfo;
                Username = statusReport.UserInfo;

                if (ForceToChangePassword == "true")
                    WebServicesConfiguration.UserDirectoryServiceClient.needToChangePassword(Username, true);

                if (properties.AfterProperties["KennwortAenderbar"] != null)
                {
                    UserCanChangePassword(Username, Convert.ToBoolean(properties.AfterProperties["KennwortAenderbar"]));
                }

                if (properties.AfterProperties["PasswordNeverExpires"] != null)
                {
                    PasswordNeverExpires(Username, Convert.ToBoolean(properties.AfterProperties["PasswordNeverExpires"]));
                }

                // With the firewall on, the student joins the class firewall group (prefix plus
                // cleaned class title). The student also joins exactly one of the two user
                // internet groups, chosen by the lock flag.
                if (IsFirewallActivated())
                {
                    WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(Username, getFirewallPrefix() + RemoveSpecialCharacters(schoolClass));

                    if (Convert.ToBoolean(properties.AfterProperties[FieldNames.InternetAccessLock]))
                    {
                        WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(Username, FieldNames.UserNoInternetGroup);
                    }
                    else
                    {
                        WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(Username, FieldNames.UserInternetGroup);
                    }
                }

                // Example: school type GS, class "5 a" and SchoolYear 7 give G_Schueler,
                // G_Schueler_GS and G_Schueler_GS_5a_7. The year suffix is appended without
                // cleaning.
                WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(Username, "G_Schueler");
                WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(Username, "G_Schueler_" + RemoveSpecialCharacters(schoolType));
                WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(Username, "G_Schueler_" + RemoveSpecialCharacters(schoolType) + "_" + RemoveSpecialCharacters(schoolClass) + "_" + schoolyearFromConfiguration);


                statusReport.UserInfo = Username;

                // Both year arguments are the class's own year. When that year is not empty, it
                // already differs from SchoolYear, so MoveStudentToNewClass also moves the class's
                // current students into a temporary class. Because newStudent is true, the target
                // class serves as the source, and the old-site, file system and group moves are
                // skipped.
                if (schoolyearFromConfiguration != classYearFromClassName)
                {
                    MoveStudentToNewClass(properties, true, classYearFromClassName, classYearFromClassName);
                }

                return statusReport;
            }
        }

        /// <summary>
        /// Returns the default passwords in a fixed order, student at index 0 and teacher at index
        /// 1. Callers index into the list, so the order must stay as it is.
        /// </summary>
        private List<string> getPasswordConfig()
        {
            List<string> pwconfig = new List<string>();

            string defaultpassword_teacher = CommonService.GetSettingItem("TeacherDefaultPassword").ToString();
            string defaultpassword_student = CommonService.GetSettingItem("StudentDefaultPassword").ToString();
            pwconfig.Add(defaultpassword_student);
            pwconfig.Add(defaultpassword_teacher);
            return pwconfig;
        }

        /// <summary>
        /// Convert.ToInt32 throws when the PasswordLength setting is not numeric. That ends
        /// addStudent, addTeacher or updateUser at their first length check.
        /// </summary>
        private int getPasswordLength()
        {
            return Convert.ToInt32(CommonService.GetSettingItem("PasswordLength"));
        }

        /// <summary>
        /// gets the student's schoolyear from the directory
        /// </summary>
        private static string getStudentSchoolYear(string Username)
        {
          
            // Binds to the current domain as the process identity, then opens the user's directory
            // entry by distinguished name and takes the school year from its department attribute.
            // A user that cannot be found, or a missing department, ends in a
            // NullReferenceException.
            PrincipalContext ouBindingContext = new PrincipalContext(ContextType.Domain);
            UserPrincipal currentStudent = UserPrincipal.FindByIdentity(ouBindingContext, Username);

            DirectoryEntry directoryEntry = new DirectoryEntry("LDAP://" + currentStudent.DistinguishedName);

            return GetSchoolYearFromString(directoryEntry.Properties["department"].Value.ToString());
        }

        /// <summary>
        /// Takes the digits before the first underscore, either at the very start of the text or
        /// right after a backslash, and returns them without the underscore and the backslash.
        /// Examples: 12_5a gives 12, and share\12_5a gives 12. A text without that pattern gives
        /// the empty string. Because \d* also matches no digits, a text that starts with an
        /// underscore matches and gives the empty string too.
        /// </summary>
        private static string GetSchoolYearFromString(string Text)
        {
            Regex schoolYearPattern = new Regex(@"(^\d*_|\\\d*_)");
            Match match = schoolYearPattern.Match(Text);

            if (match.Success)
            {
                return match.Value.Replace("_", "").Replace("\\", "");
            }
            else
                return "";
        }

        /// <summary>
        /// gets the schoolyear from configlist
        /// </summary>
        internal string getSchuljahr()
        {
            // The configured SchoolYear is the year suffix of class groups and the year prefix of
            // class folders. It is also compared with a class's own year to find out whether that
            // class belongs to another year.
            return CommonService.GetSettingItem("SchoolYear").ToString();
        }

        /// <summary>
        /// get prefix for firewall from config
        /// </summary>
        private string getFirewallPrefix()
        {
            // The prefix is put in front of cleaned class and project names to form their firewall
            // group names.
            return CommonService.GetSettingItem("FirewallPrefix").ToString();
        }

        /// <summary>
        /// builds a initialized email
        /// </summary>
        private string getAutomaticEmail(string userName, userType userType)
        {
            // Returns userName plus the configured suffix when automatic mail is switched on for
            // the user type. The two are joined with '@' unless the suffix already contains one.
            // When mail is off, or for user types other than student and teacher, the result is
            // the empty string. Example: user ab with suffix x gives ab@x, and suffix @x also
            // gives ab@x.
            string automaticEmail = "";
            string emailEnabledParameter = "StudentMailEnabled";
            string emailSuffixParameter = "StudentMailSuffix";

            switch (userType)
            {
                case userType.student:
                    emailEnabledParameter = "StudentMailEnabled";
                    emailSuffixParameter = "StudentMailSuffix";
                    break;
                case userType.teacher:
                    emailEnabledParameter = "TeacherMailEnabled";
                    emailSuffixParameter = "TeacherMailSuffix";
                    break;
                default:
                    return "";
            }

            bool automaticEmailEnabled = Convert.ToBoolean(CommonService.GetSettingItem(emailEnabledParameter));
            if (automaticEmailEnabled)
            {
                string emailSuffix = CommonService.GetSettingItem(emailSuffixParameter).ToString();

                if (emailSuffix.Contains('@'))
                    automaticEmail = userName + emailSuffix;
                else
                    automaticEmail = userName + "@" + emailSuffix;
            }

            return automaticEmail;
        }

        /// <summary>
        /// check if firewall is used at all
        /// </summary>
        private bool IsFirewallActivated()
        {
            // Each call is a fresh settings request to the service; addProject, for example, makes
            // one such call for every project member.
            return Convert.ToBoolean(CommonService.GetSettingItem("FirewallEnabled"));
        }

        /// <summary>
        /// Creates a teacher account and then registers the teacher in SharePoint. The directory
        /// steps follow addStudent with the teacher default password and without classes: create
        /// the account, write back the final name, apply password flags, fill in a mail address,
        /// then join G_Lehrer and G_Lehrer_ plus the type. After that, the teacher is added to this
        /// site's teacher group, to the exam site's member group and to a teacher group from the
        /// exam site step.
        /// </summary>
        internal StatusReport addTeacher(SPItemEventProperties properties)
        {
            SPItemEventDataCollection afterProperties = properties.AfterProperties;

            // The school type short name is read from the event, so the teacher item should point
            // at a school type. If it cannot be read, the result is the empty string and the type
            // group name becomes G_Lehrer_.
            string schooltype = getSchoolTypeShort(properties);

            if (properties.AfterProperties[FieldNames.FirstName] != null)
                properties.AfterProperties[FieldNames.FirstName] = properties.AfterProperties[FieldNames.FirstName].ToString().Trim();

            if (properties.AfterProperties[FieldNames.LastName] != null)
                properties.AfterProperties[FieldNames.LastName] = properties.AfterProperties[FieldNames.LastName].ToString().Trim();


            string Password = string.Empty;
            if (afterProperties[FieldNames.Password] != null && afterProperties[FieldNames.Password].ToString().Length > 0)
            {
                if (afterProperties[FieldNames.Password].ToString().Length < getPasswordLength())
                    return statusReport.CreateCanceledStatusReport("Bitte geben Sie ein längeres Passwort ein!");

                Password = afterProperties[FieldNames.Password].ToString();
            }
            else
            {
                List<string> pwconfig = getPasswordConfig();
                // Index 1 is the teacher default password. It is checked against a minimum length
                // of 6.
                Password = pwconfig[1].ToString();
                if (Password.Length < 6)
                    return statusReport.CreateCanceledStatusReport("Das standardmäßig hinterlegte Passwort ist zu kurz!");
            }
            properties.AfterProperties[FieldNames.Password] = "**wird nicht angezeigt**";

            string ForceToChangePassword = afterProperties["Kennwortzuruecksetzen"].ToString().ToLower();

            // Unlike in addStudent, the Benutzername field must be present in AfterProperties
            // here, because ToString is called on it.
            string username = afterProperties["Benutzername"].ToString();
            statusReport = WebServicesConfiguration.UserDirectoryServiceClient.addTeacher(afterProperties[FieldNames.FirstName].ToString(), afterProperties[FieldNames.LastName].ToString(), username, Password, afterProperties[FieldNames.eMail].ToString(), schooltype);
            properties.AfterProperties["Benutzername"] = statusReport.UserInfo;
            username = statusReport.UserInfo;

            if (ForceToChangePassword == "true")
                WebServicesConfiguration.UserDirectoryServiceClient.needToChangePassword(username, true);

            if (properties.AfterProperties["KennwortAenderbar"] != null)
            {
                UserCanChangePassword(username, Convert.ToBoolean(properties.AfterProperties["KennwortAenderbar"]));
            }

            if (properties.AfterProperties["PasswordNeverExpires"] != null)
            {
                PasswordNeverExpires(username, Convert.ToBoolean(properties.AfterProperties["PasswordNeverExpires"]));
            }
            // The automatic address needs the final user name, so it is built only after the
            // account exists and is sent with a second updateUser call. That call passes an empty
            // class, and its report replaces the creation report.
            if (String.IsNullOrEmpty(afterProperties[FieldNames.eMail].ToString()))
            {
                properties.AfterProperties[FieldNames.eMail] = getAutomaticEmail(username, userType.teacher);
                statusReport = WebServicesConfiguration.UserDirectoryServiceClient.updateUser(username, afterProperties[FieldNames.FirstName].ToString(), afterProperties[FieldNames.LastName].ToString(), properties.AfterProperties[FieldNames.eMail].ToString(), "", schooltype);
            }
            WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(username, "G_Lehrer");
            WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(username, "G_Lehrer_" + RemoveSpecialCharacters(schooltype));

            statusReport.UserInfo = username;

            try
            {
                // Site and web are reopened under elevation by site id, so the group change does
                // not depend on the current user's rights. A failure here is traced, and the exam
                // site step still runs.
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite parentSite = new SPSite(properties.Site.ID))
                    {
                        using (SPWeb parentWeb = parentSite.OpenWeb())
                        {
                            SPGroup teachersGroup = ListItemId.GetGroup(parentWeb, FieldNames.TeacherGroup);

                            if (teachersGroup != null)
                            {
                                SPUser newUser = properties.Web.EnsureUser(CommonService.GetDomain() + "\\" + properties.AfterProperties["Benutzername"].ToString());
                                teachersGroup.AddUser(newUser);
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diag = SPDiagnosticsService.Local;
                SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                diag.WriteTrace(0, cat, TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }

            // This block has no outer try. If the ExamUrl setting does not open a site, the
            // exception leaves addTeacher after the directory account already exists. Failures of
            // the group lookups and additions inside are traced instead.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite parentSite = new SPSite(CommonService.GetSettingItem("ExamUrl").ToString()))
                {
                    using (SPWeb parentWeb = parentSite.OpenWeb())
                    {
                        try
                        {
                            SPGroup examMemberGroup = ListItemId.GetGroup(parentWeb, FieldNames.ExamMemberGroup);


                            if (examMemberGroup != null)
                            {
                                SPUser newUser = parentWeb.EnsureUser(CommonService.GetDomain() + "\\" + properties.AfterProperties["Benutzername"].ToString());
                                examMemberGroup.AddUser(newUser);
                            }

                            SPGroup teachersGroup = ListItemId.GetGroup(properties.Web, FieldNames.TeacherGroup);

                            if (teachersGroup != null)
                            {
                                SPUser newUser = parentWeb.EnsureUser(CommonService.GetDomain() + "\\" + properties.AfterProperties["Benutzername"].ToString());
                                teachersGroup.AddUser(newUser);
                            }
                        }
                        catch (Exception ex)
                        {
                            SPDiagnosticsService diag = SPDiagnosticsService.Local;
                            SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                            diag.WriteTrace(0, cat, TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                        }
                    }
                }
            });

            return statusReport;
        }

        /// <summary>
        /// Deletes the computer named by the stored Title. A missing or empty title cancels without
        /// a directory call.
        /// </summary>
        internal StatusReport deleteComputer(SPItemEventProperties properties)
        {
            if (properties.ListItem[SPFieldNames.Title] != null && !string.IsNullOrEmpty(properties.ListItem[SPFieldNames.Title].ToString()))
                return WebServicesConfiguration.ComputerDirectoryServiceClient.deleteComputer(properties.ListItem[SPFieldNames.Title].ToString());
            else
                return statusReport.CreateCanceledStatusReport("Computer wurde nicht gefunden!");
        }

        /// <summary>
        /// A room with an empty title cancels; otherwise the room is deleted by title and the room
        /// client is closed. A null Title throws from ToString before the check.
        /// </summary>
        internal StatusReport deleteRoom(SPItemEventProperties properties)
        {
            SPListItem item = properties.ListItem;

            if (string.IsNullOrEmpty(item[FieldNames.Title].ToString()))
                return statusReport.CreateCanceledStatusReport();

            statusReport = WebServicesConfiguration.RoomDirectoryServiceClient.deleteRoom(item[FieldNames.Title].ToString());
            if (WebServicesConfiguration.RoomDirectoryServiceClient != null)
                WebServicesConfiguration.RoomDirectoryServiceClient.Close();
            return statusReport;
        }

        internal StatusReport deleteUser(string UserName, obvoTix.Shared.Enums.userType userType)
        {
            return WebServicesConfiguration.UserDirectoryServiceClient.deleteUser(UserName, userType);
        }

        /// <summary>
        /// Creates the directory objects for a new class and returns its directory name. That name
        /// is the school type short name, '_' and the cleaned title, so GS and "5 a" give GS_5a.
        /// With the firewall on, the shared class lock group and the class firewall group are
        /// created first. Then the class is created for the configured SchoolYear, and folder
        /// permissions are set when a drive rights choice is submitted. ExtractValue throws when
        /// Title is not submitted.
        /// </summary>
        internal string addClass(SPItemEventProperties properties)
        {
            string schooltype = getSchoolTypeShort(properties);

            string schoolclassdesc = schooltype + "_" + RemoveSpecialCharacters(ExtractValue(properties, FieldNames.Title).ToString());
            if (IsFirewallActivated())
            {
                // The shared class lock group is requested again for every new class, with a fixed
                // description.
                WebServicesConfiguration.GroupDirectoryServiceClient.addGroupWithDescription("OCTO_klassen_no_internet", "whitelist-only, octo-prio:991, Internetsperre für Klassen", groupType.firewall);


                string description = getFirewallDescription(properties, "200");
                WebServicesConfiguration.GroupDirectoryServiceClient.addGroupWithDescription(getFirewallPrefix() + RemoveSpecialCharacters(schoolclassdesc), description, groupType.firewall);


                // Empty categories on an add are filled from item 1 of the Basiseinstellungen
                // list. The saved class then shows the same defaults that getFirewallDescription
                // has already used for the group description. The FirewallCategories field must be
                // present in AfterProperties.
                if (String.IsNullOrEmpty(properties.AfterProperties[FieldNames.FirewallCategories].ToString()) && properties.EventType == SPEventReceiverType.ItemAdding)
                {
                    SPListItem defaultConfig = properties.Web.Lists["Basiseinstellungen"].Items.GetItemById(1);
                    properties.AfterProperties[FieldNames.FirewallCategories] = defaultConfig[FieldNames.FirewallCategories].ToString();
                }
            }

            WebServicesConfiguration.UserDirectoryServiceClient.AddClass(schoolclassdesc, schooltype, getSchuljahr());


            if (properties.AfterProperties[FieldNames.RechteLaufwerk] != null)
            {
                String sFolderName = "G_Schueler_" + RemoveSpecialCharacters(schooltype) + "_" + RemoveSpecialCharacters(schoolclassdesc) + "_" + getSchuljahr();
                // Only the three choice texts below change permissions, mapped to Write, Read and
                // Nothing. Any other text, such as the Schüler Vollzugriff that
                // SetTempClassToStudents stores, leaves the folder as it is. Example: SchoolYear
                // 7, type GS and directory name GS_5a give folder 7_GS_5a and group
                // G_Schueler_GS_GS_5a_7.
                switch (properties.AfterProperties[FieldNames.RechteLaufwerk].ToString())
                {
                    case "Schüler lesend und schreibend":
                        WebServicesConfiguration.UserDirectoryServiceClient.UpdateFolderPermissions(getSchuljahr() + "_" + schoolclassdesc, "Class", schooltype, "G_Schueler_" + schooltype + "_" + schoolclassdesc + "_" + getSchuljahr(), "Write");
                        break;
                    case "Schüler nur lesend":
                        WebServicesConfiguration.UserDirectoryServiceClient.UpdateFolderPermissions(getSchuljahr() + "_" + schoolclassdesc, "Class", schooltype, "G_Schueler_" + schooltype + "_" + schoolclassdesc + "_" + getSchuljahr(), "Read");
                        break;
                    case "Schüler Zugriff verweigern":
                        WebServicesConfiguration.UserDirectoryServiceClient.UpdateFolderPermissions(getSchuljahr() + "_" + schoolclassdesc, "Class", schooltype, "G_Schueler_" + schooltype + "_" + schoolclassdesc + "_" + getSchuljahr(), "Nothing");
                        break;
                    default:
                        break;
                }
            }

            return schoolclassdesc;
        }

        /// <summary>
        /// Builds a firewall description: comma-separated category names followed by octo-prio: and
        /// a number. Categories come from the submitted FirewallCategories value, or from the
        /// stored one when AfterProperties lacks the field. When there are none, an add falls back
        /// to the Basiseinstellungen defaults and every other event to allow-all. Example:
        /// categories 3;#news;#5;#edu on a class give news,edu,octo-prio:200, and no categories on
        /// a class update give allow-all,octo-prio:200.
        /// </summary>
        internal static string getFirewallDescription(SPItemEventProperties properties, string minPrio)
        {
            string categoriesDescription = "";
            string categoryString = "";

            try
            {
                // A missing submitted field makes ToString throw, which sends the read to the
                // stored item. On an add there is no stored item, so that second read throws out
                // of the method.
                categoryString = properties.AfterProperties[FieldNames.FirewallCategories].ToString();
            }
            catch
            {
                categoryString = properties.ListItem[FieldNames.FirewallCategories].ToString();
            }

            // SPFieldLookupValueCollection parses id;#value pairs; an empty string gives an empty
            // collection.
            SPFieldLookupValueCollection categorieLookup = new SPFieldLookupValueCollection(categoryString);

            if (categorieLookup != null && categorieLookup.Count > 0)
            {
                foreach (SPFieldLookupValue lookup in categorieLookup)
                {
                    categoriesDescription += lookup.LookupValue + ",";
                }
            }
            else if (properties.EventType == SPEventReceiverType.ItemAdding) //hier wir der default aus den Basiseinstellungen genommen für Projekte und Klasse
            {
                try
                {
                    SPListItem defaultConfig = properties.Web.Lists["Basiseinstellungen"].Items.GetItemById(1);

                    categoryString = defaultConfig[FieldNames.FirewallCategories].ToString();
                    categorieLookup = new SPFieldLookupValueCollection(categoryString);

                    if (categorieLookup != null && categorieLookup.Count > 0)
                    {
                        foreach (SPFieldLookupValue lookup in categorieLookup)
                        {
                            categoriesDescription += lookup.LookupValue + ",";
                        }
                    }
                    else
                    {
                        // A defaults item without categories also yields allow-all. If reading the
                        // defaults throws, the description has no category part and consists only
                        // of the priority.
                        categoriesDescription += "allow-all,";
                    }
                }
                catch
                {
                }
            }
            else
            {
                categoriesDescription += "allow-all,";
            }
                string priorityDescription = "";
            // Only project items carry their own priority. On the project list the submitted
            // FirewallPriorities value is used, else the stored one, and when that is empty
            // minPrio. Items from every other list get minPrio. Example: a project with priority
            // 300 gives octo-prio:300, and one without a priority gives octo-prio:550 when called
            // from updateProject or addProject.
            if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Project).ToString().ToUpper())
            {
                try
                {
                    if (string.IsNullOrEmpty(properties.AfterProperties[FieldNames.FirewallPriorities].ToString()))
                        priorityDescription = "octo-prio:" + minPrio;
                    else
                        priorityDescription = "octo-prio:" + properties.AfterProperties[FieldNames.FirewallPriorities].ToString();

                }
                catch
                {
                    // This branch runs when the submitted field is missing. On an add it throws,
                    // because there is no stored item to read.
                    if (string.IsNullOrEmpty(properties.ListItem[FieldNames.FirewallPriorities].ToString()))
                        priorityDescription = "octo-prio:" + minPrio;
                    else
                        priorityDescription = "octo-prio:" + properties.ListItem[FieldNames.FirewallPriorities].ToString();

                }
            }
            else
            {
                priorityDescription = "octo-prio:" + minPrio;
            }
            categoriesDescription += priorityDescription;

            return categoriesDescription;
        }

        /// <summary>
        /// Brings the members of G_Lehrer_ plus the short name in line with the Lehrer field. Every
        /// teacher in the stored field is removed first and every teacher in the submitted field is
        /// added afterwards, so a teacher found in both lists ends up a member. Example: stored A
        /// and B with submitted B and C remove A and B, then add B and C. The submitted Kuerzel
        /// wins over the stored one; if neither is present the method throws.
        /// </summary>
        internal StatusReport updateSchoolType(SPItemEventProperties properties)
        {
            string schooltype = "";
            var manager = SPClaimProviderManager.Local;


            if (properties.ListItem != null && properties.ListItem["Kuerzel"] != null)
                schooltype = properties.ListItem["Kuerzel"].ToString();

            if (properties.AfterProperties["Kuerzel"] != null)
                schooltype = properties.AfterProperties["Kuerzel"].ToString();

            if (string.IsNullOrEmpty(schooltype))
                throw new Exception("Kürzel der Schulart konnte nicht gefunden werden!");

            if (properties.ListItem != null && properties.ListItem["Lehrer"] != null)
            {
                SPFieldUserValueCollection teachersOld = new SPFieldUserValueCollection(properties.Web, properties.ListItem["Lehrer"].ToString());

                foreach (SPFieldUserValue teacher in teachersOld)
                {
                    SPUser tchr = teacher.User;
                    string principalName = manager.DecodeClaim(tchr.LoginName).Value;
                    principalName = Regex.Replace(principalName, @".*\\(.*)", @"$1", RegexOptions.None);
                    WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(principalName, "G_Lehrer_" + RemoveSpecialCharacters(schooltype));
                }
            }


            if (properties.AfterProperties["Lehrer"] != null)
            {

                SPFieldUserValueCollection teachers = new SPFieldUserValueCollection(properties.Web, properties.AfterProperties["Lehrer"].ToString());

                foreach (SPFieldUserValue teacher in teachers)
                {
                    // New entries are ensured by their lookup text, which adds them to the site if
                    // needed and yields a user with a claims login name.
                    SPUser tchr = properties.Web.EnsureUser(teacher.LookupValue);
                    string principalName = manager.DecodeClaim(tchr.LoginName).Value;
                    principalName = Regex.Replace(principalName, @".*\\(.*)", @"$1", RegexOptions.None);
                    WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(principalName, "G_Lehrer_" + RemoveSpecialCharacters(schooltype));
                }
            }

            return statusReport.CreateSuccessFullStatusReport();
        }

        /// <summary>
        /// Applies an edited class. Drive rights are set by choice text; then, with the firewall
        /// on, the class firewall description and the per-student lock group are updated. Class
        /// name and folder name both come from the stored Title, so a title changed in this same
        /// edit is not used yet.
        /// </summary>
        internal StatusReport updateClass(SPItemEventProperties properties)
        {
            string ClassName = properties.ListItem.Title;
            string schooltype = getSchoolTypeShort(properties);
            // schoolyear holds the stored Title here, the same text as ClassName.
            string schoolyear = properties.ListItem[SPBuiltInFieldId.Title].ToString();
            if (properties.AfterProperties[FieldNames.RechteLaufwerk] != null)
            {
                String sFolderName = "G_Schueler_" + RemoveSpecialCharacters(schooltype) + "_" + RemoveSpecialCharacters(schoolyear) + "_" + getSchuljahr();
                // Example: type GS and stored title 5a give folder 5a and group G_Schueler_GS_5a.
                switch (properties.AfterProperties[FieldNames.RechteLaufwerk].ToString())
                {
                    case "Schüler lesend und schreibend":
                        WebServicesConfiguration.UserDirectoryServiceClient.UpdateFolderPermissions(schoolyear, "Class", schooltype, "G_Schueler_" + schooltype + "_" + schoolyear, "Write");
                        break;
                    case "Schüler nur lesend":
                        WebServicesConfiguration.UserDirectoryServiceClient.UpdateFolderPermissions(schoolyear, "Class", schooltype, "G_Schueler_" + schooltype + "_" + schoolyear, "Read");
                        break;
                    case "Schüler Zugriff verweigern":
                        WebServicesConfiguration.UserDirectoryServiceClient.UpdateFolderPermissions(schoolyear, "Class", schooltype, "G_Schueler_" + schooltype + "_" + schoolyear, "Nothing");
                        break;
                    default:
                        break;
                }
            }
            if (IsFirewallActivated())
            {

                string description = getFirewallDescription(properties, "200");
                WebServicesConfiguration.GroupDirectoryServiceClient.updateGroupWithDescription(getFirewallPrefix() + RemoveSpecialCharacters(ClassName), description);

                // Students are found by this class item's id in their class lookup. With the lock
                // on, each student is added to OCTO_klassen_no_internet; with it off, each is
                // removed. Every student item must have a Benutzername.
                List<SPListItem> AssociatedStudents = getAssociatedStudentsFromClass(properties);


                if (Convert.ToBoolean(properties.AfterProperties[FieldNames.InternetAccessLock]))
                {
                    foreach (SPListItem student in AssociatedStudents)
                    {
                        WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(student["Benutzername"].ToString(), "OCTO_klassen_no_internet");
                    }
                }
                else
                {
                    foreach (SPListItem student in AssociatedStudents)
                    {
                        WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(student["Benutzername"].ToString(), "OCTO_klassen_no_internet");
                    }
                }
            }
            return statusReport.CreateSuccessFullStatusReport();
        }

        /// <summary>
        /// Applies an edited project. Folder permissions for the member group follow the drive
        /// rights choice, and with the firewall on the firewall description is rebuilt with a
        /// minimum priority of 550. Names come from the stored Title after RemoveSpecialCharacters,
        /// so "Chor AG" gives folder ChorAG and group G_Projekte_ChorAG_Mitglieder.
        /// </summary>
        internal StatusReport updateProject(SPItemEventProperties properties)
        {
            string ProjectName = properties.ListItem.Title;
            string description = "";
            if (properties.AfterProperties[FieldNames.RechteLaufwerk] != null)
            {
                String ProjektShortname = RemoveSpecialCharacters(ProjectName);
                String sFolderName = "G_Projekte_" + ProjektShortname + "_Mitglieder";
                switch (properties.AfterProperties[FieldNames.RechteLaufwerk].ToString())
                {
                    case "Schüler lesend und schreibend":
                        WebServicesConfiguration.UserDirectoryServiceClient.UpdateFolderPermissions(ProjektShortname, "Project", "", "G_Projekte_" + ProjektShortname + "_Mitglieder", "Write");
                        break;
                    case "Schüler nur lesend":
                        WebServicesConfiguration.UserDirectoryServiceClient.UpdateFolderPermissions(ProjektShortname, "Project", "", "G_Projekte_" + ProjektShortname + "_Mitglieder", "Read");
                        break;
                    case "Schüler Zugriff verweigern":
                        WebServicesConfiguration.UserDirectoryServiceClient.UpdateFolderPermissions(ProjektShortname, "Project", "", "G_Projekte_" + ProjektShortname + "_Mitglieder", "Nothing");
                        break;
                    default:
                        break;
                }
            }
            if (IsFirewallActivated())
            {
                description = getFirewallDescription(properties, "550");
                WebServicesConfiguration.GroupDirectoryServiceClient.updateGroupWithDescription(getFirewallPrefix() + RemoveSpecialCharacters(ProjectName), description);
            }
            return statusReport.CreateSuccessFullStatusReport();
        }

        /// <summary>
        /// Creates a project's directory groups and memberships. The name is the submitted Title,
        /// cleaned once; RemoveSpecialCharacters leaves only ASCII letters and digits, so the later
        /// cleanings do not change it. With the firewall on, the shared lock group, the project
        /// internet group and the project firewall group are created before members join them. The
        /// leader joins the _Leiter group and each member the _Mitglieder group; then the project
        /// folder is created and its permissions set.
        /// </summary>
        internal StatusReport addProject(SPItemEventProperties properties)
        {
            string Projectname = ExtractValue(properties, FieldNames.Title).ToString();
            Projectname = RemoveSpecialCharacters(Projectname);

            // Leader and member fields must be present in AfterProperties. The leader field holds
            // a single user value, the member field a collection.
            SPFieldUserValue projectLeaderUser = new SPFieldUserValue(properties.Web, properties.AfterProperties[FieldNames.ProjectLeader].ToString());
            SPFieldUserValueCollection projectMemberUsers = new SPFieldUserValueCollection(properties.Web, properties.AfterProperties[FieldNames.ProjectMember].ToString());

            var manager = SPClaimProviderManager.Local;

            if (IsFirewallActivated())
            {
                WebServicesConfiguration.GroupDirectoryServiceClient.addGroupWithDescription("OCTO_projekte_no_internet", "whitelist-only, octo-prio:992, Internetsperre für Projekte", groupType.firewall);

                string description = getFirewallDescription(properties, "550");
                WebServicesConfiguration.GroupDirectoryServiceClient.addGroup(FieldNames.ProjectInternetGroup, groupType.firewall);
                WebServicesConfiguration.GroupDirectoryServiceClient.addGroupWithDescription(getFirewallPrefix() + RemoveSpecialCharacters(Projectname), description, groupType.firewall);


                if (String.IsNullOrEmpty(properties.AfterProperties[FieldNames.FirewallCategories].ToString()) && properties.EventType == SPEventReceiverType.ItemAdding)
                {
                    SPListItem defaultConfig = properties.Web.Lists["Basiseinstellungen"].Items.GetItemById(1);
                    properties.AfterProperties[FieldNames.FirewallCategories] = defaultConfig[FieldNames.FirewallCategories].ToString();
                }
            }
                

            // When SPClaimProviderManager.Local is null, no leader or member joins any group, but
            // the groups, the project folder and its permissions are still created.
            if (manager != null)
            {
                string principalName = manager.DecodeClaim(projectLeaderUser.LookupValue).Value;
                principalName = Regex.Replace(principalName, @".*\\(.*)", @"$1", RegexOptions.None);

                WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(principalName, "G_Projekte_" + RemoveSpecialCharacters(Projectname) + "_Leiter");

                foreach (SPFieldUserValue projectmember in projectMemberUsers)
                {
                    string principalMemberName = manager.DecodeClaim(projectmember.LookupValue).Value;
                    principalMemberName = Regex.Replace(principalMemberName, @".*\\(.*)", @"$1", RegexOptions.None);

                    WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(principalMemberName, "G_Projekte_" + RemoveSpecialCharacters(Projectname) + "_Mitglieder");

                    if (IsFirewallActivated())
                    {
                        WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(principalMemberName, FieldNames.ProjectInternetGroup);
                        WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(principalMemberName, getFirewallPrefix() + RemoveSpecialCharacters(Projectname));

                        // Every member joins ProjectInternetGroup and the project firewall group.
                        // The lock flag then adds the member to OCTO_projekte_no_internet or
                        // removes them from it.
                        if (Convert.ToBoolean(properties.AfterProperties[FieldNames.InternetAccessLock]))
                        {
                            WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(principalMemberName, "OCTO_projekte_no_internet");
                        }
                        else
                        {
                            WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(principalMemberName, "OCTO_projekte_no_internet");
                        }
                    }
                }
            }


            WebServicesConfiguration.UserDirectoryServiceClient.AddProject("", Projectname);

            if (properties.AfterProperties[FieldNames.RechteLaufwerk] != null)
            {
                Projectname = RemoveSpecialCharacters(Projectname);
                String ProjektShortname = Projectname;
                String sFolderName = "G_Projekte_" + ProjektShortname + "_Mitglieder";
                switch (properties.AfterProperties[FieldNames.RechteLaufwerk].ToString())
                {
                    case "Schüler lesend und schreibend":
                        WebServicesConfiguration.UserDirectoryServiceClient.UpdateFolderPermissions(ProjektShortname, "Project", "", "G_Projekte_" + ProjektShortname + "_Mitglieder", "Write");
                        break;
                    case "Schüler nur lesend":
                        WebServicesConfiguration.UserDirectoryServiceClient.UpdateFolderPermissions(ProjektShortname, "Project", "", "G_Projekte_" + ProjektShortname + "_Mitglieder", "Read");
                        break;
                    case "Schüler Zugriff verweigern":
                        WebServicesConfiguration.UserDirectoryServiceClient.UpdateFolderPermissions(ProjektShortname, "Project", "", "G_Projekte_" + ProjektShortname + "_Mitglieder", "Nothing");
                        break;
                    default:
                        break;
                }
            }
            return statusReport.CreateSuccessFullStatusReport();
        }

        internal StatusReport addSchoolType(SPItemEventProperties properties)
        {
            string schoolType = getSchoolType(properties);
            string schoolTypeShort = getSchoolTypeShort(properties);


            // Each school type gets a teacher, student and school group. Only the short name is
            // passed through RemoveSpecialCharacters, so the prefix keeps its underscores.
            this.statusReport = WebServicesConfiguration.UserDirectoryServiceClient.AddSchoolType(schoolTypeShort);
            WebServicesConfiguration.GroupDirectoryServiceClient.addGroup("G_Lehrer_" + RemoveSpecialCharacters(schoolTypeShort), groupType.admin);
            WebServicesConfiguration.GroupDirectoryServiceClient.addGroup("G_Schueler_" + RemoveSpecialCharacters(schoolTypeShort), groupType.admin);
            WebServicesConfiguration.GroupDirectoryServiceClient.addGroup("G_Schule_" + RemoveSpecialCharacters(schoolTypeShort), groupType.admin);

            // updateSchoolType then fills the teacher group from the Lehrer field, and its report
            // replaces the one from AddSchoolType.
            return this.updateSchoolType(properties);
        }

        /// <summary>
        /// Removes a school type. First the G_Schule_ group named from the item's Title is deleted.
        /// Then every class item and every teacher item whose school type lookup points at this
        /// item is deleted; each Delete raises the delete events of its own list. A fresh success
        /// report is returned.
        /// </summary>
        internal StatusReport deleteSchoolType(SPItemEventProperties properties)
        {
            WebServicesConfiguration.GroupDirectoryServiceClient.deleteGroup("G_Schule_" + RemoveSpecialCharacters(properties.ListItem.Title.ToString()));

            List<SPListItem> associatedClasses = getAssociatedClassesFromSchoolType(properties);

            foreach (SPListItem schoolClass in associatedClasses)
            {
                schoolClass.Delete();
            }

            List<SPListItem> associatedTeacher = getAssociatedTeacherFromSchoolType(properties);

            foreach (SPListItem tchr in associatedTeacher)
            {
                tchr.Delete();
            }
            return new StatusReport().CreateSuccessFullStatusReport();
        }

        /// <summary>
        /// Returns a submitted value, or throws with the column name when the column is absent from
        /// AfterProperties. addClass and addProject use it for Title, so they need the title to be
        /// submitted.
        /// </summary>
        private static object ExtractValue(SPItemEventProperties properties, string column)
        {
            if (properties.AfterProperties[column] == null)//not in afterproperties when modifing
                throw new Exception(string.Format("Wert für Spalte {0} existiert nicht.", column));

            return properties.AfterProperties[column];
        }

        /// <summary>
        /// Removes a class. Temporary classes are refused with an exception. The class firewall
        /// group is deleted, every student of the class is deleted, and finally the class is
        /// deleted in the directory, with the current calendar year as the third argument.
        /// </summary>
        internal StatusReport deleteClass(SPItemEventProperties properties)
        {
            if (properties.ListItem.Title.ToLower().Contains("versetzen_temp_"))
            {
                throw new Exception("Temporäre Klassen können manuell nicht gelöscht werden!");
            }
            string schoolTypeShort = getSchoolTypeShort(properties);
            string schoolClass = properties.ListItem[FieldNames.Title].ToString();

            if (IsFirewallActivated())
            {
                WebServicesConfiguration.GroupDirectoryServiceClient.deleteGroup(getFirewallPrefix() + RemoveSpecialCharacters(schoolClass));
            }

            // All students get TimerJobCreation set to true and are saved in a first pass. Only
            // then does a second pass delete them.
            List<SPListItem> associatedStudents = getAssociatedStudentsFromClass(properties);

            foreach (SPListItem student in associatedStudents)
            {
                student["TimerJobCreation"] = true;
                student.Update();
            }
            foreach (SPListItem student in associatedStudents)
            {
                student.Delete();
            }

            return WebServicesConfiguration.UserDirectoryServiceClient.DeleteClass(schoolClass, schoolTypeShort, DateTime.Now.Year.ToString());

        }

        /// <summary>
        /// Deletes the leader group and the member group and, with the firewall on, the project
        /// firewall group. The result of that last delete becomes SuccessStatus of the shared
        /// report. Then the project folder is deleted. Without the firewall, the returned report is
        /// whatever an earlier call left in statusReport.
        /// </summary>
        internal StatusReport deleteProject(SPItemEventProperties properties)
        {
            string ProjektName = properties.ListItem.Title;

            WebServicesConfiguration.GroupDirectoryServiceClient.deleteGroup("G_Projekte_" + RemoveSpecialCharacters(ProjektName) + "_Leiter");
            WebServicesConfiguration.GroupDirectoryServiceClient.deleteGroup("G_Projekte_" + RemoveSpecialCharacters(ProjektName) + "_Mitglieder");

            if (IsFirewallActivated())
            {
                statusReport.SuccessStatus = WebServicesConfiguration.GroupDirectoryServiceClient.deleteGroup(getFirewallPrefix() + RemoveSpecialCharacters(ProjektName));
            }

            WebServicesConfiguration.UserDirectoryServiceClient.DeleteProject("", RemoveSpecialCharacters(ProjektName));

            return statusReport;
        }

        /// <summary>
        /// Returns the Title of the class the student item points at, submitted or stored. Callers
        /// use it as the class part of group and folder names.
        /// </summary>
        internal string getSchoolClass(SPItemEventProperties properties)
        {
            SPListItem schoolItem = this._getClassListItem(properties);

            return schoolItem[FieldNames.Title].ToString();
        }

        /// <summary>
        /// Returns the class item's NetworkDrive text; an empty field throws from ToString.
        /// </summary>
        internal string getSchoolClassAddress(SPItemEventProperties properties)
        {
            SPListItem schoolItem = this._getClassListItem(properties);

            return schoolItem[FieldNames.NetworkDrive].ToString();
        }

        /// <summary>
        /// Returns the school type's title for the current event. On the school types list itself
        /// it is the submitted Title. On other lists it is the text of the stored SchoolType lookup
        /// when a stored item exists, or else the title of the item whose id is submitted in
        /// SchulartenLookup. Errors are traced and return the empty string instead of an exception.
        /// </summary>
        internal string getSchoolType(SPItemEventProperties properties)
        {
            try
            {
                Guid schoolTypeListID = new Guid(ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper());

                SPList schoolTypesList = properties.Web.Lists.GetList(schoolTypeListID, true);

                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper())
                {
                    return properties.AfterProperties[FieldNames.Title].ToString();
                }
                else if (properties.ListItem != null)
                {
                    return getLookUpValue(properties.ListItem, FieldNames.SchoolType);
                }
                else if (properties.AfterProperties.GetEnumerator() != null)
                {
                    return getSchooltypeLookUpValue(properties);
                }

                else
                {
                    throw new Exception("Schulart konnte nicht geladen werden");
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diag = SPDiagnosticsService.Local;
                SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                diag.WriteTrace(0, cat, TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                return string.Empty;
            }
        }

        /// <summary>
        /// Handles the same three cases as getSchoolType but returns the Kuerzel. On updates the
        /// stored item wins, so a school type changed in the same edit is not seen here; updateUser
        /// reads the submitted id separately. Errors are traced and return the empty string.
        /// </summary>
        internal string getSchoolTypeShort(SPItemEventProperties properties)
        {
            try
            {
                Guid schoolTypeListID = new Guid(ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper());

                SPList schoolTypesList = properties.Web.Lists.GetList(schoolTypeListID, true);

                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.SchoolTypes).ToString().ToUpper())
                {
                    return properties.AfterProperties[FieldNames.Kuerzel].ToString();
                }
                else if (properties.ListItem != null)
                {
                    SPFieldLookupValue schoolTypeLookup = new SPFieldLookupValue(properties.ListItem[FieldNames.SchoolTypeLookup].ToString());

                    SPListItem schoolTypeItem = schoolTypesList.Items.GetItemById(schoolTypeLookup.LookupId);

                    return schoolTypeItem[FieldNames.Kuerzel].ToString();
                }
                else if (properties.AfterProperties.GetEnumerator() != null)
                {
                    return getSchooltypeLookUpValueShort(properties);
                }

                else
                {
                    throw new Exception("Schulart konnte nicht geladen werden");
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diag = SPDiagnosticsService.Local;
                SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                diag.WriteTrace(0, cat, TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                return string.Empty;
            }
        }

        /// <summary>
        /// Scans the school types list and returns the Kuerzel of the first item whose own
        /// SchoolTypeLookup text equals schoolType exactly, case included. No match, an empty list
        /// or an error gives the empty string.
        /// </summary>
        internal string getSchoolTypeShortByTitle(string schoolType, SPWeb web)
        {
            try
            {
                Guid schoolTypeListID = new Guid(ListItemId.GetListByUrl(web, FieldNames.SchoolTypes).ToString().ToUpper());

                SPList schoolTypesList = web.Lists.GetList(schoolTypeListID, true);

                SPListItemCollection schoolTypes = schoolTypesList.Items;

                if (schoolTypes.Count > 0)
                {
                    foreach (SPListItem _schoolType in schoolTypes)
                    {
                        SPFieldLookupValue localSchoolType = new SPFieldLookupValue(_schoolType[FieldNames.SchoolTypeLookup].ToString());

                        if (localSchoolType.LookupValue != schoolType)
                            continue;

                        return _schoolType[FieldNames.Kuerzel].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diag = SPDiagnosticsService.Local;
                SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                diag.WriteTrace(0, cat, TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the Kuerzel of the school type item with this id. A missing id makes GetItemById
        /// throw, which is traced and returns the empty string. updateUser uses it for a teacher's
        /// submitted school type.
        /// </summary>
        internal string getSchoolTypeShortByID(int schoolTypeID, SPWeb web)
        {
            try
            {
                Guid schoolTypeListID = new Guid(ListItemId.GetListByUrl(web, FieldNames.SchoolTypes).ToString().ToUpper());

                SPList schoolTypesList = web.Lists.GetList(schoolTypeListID, true);

                SPListItem _schoolType = schoolTypesList.GetItemById(schoolTypeID);

                return _schoolType[FieldNames.Kuerzel].ToString();
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diag = SPDiagnosticsService.Local;
                SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                diag.WriteTrace(0, cat, TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                return string.Empty;
            }
        }

        /// <summary>
        /// Lists every item of the list that a lookup field points to as id and display text pairs,
        /// sorted by the displayed field. A field that is not of type Lookup throws SPException. An
        /// item with an empty display field throws from ToString.
        /// </summary>
        public static List<SPFieldLookupValue> getLookupFieldValues(SPList list, string fieldName)
        {
            List<SPFieldLookupValue> result = new List<SPFieldLookupValue>();
            SPField field = list.Fields.GetField(fieldName);
            if (field.Type != SPFieldType.Lookup)
                throw new SPException(String.Format("The field {0} is not a lookup field.", fieldName));
            SPFieldLookup lookupField = field as SPFieldLookup;
            SPList lookupList = list.ParentWeb.Lists[Guid.Parse(lookupField.LookupList)];
            SPQuery query = new SPQuery();
            // Only an OrderBy is set, so the query has no filter and returns all items in that
            // order.
            query.Query = String.Format(@"<OrderBy><FieldRef Name='{0}'/></OrderBy>", lookupField.LookupField);
            foreach (SPListItem item in lookupList.GetItems(query))
            {
                result.Add(new SPFieldLookupValue(item.ID, item[lookupField.LookupField].ToString()));
            }
            return result;
        }

        /// <summary>
        /// Returns the text part of a stored lookup value, so 4;#Primary gives Primary.
        /// </summary>
        internal string getLookUpValue(SPListItem listItem, string fieldName)
        {
            return new SPFieldLookupValue(listItem[fieldName] as string).LookupValue as string;
        }

        /// <summary>
        /// Collects every class item whose SchoolTypeLookup id equals the id of the item that
        /// raised the event. The whole class list is read under elevation through a site opened by
        /// id. Every class must have a school type, because an empty lookup throws from ToString.
        /// </summary>
        private List<SPListItem> getAssociatedClassesFromSchoolType(SPItemEventProperties properties)
        {
            List<SPListItem> classes = new List<SPListItem>();
            int schoolItem = properties.ListItemId;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite parentSite = new SPSite(properties.SiteId))
                {
                    using (SPWeb parentWeb = parentSite.OpenWeb())
                    {
                        SPList classesList = parentWeb.Lists.GetList(new Guid(ListItemId.GetListByUrl(parentWeb, FieldNames.Class).ToString()), true);

                        SPListItemCollection allClasses = classesList.Items;

                        foreach (SPListItem schoolClass in allClasses)
                        {
                            SPFieldLookupValue schoolTypeLookUp = new SPFieldLookupValue(schoolClass[FieldNames.SchoolTypeLookup].ToString());

                            if (schoolTypeLookUp.LookupId == schoolItem)
                                classes.Add(schoolClass);
                        }
                    }
                }
            });

            return classes;
        }

        /// <summary>
        /// Works like the class search, for the teacher list: it returns every teacher item whose
        /// SchoolTypeLookup id equals the event item's id.
        /// </summary>
        private List<SPListItem> getAssociatedTeacherFromSchoolType(SPItemEventProperties properties)
        {
            List<SPListItem> teacher = new List<SPListItem>();
            int schoolItem = properties.ListItemId;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite parentSite = new SPSite(properties.SiteId))
                {
                    using (SPWeb parentWeb = parentSite.OpenWeb())
                    {
                        SPList teacherList = parentWeb.Lists.GetList(new Guid(ListItemId.GetListByUrl(parentWeb, FieldNames.Teacher).ToString()), true);

                        SPListItemCollection allClasses = teacherList.Items;

                        foreach (SPListItem tchr in allClasses)
                        {
                            SPFieldLookupValue schoolTypeLookUp = new SPFieldLookupValue(tchr[FieldNames.SchoolTypeLookup].ToString());

                            if (schoolTypeLookUp.LookupId == schoolItem)
                                teacher.Add(tchr);
                        }
                    }
                }
            });

            return teacher;
        }

        /// <summary>
        /// Returns every student item whose class lookup id equals the id of the class item that
        /// raised the event. updateClass and deleteClass act on this list.
        /// </summary>
        private List<SPListItem> getAssociatedStudentsFromClass(SPItemEventProperties properties)
        {
            List<SPListItem> students = new List<SPListItem>();
            int classItemId = properties.ListItemId;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite parentSite = new SPSite(properties.SiteId))
                {
                    using (SPWeb parentWeb = parentSite.OpenWeb())
                    {
                        SPList studentsList = parentWeb.Lists.GetList(new Guid(ListItemId.GetListByUrl(parentWeb, FieldNames.Student).ToString()), true);

                        SPListItemCollection allStudents = studentsList.Items;

                        foreach (SPListItem student in allStudents)
                        {
                            SPFieldLookupValue studentClassLookUp = new SPFieldLookupValue(student[FieldNames.ClassLookup].ToString());

                            if (studentClassLookUp.LookupId == classItemId)
                                students.Add(student);
                        }
                    }
                }
            });

            return students;
        }


        /// <summary>
        /// Resolves the submitted SchulartenLookup id, a plain number on adds, in the list titled
        /// Schularten and returns that item's title. TryGetList returns null when no such list
        /// exists, and GetItemById then fails.
        /// </summary>
        internal string getSchooltypeLookUpValue(SPItemEventProperties listItem)
        {
            SPList schulartenListe = listItem.Web.Lists.TryGetList("Schularten");

            int schulartId = Convert.ToInt32(listItem.AfterProperties["SchulartenLookup"].ToString());

            SPListItem schulart = schulartenListe.GetItemById(schulartId);

            return schulart.Title;

        }

        /// <summary>
        /// Works like getSchooltypeLookUpValue but returns the Kuerzel.
        /// </summary>
        internal string getSchooltypeLookUpValueShort(SPItemEventProperties listItem)
        {
            SPList schulartenListe = listItem.Web.Lists.TryGetList("Schularten");

            int schulartId = Convert.ToInt32(listItem.AfterProperties["SchulartenLookup"].ToString());

            SPListItem schulart = schulartenListe.GetItemById(schulartId);

            return schulart[FieldNames.Kuerzel].ToString();

        }

        /// <summary>
        /// Follows two lookups: from student to class through _getClassListItem, then from the
        /// class's SchoolType lookup id to the Schularten item, whose Kuerzel is returned. Unlike
        /// getSchoolTypeShort, it does not catch errors.
        /// </summary>
        internal string getSchoolTypeFromClass(SPItemEventProperties properties)
        {
            SPListItem schoolItem = this._getClassListItem(properties);

            SPFieldLookupValue schoolTypeLookUpValue = new SPFieldLookupValue(schoolItem[FieldNames.SchoolType].ToString());

            int schooltypeId = schoolTypeLookUpValue.LookupId;

            SPListItem schoolTypeItem = properties.Web.Lists["Schularten"].Items.GetItemById(schoolTypeLookUpValue.LookupId);

            return schoolTypeItem[FieldNames.Kuerzel].ToString();
        }

        /// <summary>
        /// Applies an edited computer in separate steps: firewall groups by the lock flag, a rename
        /// when the Title changed, the school device group, and a move when the room lookup id
        /// changed. The rename, device and move steps each swallow their exceptions, so a failed
        /// rename or a missing room leaves the computer unchanged without stopping the save. The
        /// result is the report of the last rename or move, or the shared statusReport when neither
        /// ran.
        /// </summary>
        internal StatusReport updateComputer(SPItemEventProperties properties)
        {
            SPItemEventDataCollection afterProperties = properties.AfterProperties;
            SPItem currentListItem = properties.ListItem;

            string roomName = string.Empty;
            string computerName = currentListItem[FieldNames.Title].ToString();

            if (IsFirewallActivated())
            {
                // The two conditions are complementary. Lock on puts the computer into the
                // no-internet group and takes it out of the internet group; lock off does the
                // reverse, so exactly one of the two memberships remains.
                if (Convert.ToBoolean(afterProperties[FieldNames.InternetAccessLock]))
                {
                    WebServicesConfiguration.ComputerDirectoryServiceClient.addtoGroup(computerName, FieldNames.ComputerNoInternetGroup);
                    WebServicesConfiguration.ComputerDirectoryServiceClient.removeFromGroup(computerName, FieldNames.ComputerInternetGroup);

                }

                if (!Convert.ToBoolean(afterProperties[FieldNames.InternetAccessLock]))
                {
                    WebServicesConfiguration.ComputerDirectoryServiceClient.addtoGroup(computerName, FieldNames.ComputerInternetGroup);
                    WebServicesConfiguration.ComputerDirectoryServiceClient.removeFromGroup(computerName, FieldNames.ComputerNoInternetGroup);
                }
            }

            try
            {
                // An unchanged Title skips the rename. A missing submitted Title throws, the
                // exception is swallowed and the old name is kept for the following steps.
                if (currentListItem[FieldNames.Title].ToString() != afterProperties[FieldNames.Title].ToString())
                {
                    statusReport = WebServicesConfiguration.ComputerDirectoryServiceClient.renameComputer(computerName, afterProperties[FieldNames.Title].ToString());
                    computerName = afterProperties[FieldNames.Title].ToString();
                }
            }
            catch
            { }

            try
            {
                // The device group is addressed by the submitted Title, which after a rename is
                // the computer's new name.
                if (Convert.ToBoolean(afterProperties["Schuleigen"]))
                { WebServicesConfiguration.ComputerDirectoryServiceClient.addtoGroup(afterProperties[FieldNames.Title].ToString(), FieldNames.SchoolDeviceGroup); }
                else
                { WebServicesConfiguration.ComputerDirectoryServiceClient.removeFromGroup(afterProperties[FieldNames.Title].ToString(), FieldNames.SchoolDeviceGroup); }
            }
            catch { }

            try
            {
                SPFieldLookupValue oldRoom = new SPFieldLookupValue(currentListItem[FieldNames.RoomLookup].ToString());
                string newRoomID = afterProperties[FieldNames.RoomLookup].ToString();

                // The stored lookup has the form id;#title, while the submitted one is a plain id.
                // Example: stored 4;#R101 and submitted 7 differ, so the computer moves to the
                // title of room 7.
                if (oldRoom.LookupId != Convert.ToInt32(newRoomID))
                {
                    Guid roomsListID = new Guid(ListItemId.GetListByUrl(properties.Web, FieldNames.ClassRoom).ToString());

                    SPList roomsList = properties.Web.Lists.GetList(roomsListID, true);

                    if (!string.IsNullOrEmpty(afterProperties[FieldNames.RoomLookup].ToString()))
                    {
                        int roomItemId = Convert.ToInt32(afterProperties[FieldNames.RoomLookup].ToString());
                        SPListItem roomItem = roomsList.GetItemById(roomItemId);
                        roomName = roomItem[FieldNames.Title].ToString();
                        if (roomName == string.Empty)
                            throw new Exception("Es wurde kein Raum angegeben");
                    }
                    else
                    {
                        throw new Exception("Es wurde kein Raum angegeben");
                    }
                    statusReport = WebServicesConfiguration.ComputerDirectoryServiceClient.moveComputer(computerName, roomName);
                }
            }
            catch
            { }

            return statusReport;
        }

        /// <summary>
        /// Renames the room when en_Title changed and returns the rename report. An unchanged name
        /// returns null, so callers must cope with a null report.
        /// </summary>
        internal StatusReport updateRoom(SPItemEventProperties properties)
        {
            SPItemEventDataCollection afterProperties = properties.AfterProperties;
            SPItem currentListItem = properties.ListItem;

            string currentName = (string)currentListItem[FieldNames.en_Title];
            string nameAfter = (string)afterProperties[FieldNames.en_Title];

            if (currentName != nameAfter)
                return WebServicesConfiguration.RoomDirectoryServiceClient.renameRoom(currentName, nameAfter);

            return null;
        }

        /// <summary>
        /// Applies an edited student or teacher item to the directory. Steps that address the
        /// account by oldUsername run first: reactivation, internet groups, password and password
        /// flags, and the school type move. Then comes the rename, and then the class move,
        /// updateUser and disableAccount by newUsername. Validation failures throw and reject the
        /// edit, while failures of the password flags are only traced.
        /// </summary>
        internal StatusReport updateUser(SPItemEventProperties properties)
        {
            SPItem currentListItem = properties.ListItem;
            SPItemEventDataCollection afterProperties = properties.AfterProperties;

            bool userNameRenamed = false;

            if (properties.AfterProperties[FieldNames.FirstName] != null)
                properties.AfterProperties[FieldNames.FirstName] = properties.AfterProperties[FieldNames.FirstName].ToString().Trim();

            if (properties.AfterProperties[FieldNames.LastName] != null)
                properties.AfterProperties[FieldNames.LastName] = properties.AfterProperties[FieldNames.LastName].ToString().Trim();

            string oldUsername = currentListItem["Benutzername"].ToString();

            string newUsername = currentListItem["Benutzername"].ToString();
            if (afterProperties["Benutzername"] != null)
                newUsername = afterProperties["Benutzername"].ToString();

            // Only the change from deactivated to active enables the account here. The opposite
            // change is applied last, after the rename, through disableAccount on the new name.
            if (!Convert.ToBoolean(properties.AfterProperties[FieldNames.IsDeactivated]))
            {

                if (Convert.ToBoolean(properties.ListItem[FieldNames.IsDeactivated]))
                {
                    statusReport = WebServicesConfiguration.UserDirectoryServiceClient.enableAccount(oldUsername);
                }

            }
            if (IsFirewallActivated())
            {
                if (Convert.ToBoolean(afterProperties[FieldNames.InternetAccessLock]))
                {
                    WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(oldUsername, FieldNames.UserNoInternetGroup);
                    WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(oldUsername, FieldNames.UserInternetGroup);

                }

                if (!Convert.ToBoolean(afterProperties[FieldNames.InternetAccessLock]))
                {
                    WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(oldUsername, FieldNames.UserInternetGroup);
                    WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(oldUsername, FieldNames.UserNoInternetGroup);
                }
            }

            try
            {
                // An empty new name throws before any rename; the catch only rethrows.
                if (oldUsername != newUsername)
                {
                    if (newUsername == string.Empty) //Kein Username gesetzt
                        throw new Exception("Benutzername kann nicht leer sein!");

                    userNameRenamed = true;
                }
            }
            catch
            {
                throw;
            }


            // A password is set only when both the submitted and the stored field exist and
            // differ. Saved items hold the masked text, so an untouched field compares equal and
            // nothing is set. An emptied field resets the account to the student default, for
            // teachers as well.
            if ((afterProperties[FieldNames.Password] != null) && (currentListItem[FieldNames.Password] != null))
            {
                if (afterProperties[FieldNames.Password].ToString() != currentListItem[FieldNames.Password].ToString())
                {
                    string Password = string.Empty;
                    if (afterProperties[FieldNames.Password].ToString().Length > 0) //MODIFY: Kennwort wurde gesetzt, also übernehmen
                    {
                        if (afterProperties[FieldNames.Password].ToString().Length < getPasswordLength())
                            throw new Exception("Bitte geben Sie ein längeres Passwort ein!");

                        Password = afterProperties[FieldNames.Password].ToString();
                    }
                    else //MODIFY: Kennwort wurde nicht gesetzt, also Standard oder kurzes Kennwort
                    {
                        List<string> pwconfig = getPasswordConfig();
                        Password = pwconfig[0].ToString();
                        if (Password.Length < getPasswordLength())
                            throw new Exception("Das standardmäßig hinterlegte Passwort ist zu kurz!");
                    }


                    WebServicesConfiguration.UserDirectoryServiceClient.setPassword(oldUsername, Password);
                    properties.AfterProperties[FieldNames.Password] = "**wird nicht angezeigt**";
                }
            }

            if (afterProperties["Kennwortzuruecksetzen"] != null)
            {
                if (afterProperties["Kennwortzuruecksetzen"].ToString().ToLower() == "true")
                    WebServicesConfiguration.UserDirectoryServiceClient.needToChangePassword(oldUsername, true);
            }

            if (properties.AfterProperties["KennwortAenderbar"] != null)
            {
                UserCanChangePassword(oldUsername, Convert.ToBoolean(properties.AfterProperties["KennwortAenderbar"]));
            }

            if (properties.AfterProperties["PasswordNeverExpires"] != null)
            {
                PasswordNeverExpires(oldUsername, Convert.ToBoolean(properties.AfterProperties["PasswordNeverExpires"]));
            }

            string schoolClass = "";
            string schooltype = "";
            string schoolTypePrevious = "";

            // For student items the class text is the configured SchoolYear, '_' and the class
            // title, for example 7_5a. It is computed again after the class move below.
            if (properties.ListId.ToString().ToUpper() == ListItemId.GetListByUrl(properties.Web, FieldNames.Student).ToString().ToUpper())
            {
                schooltype = this.getSchoolTypeFromClass(properties);
                schoolClass = this.getSchoolClass(properties);
                schoolClass = new CommonServiceClient().GetSettingItem("SchoolYear") + "_" + schoolClass;
            }


            // For teacher items, schooltype is the short name of the stored school type, because
            // getSchoolTypeShort prefers the stored item. schoolTypePrevious is the short name of
            // the submitted SchulartenLookup id, so it holds the newly chosen type. For items from
            // other lists both stay empty.
            if (properties.ListId.ToString().ToUpper() == ListItemId.GetListByUrl(properties.Web, FieldNames.Teacher).ToString().ToUpper())
            {
                schooltype = this.getSchoolTypeShort(properties);
                if (!string.IsNullOrEmpty(schooltype))
                {
                    int schooltypeNew = int.MinValue;

                    if (properties.AfterProperties["SchulartenLookup"] != null)
                        schooltypeNew = Convert.ToInt32(properties.AfterProperties["SchulartenLookup"].ToString());

                    if (schooltypeNew > 0)
                    {
                        schoolTypePrevious = this.getSchoolTypeShortByID(schooltypeNew, properties.Web);
                    }
                }
            }

            // When no submitted type was found, both names become equal and no move happens. For
            // students this is always the case, so their updateUser call gets the class's type.
            if (schoolTypePrevious == "")
            {
                schoolTypePrevious = schooltype;
            }

            // Example: stored type GS and submitted type MS call MoveTeacherToSchoolType(GS, MS,
            // name), remove the teacher from G_Lehrer_GS and add them to G_Lehrer_MS.
            if (schooltype != schoolTypePrevious)
            {
                statusReport = WebServicesConfiguration.UserDirectoryServiceClient.MoveTeacherToSchoolType(schooltype, schoolTypePrevious, newUsername);
                WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(newUsername, "G_Lehrer_" + RemoveSpecialCharacters(schooltype));
                WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(newUsername, "G_Lehrer_" + RemoveSpecialCharacters(schoolTypePrevious));
            }

            // The rename runs after all password, group and type changes, which address the
            // account by its old name. The updateUser call that follows uses newUsername.
            if (userNameRenamed)
            {
                WebServicesConfiguration.UserDirectoryServiceClient.renameUser(oldUsername, newUsername);
            }

            // For students the class is read again from the event. When the submitted class id
            // differs from the stored one, the student is moved; a temporary target class throws
            // and rejects the edit.
            if (properties.ListId.ToString().ToUpper() == ListItemId.GetListByUrl(properties.Web, FieldNames.Student).ToString().ToUpper())
            {

                schoolClass = getSchoolClass(properties);
                schooltype = getSchoolTypeFromClass(properties);

                if (currentListItem["KlassenLookup"] != null && properties.AfterProperties["KlassenLookup"] != null)
                {
                    SPFieldLookupValue currentClassValue = new SPFieldLookupValue(currentListItem["KlassenLookup"].ToString());
                    SPFieldLookupValue afterPropertiesClassValue = new SPFieldLookupValue(properties.AfterProperties["KlassenLookup"].ToString());
                    if (currentClassValue.LookupId != afterPropertiesClassValue.LookupId)
                    {
                        if (schoolClass.ToLower().Contains("versetzen_temp_"))
                        {
                            throw new Exception("Sie dürfen keine Schüler in temporäre Klassen versetzen!");
                        }
                        MoveStudentToNewClass(properties, false);
                    }
                }
                schoolClass = new CommonServiceClient().GetSettingItem("SchoolYear") + "_" + schoolClass;
            }

            string firstName = "";
            string lastName = "";
            string mail = "";

            // Each name and the mail fall back to the stored value when the field is not
            // submitted; a stored null throws from ToString.
            if (afterProperties[FieldNames.FirstName] != null)
                firstName = afterProperties[FieldNames.FirstName].ToString();
            else
                firstName = currentListItem[FieldNames.FirstName].ToString();

            if (afterProperties[FieldNames.LastName] != null)
                lastName = afterProperties[FieldNames.LastName].ToString();
            else
                lastName = currentListItem[FieldNames.LastName].ToString();

            if (afterProperties[FieldNames.eMail] != null)
                mail = afterProperties[FieldNames.eMail].ToString();
            else
                mail = currentListItem[FieldNames.eMail].ToString();

            // The school type sent here is the submitted one for teachers and the class's type for
            // students, cleaned by RemoveSpecialCharacters. The class part is empty for teachers.
            statusReport = WebServicesConfiguration.UserDirectoryServiceClient.updateUser(newUsername, firstName, lastName, mail, schoolClass, RemoveSpecialCharacters(schoolTypePrevious));

            // Deactivation comes last, on the new name, after every other change has reached the
            // account.
            if (afterProperties[FieldNames.IsDeactivated] != null)
            {
                if (Convert.ToBoolean(afterProperties[FieldNames.IsDeactivated]))
                {
                    statusReport = WebServicesConfiguration.UserDirectoryServiceClient.disableAccount(newUsername);
                }
            }
            return statusReport;
        }

        /// <summary>
        /// Counts the student items whose class lookup text equals tempClassName, ignoring case. It
        /// reads the whole student list of the school site under elevation. MoveStudentToNewClass
        /// deletes a temporary class when this count is 1.
        /// </summary>
        public int GetTempClassStudentCount(string tempClassName)
        {
            int studentCount = 0;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite spSite = new SPSite(WebServicesConfiguration.CommonService.GetSchoolUrl()))
                {
                    using (SPWeb spWeb = spSite.OpenWeb())
                    {
                        SPList students = spWeb.Lists[ListItemId.GetListByUrl(spWeb, FieldNames.Student)];
                        foreach (SPListItem item in students.Items)
                        {
                            SPFieldLookupValue studentClass = new SPFieldLookupValue(item["KlassenLookup"].ToString());
                            if (studentClass.LookupValue != null)
                            {
                                if (studentClass.LookupValue.ToLower() == tempClassName.ToLower())
                                {
                                    studentCount++;
                                }
                            }
                        }
                    }
                }
            });
            return studentCount;
        }
        /// <summary>
        /// Moves every student item that has a user name and sits in the class with id
        /// targetClassId into the temporary class tempClassName. The temporary class item is
        /// created on first use with the given school type id, empty firewall settings and the
        /// original network drive. Only list items change here; directory accounts are not touched.
        /// Each student has its own try, so one failure is logged and the others still move.
        /// </summary>
        public void SetTempClassToStudents(string tempClassName, string originalNetworkDrive, int targetClassId, int targetSchoolId)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite spSite = new SPSite(WebServicesConfiguration.CommonService.GetSchoolUrl()))
                {
                    using (SPWeb spWeb = spSite.OpenWeb())
                    {
                        SPList students = spWeb.Lists[ListItemId.GetListByUrl(spWeb, FieldNames.Student)];
                        SPList classes = spWeb.Lists[ListItemId.GetListByUrl(spWeb, FieldNames.Class)];
                        foreach (SPListItem item in students.Items)
                        {
                            SPFieldLookupValue studentClass = new SPFieldLookupValue(item["KlassenLookup"].ToString());
                            if (studentClass.LookupId != targetClassId)
                            {
                                continue;
                            }
                            if (item["Benutzername"] == null)
                            {
                                continue;
                            }
                            WriteLog("Versetzen", "VERSETZEN", "Versetze Schüler " + item["Benutzername"].ToString() + " von Zielklasse " + studentClass.LookupValue + " in die temporäre Klasse " + tempClassName + "...", LogLevels.Information, LogTypes.Filesystem);
                            try
                            {
                                // The class item creation and the student's class change are
                                // written between DisableHandleEventFiring and
                                // EnableHandleEventFiring.
                                EventFiring ef = new EventFiring();
                                ef.DisableHandleEventFiring();

                                SPListItem spUserClass = null;
                                // Every class item is compared by title, ignoring case, and the
                                // last match is kept. Example: tempClassName Versetzen_Temp_7_5a
                                // matches an item titled versetzen_temp_7_5a.
                                foreach (SPListItem sgroup in classes.Items)
                                {
                                    if (sgroup.Title.ToLower() == tempClassName.ToLower())
                                        spUserClass = sgroup;
                                }
                                if (spUserClass == null)
                                {
                                    spUserClass = classes.Items.Add();
                                    spUserClass["Title"] = tempClassName;
                                    spUserClass["SchulartenLookup"] = targetSchoolId;
                                    spUserClass["FirewallKategorie"] = "";
                                    spUserClass["FirewallPriorities"] = "";
                                    // This rights text is none of the three choices that addClass
                                    // and updateClass turn into permissions.
                                    spUserClass["RechteLaufwerk"] = "Schüler Vollzugriff";
                                    spUserClass["Netzlaufwerk"] = originalNetworkDrive;
                                    spUserClass.Update();
                                }
                                SPFieldLookupValue val = new SPFieldLookupValue(spUserClass.ID, spUserClass.Title);
                                item["KlassenLookup"] = val;
                                item.Update();
                                ef.EnableHandleEventFiring();
                            }
                            catch (Exception e)
                            {
                                WriteLog("Versetzen", "VERSETZEN", item["Benutzername"].ToString() + " konnte nicht in die temporäre Klasse " + tempClassName + " verschoben werden!" + e.Message, LogLevels.Error, LogTypes.Filesystem);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Moves a student, or places a new one, into the class submitted in KlassenLookup. It
        /// resolves source and target classes and their years. When the target's year differs from
        /// SchoolYear, it moves the target's current students into a temporary class. Then it
        /// creates the target class site through SharePointService, saves its URL as the class
        /// drive and moves the student's access from the old class site to the new one. For
        /// existing students it also moves files and groups in the directory. Errors are logged and
        /// rethrown, so the edit fails.
        /// </summary>
        private void MoveStudentToNewClass(SPItemEventProperties properties, bool newStudent, string currentSourceClassSchoolYear = "", string currentTargetClassSchoolYear = "")
        {
            string obvoTixSchoolDomain = CommonService.GetDomain() + @"\";

            try
            {
                // obvoTix-Service
                SharePointService serviceObvoTix = new SharePointService();

                // Zielklasse
                SPListItem targetClass = GetClassByID(Convert.ToInt32(properties.AfterProperties["KlassenLookup"]));

                //alte Klasse

                SPListItem sourceClass = null;
                // A new student has no earlier class, so the target also serves as the source. For
                // an existing student the source is the class in the stored lookup.
                if (newStudent)
                    sourceClass = targetClass;
                else
                    sourceClass = GetClassByID(new SPFieldLookupValue(properties.ListItem["KlassenLookup"].ToString()).LookupId);

                SPListItem sourceClassTempClass = null;
                // Both classes need a Netzlaufwerk, because it holds the URL of the class site
                // that the year lookup and the permission steps below open.
                if (targetClass["Netzlaufwerk"] == null || sourceClass["Netzlaufwerk"] == null)
                {
                    throw new Exception("Es konnten nicht alle Netzlaufwerke der Klassen gefunden werden!");
                }
                string sourceNetworkdrive = sourceClass["Netzlaufwerk"].ToString();
                string targetNetworkDrive = targetClass["Netzlaufwerk"].ToString();



                // Attribute ermitteln
                if (sourceClass.Title.ToLower().Contains("versetzen_temp_"))
                {
                    //es handelt sich um eine temporäre Klasse, daher ist die nun die Quellklasse !
                    SPList currentClassList = properties.Web.Lists["Klassen"];
                    // For a source titled Versetzen_Temp_7_5a, the year is read from 7_5a. If that
                    // year is 7, the class list is searched for a title equal to 5a, compared in
                    // lower case. That class becomes the source, and the temporary class is kept
                    // for the cleanup at the end.
                    string preViousSchoolYear = SharePointService.GetSchoolYearFromUrl(sourceClass.Title.ToLower().Replace("versetzen_temp_", ""));
                    foreach (SPListItem klass in currentClassList.Items)
                    {
                        string oldSchoolyear = "versetzen_temp_" + preViousSchoolYear;
                        if (klass.Title.ToLower() == sourceClass.Title.ToLower().Replace("versetzen_temp_" + preViousSchoolYear + "_", ""))
                        {
                            currentSourceClassSchoolYear = preViousSchoolYear;
                            sourceClassTempClass = sourceClass;
                            sourceClass = klass;
                        }
                    }
                }


                int targetClassSchoolType = targetClass.ID; //classId for serviceObvoTix

                string Username = "";
                // The stored user name is preferred. On an add there is no stored item, so the
                // submitted name is used.
                try
                {
                    Username = properties.ListItem["Benutzername"].ToString();
                }
                catch
                {
                    Username = properties.AfterProperties["Benutzername"].ToString();
                }
                WriteLog("Versetzen", "VERSETZEN", "Ziel-Klasse " + targetClass.Title + " wurde gefunden...", LogLevels.Information, LogTypes.Filesystem);
                if (targetClass == null)
                {
                    throw new Exception("Zielklasse wurde nicht gefunden");
                }

                String currentSchoolyear = getSchuljahr();
                // A year passed in by the caller wins. Otherwise the year is read from the class
                // drive URL and, when that yields nothing or throws, from the core service by
                // class title. The target year is found the same way.
                if (currentSourceClassSchoolYear == "")
                {
                    try
                    {
                        currentSourceClassSchoolYear = SharePointService.GetSchoolYearFromUrl(sourceNetworkdrive);
                    }
                    catch { }
                    if (currentSourceClassSchoolYear == "")
                        currentSourceClassSchoolYear = DirectoryService.GetClassYearFromFolder(sourceClass.Title);

                }

                if (currentTargetClassSchoolYear == "")
                {
                    try
                    {
                        currentTargetClassSchoolYear = SharePointService.GetSchoolYearFromUrl(targetNetworkDrive);
                    }
                    catch { }
                    if (currentTargetClassSchoolYear == "")
                    {
                        currentTargetClassSchoolYear = DirectoryService.GetClassYearFromFolder(targetClass.Title);
                    }

                }

                WriteLog("Versetzen", "VERSETZEN", "Schuljahr alter Klasse: " + currentSourceClassSchoolYear + ", Schuljahr Zielklasse: " + currentTargetClassSchoolYear + ", Neues Schuljahr (aus Basiseinstellungen): " + currentSchoolyear, LogLevels.Warning, LogTypes.Filesystem);
                WriteLog("Versetzen", "VERSETZEN", "Schüler " + Username + " wurden erfolgreich geladen!", LogLevels.Information, LogTypes.Filesystem);

                //SCHULJAHRESWECHCKSEL
                if (currentTargetClassSchoolYear != currentSchoolyear)
                {
                    // Example: target class 5a of year 6 with SchoolYear 7 moves all current
                    // students of 5a into Versetzen_Temp_6_5a, which keeps the old drive. Only
                    // after that does the target class get its new site.
                    SetTempClassToStudents("Versetzen_Temp_" + currentTargetClassSchoolYear + "_" + targetClass.Title, targetNetworkDrive, targetClass.ID, new SPFieldLookupValue(targetClass["SchulartenLookup"].ToString()).LookupId);
                }

                // Klassenordner am Arbeitsplatz anlegen

                String siteUrl = serviceObvoTix.addClassSiteCollection(properties, targetClass.Title, targetClass.ID, targetNetworkDrive, targetClass.ID, currentTargetClassSchoolYear);


                // Attribute Speichern
                targetClass.Web.AllowUnsafeUpdates = true;
                // The class drive now points at the new site's URL. sourceNetworkdrive and
                // targetNetworkDrive keep the old values for the steps below.
                targetClass["Netzlaufwerk"] = siteUrl;
                targetClass.Update();
                targetClass.Web.AllowUnsafeUpdates = false;
                WriteLog("Versetzen", "VERSETZEN", "Netzlaufwerk der Zielklasse " + targetClass.Title + " wurde erfolgreich aktualisiert!", LogLevels.Information, LogTypes.Filesystem);

                try
                {
                    WriteLog("Versetzen", "VERSETZEN", "Schüler " + Username + " wird versetzt...", LogLevels.Information, LogTypes.Filesystem);

                    SPSecurity.RunWithElevatedPrivileges(delegate ()
                    {
                        //erst Schüler aus der alten MySite entfernen. Erst dann kann Schule sie aus dem Benutzerprofil löschen!
                        try
                        {
                            // Only existing students have an old class site to leave. There, the
                            // Benutzer group gets Contributor on the web and the student is
                            // removed from it. Then the reader group gets Reader and the student
                            // is added to it, so the student keeps read access to the old class
                            // site.
                            if (!newStudent)
                            {
                                using (SPSite mysite = new SPSite(sourceNetworkdrive))
                                {
                                    mysite.AllowUnsafeUpdates = true;
                                    using (SPWeb spWeb = mysite.OpenWeb())
                                    {
                                        try
                                        {
                                            spWeb.AllowUnsafeUpdates = true;
                                            //MySite berechtigen
                                            WriteLog("Versetzen", "MYSITE", "Rechte von Schüler " + Username + " werden im Arbeitsbereich " + sourceNetworkdrive + " entfernt...", LogLevels.Information, LogTypes.Filesystem);
                                            SPGroup spUsergroup = spWeb.SiteGroups.GetByName(SiteGroupNames.Benutzer);

                                            SPRoleDefinition roleDefinition = spWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);

                                            SPRoleAssignment roleAssignment = new SPRoleAssignment(spUsergroup);
                                            roleAssignment.RoleDefinitionBindings.Add(roleDefinition);

                                            spWeb.RoleAssignments.Add(roleAssignment);

                                            SPUser spUser = spWeb.EnsureUser(obvoTixSchoolDomain + Username);

                                            spUsergroup.RemoveUser(spUser);
                                            spWeb.Update();
                                        }
                                        catch (Exception x)
                                        {
                                            WriteLog("Versetzen", "VERSETZEN", x.Message + "  -  Bitte führen Sie die Aktion ggf. manuell durch!", LogLevels.Error, LogTypes.Filesystem);
                                        }
                                        try
                                        {
                                            SPGroup spReadergroup = null;
                                            try
                                            {
                                                spReadergroup = spWeb.SiteGroups.GetByName(SiteGroupNames.Reader);
                                            }
                                            catch
                                            {
                                                // When the reader group cannot be found by name, a
                                                // group titled Leser is created with the current
                                                // user as owner. The group is then read back by that
                                                // title.
                                                spWeb.SiteGroups.Add("Leser", spWeb.CurrentUser, spWeb.CurrentUser, String.Empty);
                                                spWeb.Update();
                                            }
                                            spReadergroup = spWeb.SiteGroups["Leser"];
                                            SPRoleDefinition roleDefinition = spWeb.RoleDefinitions.GetByType(SPRoleType.Reader);

                                            SPRoleAssignment roleAssignment = new SPRoleAssignment(spReadergroup);
                                            roleAssignment.RoleDefinitionBindings.Add(roleDefinition);

                                            spWeb.RoleAssignments.Add(roleAssignment);



                                            spReadergroup = spWeb.SiteGroups.GetByName(SiteGroupNames.Reader);
                                            SPUser spUser = spWeb.EnsureUser(obvoTixSchoolDomain + Username);

                                            spReadergroup.AddUser(spUser);
                                            spWeb.Update();
                                            spWeb.AllowUnsafeUpdates = false;
                                        }
                                        catch (Exception x)
                                        {
                                            WriteLog("Versetzen", "MYSITE", "Leseberechtigungen für die alte Klassen-MySite konnten nicht hinzugefügt werden. " + x.Message + "  -  Bitte führen Sie die Aktion ggf. manuell durch!", LogLevels.Error, LogTypes.Filesystem);
                                        }
                                    }
                                    mysite.AllowUnsafeUpdates = false;
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            WriteLog("Versetzen", "MYSITE", "Leseberechtigungen für die alte Klassen-MySite konnten nicht hinzugefügt werden. " + x.Message + "  -  Bitte führen Sie die Aktion ggf. manuell durch!", LogLevels.Error, LogTypes.Filesystem);
                        }
                        // Neuen MySite berechtigten
                        using (SPSite mysite = new SPSite(siteUrl))
                        {
                            // On the new class site the Benutzer group gets Contributor on the web
                            // and the student is added to it. A failure is logged with a request
                            // to finish the step by hand.
                            mysite.AllowUnsafeUpdates = true;

                            using (SPWeb spWeb = mysite.OpenWeb())
                            {
                                try
                                {
                                    WriteLog("Versetzen", "MYSITE", "Schüler " + Username + " wird im Arbeitsbereich " + siteUrl + " berechtigt...", LogLevels.Information, LogTypes.Filesystem);
                                    spWeb.AllowUnsafeUpdates = true;
                                    SPGroup spUsergroup = spWeb.SiteGroups.GetByName(SiteGroupNames.Benutzer);

                                    SPRoleDefinition roleDefinition = spWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);

                                    SPRoleAssignment roleAssignment = new SPRoleAssignment(spUsergroup);
                                    roleAssignment.RoleDefinitionBindings.Add(roleDefinition);

                                    spWeb.RoleAssignments.Add(roleAssignment);

                                    SPUser spUser = spWeb.EnsureUser(obvoTixSchoolDomain + Username);
                                    spUsergroup.AddUser(spUser);
                                    spWeb.Update();

                                    spWeb.AllowUnsafeUpdates = false;
                                }
                                catch (Exception x)
                                {
                                    WriteLog("Versetzen", "VERSETZEN", x.Message + "  -  Bitte führen Sie die Aktion ggf. manuell durch!", LogLevels.Error, LogTypes.Filesystem);
                                }
                            }
                            mysite.AllowUnsafeUpdates = false;
                        }
                    });
                    WriteLog("Versetzen", "MYSITE", "Schüler " + Username + " wurde erfolgreich in den neuen Arbeitsbereich versetzt...", LogLevels.Information, LogTypes.Filesystem);
                    // Schüler im Dateisystem versetzen

                    // bisherige Klasse

                    SPListItem targetSchool = getSchoolTypeByID(new SPFieldLookupValue(targetClass[FieldNames.SchoolType].ToString()).LookupId);
                    // The school type items of both classes supply the Kuerzel used in directory
                    // names. For a new student both are the target's type.
                    SPListItem sourceSchool = getSchoolTypeByID(new SPFieldLookupValue(sourceClass[FieldNames.SchoolType].ToString()).LookupId);
                    if (!newStudent)
                    {
                        UserDirectoryServiceClient userDirectoryServiceClient = WebServicesConfiguration.UserDirectoryServiceClient;

                        string sourceClassTitle = "";
                        // Example: source 5a of year 6, target 6a, SchoolYear 7 and type GS for
                        // both give UpgradeClass(GS, 6_5a, GS, 7_6a, name).
                        string targetNetworkdrive = getSchuljahr() + "_" + targetClass.Title;

                        if (currentSourceClassSchoolYear != "")
                            sourceClassTitle = currentSourceClassSchoolYear + "_" + sourceClass.Title;
                        else
                            sourceClassTitle = sourceClass.Title;

                        WriteLog("Versetzen", "DATEISYSTEM", "Schüler " + Username + " in Dateisystem wird versetzt...", LogLevels.Information, LogTypes.Filesystem);
                        userDirectoryServiceClient.UpgradeClass(sourceSchool["Kuerzel"].ToString(), sourceClassTitle, targetSchool["Kuerzel"].ToString(), targetNetworkdrive, Username);
                    }
                    // Gruppen anpassen
                    if (!newStudent)
                    {
                        WriteLog("Versetzen", "DATEISYSTEM", "Gruppenzugehörigkeiten von " + Username + " werden angepasst...", LogLevels.Information, LogTypes.Filesystem);
                        // Continuing the example, the student leaves G_Schueler_GS_5a_6 and joins
                        // G_Schueler_GS_6a_7. The class titles enter these names as stored, while
                        // the type part is cleaned. The type groups and, with the firewall on, the
                        // class firewall groups are swapped the same way.
                        WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(Username, "G_Schueler_" + RemoveSpecialCharacters(sourceSchool["Kuerzel"].ToString()) + "_" + sourceClass.Title + "_" + currentSourceClassSchoolYear);
                        WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(Username, "G_Schueler_" + RemoveSpecialCharacters(targetSchool["Kuerzel"].ToString()) + "_" + targetClass.Title + "_" + getSchuljahr());


                        WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(Username, "G_Schueler_" + RemoveSpecialCharacters(sourceSchool["Kuerzel"].ToString()));
                        WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(Username, "G_Schueler_" + RemoveSpecialCharacters(targetSchool["Kuerzel"].ToString()));

                        if (IsFirewallActivated())
                        {
                            WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(Username, getFirewallPrefix() + RemoveSpecialCharacters(sourceClass.Title));
                            WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(Username, getFirewallPrefix() + RemoveSpecialCharacters(targetClass.Title));
                        }
                    }

                    if (sourceClassTempClass != null)
                    {
                        // The stored class of this student is still the temporary class at this
                        // point, since sourceClass was read from it. A count of 1 therefore means
                        // this student is the last one in it, and the temporary class item is
                        // deleted.
                        if (GetTempClassStudentCount((string)sourceClassTempClass.Title) == 1)
                        {
                            WriteLog("Versetzen", "VERSETZEN", "Temporäre Klasse " + (string)sourceClassTempClass.Title + " wird gelöscht...", LogLevels.Information, LogTypes.Filesystem);
                            EventFiring ef = new EventFiring();
                            ef.DisableHandleEventFiring();
                            sourceClassTempClass.Delete();
                            ef.EnableHandleEventFiring();
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteLog("Versetzen", "VERSETZEN", e.Message, LogLevels.Error, LogTypes.Filesystem);
                    throw;
                }
            }
            catch (Exception ex)
            {
                WriteLog("Versetzen", "VERSETZEN", ex.Message, LogLevels.Error, LogTypes.Filesystem);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the configured SchoolYear minus one as text, so 7 gives 6. A non-numeric setting
        /// makes Convert.ToInt32 throw.
        /// </summary>
        private static string getOldSchuljahr()
        {
            CommonServiceClient acs = WebServicesConfiguration.CommonService;
            string schuljahr = acs.GetSettingItem("SchoolYear").ToString();

            int schuljahrInt = Convert.ToInt32(schuljahr) - 1;

            schuljahr = Convert.ToString(schuljahrInt);

            return schuljahr;
        }

        /// <summary>
        /// Finds a class item by id by scanning the whole Klassen list of the school site under
        /// elevation. When no item matches, the result is null.
        /// </summary>
        public SPListItem GetClassByID(int ClassID)
        {
            SPListItem classItem = null;
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite sPSite = new SPSite(this.CommonService.GetSchoolUrl()))
                {
                    sPSite.AllowUnsafeUpdates = true;
                    using (SPWeb spWeb = sPSite.OpenWeb())
                    {
                        spWeb.AllowUnsafeUpdates = true;
                        SPList classes = spWeb.Lists[ListItemId.GetListByUrl(spWeb, "Klassen")];
                        foreach (SPListItem clItem in classes.Items)
                        {
                            if (clItem.ID == ClassID)
                            {
                                classItem = clItem;
                            }
                        }
                        spWeb.AllowUnsafeUpdates = false;
                    }
                    sPSite.AllowUnsafeUpdates = false;
                }
            });
            return classItem;
        }

        /// <summary>
        /// Copies the user name, the mail and a display name of the form first last from a student
        /// item into a UserInfo. Each missing or empty part becomes the empty string. The display
        /// name is set only when both names are present.
        /// </summary>
        private UserInfo ValidateAndSetUserInfoParams(SPListItem studentItem)
        {
            UserInfo user = new UserInfo();

            if (studentItem["Benutzername"] != null && !string.IsNullOrEmpty(studentItem["Benutzername"].ToString()))
                user.UserName = studentItem["Benutzername"].ToString();
            else
                user.UserName = string.Empty;

            if (studentItem[FieldNames.eMail] != null && !string.IsNullOrEmpty(studentItem[FieldNames.eMail].ToString()))
                user.Email = studentItem[FieldNames.eMail].ToString();
            else
                user.Email = string.Empty;

            if (studentItem[FieldNames.FirstName] != null && !string.IsNullOrEmpty(studentItem[FieldNames.FirstName].ToString())
                && studentItem[FieldNames.LastName] != null && !string.IsNullOrEmpty(studentItem[FieldNames.LastName].ToString()))
                user.Name = string.Format("{0} {1}", studentItem[FieldNames.FirstName].ToString(), studentItem[FieldNames.LastName].ToString());
            else
                user.Name = string.Empty;

            return user;
        }

        /// <summary>
        /// Produces the name part used in directory group and folder names. German umlauts and ß
        /// are spelled out, then every character other than ASCII letters and digits is dropped.
        /// Example: "Klasse 5ä/b" becomes Klasse5aeb. The output holds only 0-9, a-z and A-Z, so a
        /// second call gives the same result. A null input throws.
        /// </summary>
        internal static string RemoveSpecialCharacters(string OldString)
        {
            OldString = OldString.Replace("ä", "ae");
            OldString = OldString.Replace("ö", "oe");
            OldString = OldString.Replace("ü", "ue");
            OldString = OldString.Replace("ß", "ss");
            OldString = OldString.Replace("Ä", "Ae");
            OldString = OldString.Replace("Ö", "Oe");
            OldString = OldString.Replace("Ü", "Ue");

            return Regex.Replace(OldString, "[^0-9a-zA-Z]+", string.Empty);
        }

        /// <summary>
        /// Scans the Klassen list of the school site as the current user, without elevation, and
        /// returns the first item with the id, or null when none matches.
        /// </summary>
        public SPListItem getClassByID(int ClassID)
        {
            using (SPSite schoolSite = new SPSite(this.CommonService.GetSchoolUrl()))
            {
                using (SPWeb parentWeb = schoolSite.OpenWeb())
                {
                    SPList classes = parentWeb.Lists[ListItemId.GetListByUrl(parentWeb, "Klassen")];
                    foreach (SPListItem sItem in classes.Items)
                    {
                        if (sItem.ID == ClassID)
                        {
                            return sItem;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a school type item by id in the Schularten list of the school site, as the current
        /// user, or returns null. MoveStudentToNewClass reads the Kuerzel from the result, which
        /// throws when it is null.
        /// </summary>
        public SPListItem getSchoolTypeByID(int SchoolID)
        {
            using (SPSite schoolSite = new SPSite(this.CommonService.GetSchoolUrl()))
            {
                using (SPWeb parentWeb = schoolSite.OpenWeb())
                {
                    SPList classes = parentWeb.Lists[ListItemId.GetListByUrl(parentWeb, "Schularten")];
                    foreach (SPListItem sItem in classes.Items)
                    {
                        if (sItem.ID == SchoolID)
                        {
                            return sItem;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the groups for a new group item: a directory group and/or a SharePoint site
        /// group titled like the item, holding the users in Projektteilnehmer. Outside the rights
        /// management list only the directory group is made; on that list the CreateADGroup and
        /// CreateSPGroup fields decide. Any error is traced and swallowed, so the item is saved
        /// even when group creation fails.
        /// </summary>
        internal void addSecurityGroup(SPItemEventProperties properties)
        {
            try
            {
                string groupTitle = properties.AfterProperties["Title"].ToString();
                SPFieldUserValueCollection groupMember = new SPFieldUserValueCollection(properties.Web, properties.AfterProperties["Projektteilnehmer"].ToString());
                bool createSPGroup = false;
                bool createADGroup = true;

                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.RightsManagement).ToString().ToUpper())
                {
                     createSPGroup = Convert.ToBoolean(properties.AfterProperties["CreateSPGroup"])  ;
                     createADGroup = Convert.ToBoolean(properties.AfterProperties["CreateADGroup"]);
                }
                

                var manager = SPClaimProviderManager.Local;
                if (createADGroup)
                {
                    // add group to ad
                    if (!WebServicesConfiguration.GroupDirectoryServiceClient.GroupExists(groupTitle))
                    {
                        WebServicesConfiguration.GroupDirectoryServiceClient.addGroup(groupTitle, groupType.admin);

                        // add users to new group ad
                        foreach (SPFieldUserValue user in groupMember)
                        {
                            SPUser tchr = properties.Web.EnsureUser(user.LookupValue);
                            string principalName = manager.DecodeClaim(tchr.LoginName).Value;

                            principalName = Regex.Replace(principalName, @".*\\(.*)", @"$1", RegexOptions.None);

                            WebServicesConfiguration.GroupDirectoryServiceClient.addUserToGroup(groupTitle, principalName);
                        }
                    }
                }
                
                if (createSPGroup)
                {

                    // The current user becomes both the owner and the default member of the new
                    // site group.
                    properties.Web.SiteGroups.Add(groupTitle, properties.Web.CurrentUser, properties.Web.CurrentUser, "");
                    properties.Web.Update();

                    // add users to new group in actual site
                    foreach (SPFieldUserValue user in groupMember)
                    {
                        SPUser tchr = properties.Web.EnsureUser(user.LookupValue);

                        SPGroup SPgroup = properties.Web.SiteGroups.GetByName(groupTitle);
                        if (SPgroup != null)
                        {
                            SPgroup.AddUser(tchr);
                        }

                        SPgroup.Update();
                    }
                }
            }
            catch (Exception ex)
            {

                SPDiagnosticsService diag = SPDiagnosticsService.Local;
                SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                diag.WriteTrace(0, cat, TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Brings groups in line with an edited group item in four steps: a rename on a title
        /// change, creating or deleting group types whose flags changed, removing every stored
        /// member from the group under the new title, then adding every submitted member. Outside
        /// the rights management list the flags keep their defaults, directory group on and site
        /// group off. Failures of single steps are traced and the other steps continue.
        /// </summary>
        internal void updateSecurityGroup(SPItemEventProperties properties)
        {
            try
            {
                var manager = SPClaimProviderManager.Local;

                string oldTitle = "";
                string newTitle = "";
                try
                {
                    oldTitle = ((SPListItem)properties.ListItem)["Title"].ToString();
                    newTitle = properties.AfterProperties["Title"].ToString();
                }
                catch (Exception ex)
                {
                    SPDiagnosticsService diag = SPDiagnosticsService.Local;
                    SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                    diag.WriteTrace(0, cat, TraceSeverity.Unexpected, "Could not fetch group title", ex.StackTrace);
                }

                bool createSPGroupOld = false;
                bool createADGroupOld = true;
                bool createSPGroupNew = false;
                bool createADGroupNew = true;

                try
                {

                    if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.RightsManagement).ToString().ToUpper())
                    {
                        createSPGroupOld = Convert.ToBoolean(((SPListItem)properties.ListItem)["CreateSPGroup"]);
                        createADGroupOld = Convert.ToBoolean(((SPListItem)properties.ListItem)["CreateADGroup"]);
                        createSPGroupNew = Convert.ToBoolean(properties.AfterProperties["CreateSPGroup"]);
                        createADGroupNew = Convert.ToBoolean(properties.AfterProperties["CreateADGroup"]);
                    }
                }
                catch (Exception ex)
                {
                    SPDiagnosticsService diag = SPDiagnosticsService.Local;
                    SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                    diag.WriteTrace(0, cat, TraceSeverity.Unexpected, "Could not fetch group type settings", ex.StackTrace);
                }

                //Get projectMembers from both states
                SPFieldUserValueCollection projectMemberOld = null;
                if (((SPListItem)properties.ListItem)["Projektteilnehmer"] != null)
                    projectMemberOld = new SPFieldUserValueCollection(properties.Web, ((SPListItem)properties.ListItem)["Projektteilnehmer"].ToString());
                SPFieldUserValueCollection projectMemberNew = null;
                if (properties.AfterProperties["Projektteilnehmer"] != null)
                    projectMemberNew = new SPFieldUserValueCollection(properties.Web, properties.AfterProperties["Projektteilnehmer"].ToString());

                // A directory group is renamed by deleting the old group and creating the new
                // title if it does not exist yet; its members come back through the add step
                // below. A site group is renamed in place.
                if (oldTitle != newTitle)
                {
                    if (createADGroupOld)
                    {
                        WebServicesConfiguration.GroupDirectoryServiceClient.deleteGroup(oldTitle);
                        if (!WebServicesConfiguration.GroupDirectoryServiceClient.GroupExists(newTitle))
                        {
                            WebServicesConfiguration.GroupDirectoryServiceClient.addGroup(newTitle, groupType.admin);
                        }
                    }
                    if (createSPGroupOld)
                    {
                        try
                        {
                            SPGroup spGroup = properties.Web.SiteGroups.GetByName(oldTitle);
                            spGroup.Name = newTitle;
                            spGroup.Update();
                        }
                        catch (Exception ex)
                        {
                            SPDiagnosticsService diag = SPDiagnosticsService.Local;
                            SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                            diag.WriteTrace(0, cat, TraceSeverity.Unexpected, "Could not update group title", ex.StackTrace);
                        }
                    }
                }
                // Flag changes act on the new title: switching a group type on creates that group,
                // and switching it off deletes it.
                if (!createADGroupOld && createADGroupNew)
                    WebServicesConfiguration.GroupDirectoryServiceClient.addGroup(newTitle, groupType.admin);
                if (!createSPGroupOld && createSPGroupNew)
                {
                    try
                    {
                        properties.Web.SiteGroups.Add(newTitle, properties.Web.CurrentUser, properties.Web.CurrentUser, "");
                        properties.Web.Update();
                    }
                    catch (Exception ex)
                    {
                        SPDiagnosticsService diag = SPDiagnosticsService.Local;
                        SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                        diag.WriteTrace(0, cat, TraceSeverity.Unexpected, "Could not add SharePoint group", ex.StackTrace);
                    }
                }

                if (createADGroupOld && !createADGroupNew)
                    WebServicesConfiguration.GroupDirectoryServiceClient.deleteGroup(newTitle);
                if (createSPGroupOld && !createSPGroupNew)
                {
                    try
                    {
                        SPGroup spGroup = properties.Web.SiteGroups.GetByName(newTitle);
                        properties.Web.SiteGroups.RemoveByID(spGroup.ID);
                        properties.Web.Update();
                    }
                    catch (Exception ex)
                    {
                        SPDiagnosticsService diag = SPDiagnosticsService.Local;
                        SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                        diag.WriteTrace(0, cat, TraceSeverity.Unexpected, "Could not delete group", ex.StackTrace);
                    }
                }


                // Removal comes before addition, so users found in both lists end up members.
                // Example: stored A and B with submitted B and C remove A and B, then add B and C,
                // leaving B and C.
                if (projectMemberOld != null)
                {
                    foreach (SPFieldUserValue user in projectMemberOld)
                    {
                        SPUser tchr = null;
                        try
                        {
                            // Users are ensured by login name, or by their lookup text when the
                            // stored user value does not resolve to a user.
                            tchr = properties.Web.EnsureUser(user.User.LoginName);

                        }
                        catch
                        {
                            tchr = properties.Web.EnsureUser(user.LookupValue);

                        }

                        string principalName = manager.DecodeClaim(tchr.LoginName).Value;
                        principalName = Regex.Replace(principalName, @".*\\(.*)", @"$1", RegexOptions.None);
                        if (createADGroupNew)
                            WebServicesConfiguration.GroupDirectoryServiceClient.removeUser(newTitle, principalName);
                        if (createSPGroupNew)
                        {
                            SPGroup spGroup = properties.Web.SiteGroups.GetByName(newTitle);
                            if (spGroup != null)
                            {
                                try
                                {
                                    spGroup.RemoveUser(tchr);
                                    spGroup.Update();
                                }
                                catch (Exception ex)
                                {
                                    SPDiagnosticsService diag = SPDiagnosticsService.Local;
                                    SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                                    diag.WriteTrace(0, cat, TraceSeverity.Unexpected, "Could not remove user" + tchr.Name, ex.StackTrace);
                                }
                            }
                        }


                    }
                }

                if (projectMemberNew != null)
                {
                    // add users to new group ad
                    foreach (SPFieldUserValue user in projectMemberNew)
                    {
                        SPUser tchr = null;
                        try
                        {
                            tchr = properties.Web.EnsureUser(user.User.LoginName);

                        }
                        catch
                        {
                            tchr = properties.Web.EnsureUser(user.LookupValue);

                        }
                        string principalName = manager.DecodeClaim(tchr.LoginName).Value;
                        principalName = Regex.Replace(principalName, @".*\\(.*)", @"$1", RegexOptions.None);

                        if (createADGroupNew)
                            WebServicesConfiguration.GroupDirectoryServiceClient.addUserToGroup(newTitle, principalName);
                        if (createSPGroupNew)
                        {
                            SPGroup spGroup = properties.Web.SiteGroups.GetByName(newTitle);
                            if (spGroup != null)
                            {
                                try
                                {
                                    spGroup.AddUser(tchr);
                                    spGroup.Update();
                                }
                                catch (Exception ex)
                                {
                                    SPDiagnosticsService diag = SPDiagnosticsService.Local;
                                    SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                                    diag.WriteTrace(0, cat, TraceSeverity.Unexpected, "Could not add user" + tchr.Name, ex.StackTrace);
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {

                SPDiagnosticsService diag = SPDiagnosticsService.Local;
                SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                diag.WriteTrace(0, cat, TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Deletes the directory group and/or the site group titled like the deleted item. Errors
        /// are traced and swallowed, so the item delete goes on.
        /// </summary>
        internal void deleteSecurityGroup(SPItemEventProperties properties)
        {
            try
            {
                string groupTitle = ((SPListItem)properties.ListItem)["Title"].ToString();
                bool createSPGroup = false;
                bool createADGroup = true;

                // During a delete the flags are read from the stored item. On the rights
                // management list they decide which group types are removed.
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.RightsManagement).ToString().ToUpper())
                {
                    createSPGroup = Convert.ToBoolean(((SPListItem)properties.ListItem)["CreateSPGroup"]);
                    createADGroup = Convert.ToBoolean(((SPListItem)properties.ListItem)["CreateADGroup"]);
                }

                if (createADGroup)
                    WebServicesConfiguration.GroupDirectoryServiceClient.deleteGroup(groupTitle);

                if (createSPGroup)
                {
                    // The site group is found by title, removed by its id, and then the web is
                    // saved.
                    SPGroup spGroup = properties.Web.SiteGroups.GetByName(groupTitle);
                    if (spGroup != null)
                    {
                        properties.Web.SiteGroups.RemoveByID(spGroup.ID);
                        properties.Web.Update();
                    }
                }
            }
            catch (Exception ex)
            {

                SPDiagnosticsService diag = SPDiagnosticsService.Local;
                SPDiagnosticsCategory cat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                diag.WriteTrace(0, cat, TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }
    }
}
