namespace obvoTix.School.Sharing.Layouts.obvoTix.School.Sharing
{
    public partial class StartEinsammeln
    {
        protected global::Microsoft.SharePoint.WebControls.FormDigest FormDigest1;

        protected global::System.Web.UI.WebControls.Button btn_Okay;

        protected global::System.Web.UI.WebControls.Button btn_Cancel;
    }
}
