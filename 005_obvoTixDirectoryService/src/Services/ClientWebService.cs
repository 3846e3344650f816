/*
 * Exposes client-facing service operations that route each request to a ClientManager by its
 * action type and return the resulting StatusReport. ClientWeb covers the session, power, control
 * and self-authentication actions carried in a ComputerInfo. ClientExam does the same for an
 * ExamInfo. Each call creates a fresh ClientManager, so no manager state carries over between
 * requests. The StatusReport field, however, lives as long as the service instance and is what
 * both operations return.
 */
using obvoTix.Shared.Classes;
using obvoTix.DirectoryService.Classes;
using System.ServiceModel;
using obvoTix.Shared.Enums;
using obvoTix.Shared.ErrorHandling;

namespace obvoTix.DirectoryService.Services
{
    public class ClientWebService : Interfaces.IClientWebService
    {


        private obvoTix.Shared.ErrorHandling.ErrorLogHandling errorLogHandling;
        /// <summary>
        /// Holds the last result. An action that no case handles returns it unchanged: the empty
        /// report from the constructor, or the report left by an earlier call on this instance.
        /// </summary>
        private StatusReport statusReport;



        public ClientWebService()
        {
            statusReport = new StatusReport();
            errorLogHandling = new ErrorLogHandling();

        }

        /// <summary>
        /// Only ExamActionType.IsAlive is acted on; it prepares the clients named in examInfo for
        /// the exam.
        /// </summary>
        public StatusReport ClientExam(ExamInfo examInfo)
        {
            ClientManager clientManager = new ClientManager();

            ExamActionType examActionType = examInfo.ExamActionType;
            switch (examActionType)
            {
                case ExamActionType.IsAlive:
                    statusReport = clientManager.PrepareClientsForExam(examInfo);
                    break;

                default:
                    break;
            }

            return statusReport;
        }

        /// <summary>
        /// One switch maps each ClientActionType to one ClientManager method with the same
        /// ComputerInfo. Adding an action means adding a case here, or it falls to the default and
        /// returns the stale report.
        /// </summary>
        public StatusReport ClientWeb(ComputerInfo computerInfo) 
        {
            ClientManager clientManager = new ClientManager();

            //client action type
            ClientActionType actionType = computerInfo.ClientAction;

            //decide what to do based on the client action
            switch (actionType)
            {
                case ClientActionType.GetUserClientMode:
                    statusReport = clientManager.CheckClientModePerUser(computerInfo);
                    break;
                case ClientActionType.SetClassMode:
                    statusReport = clientManager.ClassMode(computerInfo);
                    break;
                case ClientActionType.UserLogon:
                    statusReport = clientManager.UserLogin(computerInfo);
                    break;
                case ClientActionType.Hibernate:
                    statusReport = clientManager.ClientHibernate(computerInfo);
                    break;
                case ClientActionType.Standby:
                    statusReport = clientManager.ClientStandby(computerInfo);
                    break;
                case ClientActionType.LogOff:
                    statusReport = clientManager.ClientLogOff(computerInfo);
                    break;
                case ClientActionType.Shutdown:
                    statusReport = clientManager.ClientShutdown(computerInfo);
                    break;
                case ClientActionType.Reboot:
                    statusReport = clientManager.ClientReboot(computerInfo);
                    break;
                case ClientActionType.BlockInput:
                    statusReport = clientManager.ClientBlockInput(computerInfo);
                    break;
                case ClientActionType.Unlock:
                    statusReport = clientManager.ClientUnlock(computerInfo);
                    break;
                case ClientActionType.RemoteControl:
                    statusReport = clientManager.ClientRemoteControl(computerInfo);
                    break;
                case ClientActionType.ScreenShot:
                    statusReport = clientManager.ClientScreenShot(computerInfo);
                    break;
                case ClientActionType.GetClientInfo:
                    statusReport = clientManager.ClientInfo(computerInfo);
                    break;
                case ClientActionType.WakeUp:
                    statusReport = clientManager.WakeUpClient(computerInfo);
                    break;
                case ClientActionType.GetUserNetworkDrives:
                    statusReport = clientManager.GetUserNetworDrives(computerInfo);
                    break;
                case ClientActionType.GetSelfAuthUserInfo:
                    statusReport = clientManager.GetUserSelfAuthentificationInfo(computerInfo);
                    break;
                case ClientActionType.GetSchoolListItems:
                    statusReport = clientManager.GetSchoolListItems(computerInfo);
                    break;
                case ClientActionType.SetNewSelfAuthUserInfo:
                    statusReport = clientManager.UserSelfAuthentificationRequest(computerInfo);
                    break;
                case ClientActionType.SetSelfAuthUserInfo:
                    statusReport = clientManager.ConfirmUserDataRequest(computerInfo);
                    break;
              
                // LogOffWeb is handled by UserLogOff, separate from LogOff, which goes to
                // ClientLogOff.
                case ClientActionType.LogOffWeb:
                    statusReport = clientManager.UserLogOff(computerInfo);

                    break;
                default:
                    break;
            }

            return statusReport;
        }

    }
}
