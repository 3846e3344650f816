using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.WebControls;
using obvoTix.Shared.Enums;

namespace obvoTix.School
{
    /// <summary>
    /// Base of the dialog pages the list ribbons open (012, 014): the action comes as query "act",
    /// the selected item ids as query "ids" ("1,2,3" or "1|2|3").
    /// </summary>
    public class obvoTixDialogPageBage : LayoutsPageBase
    {
        protected string TARGETACTION
        {
            get { return Request.QueryString["act"] ?? string.Empty; }
        }

        private List<int> ids;

        protected List<int> IDPARAMS
        {
            get
            {
                return ids ?? (ids = (Request.QueryString["ids"] ?? string.Empty).Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(id => int.Parse(id, CultureInfo.InvariantCulture)).ToList());
            }
        }

        protected bool HasValidParameters
        {
            get { return IDPARAMS.Count > 0; }
        }

        protected string FriendlyParameterList
        {
            get { return string.Join(", ", IDPARAMS); }
        }

        /// <summary>
        /// Ends the response with the script that closes the dialog: 1 for Ok, -1 for an error, 0 otherwise;
        /// the message's lines are kept as \n in the script's string.
        /// </summary>
        protected void CloseWithMessage(ModalDialogResult result, string message)
        {
            string text = string.Format("{0}", message).Trim().Replace("\"", string.Empty).Replace("\r", string.Empty).Replace("\n", "\\n");
            int code = result == ModalDialogResult.Ok ? 1 : result == ModalDialogResult.Error ? -1 : 0;

            Response.Clear();
            Response.Write(string.Format(CultureInfo.InvariantCulture, "<script type=\"text/javascript\">window.frameElement.commonModalDialogClose({0}, {1});</script>",
                code, string.IsNullOrEmpty(text) ? "null" : "\"" + text + "\""));
            Response.Flush();
            Response.End();
        }
    }
}
