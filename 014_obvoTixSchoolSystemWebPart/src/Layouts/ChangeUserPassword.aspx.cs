/*
 * Lets a user with ManageWeb rights on the current site set a new password for the user whose id
 * is taken from the query string. The page runs as a modal dialog: Page_Load captures userId, and
 * btn_Submit_Click checks the caller's permission and that both entries match before passing the
 * new password to the user directory service. Both buttons end through CloseWithMessage, which
 * replaces the whole response with a script that closes the dialog and returns a result code and
 * message to the opener. Any failure is shown in lbl_Error instead, and the dialog stays open.
 */
using obvoTix.School.SystemWebPart.Configuration;
using obvoTix.Shared.Enums;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System;
using System.Globalization;
using System.Web;
using System.Web.UI.WebControls;

namespace obvoTix.School.SystemWebPart.Layouts
{
    public partial class ChangeUserPassword : Microsoft.SharePoint.WebControls.LayoutsPageBase
    {
        /// <summary>
        /// Set on every load, including postbacks, so the id is still there when a button click
        /// handler runs later in the same request.
        /// </summary>
        private string userId = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (HttpContext.Current.Request.QueryString != null)
            {
                userId = HttpContext.Current.Request.QueryString["userId"];
            }
            else
            {
                lbl_Error.Text = "Benutzer wurde nicht erkannt";
                lbl_Error.Visible = true;
            }
        }

        protected void btn_Submit_Click(object sender, EventArgs e)
        {
            try
            {
                // Checked against the current SPContext web under the caller's own identity. A
                // caller without ManageWeb rights gets the error label, and the directory service
                // is never called.
                if (!SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.ManageWeb))
                {
                    throw (new UnauthorizedAccessException("Keine Berechtigung zum Ändern des Kennworts!"));
                }
                // Plain string equality, so two empty boxes match and reach the service.
                if (tb_Password.Text == tb_Password_Retype.Text)
                {
                    WebServicesConfiguration.UserDirectoryServiceClient.setPassword(userId, tb_Password.Text);
                    // Runs only after setPassword returns without throwing. If the service throws,
                    // the catch block shows its message and the dialog stays open.
                    CloseWithMessage(ModalDialogResult.OK, "Kennwort wurde erfolgreich geändert!");
                }
                else
                {
                    throw (new Exception("Kennwörter stimmen nicht überein!"));
                }
            }
            catch (Exception ex)
            {
                lbl_Error.Text = "Kennwort konnte nicht geändert werden: " + ex.Message;
                lbl_Error.Visible = true;
            }
        }

        protected void btn_Close_Click(object sender, EventArgs e)
        {

            CloseWithMessage(ModalDialogResult.Cancel, "Kennwort wurde nicht geändert");
        }

        protected void CloseWithMessage(ModalDialogResult resT, string Message)
        {
            // Double quotes are removed so the text can be placed inside the JavaScript string
            // literal below. For example, "  Fehler \"x\" " becomes "Fehler x".
            var sBuilder = string.Format("{0}", Message)
                                 .Trim()
                                 .Replace("\"", string.Empty);

            // A message that is only whitespace ends up here and gets the default text.
            if (string.IsNullOrEmpty(sBuilder))
            {
                sBuilder = "keine weiteren Details";
            }
            // Clearing the buffered page output makes the closing script the only content sent
            // back to the dialog frame.
            Page.Response.Clear();

            // The codes passed to commonModalDialogClose are 0 for Cancel, 1 for OK and -1 for
            // Error. An empty or null original Message sends the JavaScript value null, not the
            // default text.
            switch (resT)
            {
                case ModalDialogResult.Cancel:
                    Page.Response.Write(string.Format(CultureInfo.InvariantCulture, "<script type=\"text/javascript\">window.frameElement.commonModalDialogClose({0}, {1});</script>", 0, string.IsNullOrEmpty(Message) ? "null" : string.Format("\"{0}\"", sBuilder)));
                    break;
                case ModalDialogResult.OK:
                    Page.Response.Write(string.Format(CultureInfo.InvariantCulture, "<script type=\"text/javascript\">window.frameElement.commonModalDialogClose({0}, {1});</script>", 1, string.IsNullOrEmpty(Message) ? "null" : string.Format("\"{0}\"", sBuilder)));
                    break;
                case ModalDialogResult.Error:
                    Page.Response.Write(string.Format(CultureInfo.InvariantCulture, "<script type=\"text/javascript\">window.frameElement.commonModalDialogClose({0}, {1});</script>", -1, string.IsNullOrEmpty(Message) ? "null" : string.Format("\"{0}\"", sBuilder)));
                    break;
                // Any other result writes nothing but still ends the response below.
                default:
                    break;
            }
            Page.Response.Flush();
            // Ending the response stops the rest of the page lifecycle, so no postback markup
            // follows the script.
            Page.Response.End();
        }
    }
}
