using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using obvoTix.ServiceReferences.ClientWebService;
using obvoTix.School.SPRibbon.Configuration;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.School.SPRibbon.Helper;
using System.Threading.Tasks;
using System.Web.SessionState;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

namespace obvoTix.School.SPRibbon.Layouts
{
    public partial class ComputerAction : obvoTixDialogPageBage
    {

        private ClientActionType[] wellKnownComputerActions = new ClientActionType[]
        {
            ClientActionType.MessageClient,
            ClientActionType.MessageClients,
            ClientActionType.ShutdownClient,
            ClientActionType.ShutdownClients,
            ClientActionType.RebootClient,
            ClientActionType.RebootClients,
            ClientActionType.UnlockAccountClient,
            ClientActionType.Logout,
            ClientActionType.LockInternetAccessRooms,
            ClientActionType.LockInternetAccessComputers,
            ClientActionType.UnlockInternetAccessRooms,
            ClientActionType.UnlockInternetAccessComputers,
            ClientActionType.ComputerSynchronization
        };

        private ClientActionType[] currentlyUnsupportedComputerActions = new ClientActionType[] {
            ClientActionType.MessageClients
        };

        readonly CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

        #region Form-Events

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // check validity of command
                ClientActionType clientAction;
                bool validCommand = Enum.TryParse(TARGETACTION, true, out clientAction);
                if (!validCommand)
                {
                    CloseWithMessage(ModalDialogResult.MessageOnly, $"Command [{TARGETACTION}] not known as valid ComputerAction");
                }
                else
                {
                    if (!HasValidParameters)
                    {
                        if (ClientActionType.ComputerSynchronization.Equals(clientAction))
                            ComputerSynchronization();
                        else
                            CloseWithMessage(ModalDialogResult.Cancel, $"no parameters for computer action [{TARGETACTION}]");
                    }
                    else if (!wellKnownComputerActions.Any(a => a.Equals(clientAction)))
                    {
                        CloseWithMessage(ModalDialogResult.Cancel, $"Command [{TARGETACTION}] not yet handled by ComputerAction");
                    }
                    else //perform the action
                    {
                        if (ClientActionType.ComputerSynchronization.Equals(clientAction))
                        {
                            // no parameters permitted
                            ComputerSynchronization();
                        }
                        else
                        {
                            if (currentlyUnsupportedComputerActions.Any(a => a.Equals(clientAction)))
                            {
                                CloseWithMessage(ModalDialogResult.Cancel, $"Implementation for command [{TARGETACTION}] not yet available");
                            }
                            else
                            {
                                if (ClientActionType.LockInternetAccessRooms.Equals(clientAction))
                                {
                                    HandleRoomInternetAccess(InternetAccessLockType.Sperren);
                                }
                                else if (ClientActionType.UnlockInternetAccessRooms.Equals(clientAction))
                                {
                                    HandleRoomInternetAccess(InternetAccessLockType.Freigeben);
                                }


                                if (ClientActionType.LockInternetAccessComputers.Equals(clientAction))
                                {
                                    HandleMultiInternetAccess(InternetAccessLockType.Sperren);
                                }
                                else if (ClientActionType.UnlockInternetAccessComputers.Equals(clientAction))
                                {
                                    HandleMultiInternetAccess(InternetAccessLockType.Freigeben);
                                }
                                else
                                {
                                    HandleMultiComputer(clientAction);
                                }
                            }
                        }
                    }
                }
            }
        }

        private async Task ExecuteComputerSynchronizationData()
        {
            var helper = new SPRibbonHelper();
            helper.ExecuteComputerSynchronization();
            await Task.Delay(1000);
        }


        private void ComputerSynchronization()
        {
            SPLongOperation longOperation = new SPLongOperation(this.Page);
            longOperation.LeadingHTML = "Computer werden synchronisert...";
            longOperation.TrailingHTML = "Bitte warten Sie bis der Vorgang abgeschlossen ist. Dieses kann eine Weile dauern.";
            longOperation.Begin();
            StringBuilder resultStatus = new StringBuilder();
            try
            {
                var helper = new SPRibbonHelper();
                helper.ImportNewComputers();


                // The status query runs before the redirect below (as a page async task it never ran).
                helper.ExecuteComputerSynchronization();

                longOperation.End(CommonService.GetSchoolUrl() + "/Lists/Computer/AllItems.aspx");
            }
            catch (Exception)
            {
                CloseWithMessage(ModalDialogResult.Ok, "Computer Synchronization abgeschlossen! Bitte laden Sie die Seite neu...");
            }
            finally
            {
                longOperation.End(CommonService.GetSchoolUrl() + "/Lists/Computer/AllItems.aspx");
            }

        }

        #endregion Form-Events

        #region Form Management Routines

        private void StandardNotImplemented()
        {
            CloseWithMessage(ModalDialogResult.Cancel, $"CommandHandling [{TARGETACTION}] not yet implemented. Got computer ids as parameters [{FriendlyParameterList}]");
        }

        private void HandleMultiComputer(ClientActionType actionType)
        {
            StringBuilder resultStatus = new StringBuilder();
            string message;
            int requestParam = IDPARAMS.Count;
            int returnedSuccess = 0;
            bool bOk;

            foreach (int itemId in IDPARAMS)
            {
                bOk = HandleSingleComputer(actionType, itemId, out message);
                if (bOk)
                {
                    returnedSuccess += 1;
                }

                resultStatus.AppendLine(message);
            }

            if (requestParam == returnedSuccess)
            {
                CloseWithMessage(ModalDialogResult.Ok, resultStatus.ToString());
            }
            else
            {
                CloseWithMessage(ModalDialogResult.Cancel, resultStatus.ToString());
            }

        }

        private bool HandleSingleComputer(ClientActionType actionType, int itemId, out string message)
        {
            bool bOk = true;
            string logmessage = string.Empty;
            message = string.Empty;
            // Clientwebservice verwenden, um den Clients eine Meldung zu senden und diese kundzutun
            var clientWebService = WebServicesConfiguration.ClientWebServiceClient;

            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite site = new SPSite(CommonService.GetSchoolUrl()))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {


                            web.AllowUnsafeUpdates = true;
                            SPList list = web.Lists[ListItemId.GetListByUrl(web, FieldNames.Computer)];
                            SPListItemCollection oListItemColl = list.Items;
                            SPListItem item = oListItemColl.GetItemById(itemId);


                            // create connection info
                            var targetClientInfo = new ComputerInfo();
                            targetClientInfo.Name = item.GetFormattedValue(FieldNames.Title);
                            targetClientInfo.IPAddress = item.GetFormattedValue(FieldNames.IpAdress);

                            targetClientInfo.ClientAction = actionType;

                            #region Daten für die Sperrlogik vorbereiten
                            try
                            {
                                SPFieldUserValue loggedOnUser = new SPFieldUserValue(web, item["Benutzer"].ToString());
                                if (web.CurrentUser.LoginName.ToLower() == loggedOnUser.User.LoginName.ToLower())
                                {
                                    logmessage = "Sie sind an Computer " + targetClientInfo.Name + " angemeldet. Aktion kann nicht durchgeführt werden!";
                                    bOk = false;
                                }
                            }
                            catch
                            {
                            }
                            #endregion

                            if (bOk)
                            {
                                if (string.IsNullOrEmpty(targetClientInfo.Name) || string.IsNullOrEmpty(targetClientInfo.IPAddress))
                                {
                                    bOk = false;
                                    logmessage =
                                        "Der Computername/IP-Adresse ist nicht vorhanden. Dadurch kann die Aktion nicht durchgeführt werden!";
                                }
                            }

                            #region ServiceClient

                            if (bOk)
                            {
                                // call client webservice
                                StatusReport statusReport;
                                try
                                {
                                    statusReport = clientWebService.ClientWeb(targetClientInfo);
                                }
                                catch
                                {
                                    throw new Exception(
                                        "Der Dienst steht aktuell nicht zur Verfügung. Entweder ist der Computer nicht erreichbar oder kein Benutzer am Computer angemeldet.");
                                }

                                if (statusReport.SuccessStatus)
                                {
                                    bOk = true;
                                    logmessage = statusReport.SuccessMessage;
                                }
                                else
                                {
                                    bOk = false;
                                    logmessage = statusReport.CancelMessage;
                                }
                            }

                            #endregion

                            #region Sperrlogig

                            if (actionType == ClientActionType.LockAccountClient)
                            {
                                item["Benutzersperre"] = true;
                                item.Update();
                            }
                            else if (actionType == ClientActionType.UnlockAccountClient)
                            {
                                item["Benutzersperre"] = false;
                                item.Update();
                            }

                            #endregion

                        }
                    }
                });
                message = logmessage;
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                bOk = false;
                message = ex.Message;
            }
            finally
            {
                clientWebService.Close();
            }

            return bOk;
        }

        private void HandleMultiInternetAccess(InternetAccessLockType accessType)
        {
            StringBuilder resultStatus = new StringBuilder();
            int requestParam = IDPARAMS.Count;
            int returnedSuccess = 0;

            var spHelper = new SPRibbonHelper();
            foreach (int itemId in IDPARAMS)
            {
                if (spHelper.ManageComputerInternetAccess(accessType, itemId))
                {
                    returnedSuccess++;
                }
            }

            resultStatus.AppendFormat("{0} von {1} Internetzugiffen wurden aktualisiert", returnedSuccess, requestParam).AppendLine();

            if (requestParam == returnedSuccess)
            {
                CloseWithMessage(ModalDialogResult.Ok, resultStatus.ToString());
            }
            else
            {
                CloseWithMessage(ModalDialogResult.Cancel, resultStatus.ToString());
            }
        }

        private void HandleRoomInternetAccess(InternetAccessLockType accessType)
        {
            StringBuilder resultStatus = new StringBuilder();
            int requestParam = IDPARAMS.Count;
            int returnedSuccess = 0;

            var spHelper = new SPRibbonHelper();
            foreach (int itemId in IDPARAMS)
            {
                if (spHelper.ManageRoomInternetAccess(accessType, itemId))
                {
                    returnedSuccess++;
                }
            }

            resultStatus.AppendFormat("{0} von {1} Internetzugiffen wurden aktualisiert", returnedSuccess, requestParam).AppendLine();

            if (requestParam == returnedSuccess)
            {
                CloseWithMessage(ModalDialogResult.Ok, resultStatus.ToString());
            }
            else
            {
                CloseWithMessage(ModalDialogResult.Cancel, resultStatus.ToString());
            }
        }


        #endregion Form Management Routines
    }
}
