namespace obvoTix.School.Sharing.Layouts.obvoTix.School.Sharing
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using global::obvoTix.School.Sharing.Communication;
    using System;

    public partial class StartEinsammeln : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string listId = Request["listId"].ToString();

            string[] ids = Request["ids"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        protected void btn_Okay_Click(object sender, EventArgs e)
        {
            string listId = Request["listId"].ToString();
            string[] ids = Request["ids"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            SharePointService harePointService = new SharePointService(SPContext.Current.Web, listId, ids);
            harePointService.ProcessCollecting();
            SPUtility.Redirect(Microsoft.SharePoint.SPContext.Current.Web.Lists["Eingesammelte Dokumente"].DefaultViewUrl, SPRedirectFlags.Default, this.Context);
        }

        protected void btn_Cancel_Click(object sender, EventArgs e)
        {
            SPUtility.Redirect(Microsoft.SharePoint.SPContext.Current.Web.Url, SPRedirectFlags.Default, this.Context);
        }
    }
}
