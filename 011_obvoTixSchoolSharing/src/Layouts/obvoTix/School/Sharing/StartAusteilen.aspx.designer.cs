namespace obvoTix.School.Sharing.Layouts.obvoTix.School.Sharing
{
    public partial class StartAusteilen
    {
        protected global::Microsoft.SharePoint.WebControls.FormDigest FormDigest1;

        protected global::System.Web.UI.WebControls.RadioButtonList ShareMode;

        protected global::System.Web.UI.WebControls.CheckBox ShareFileystem;

        protected global::System.Web.UI.WebControls.Panel DefaultMode;

        protected global::System.Web.UI.WebControls.TextBox txt_Title;

        protected global::Microsoft.SharePoint.WebControls.ClientPeoplePicker userPicker;

        protected global::System.Web.UI.WebControls.Panel ExamMode;

        protected global::System.Web.UI.WebControls.DropDownList ddl_ExamList;

        protected global::System.Web.UI.WebControls.Button StartSharing;

        protected global::System.Web.UI.WebControls.Button Cancel;
    }
}
