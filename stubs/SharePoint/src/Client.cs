// Stand-in for the SharePoint 2013 object model (not part of the product): the little of the
// client object model (CSOM) the parts use, answered from the same farm as the server side.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ClientContext : IDisposable
    {
        public ClientContext(string webFullUrl)
        {
            Url = webFullUrl;
            Web = new Web(this);
        }

        public string Url { get; }

        public Web Web { get; }

        public void Load<T>(T clientObject, params object[] retrievals)
        {
            (clientObject as ListItemCollection)?.Requested();
        }

        /// <summary>
        /// Fetches what was loaded, as one round trip to the server would.
        /// </summary>
        public void ExecuteQuery()
        {
            foreach (ListItemCollection items in pending) items.Fetch();
            pending.Clear();
            foreach (ListItem item in deletes)
                using (var site = new SPSite(Url)) site.OpenWeb().Lists[item.ParentList.Title].GetItemById(item.Id).Delete();
            deletes.Clear();
        }

        internal readonly List<ListItemCollection> pending = new List<ListItemCollection>();
        internal readonly List<ListItem> deletes = new List<ListItem>();

        public void Dispose() { }
    }

    public class Web
    {
        internal Web(ClientContext context)
        {
            Lists = new ListCollection(context);
        }

        public ListCollection Lists { get; }
    }

    public class ListCollection
    {
        private readonly ClientContext context;

        internal ListCollection(ClientContext context)
        {
            this.context = context;
        }

        public List GetByTitle(string title) => new List(context, title);
    }

    public class List
    {
        private readonly ClientContext context;
        private readonly string title;

        internal List(ClientContext context, string title)
        {
            this.context = context;
            this.title = title;
        }

        public string Title => title;

        public ListItemCollection GetItems(CamlQuery query) => new ListItemCollection(context, title);

        public ListItem GetItemById(int id) => new ListItem(new Dictionary<string, object>(), id) { ParentList = this, Context = context };
    }

    public class CamlQuery
    {
        public static CamlQuery CreateAllItemsQuery() => new CamlQuery();
    }

    public class ListItemCollection : IEnumerable<ListItem>
    {
        private readonly ClientContext context;
        private readonly string title;
        private List<ListItem> items;

        internal ListItemCollection(ClientContext context, string title)
        {
            this.context = context;
            this.title = title;
        }

        internal void Requested() => context.pending.Add(this);

        internal void Fetch()
        {
            using (var site = new SPSite(context.Url))
            {
                SPList list = site.OpenWeb().Lists[title];
                items = list.Items.Cast<SPListItem>().Select(item => new ListItem(
                    list.Data.Fields.ToDictionary(f => f.InternalName, f => item[f.InternalName]), item.ID) { ParentList = new List(context, title), Context = context }).ToList();
            }
        }

        public IEnumerator<ListItem> GetEnumerator() => (items ?? throw new InvalidOperationException("The collection has not been initialized: ExecuteQuery after Load.")).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ListItem
    {
        internal ListItem(Dictionary<string, object> values, int id)
        {
            FieldValues = values;
            Id = id;
        }

        public int Id { get; }

        public List ParentList { get; internal set; }

        internal ClientContext Context;

        public Dictionary<string, object> FieldValues { get; }

        /// <summary>
        /// The item is deleted with the context's next ExecuteQuery.
        /// </summary>
        public void DeleteObject() => Context.deletes.Add(this);

        public object this[string fieldName]
        {
            get { object value; return FieldValues.TryGetValue(fieldName, out value) ? value : null; }
            set { FieldValues[fieldName] = value; }
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>
        /// The stand-in issues no form digests, so there is none to check.
        /// </summary>
        public static bool ValidateFormDigest() => true;

        public static string ContextLayoutsFolder => "_layouts/15";

        /// <summary>
        /// A path below SharePoint's setup folder: TEMPLATE\LAYOUTS is the site's _layouts/15 folder.
        /// </summary>
        public static string GetVersionedGenericSetupPath(string path, int version) =>
            System.IO.Path.Combine(System.Web.Hosting.HostingEnvironment.MapPath("~/_layouts/" + version), path.Replace('\\', '/').Substring("TEMPLATE/LAYOUTS/".Length));

        /// <summary>
        /// Sends the browser to the URL and ends the page, as SharePoint does.
        /// </summary>
        public static void TransferToErrorPage(string message) => throw new SPException(message);

        /// <summary>
        /// Ends the page with the access-denied error, as the site's access-denied page does.
        /// </summary>
        public static void HandleAccessDenied(Exception ex) => throw new UnauthorizedAccessException(ex.Message, ex);

        public static bool Redirect(string url, SPRedirectFlags flags, System.Web.HttpContext context)
        {
            context.Response.Redirect(url, true);
            return true;
        }
    }
}
