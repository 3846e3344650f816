namespace obvoTix.School.PasswordChanger.Layouts.obvoTix.School.PasswordChanger
{
    public partial class ManagePasswords
    {
        protected global::Microsoft.SharePoint.WebControls.FormDigest FormDigest1;

        protected global::System.Web.UI.WebControls.Menu mTab;

        protected global::System.Web.UI.WebControls.GridView csvOutPut;
    }
}
