namespace obvoTix.School.SPRibbon.Layouts
{
    public partial class ScreenShot
    {
        protected global::Microsoft.SharePoint.WebPartPages.AllowFraming AllowFraming1;

        protected global::System.Web.UI.WebControls.Image CaptureImage;
    }
}
