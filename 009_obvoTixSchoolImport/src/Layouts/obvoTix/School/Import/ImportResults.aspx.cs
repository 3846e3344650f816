/*
 * Code-behind for a SharePoint layouts page; its load handler performs no work.
 */
using Microsoft.SharePoint.WebControls;
using System;

namespace obvoTix.School.Import.Layouts.obvoTix.School.Import
{
    public partial class ImportResults : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
