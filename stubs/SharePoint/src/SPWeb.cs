// Stand-in for the SharePoint 2013 server object model (not part of the product).
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using Microsoft.SharePoint.Farm;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint
{
    public class SPWeb : SPSecurableObject, IDisposable
    {
        internal readonly SPSite SiteObject;
        internal readonly WebData Data;

        internal SPWeb(SPSite site, WebData data) : base(data)
        {
            SiteObject = site;
            Data = data;
        }

        internal override SPWeb OwnerWeb => this;

        internal override SecurableData Find(WebData web) => web;

        public Guid ID => Data.Id;

        public SPSite Site => SiteObject;

        public string Title
        {
            get { return Data.Title; }
            set { Data.Title = value; }
        }

        public string ServerRelativeUrl
        {
            get
            {
                string url = SiteObject.ServerRelativeUrl.TrimEnd('/') + (Data.Url == "/" ? "" : Data.Url);
                return url.Length > 0 ? url : "/";
            }
        }

        public string Url => SiteObject.Url + (Data.Url == "/" ? "" : Data.Url);

        public SPListCollection Lists => new SPListCollection(this);

        public SPPropertyBag Properties => new SPPropertyBag(this);

        public SPFeatureCollection Features => new SPFeatureCollection(this);

        public SPUserCollection AllUsers => SiteUsers;

        /// <summary>The web's own folder; its welcome page is kept with the web.</summary>
        public SPFolder RootFolder => new SPFolder(this, "");

        /// <summary>The lists below the web, by their URL, as folders.</summary>
        public SPFolderCollection Folders => RootFolder.SubFolders;

        /// <summary>The farm's list templates: the site content's templates of one list.</summary>
        public SPListTemplateCollection ListTemplates => new SPListTemplateCollection(FarmStore.Load().Templates.Where(t => !t.Key.Contains("#")).Select(t => new SPListTemplate(t.Key, t.Value[0])).ToList());

        // The site's group roles and anonymous rights; set up by a feature nothing here activates.
        public SPGroup AssociatedOwnerGroup { get; set; }

        public SPGroup AssociatedMemberGroup { get; set; }

        public SPGroup AssociatedVisitorGroup { get; set; }

        public SPBasePermissions AnonymousPermMask64 { get; set; }

        public Workflow.SPWorkflowTemplateCollection WorkflowTemplates => new Workflow.SPWorkflowTemplateCollection();

        public SPListCollection GetListsOfType(SPBaseType baseType) => new SPListCollection(this, baseType);

        /// <summary>
        /// A folder by its URL: below the web, server-relative or absolute (escaped or not).
        /// </summary>
        public SPFolder GetFolder(string strUrl) => new SPFolder(this, WebRelative(strUrl));

        internal string WebRelative(string url)
        {
            if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) url = new Uri(url).AbsolutePath;
            url = Uri.UnescapeDataString(url);
            string web = ServerRelativeUrl.TrimEnd('/') + "/";
            if (url.StartsWith(web, StringComparison.OrdinalIgnoreCase)) url = url.Substring(web.Length);
            return url.Trim('/');
        }

        public bool AllowUnsafeUpdates { get; set; }

        public string SiteLogoUrl
        {
            get { string url; return Data.Properties.TryGetValue("SiteLogoUrl", out url) ? url : null; }
            set { Data.Properties["SiteLogoUrl"] = value; }
        }

        /// <summary>
        /// The process's account, which is the site administrator here.
        /// </summary>
        public SPUser CurrentUser => SiteAdministrators[0];

        /// <summary>
        /// The site's user (or domain group) of that login, added to the site when it is new. The name
        /// is resolved against the directory as SharePoint's people picker does: a login's account, or
        /// else the one account whose display name it is; a user added gets that account's login and
        /// display name. A name no account bears is taken as the login.
        /// </summary>
        public SPUser EnsureUser(string logonName)
        {
            if (logonName.Substring(logonName.IndexOf('\\') + 1).Trim().Length == 0)
                throw new SPException("The user does not exist or is not unique.");
            SiteData site = SiteObject.Data;
            PrincipalData user = site.Users.FirstOrDefault(u => string.Equals(u.LoginName, logonName, StringComparison.OrdinalIgnoreCase));
            string login = logonName, name = login.Substring(login.IndexOf('\\') + 1);
            SearchResult account = user != null ? null : Account("sAMAccountName", login.Substring(login.LastIndexOfAny(new[] { '|', '\\' }) + 1)) ?? Account("displayName", login);
            if (account != null)
            {
                if (account.Properties["displayName"].Count > 0) name = (string)account.Properties["displayName"][0];
                if (!login.Contains("\\"))
                {
                    // A display name: the account's login, DOMAIN\account, with the domain its DN names first.
                    string dn = (string)account.Properties["distinguishedName"][0];
                    login = dn.Substring(dn.IndexOf(",DC=", StringComparison.OrdinalIgnoreCase) + 4).Split(',')[0].ToUpperInvariant() + "\\" + account.Properties["sAMAccountName"][0];
                    user = site.Users.FirstOrDefault(u => string.Equals((u.LoginName ?? "").Substring((u.LoginName ?? "").IndexOf('|') + 1), login, StringComparison.OrdinalIgnoreCase));
                }
            }
            if (user == null)
            {
                user = new PrincipalData { Name = name, LoginName = login };
                FarmStore.Change(farm =>
                {
                    SiteData fresh = FarmStore.Site(farm, site.Id);
                    PrincipalData existing = fresh.Users.FirstOrDefault(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase));
                    if (existing != null) { user.Id = existing.Id; return; }
                    user.Id = fresh.NextPrincipalId++;
                    fresh.Users.Add(FarmStore.Copy(user));
                });
                site.Users.Add(user);
                site.NextPrincipalId = Math.Max(site.NextPrincipalId, user.Id + 1);
            }
            return new SPUser(this, user);
        }

        // The one directory account whose attribute has that value.
        private static SearchResult Account(string attribute, string value)
        {
            string escaped = string.Concat(value.Select(c => "\\*()\0".IndexOf(c) >= 0 ? "\\" + ((int)c).ToString("x2") : c.ToString()));
            SearchResultCollection found = new DirectorySearcher("(" + attribute + "=" + escaped + ")").FindAll();
            return found.Count == 1 ? found[0] : null;
        }

        public SPNavigation Navigation => new SPNavigation(this);

        public SPGroupCollection SiteGroups => new SPGroupCollection(this);

        /// <summary>
        /// The stand-in keeps groups per site collection, so a web's groups are its site's.
        /// </summary>
        public SPGroupCollection Groups => SiteGroups;

        public SPUserCollection SiteUsers => new SPUserCollection(this, SiteObject.Data.Users);

        public SPUserCollection SiteAdministrators => new SPUserCollection(this, SiteObject.Data.Users.Where(u => u.IsSiteAdmin));

        public SPRoleDefinitionCollection RoleDefinitions => new SPRoleDefinitionCollection();

        /// <summary>
        /// A list by its server-relative or absolute URL, e.g. /schulkonsole/Lists/Klassen.
        /// </summary>
        public SPList GetList(string strUrl)
        {
            string url = (strUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(strUrl).AbsolutePath : strUrl).TrimEnd('/');
            SPList list = Lists.Cast<SPList>().FirstOrDefault(l => string.Equals(l.RootFolder.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase));
            if (list == null)
                throw new System.IO.FileNotFoundException("List does not exist: " + strUrl);
            return list;
        }

        public SPLimitedWebPartManager GetLimitedWebPartManager(string pageUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            return new SPLimitedWebPartManager(this, pageUrl);
        }

        /// <summary>
        /// Writes the web's title, groups, navigation and role assignments back to the farm.
        /// </summary>
        public void Update()
        {
            WebData mine = Data;
            SiteData site = SiteObject.Data;
            FarmStore.Change(farm =>
            {
                SiteData fresh = FarmStore.Site(farm, site.Id);
                WebData web = fresh.Webs.First(w => w.Id == mine.Id);
                web.Title = mine.Title;
                web.Properties = mine.Properties;
                web.TopNavigationBar = mine.TopNavigationBar;
                web.QuickLaunch = mine.QuickLaunch;
                web.NextNodeId = mine.NextNodeId;
                web.HasUniqueRoleAssignments = mine.HasUniqueRoleAssignments;
                web.RoleAssignments = mine.RoleAssignments;
                fresh.Groups = site.Groups;
                fresh.Users = site.Users;
                fresh.NextPrincipalId = site.NextPrincipalId;
            });
        }

        internal void Commit(Action<WebData> change)
        {
            SiteData site = SiteObject.Data;
            Guid id = Data.Id;
            change(Data);
            FarmStore.Change(farm => change(FarmStore.Site(farm, site.Id).Webs.First(w => w.Id == id)));
        }

        public void Dispose() { }
    }

    public class SPListCollection : IEnumerable
    {
        private readonly SPWeb web;

        private readonly SPBaseType? baseType;

        internal SPListCollection(SPWeb web, SPBaseType? baseType = null)
        {
            this.web = web;
            this.baseType = baseType;
        }

        /// <summary>
        /// A new list, or a document library at the URL of its name; its GUID.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            bool library = templateType == SPListTemplateType.DocumentLibrary;
            var list = new ListData { Title = title, Url = library ? title : "Lists/" + title, DocumentLibrary = library, Fields = { new FieldData { InternalName = "Title" } } };
            web.Commit(w => w.Lists.Add(FarmStore.Copy(list)));
            return list.Id;
        }

        public int Count => web.Data.Lists.Count;

        public SPList this[string title] => All().FirstOrDefault(l => l.Title == title) ?? throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + web.Url + "'.");

        public SPList this[Guid id] => All().First(l => l.ID == id);

        public SPList this[int index] => All().ElementAt(index);

        public void Delete(Guid id) => web.Commit(w => w.Lists.RemoveAll(l => l.Id == id));

        /// <summary>
        /// A new list from a list template, with the template's fields.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplate template)
        {
            ListData list = FarmStore.Copy(template.Data);
            list.Id = Guid.NewGuid();
            list.Title = title;
            list.Url = "Lists/" + title;
            web.Commit(w => w.Lists.Add(FarmStore.Copy(list)));
            return list.Id;
        }

        public SPList GetList(Guid id, bool fetchMetadata) => this[id];

        public SPList TryGetList(string title) => All().FirstOrDefault(l => l.Title == title);

        private IEnumerable<SPList> All() => web.Data.Lists.Where(l => baseType == null || l.DocumentLibrary == (baseType == SPBaseType.DocumentLibrary)).Select(l => SPList.Of(web, l));

        public IEnumerator GetEnumerator() => All().GetEnumerator();
    }
}

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The web's properties; Update() writes them to the farm.
    /// </summary>
    public class SPPropertyBag
    {
        private readonly SPWeb web;

        internal SPPropertyBag(SPWeb web)
        {
            this.web = web;
        }

        public bool ContainsKey(string key) => web.Data.Properties.ContainsKey(key);

        public void Add(string key, string value) => web.Data.Properties.Add(key, value);

        public string this[string key]
        {
            get { return web.Data.Properties.TryGetValue(key, out string value) ? value : null; }
            set { web.Data.Properties[key] = value; }
        }

        public void Update()
        {
            var properties = new Dictionary<string, string>(web.Data.Properties);
            web.Commit(w => w.Properties = properties);
        }
    }

    /// <summary>
    /// The features activated on a web; one added by id has no folder here, so it is recorded as active.
    /// </summary>
    public class SPFeatureCollection
    {
        private readonly SPWeb web;

        internal SPFeatureCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPFeature this[Guid featureId] => web.Data.Features.Contains(featureId.ToString()) ? new SPFeature(featureId, web) : null;

        public SPFeature Add(Guid featureId)
        {
            web.Commit(w => { if (!w.Features.Contains(featureId.ToString())) w.Features.Add(featureId.ToString()); });
            return this[featureId];
        }
    }

    public class SPListTemplate
    {
        internal readonly ListData Data;

        internal SPListTemplate(string name, ListData data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }
    }

    public class SPListTemplateCollection
    {
        private readonly List<SPListTemplate> templates;

        internal SPListTemplateCollection(List<SPListTemplate> templates)
        {
            this.templates = templates;
        }

        public int Count => templates.Count;

        public SPListTemplate this[int index] => templates[index];
    }
}
