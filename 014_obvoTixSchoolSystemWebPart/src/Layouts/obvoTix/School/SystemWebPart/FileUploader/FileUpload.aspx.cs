using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using obvoTix.School.SystemWebPart.Configuration;

namespace obvoTix.School.SystemWebPart.Layouts.obvoTix.School.SystemWebPart.FileUploader
{
    public class FileUpload : LayoutsPageBase
    {
        /// <summary>
        /// The field name has to match the control ID in the page markup for ASP.NET to bind it.
        /// </summary>
        protected ClientPeoplePicker peoplepciker;
        
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
