using System;
using System.ComponentModel;
using System.Web.UI;

namespace obvoTix.Core.WebParts.PeoplePicker
{

    public partial class PeoplePicker
    {
        public static implicit operator TemplateControl(PeoplePicker target)
        {
            return target == null ? null : target.TemplateControl;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        private void __BuildControlTree(PeoplePicker __ctrl)
        {
        }

        private void InitializeControl()
        {
            __BuildControlTree(this);
            this.Load += new EventHandler(Page_Load);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected virtual object Eval(string expression)
        {
            return DataBinder.Eval(this.Page.GetDataItem(), expression);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected virtual string Eval(string expression, string format)
        {
            return DataBinder.Eval(this.Page.GetDataItem(), expression, format);
        }
    }
}
