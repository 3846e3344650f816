using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using Microsoft.SharePoint;
using obvoTix.DirectoryService.ClientService;
using obvoTix.DirectoryService.ClientUserService;
using obvoTix.DirectoryService.Common;
using obvoTix.DirectoryService.Enums;
using obvoTix.DirectoryService.Helper;
using obvoTix.DirectoryService.Services;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using obvoTix.Shared.ErrorHandling;

namespace obvoTix.DirectoryService.Classes
{
    /// <summary>
    /// Relays the client actions of ClientWebService to the agent on each school PC (its
    /// ClientService for the machine, its ClientUserService for the logged-on user's session) and
    /// answers the questions the agents ask about users, classes and lists. The agents' addresses
    /// come from the appSettings ClientServiceUrl and ClientUserServiceUrl, "{0}" standing for
    /// the computer's IP address (or its name when it has none).
    /// </summary>
    internal class ClientManager
    {
        private readonly ErrorLogHandling errorLogHandling = new ErrorLogHandling();

        private static EndpointAddress Address(string setting, ComputerInfo computerInfo)
        {
            string computer = string.IsNullOrEmpty(computerInfo.IPAddress) ? computerInfo.Name : computerInfo.IPAddress;
            return new EndpointAddress(string.Format(ConfigurationManager.AppSettings[setting], computer));
        }

        private StatusReport Call<T>(string setting, ComputerInfo computerInfo, ErrorAuthorType author, Func<T, StatusReport> action)
        {
            var factory = new ChannelFactory<T>(new BasicHttpBinding { MaxReceivedMessageSize = 5000000 }, Address(setting, computerInfo));
            try
            {
                StatusReport report = action(factory.CreateChannel());
                factory.Close();
                return report;
            }
            catch (Exception ex)
            {
                factory.Abort();
                errorLogHandling.ProcessError(ex, author);
                return new StatusReport().CreateCanceledStatusReport(computerInfo.Name + ": " + ex.Message);
            }
        }

        private StatusReport RunAction(ComputerInfo computerInfo, ErrorAuthorType author) =>
            Call<IClientService>("ClientServiceUrl", computerInfo, author, client => client.RunAction(computerInfo));

        public StatusReport ClientHibernate(ComputerInfo computerInfo) => RunAction(computerInfo, ErrorAuthorType.ClientWebService_ClientHibernate);

        public StatusReport ClientStandby(ComputerInfo computerInfo) => RunAction(computerInfo, ErrorAuthorType.ClientWebService_ClientStandBy);

        public StatusReport ClientLogOff(ComputerInfo computerInfo) => RunAction(computerInfo, ErrorAuthorType.ClientWebService_ClientLoggOff);

        public StatusReport ClientShutdown(ComputerInfo computerInfo) => RunAction(computerInfo, ErrorAuthorType.ClientWebService_ClientShutDown);

        public StatusReport ClientReboot(ComputerInfo computerInfo) => RunAction(computerInfo, ErrorAuthorType.ClientWebService_ClientReboot);

        public StatusReport ClientBlockInput(ComputerInfo computerInfo) => RunAction(computerInfo, ErrorAuthorType.ClientWebService_ClientBlockInput);

        public StatusReport ClientUnlock(ComputerInfo computerInfo) => RunAction(computerInfo, ErrorAuthorType.ClientWebService_ClientUnlock);

        public StatusReport ClientRemoteControl(ComputerInfo computerInfo) => RunAction(computerInfo, ErrorAuthorType.ClientWebService_ClientRemoteControl);

        public StatusReport ClientInfo(ComputerInfo computerInfo) => RunAction(computerInfo, ErrorAuthorType.ClientWinService_ComputerInfo);

        public StatusReport ClientScreenShot(ComputerInfo computerInfo) =>
            Call<IClientUserService>("ClientUserServiceUrl", computerInfo, ErrorAuthorType.ClientWebService_ClientSceenShot, client => client.GetDesktopScreenshot(computerInfo));

        public StatusReport UserLogOff(ComputerInfo computerInfo) =>
            Call<IClientUserService>("ClientUserServiceUrl", computerInfo, ErrorAuthorType.ClientUserService_ComputerControl, client =>
            {
                client.RunUserAction(computerInfo);
                return new StatusReport().CreateSuccessFullStatusReport(computerInfo.Name + ": " + computerInfo.ClientAction);
            });

        /// <summary>
        /// Wakes the computer by its MAC address, from the request or else from the computer list.
        /// </summary>
        public StatusReport WakeUpClient(ComputerInfo computerInfo)
        {
            string mac = computerInfo.MacAdress;
            if (string.IsNullOrEmpty(mac))
                mac = new CommonService().GetComputer().Where(c => string.Equals(c.Name, computerInfo.Name, StringComparison.OrdinalIgnoreCase)).Select(c => c.MAC).FirstOrDefault();
            return WakeOnLan.ClientWakeOnLan(mac)
                ? new StatusReport().CreateSuccessFullStatusReport(computerInfo.Name + " wurde geweckt.")
                : new StatusReport().CreateCanceledStatusReport(computerInfo.Name + " konnte nicht geweckt werden.");
        }

        public StatusReport CheckClientModePerUser(ComputerInfo computerInfo)
        {
            computerInfo.Activate = new SPHelper().CheckClassMode(computerInfo);
            return Answer(computerInfo);
        }

        public StatusReport ClassMode(ComputerInfo computerInfo)
        {
            if (computerInfo.LoggedOnUser != null)
                computerInfo.LoggedOnUser.ClassModeXML = new XMLHelper().GetClientClassModeInfo();
            return Answer(computerInfo);
        }

