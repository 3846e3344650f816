namespace obvoTix.School.SPRibbon.Layouts
{
    public partial class BsaMode
    {
        protected global::Microsoft.SharePoint.WebPartPages.AllowFraming AllowFraming1;

        protected global::System.Web.UI.WebControls.Table Table1;

        protected global::System.Web.UI.WebControls.TableRow schoolTypeRow;

        protected global::System.Web.UI.WebControls.TableCell firstcell;

        protected global::System.Web.UI.WebControls.Label schoolTypeLable;

        protected global::System.Web.UI.WebControls.DropDownList dropdownSchoolType;

        protected global::System.Web.UI.WebControls.TableRow classRow;

        protected global::System.Web.UI.WebControls.TableCell classCell;

        protected global::System.Web.UI.WebControls.Label classLable;

        protected global::System.Web.UI.WebControls.DropDownList dropdownClass;

        protected global::System.Web.UI.WebControls.TableRow buttonRow;

        protected global::System.Web.UI.WebControls.TableCell buttonActivateCell;

        protected global::System.Web.UI.WebControls.Button buttonActivate;

        protected global::System.Web.UI.WebControls.TableCell buttonCancelCell;

        protected global::System.Web.UI.WebControls.Button buttonCancel;

        protected global::System.Web.UI.WebControls.Label _hidden;
    }
}
