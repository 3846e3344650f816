// Stand-in for the SharePoint 2013 server object model (not part of the product).
// Application pages (_layouts): plain ASP.NET pages, with SPContext.Current from the request.
using System;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : Page
    {
    }

    /// <summary>
    /// The page's work runs within the request; End sends the browser on as SharePoint does.
    /// </summary>
    public class SPLongOperation : IDisposable
    {
        public SPLongOperation(Page page) { }

        public void Begin() { }

        public void End(string url, SPRedirectFlags flags, HttpContext context, string queryString)
        {
            string source = context.Request.QueryString["Source"];
            string target = (flags & SPRedirectFlags.UseSource) != 0 && !string.IsNullOrEmpty(source) ? source : url;
            context.Response.Redirect(string.IsNullOrEmpty(queryString) ? target : target + "?" + queryString, false);
        }

        public void Dispose() { }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPRedirectFlags
    {
        Default = 0,
        UseSource = 1
    }
}

namespace Microsoft.SharePoint.Farm
{
    /// <summary>
    /// Serves /&lt;web&gt;/_layouts/15/&lt;page&gt; from the site's one _layouts folder, as SharePoint maps it under every web.
    /// </summary>
    public class LayoutsModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.BeginRequest += (sender, e) =>
            {
                HttpContext context = ((HttpApplication)sender).Context;
                string path = context.Request.Path;
                int layouts = path.IndexOf("/_layouts/", StringComparison.OrdinalIgnoreCase);
                if (layouts > 0)
                    context.RewritePath(path.Substring(layouts), null, context.Request.QueryString.ToString());
            };
        }

        public void Dispose() { }
    }
}
