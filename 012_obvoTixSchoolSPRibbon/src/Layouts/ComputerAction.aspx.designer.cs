namespace obvoTix.School.SPRibbon.Layouts
{
    public partial class ComputerAction
    {
        protected global::Microsoft.SharePoint.WebPartPages.AllowFraming AllowFraming1;
    }
}