        /// <summary>
        /// A user logged on at a PC: the computer's list item and the cached computer get the
        /// client's network data and user.
        /// </summary>
        public StatusReport UserLogin(ComputerInfo computerInfo)
        {
            try
            {
                string user = computerInfo.LoggedOnUser == null ? null : computerInfo.LoggedOnUser.UserName;
                using (SPSite site = new SPSite(new CommonService().GetSchoolUrl()))
                using (SPWeb web = site.OpenWeb())
                {
                    SPListItem item = web.GetList(ListItemId.Computer).Items.Cast<SPListItem>()
                        .FirstOrDefault(i => string.Equals(i.Title, computerInfo.Name, StringComparison.OrdinalIgnoreCase));
                    if (item != null)
                    {
                        new SPHelper().SetClientInformation(item, computerInfo);
                        item.SystemUpdate();
                    }
                }
                new CommonService().UpdateComputer(computerInfo.Name, computerInfo.IPAddress, computerInfo.MacAdress, user);
                return Answer(computerInfo);
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.ClientWebService_UserLogin);
                return new StatusReport().CreateCanceledStatusReport(ex.Message);
            }
        }

        public StatusReport GetUserNetworDrives(ComputerInfo computerInfo)
        {
            computerInfo.NetworkDrives = string.Join(";", new FolderManager().GetNetworkDrives(computerInfo.LoggedOnUser.UserName));
            return Answer(computerInfo);
        }

        public StatusReport GetUserSelfAuthentificationInfo(ComputerInfo computerInfo)
        {
            if (computerInfo.LoggedOnUser != null)
                computerInfo.LoggedOnUser.UserLoginXML = new XMLHelper().GetClientUserLoginInfo();
            return Answer(computerInfo);
        }

        /// <summary>
        /// The school types and classes a pupil picks from when registering at a PC.
        /// </summary>
        public StatusReport GetSchoolListItems(ComputerInfo computerInfo)
        {
            try
            {
                computerInfo.SchoolListItems = new Dictionary<string, List<string>>();
                using (SPSite site = new SPSite(new CommonService().GetSchoolUrl()))
                using (SPWeb web = site.OpenWeb())
                {
                    foreach (string list in new[] { "Schularten", "Klassen" })
                        computerInfo.SchoolListItems[list] = web.GetList("/schulkonsole/Lists/" + list).Items.Cast<SPListItem>().Select(i => i.Title).ToList();
                }
                return Answer(computerInfo);
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.ClientWebService_GetSchoolListItems);
                return new StatusReport().CreateCanceledStatusReport(ex.Message);
            }
        }

        /// <summary>
        /// A pupil asks at a PC for an account (new) or to correct its data: the request goes to
        /// the list Benutzeranfragen for an administrator to confirm.
        /// </summary>
        public StatusReport UserSelfAuthentificationRequest(ComputerInfo computerInfo) => Request(computerInfo, "Neues Benutzerkonto");

        public StatusReport ConfirmUserDataRequest(ComputerInfo computerInfo) => Request(computerInfo, "Benutzerdaten bestätigt");

        private StatusReport Request(ComputerInfo computerInfo, string kind)
        {
            try
            {
                UserInfo user = computerInfo.LoggedOnUser;
                using (SPSite site = new SPSite(new CommonService().GetSchoolUrl()))
                using (SPWeb web = site.OpenWeb())
                {
                    SPListItem item = web.GetList("/schulkonsole/Lists/Benutzeranfragen").Items.Add();
                    item["Title"] = user.FirstName + " " + user.LastName;
                    item["Vorname"] = user.FirstName;
                    item["Nachname"] = user.LastName;
                    item["Computer"] = computerInfo.Name;
                    item["Benutzer"] = user.UserName;
                    item["Beschreibung"] = kind + ": " + user.ClassName + " (" + computerInfo.Name + ")";
                    item.Update();
                }
                return new StatusReport().CreateSuccessFullStatusReport(kind);
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.ClientWebService_UserLogin);
                return new StatusReport().CreateCanceledStatusReport(ex.Message);
            }
        }

        /// <summary>
        /// Asks every computer a participant of the exam is logged on at whether it is alive for
        /// the exam, and reports the ones that did not answer.
        /// </summary>
        public StatusReport PrepareClientsForExam(ExamInfo examInfo)
        {
            List<string> participants = (examInfo.ExamParticipants ?? new List<UserInfo>()).Select(p => p.UserName.ToLower()).ToList();
            List<string> failed = new List<string>();
            foreach (Common.Computer computer in new CommonService().GetComputer().Where(c => c.User != null && participants.Contains(c.User.ToLower())))
            {
                StatusReport report = RunAction(new ComputerInfo { Name = computer.Name, IPAddress = computer.IP, ClientAction = ClientActionType.ClassMode }, ErrorAuthorType.ClientWebService_ExamMode);
                if (!report.SuccessStatus) failed.Add(computer.Name);
            }
            return failed.Count == 0
                ? new StatusReport().CreateSuccessFullStatusReport("Klassenarbeit " + examInfo.ExamName + " vorbereitet.")
                : new StatusReport().CreateCanceledStatusReport("Nicht erreicht: " + string.Join(", ", failed));
        }

        private static StatusReport Answer(ComputerInfo computerInfo)
        {
            StatusReport report = new StatusReport().CreateSuccessFullStatusReport(computerInfo.Name);
            report.Client = computerInfo;
            return report;
        }
    }
}
