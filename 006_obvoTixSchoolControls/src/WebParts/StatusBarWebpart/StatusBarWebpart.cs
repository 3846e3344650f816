/*
 * A SharePoint web part that posts one page status message, built from an action label, message
 * text and color, and adds an AllowFraming control beside it. On a first, non-postback request,
 * OnInit strips the chrome and sets Hidden. CreateChildControls then adds no children while Hidden
 * is true.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;
using PartChromeType = System.Web.UI.WebControls.WebParts.PartChromeType;

namespace obvoTix.School.Controls.WebParts.StatusBarWebpart
{
    [ToolboxItem(false)]
    public class StatusBarWebpart : WebPart
    {
        /// <summary>
        /// Blue is used unless StatusColor is assigned.
        /// </summary>
        private SPPageStatusColor sPPageStatusColorSelection = SPPageStatusColor.Blue;

        private string statusBarAction = "Action";

        /// <summary>
        /// Stays null unless Message is assigned, and is then passed to AddStatus as is.
        /// </summary>
        private string oMessage;

        private SPPageStatusSetter statusBar;

        public StatusBarWebpart()
        {
        }

        [Browsable(false)]
        [Category("Custom Properties")]
        public string Action
        {
            get
            {
                return statusBarAction;
            }
            set
            {
                statusBarAction = value;
            }
        }

        [Browsable(false)]
        [Category("Custom Properties")]
        public string Message
        {
            get
            {
                return oMessage;
            }
            set
            {
                oMessage = value;
            }
        }

        [Browsable(false)]
        [Category("Custom Properties")]
        public SPPageStatusColor StatusColor
        {
            get
            {
                return sPPageStatusColorSelection;
            }
            set
            {
                sPPageStatusColorSelection = value;
            }
        }

        protected override void CreateChildControls()
        {
            // Returning early skips the AllowFraming control as well as the status bar.
            if (Hidden)
            {
                return;
            }
            statusBar = new SPPageStatusSetter
            {
                EnableTheming = true
            };
            // The status is built from the property values in effect when the children are
            // created.
            statusBar.AddStatus(Action, Message, StatusColor);
            AllowFraming control = new AllowFraming();
            Controls.Add(statusBar);
            Controls.Add(control);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Only the initial request is changed; postbacks keep whatever ChromeType and Hidden
            // values are already set.
            if (!Page.IsPostBack)
            {
                ChromeType = PartChromeType.None;
                Hidden = true;
            }
        }
    }
}
