// Stand-in for the SharePoint 2013 server object model (not part of the product).
using System;
using System.Linq;
using System.Web;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The site, web and list of the page being served: the web whose URL the request path
    /// starts with, and the list named by the query string's List (or ListId) id.
    /// </summary>
    public class SPContext
    {
        private SPContext(SPWeb web, SPList list)
        {
            Web = web;
            List = list;
        }

        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null) return null;
                // The path as requested: an application page is served from the site's one _layouts folder.
                string path = http.Request.RawUrl.Split('?')[0];
                SPWeb web = new SPSite(http.Request.Url.GetLeftPart(UriPartial.Authority) + path).OpenWeb();
                Guid list;
                string id = http.Request.QueryString["List"] ?? http.Request.QueryString["ListId"];
                return new SPContext(web, id != null && Guid.TryParse(id, out list) ? web.Lists[list] : null);
            }
        }

        public SPSite Site => Web.Site;

        public SPWeb Web { get; }

        public SPList List { get; }
    }
}
