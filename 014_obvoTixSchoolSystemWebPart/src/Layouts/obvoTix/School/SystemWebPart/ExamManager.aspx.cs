using System;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using obvoTix.School.SystemWebPart.Helper;

namespace obvoTix.School.SystemWebPart.Layouts.obvoTix.School.SystemWebPart
{
    /// <summary>
    /// Page_Load does nothing, so the page relies entirely on LayoutsPageBase.
    /// </summary>
    public class ExamManager : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
