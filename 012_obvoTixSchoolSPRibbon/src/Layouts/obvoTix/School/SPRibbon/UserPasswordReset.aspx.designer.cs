namespace obvoTix.School.SPRibbon.Layouts.obvoTix.School.SPRibbon
{
    public partial class UserPasswordReset
    {
        protected global::Microsoft.SharePoint.WebPartPages.AllowFraming AllowFraming1;

        protected global::System.Web.UI.WebControls.Panel pnlUserPasswordReset;

        protected global::System.Web.UI.WebControls.Label lblError;

        protected global::System.Web.UI.WebControls.Label lblDefaultPassword;

        protected global::System.Web.UI.WebControls.TreeView tvOverview;

        protected global::System.Web.UI.WebControls.Label lblPassowrdLabel;

        protected global::System.Web.UI.WebControls.TextBox txtNewPasswordInput;

        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
