// Stand-in for the SharePoint 2013 server object model (not part of the product).
// Application pages (_layouts): plain ASP.NET pages, with SPContext.Current from the request.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : Page
    {
        /// <summary>A page that requires it is refused unless the current user is a site administrator.</summary>
        protected virtual bool RequireSiteAdministrator => false;

        protected override void OnPreInit(EventArgs e)
        {
            if (RequireSiteAdministrator && !SPContext.Current.Web.CurrentUser.IsSiteAdmin)
                throw new UnauthorizedAccessException("Access denied.");
            base.OnPreInit(e);
        }
    }

    /// <summary>
    /// The request digest of a form: rendered as its hidden field, not checked.
    /// </summary>
    public class FormDigest : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" name=\"__REQUESTDIGEST\" value=\"\" />");
        }
    }

    public class PickerEntity
    {
        public string Key { get; set; }

        public string DisplayText { get; set; }

        public object EntityType { get; set; }

        public string Description { get; set; }

        public bool IsResolved { get; set; }

        public Hashtable EntityData { get; } = new Hashtable();
    }

    /// <summary>
    /// The people picker's resolved entities, posted in its hidden field as SharePoint's client
    /// picker posts them: a JSON array of { Key, DisplayText, EntityType }.
    /// </summary>
    public class ClientPeoplePicker : Control, IPostBackDataHandler
    {
        public ArrayList ResolvedEntities { get; } = new ArrayList();

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            ResolvedEntities.Clear();
            string posted = postCollection[postDataKey];
            if (!string.IsNullOrEmpty(posted))
                ResolvedEntities.AddRange(Newtonsoft.Json.JsonConvert.DeserializeObject<List<PickerEntity>>(posted));
            return false;
        }

        public void RaisePostDataChangedEvent() { }

        /// <summary>
        /// The entities the picker shows at first; they are posted back unless the user removes them.
        /// </summary>
        public void AddEntities(IEnumerable<PickerEntity> entities) => ResolvedEntities.AddRange(entities.ToList());

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" name=\"" + UniqueID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(
                Newtonsoft.Json.JsonConvert.SerializeObject(ResolvedEntities.Cast<PickerEntity>().Select(e => new { e.Key, e.DisplayText, e.EntityType }))) + "\" />");
        }
    }
}

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The page's work runs within the request; End sends the browser on as SharePoint does.
    /// </summary>
    public class SPLongOperation : IDisposable
    {
        public SPLongOperation(System.Web.UI.Page page) { }

        public string LeadingHTML { get; set; }

        public string TrailingHTML { get; set; }

        public void Begin() { }

        public void End(string url) => HttpContext.Current.Response.Redirect(url, false);

        public void EndScript(string script) => HttpContext.Current.Response.Write("<script type=\"text/javascript\">" + script + "</script>");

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
        UseSource = 1,
        Static = 2,
        DoNotEndResponse = 4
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
                // A page keeps its URL, which its form posts back to; other files are read from the folder.
                if (layouts > 0 && path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                    context.RemapHandler(PageParser.GetCompiledPageInstance(path.Substring(layouts), context.Server.MapPath(path.Substring(layouts)), context));
                else if (layouts > 0)
                    context.RewritePath(path.Substring(layouts), null, context.Request.QueryString.ToString());
                else if (path.EndsWith("/default.aspx", StringComparison.OrdinalIgnoreCase) && path.Length > "/default.aspx".Length)
                    // Served by the site's default.aspx under its own URL, which the page's web parts read.
                    context.RemapHandler(PageParser.GetCompiledPageInstance("/default.aspx", context.Server.MapPath("/default.aspx"), context));
            };
        }

        public void Dispose() { }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>
    /// A web's page (default.aspx of any web) with the web parts stored for it, as SharePoint renders a web part page.
    /// </summary>
    public class WebPartPage : Page
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            SPWeb web = SPContext.Current.Web;
            string path = Context.Request.RawUrl.Split('?')[0], url = Context.Request.Url.GetLeftPart(UriPartial.Authority) + path;
            var manager = new SPLimitedWebPartManager(web, web.Data.WebParts.ContainsKey(url.ToLowerInvariant()) ? url : path);
            for (int i = 0; i < manager.WebParts.Count; i++) Form.Controls.Add(manager.WebParts[i]);
        }

        // Mono can't render a web part's own frame (WebPart.Direction is not implemented): its content is shown without it.
        protected override void OnPreRenderComplete(EventArgs e)
        {
            base.OnPreRenderComplete(e);
            foreach (var part in Form.Controls.OfType<System.Web.UI.WebControls.WebParts.WebPart>().ToList())
            {
                var content = new System.Web.UI.WebControls.PlaceHolder();
                while (part.Controls.Count > 0) content.Controls.Add(part.Controls[0]);
                Form.Controls.AddAt(Form.Controls.IndexOf(part), content);
                part.Visible = false;
            }
        }
    }
}
