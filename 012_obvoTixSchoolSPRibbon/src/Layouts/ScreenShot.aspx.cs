using System.Web.UI;
using System.Web.UI.WebControls;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using System;
using obvoTix.ServiceReferences.ClientWebService;
using obvoTix.School.SPRibbon.Configuration;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.School.SPRibbon.Helper;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Linq;

namespace obvoTix.School.SPRibbon.Layouts
{
    public partial class ScreenShot : obvoTixDialogPageBage
    {
        private ClientActionType[] wellKnownComputerActions = new ClientActionType[] { ClientActionType.Screenshot };

        readonly CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

        #region Form-Events

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (!HasValidParameters)
                {
                    CloseWithMessage(ModalDialogResult.Cancel, $"no parameters for computer action [{TARGETACTION}]");
                }
                else //perform the action
                {
                    GetScreenshot(sender, e);
                }
            }
        }



        private void GetScreenshot(object sender, EventArgs e)
        {
            int computerId = IDPARAMS[0];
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
                            SPList list = web.Lists[ListItemId.GetListByUrl(web, FieldNames.Computer)];
                            SPListItemCollection oListItemColl = list.Items;
                            SPListItem item = oListItemColl.GetItemById(computerId);

                            // create connection info
                            var targetClientInfo = new ComputerInfo();
                            targetClientInfo.Name = item.GetFormattedValue(FieldNames.Title);
                            targetClientInfo.IPAddress = item.GetFormattedValue(FieldNames.IpAdress);
                            targetClientInfo.ClientAction = ClientActionType.Screenshot;

                            StatusReport statusReport = clientWebService.ClientWeb(targetClientInfo);
                            clientWebService.Close();

                            if (statusReport.Client.ScreenShot == null)
                            {
                                Page.ClientScript.RegisterOnSubmitStatement(typeof(Page), "closePage", "window.onunload = CloseWindow();");
                                return;
                            }

                            byte[] buffer = statusReport.Client.ScreenShot.ToArray();
                            string base64 = Convert.ToBase64String(buffer);
                            string imageUrl = string.Format("data:image/jpeg;base64,{0}", base64);

                            Title = item.GetFormattedValue(FieldNames.Title) + " Screenshot";

                            CaptureImage.ImageUrl = imageUrl;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                //Diagnostics
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                //Exception in Fehlerseite umleiten
                SPUtility.TransferToErrorPage(ex.Message);
            }
            finally
            {
                clientWebService.Close();

            }
        }

        #endregion Form-Events

        #region Form Management Routines

        /// <summary>
        /// Add a SharePoint notification with text to the page
        /// </summary>
        public static void AddSharePointNotification(Page page, string text)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<script>");
            sb.AppendLine("ExecuteOrDelayUntilScriptLoaded(ShowNotification, \"sp.js\");");
            sb.AppendLine("function ShowNotification()");
            sb.AppendLine("{");
            sb.AppendLine(string.Format("SP.UI.Notify.addNotification(\"{0}\");", text));
            sb.AppendLine("}");
            sb.AppendLine("</script>");

            page.Controls.Add(new LiteralControl(sb.ToString()));
        }

        #endregion Form Management Routines
    }
}
