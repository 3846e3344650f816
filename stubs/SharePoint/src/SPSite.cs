// Stand-in for the SharePoint 2013 server object model (not part of the product).
using System;
using System.Linq;
using Microsoft.SharePoint.Farm;

namespace Microsoft.SharePoint
{
    public class SPUserToken
    {
        public static SPUserToken SystemAccount { get; } = new SPUserToken();
    }

    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    /// <summary>
    /// A site collection of the farm, with its own copy of the farm's content as it was when opened.
    /// </summary>
    public class SPSite : IDisposable
    {
        internal readonly FarmData Farm;
        internal readonly SiteData Data;
        private readonly string path = "/";

        public SPSite(string requestUrl) : this(requestUrl, null) { }

        public SPSite(string requestUrl, SPUserToken userToken)
        {
            Farm = FarmStore.Copy(FarmStore.Load());
            Uri uri = new Uri(requestUrl.TrimEnd('/') + "/");
            foreach (var alternate in Farm.AlternateUrls.Where(a => uri.AbsoluteUri.StartsWith(a.Key + "/", StringComparison.OrdinalIgnoreCase)))
                uri = new Uri(alternate.Value + uri.AbsoluteUri.Substring(alternate.Key.Length));
            Data = Farm.Sites
                .Where(s => uri.AbsoluteUri.StartsWith(s.Url.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(s => s.Url.Length).FirstOrDefault();
            // Below a wildcard managed path only a site collection of its own answers, as in SharePoint.
            if (Data != null && Farm.ManagedPaths.Any(m => uri.AbsoluteUri.StartsWith(m + "/", StringComparison.OrdinalIgnoreCase) && Data.Url.TrimEnd('/').Length <= m.Length))
                Data = null;
            if (Data == null)
                throw new System.IO.FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
            path = uri.AbsolutePath;
        }

        public SPSite(Guid id)
        {
            Farm = FarmStore.Copy(FarmStore.Load());
            Data = Farm.Sites.First(s => s.Id == id);
        }

        public Guid ID => Data.Id;

        public bool AllowUnsafeUpdates { get; set; }

        public bool CatchAccessDeniedException { get; set; } = true;

        public string Url => Data.Url.TrimEnd('/');

        public string ServerRelativeUrl => new Uri(Url + "/").AbsolutePath;

        public static bool Exists(Uri url) => Exists(url, false);

        public static bool Exists(Uri url, bool checkIfDeleted) => FarmStore.Load().Sites.Any(s => string.Equals(s.Url.TrimEnd('/'), url.AbsoluteUri.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Creates a site collection under this one's host, as self-service site creation does.
        /// </summary>
        public SPSite SelfServiceCreateSite(string siteUrl, string title, string description, uint nLCID, string webTemplate, string ownerLogin, string ownerName, string ownerEmail, string contactLogin, string contactName, string contactEmail)
        {
            var host = new Uri(Url);
            string url = siteUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? siteUrl : host.Scheme + "://" + host.Authority + "/" + siteUrl.TrimStart('/');
            return new SPSite(FarmStore.AddSite(url, title, description, webTemplate, ownerLogin, ownerName, ownerEmail).ToString());
        }

        public SPWeb RootWeb => new SPWeb(this, Data.Webs.First(w => w.Url == "/"));

        /// <summary>
        /// The web at the path the site was opened with, or the nearest one above it.
        /// </summary>
        public SPWeb OpenWeb()
        {
            string siteRelative = SiteRelative(Uri.UnescapeDataString(path)).TrimEnd('/');
            WebData web = Data.Webs
                .Where(w => (siteRelative + "/").StartsWith(w.Url.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(w => w.Url.Length).First();
            return new SPWeb(this, web);
        }

        public SPWeb OpenWeb(Guid gWebId) => new SPWeb(this, Data.Webs.First(w => w.Id == gWebId));

        /// <summary>
        /// A web by its server-relative URL or its URL below the site.
        /// </summary>
        public SPWeb OpenWeb(string strUrl)
        {
            string url = SiteRelative(strUrl.StartsWith("/") ? strUrl : "/" + strUrl);
            return new SPWeb(this, Data.Webs.First(w => string.Equals(w.Url.TrimEnd('/'), url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase) || (url == "/" && w.Url == "/")));
        }

        // The webs' URLs are stored below their site: a server-relative path loses the site's path.
        private string SiteRelative(string serverRelative)
        {
            string site = ServerRelativeUrl.TrimEnd('/');
            return site.Length > 0 && (serverRelative + "/").StartsWith(site + "/", StringComparison.OrdinalIgnoreCase) ? "/" + serverRelative.Substring(site.Length).TrimStart('/') : serverRelative;
        }

        public Administration.SPWebApplication WebApplication => new Administration.SPWebApplication(new Uri(Url).GetLeftPart(UriPartial.Authority));

        /// <summary>
        /// Deletes the site collection from the farm.
        /// </summary>
        public void Delete()
        {
            Guid id = Data.Id;
            FarmStore.Change(farm => farm.Sites.RemoveAll(s => s.Id == id));
        }

        public void Dispose() { }
    }
}

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The site collections under one host name.
    /// </summary>
    public class SPWebApplication
    {
        private readonly string authority;

        internal SPWebApplication(string authority)
        {
            this.authority = authority;
        }

        internal string Authority => authority;

        public static SPWebApplication Lookup(Uri requestUri) => new SPWebApplication(requestUri.GetLeftPart(UriPartial.Authority));

        public SPJobDefinitionCollection JobDefinitions => new SPJobDefinitionCollection(authority);

        public bool SelfServiceSiteCreationEnabled => true;

        /// <summary>
        /// The farm's service account (setting SharePointServiceAccount) runs every web application.
        /// </summary>
        public SPApplicationPool ApplicationPool => new SPApplicationPool();

        public SPSiteCollection Sites => new SPSiteCollection(FarmStore.Load().Sites
            .Where(s => s.Url.StartsWith(authority, StringComparison.OrdinalIgnoreCase)).Select(s => s.Id).ToList());
    }

    public abstract class SPBaseCollection : System.Collections.IEnumerable
    {
        public abstract System.Collections.IEnumerator GetEnumerator();
    }

    public class SPSiteCollection : SPBaseCollection, System.Collections.Generic.IEnumerable<SPSite>
    {
        private readonly System.Collections.Generic.List<Guid> ids;

        internal SPSiteCollection(System.Collections.Generic.List<Guid> ids)
        {
            this.ids = ids;
        }

        public int Count => ids.Count;

        public SPSite this[int index] => new SPSite(ids[index]);

        System.Collections.Generic.IEnumerator<SPSite> System.Collections.Generic.IEnumerable<SPSite>.GetEnumerator() => ids.Select(id => new SPSite(id)).GetEnumerator();

        public override System.Collections.IEnumerator GetEnumerator() => ids.Select(id => new SPSite(id)).GetEnumerator();
    }

    public class SPApplicationPool
    {
        public SPManagedAccount ManagedAccount => new SPManagedAccount();
    }

    public class SPManagedAccount
    {
        public enum EventProcessingOptions { None }

        public string Username => FarmStore.Setting("SharePointServiceAccount", "SHAREPOINT_SERVICE_ACCOUNT", @"MUSTERSCHULE\administrator");

        public string DisplayName => Username.Substring(Username.IndexOf('\\') + 1);

        /// <summary>
        /// The farm takes the account's new password; the stand-in notes the change in its log.
        /// </summary>
        public void ChangePassword(System.Security.SecureString newPassword, EventProcessingOptions options)
        {
            SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("Managed Accounts", TraceSeverity.Medium, EventSeverity.Information), TraceSeverity.Medium,
                "Password of managed account " + Username + " changed (" + newPassword.Length + " characters).");
        }
    }

    public class SPFarm
    {
        public static SPFarm Local { get; } = new SPFarm();
    }

    /// <summary>The farm's managed accounts: its service account.</summary>
    public class SPFarmManagedAccountCollection : System.Collections.Generic.List<SPManagedAccount>
    {
        public SPFarmManagedAccountCollection(SPFarm farm)
        {
            Add(new SPManagedAccount());
        }
    }
}
