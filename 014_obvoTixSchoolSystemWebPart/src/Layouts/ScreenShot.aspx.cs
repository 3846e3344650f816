using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using obvoTix.School.SystemWebPart.Configuration;
using obvoTix.ServiceReferences.ClientWebService;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using obvoTix.School.SystemWebPart.Helper;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;

namespace obvoTix.School.SystemWebPart.Layouts
{
  /// <summary>
  /// Dialog that shows a screenshot of the first computer ID, embedded in the page as an inline
  /// JPEG.
  /// </summary>
  public class ScreenShot : obvoTixDialogPageBage
  {
    protected Microsoft.SharePoint.WebPartPages.AllowFraming AllowFraming1;
    protected System.Web.UI.WebControls.Label MessageLabel;
    protected System.Web.UI.WebControls.Image CaptureImage;

    private readonly ClientActionType[] wellKnownComputerActions =
	{
		ClientActionType.Screenshot
	};

    private readonly CommonServiceClient CommonService = WebServicesConfiguration.CommonService;
    
    protected void Page_Load(object sender, EventArgs e)
    {
      // Runs only on the first request. With no ID parameters the dialog closes with Cancel.
      if (!IsPostBack)
      {
        // Festellen, ob IDParameter vorhanden
        if (!HasValidParameters)
        {
            CloseWithMessage(ModalDialogResult.Cancel, string.Format("no parameters for computer action [{0}]",TARGETACTION));
            return;
        }

        this.GetScreenshot(sender, e);

      }
    }


    private void GetScreenshot(object sender, EventArgs e)
    {
        // Only the first ID is used, and any further IDs are ignored.
        int computerId = IDPARAMS[0];

        var clientWebService = WebServicesConfiguration.ClientWebServiceClient;
        try
        {
            // SPSecrurity.Run
            SPSecurity.RunWithElevatedPrivileges(
                delegate
                {
                    using (var site = new SPSite(CommonService.GetSchoolUrl()))
                    using (var web = site.OpenWeb())
                    {
                        // Covers the item lookup, the service call and the image conversion. Any
                        // failure there, including a missing report or screenshot, shows the
                        // message in the page instead of the error page.
                        try
                        {
                            // zu bearbeitendes Computeritem
                            var listComputers = web.Lists[Helper.ListItemId.GetListByUrl(web, FieldNames.Computer)];
                            var itemsComputers = listComputers.Items;
                            var computer = itemsComputers.GetItemById(computerId);

                            // ClientAction zusammenstellen
                            var clientAction = new ComputerInfo();
                            clientAction.Name = computer.GetFormattedValue(FieldNames.en_Title);
                            clientAction.IPAddress = computer.GetFormattedValue(FieldNames.IpAdress);
                            clientAction.ClientAction = ClientActionType.Screenshot;

                            // einmal probehalber den Client "anstupsen"                            

                                var report = clientWebService.ClientWeb(clientAction);
                                
                                clientWebService.Close();
                                
                                // Convert Byte[] Array to String
                                var imageDataBytes = report.Client.ScreenShot.ToArray();
                                // Base64 adds about a third. A 300 KB image becomes about 400 KB
                                // of markup.
                                string strBase64 = Convert.ToBase64String(imageDataBytes);
                                string ImageURLData = string.Format("data:image/jpeg;base64,{0}", strBase64);

                                // Set New Image Tag
                                this.Title = computer.GetFormattedValue(FieldNames.en_Title) + " Screenshot";
                                this.CaptureImage.ImageUrl = ImageURLData; 

                        }
                        catch 
                        {
                            // Hiding the image keeps an empty image tag from rendering next to the
                            // message.
                            this.MessageLabel.Text = "Leider konnte kein Screenshot erstellt werden.";
                            this.CaptureImage.Visible = false;
                            return;
                        }

                    }
                });
        }
        catch (Exception ex)
        {
            // Only failures outside the inner try arrive here, such as opening the site or web.
            SPDiagnosticsService.Local.WriteTrace(0,
                                                  new SPDiagnosticsCategory("obvoTix",
                                                                            TraceSeverity.
                                                                                Unexpected,
                                                                            EventSeverity.Error), TraceSeverity.Unexpected,
                                                  ex.Message,
                                                  ex.
                                                      StackTrace);
            SPUtility.TransferToErrorPage(ex.Message);
        }
        finally
        {
            clientWebService.Close();
        }

    }

    /// <summary>
    /// The text goes into a JavaScript string literal without escaping, so it must not contain
    /// double quotes or line breaks.
    /// </summary>
    public static void AddSharePointNotification(System.Web.UI.Page page, string text)
    {
        var sb =
            new StringBuilder();

        sb.AppendLine("<script>");
        // Defers the call until sp.js has loaded, so that SP.UI.Notify exists when
        // ShowNotification runs.
        sb.AppendLine("ExecuteOrDelayUntilScriptLoaded(ShowNotification, \"sp.js\");");

        sb.AppendLine("function ShowNotification()");
        sb.AppendLine("{");
        sb.AppendLine(string.Format("SP.UI.Notify.addNotification(\"{0}\");",text));
        sb.AppendLine("}");
        sb.AppendLine("</script>");
        page.Controls.Add(new LiteralControl(sb.ToString()));
    }


  }
}
