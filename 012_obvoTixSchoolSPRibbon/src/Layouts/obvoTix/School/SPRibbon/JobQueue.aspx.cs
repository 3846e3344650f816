using System;

using Microsoft.SharePoint.WebControls;

using System.Web.UI;



namespace obvoTix.School.SPRibbon.Layouts.obvoTix.School.SPRibbon
{
    public partial class JobQueue : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

    

    }

  

}
