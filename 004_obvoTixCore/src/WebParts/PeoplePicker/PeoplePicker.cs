using System;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Utilities;

namespace obvoTix.Core.WebParts.PeoplePicker
{
    [ToolboxItemAttribute(false)]
    public partial class PeoplePicker : WebPart
    {

        #region Constants

        private const string jQueryFileName = "jquery-1.10.2.js";
        private const string jQueryUIFileName = "jquery-ui.js";
        private const string validateFileName = "jquery.validate.js";
        private const string validateAdditionalFileName = "additional-methods.js";
        private const string JavaScriptFileName = "obvoTix.Core.js";

        private const string JavaScriptIncludeScriptKey = "obvoTixCoreScript";
        private const string IncludeScriptFormat = "<script language=\"{0}\" src=\"{1}{2}\"></script>";
        #endregion


        public PeoplePicker()
        {
            this.PreRender += new EventHandler(WebPart_ClientScript_PreRender);
        }

        #region ScriptIncludes

        protected override void OnInit(EventArgs e)
        {
            
            base.OnInit(e);
            InitializeControl();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Register all required scripts during prerender
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WebPart_ClientScript_PreRender(object sender, EventArgs e)
        {
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered(JavaScriptIncludeScriptKey))
            {
                string sJavaScriptPath = SPUtility.ContextLayoutsFolder + "/obvoTix.Core/js/";
                string jScriptInclude = string.Format(CultureInfo.InvariantCulture, IncludeScriptFormat,
                    "javascript", sJavaScriptPath, jQueryFileName);
               jScriptInclude += string.Format(CultureInfo.InvariantCulture, IncludeScriptFormat,
                    "javascript", sJavaScriptPath, jQueryUIFileName);
               jScriptInclude += string.Format(CultureInfo.InvariantCulture, IncludeScriptFormat,
                    "javascript", sJavaScriptPath, validateFileName);
                jScriptInclude += string.Format(CultureInfo.InvariantCulture, IncludeScriptFormat,
                    "javascript", sJavaScriptPath, JavaScriptFileName);


                jScriptInclude += "<link rel=\"stylesheet\" href=\"../_layouts/15/obvoTix.Core/css/fabric.css\">";
                jScriptInclude += "<link rel=\"stylesheet\" href=\"../_layouts/15/obvoTix.Core/css/fabric.components.css\">";
                jScriptInclude += "<link rel=\"stylesheet\" href=\"../_layouts/15/obvoTix.Core/css/Dropdown.css\">";

                Page.ClientScript.RegisterClientScriptBlock(this.GetType(),
                    JavaScriptIncludeScriptKey, jScriptInclude);
            }

        }
        #endregion
    }
}
