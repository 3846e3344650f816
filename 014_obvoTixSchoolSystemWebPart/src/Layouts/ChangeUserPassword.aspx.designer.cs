namespace obvoTix.School.SystemWebPart.Layouts
{
    public partial class ChangeUserPassword
    {
        protected global::System.Web.UI.WebControls.Label lbl_Username;

        protected global::System.Web.UI.WebControls.Label lbl_Error;

        protected global::System.Web.UI.WebControls.TextBox tb_Password;

        protected global::System.Web.UI.WebControls.TextBox tb_Password_Retype;

        protected global::System.Web.UI.WebControls.Button btn_Submit;

        protected global::System.Web.UI.WebControls.Button btn_Close;
    }
}
