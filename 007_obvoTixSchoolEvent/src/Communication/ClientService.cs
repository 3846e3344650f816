using System;
using Microsoft.SharePoint;
using obvoTix.ServiceReferences.ClientWebService;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.Shared.Classes;
using System.Security.Principal;
using System.Security.Permissions;
using obvoTix.Shared;
using obvoTix.Shared.Enums;
using System.Net;
using obvoTix.School.Event.Helper;
using obvoTix.School.Event.Configuration;
using obvoTix.School.Event.Enums;

namespace obvoTix.School.Event.Communication
{
    /// <summary>
    /// Talks to the agent on the client machines and resolves names to addresses.
    /// </summary>
    internal class ClientService
    {
		/// <summary>
		/// Created once per ClientService instance and never closed here.
		/// </summary>
		private CommonServiceClient CommonService = WebServicesConfiguration.CommonService;
	
		/// <summary>
		/// Asks the machine named in Title for its details and writes them back with SystemUpdate,
		/// so no version or modified fields change. All failures are swallowed.
		/// </summary>
		internal void GetComputerInfo(Microsoft.SharePoint.SPItemEventProperties properties)
        {
            var client = WebServicesConfiguration.ClientWebServiceClient;

            try
            {
                ComputerInfo computerInfo = new ComputerInfo();
                if (!String.IsNullOrEmpty(properties.ListItem[FieldNames.Title].ToString()))
                    computerInfo.Name = properties.ListItem[FieldNames.Title].ToString();
                else return;

                // DNS is queried twice here, so the stored address and the one sent may differ if
                // resolution changes in between.
                if (String.IsNullOrEmpty(properties.ListItem[FieldNames.IpAdress].ToString()))
                {
                    computerInfo.IPAddress = GetComputerIpAdress(computerInfo.Name);
                    properties.ListItem[FieldNames.IpAdress] = GetComputerIpAdress(computerInfo.Name);
                }
                else
                    computerInfo.IPAddress = properties.ListItem[FieldNames.IpAdress].ToString();

                computerInfo.ClientAction = ClientActionType.RequestInfo;


                // Without both a name and an address no request is sent.
                if (String.IsNullOrEmpty(computerInfo.Name) || String.IsNullOrEmpty(computerInfo.IPAddress))
                    return;

                var returnComputerInfo = client.ClientWeb(computerInfo);

                SPListItem listItem = properties.ListItem;

                if (!String.IsNullOrEmpty(returnComputerInfo.Client.IPAddress))
                    listItem["IpAdresse"] = returnComputerInfo.Client.IPAddress;

                if (!String.IsNullOrEmpty(returnComputerInfo.Client.MacAdress))
                    listItem["MAC Adresse"] = returnComputerInfo.Client.MacAdress;

                if (!String.IsNullOrEmpty(returnComputerInfo.DefaultPingGateway))
                    listItem["DefaultPingGateway"] = returnComputerInfo.DefaultPingGateway;

                // This throws if LoggedOnUser is null, and the catch swallows it, so no fields are
                // saved at all.
                if (!String.IsNullOrEmpty(returnComputerInfo.Client.LoggedOnUser.Name))
                {
                    // EnsureUser adds the login to the site if it isn't there yet, so a user field
                    // can reference it.
                    var user = properties.ListItem.Web.EnsureUser(returnComputerInfo.Client.LoggedOnUser.Name);
                    var fieldValue = new SPFieldUserValue(properties.ListItem.Web, user.ID, user.Name);
                    listItem["Benutzer"] = fieldValue;
                }

                listItem.SystemUpdate();
            }

            catch (Exception ex)
            {

            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Returns the first address DNS gives, which may be IPv4 or IPv6, or an empty string on
        /// any failure, including an unknown name or an empty list.
        /// </summary>
        internal string GetComputerIpAdress(string computerName)
        {
            try
            {
                IPAddress[] ipList = Dns.GetHostAddresses(computerName);
                IPAddress ip = ipList[0];
                return ip.ToString();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Overload for a successful outcome; a username in the request is then sent to the
        /// machine.
        /// </summary>
        internal void UserRequestConfirmation(SPItemEventProperties properties)
        {
            StatusReport statusReport = new StatusReport();
            statusReport.SuccessStatus = true;
            UserRequestConfirmation(properties, statusReport);
        }

        /// <summary>
        /// Tells each computer that placed a request under the same last name about the outcome,
        /// and removes the request entry.
        /// </summary>
        internal void UserRequestConfirmation(SPItemEventProperties properties, StatusReport statusReport)
        {
          
            var clientWebService = WebServicesConfiguration.ClientWebServiceClient;
            {
                try
                {
                    if (String.IsNullOrEmpty(properties.AfterProperties[FieldNames.LastName].ToString())) return;
                    // Runs as the application pool account so the request list can be read and
                    // entries deleted whatever the caller's rights.
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        using (SPSite oSPsite = new SPSite(CommonService.GetSchoolUrl()))
                        {
                            using (SPWeb oSPWeb = oSPsite.OpenWeb())
                            {
                                SPList oSPList = oSPWeb.GetList("/schulkonsole/Lists/Benutzeranfragen");
                                SPListItemCollection collitems = oSPList.Items;
                                // Deleting items while the collection is being enumerated can
                                // throw; the outer catch would swallow that and stop later
                                // matches.
                                foreach (SPListItem itemColl in collitems)
                                {
                                    // Last names are compared after trimming and lower-casing, so
                                    // " Meier" matches "meier". A null Nachname throws.
                                    if (
                                        properties.AfterProperties[FieldNames.LastName].ToString().Trim().ToLower() !=
                                        ((string) itemColl["Nachname"]).Trim().ToLower())
                                        continue;
                                    bool createUser = false;

                                    ComputerInfo computerInfo = new ComputerInfo();
                                    {
                                        if (properties.AfterProperties["Benutzername"] != null &&
                                            !String.IsNullOrEmpty(properties.AfterProperties["Benutzername"].ToString())
                                            )
                                            createUser = true;

                                        computerInfo.Name = itemColl["Computer"].ToString();
                                        computerInfo.IPAddress = GetComputerIpAdress(computerInfo.Name);
                                        computerInfo.ClientAction = ClientActionType.MessageUser;
                                        computerInfo.LoggedOnUser = new UserInfo();
                                        // Without success and a username, the machine receives the
                                        // cancel message in the UserName field instead of a name.
                                        if (statusReport.SuccessStatus && createUser)
                                        {
                                            computerInfo.LoggedOnUser.UserSelfAuthentificationMode = true;
                                            computerInfo.LoggedOnUser.UserName =
                                                properties.AfterProperties["Benutzername"].ToString();
                                        }
                                        else
                                        {
                                            if (string.IsNullOrEmpty(statusReport.CancelMessage))
                                                statusReport.CancelMessage =
                                                    "Es wurde kein Benutzername erstellt, bitte wiederholen \nSie den Vorgang. \nPrüfen Sie Ihre Passworteingabe auf min. ein Großbuchstaben, \nein Kleinbuchstaben und ein Sonderzeichen";
                                            computerInfo.LoggedOnUser.UserSelfAuthentificationMode = false;
                                            computerInfo.LoggedOnUser.UserName = statusReport.CancelMessage;
                                        }

                                        try
                                        {
                                            // The reply replaces statusReport, so the next
                                            // matching request is judged by this reply's
                                            // SuccessStatus and CancelMessage.
                                            statusReport = clientWebService.ClientWeb(computerInfo);
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                        finally
                                        {
                                            ((SPItem) itemColl).Delete();
                                        }
                                    }
                                }
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    clientWebService.Close();
                }
            }
        }

       
    }
}
