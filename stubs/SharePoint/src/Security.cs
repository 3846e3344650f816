// Stand-in for the SharePoint 2013 server object model (not part of the product).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Farm;

namespace Microsoft.SharePoint
{
    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>
        /// The stand-in knows no users' rights: the code simply runs.
        /// </summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }

        public static bool CatchAccessDeniedException { get; set; } = true;
    }

    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0,
        ViewListItems = 0x1,
        EditListItems = 0x4,
        OpenItems = 0x20,
        ViewVersions = 0x40,
        ViewFormPages = 0x1000,
        Open = 0x10000,
        ManagePermissions = 0x2000000,
        ManageWeb = 0x40000000,
        UseClientIntegration = 0x1000000000
    }

    public enum SPRoleType
    {
        None, Guest, Reader, Contributor, WebDesigner, Administrator, Editor
    }

    public class SPRoleDefinition
    {
        internal SPRoleDefinition(SPRoleType type)
        {
            Type = type;
        }

        public SPRoleType Type { get; }

        public string Name => Type.ToString();
    }

    public class SPRoleDefinitionCollection
    {
        public SPRoleDefinition GetByType(SPRoleType roleType) => new SPRoleDefinition(roleType);
    }

    public class SPRoleDefinitionBindingCollection : List<SPRoleDefinition>
    {
    }

    public class SPRoleAssignment
    {
        public SPRoleAssignment(SPPrincipal principal)
        {
            Member = principal;
        }

        public SPPrincipal Member { get; }

        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; } = new SPRoleDefinitionBindingCollection();
    }

    public class SPRoleAssignmentCollection
    {
        private readonly SPSecurableObject owner;

        internal SPRoleAssignmentCollection(SPSecurableObject owner)
        {
            this.owner = owner;
        }

        public int Count => owner.Securable.RoleAssignments.Count;

        public void Add(SPRoleAssignment roleAssignment)
        {
            var data = new RoleAssignmentData { PrincipalId = roleAssignment.Member.ID, Roles = roleAssignment.RoleDefinitionBindings.Select(r => r.Name).ToList() };
            owner.CommitSecurity(s =>
            {
                s.RoleAssignments.RemoveAll(r => r.PrincipalId == data.PrincipalId);
                s.RoleAssignments.Add(data);
            });
        }

        public void Remove(SPPrincipal principal)
        {
            int id = principal.ID;
            owner.CommitSecurity(s => s.RoleAssignments.RemoveAll(r => r.PrincipalId == id));
        }
    }

    /// <summary>
    /// Webs, lists and items carry their own role assignments once their inheritance is broken.
    /// </summary>
    public abstract class SPSecurableObject
    {
        internal readonly SecurableData Securable;

        internal SPSecurableObject(SecurableData securable)
        {
            Securable = securable;
        }

        internal abstract SPWeb OwnerWeb { get; }

        public bool HasUniqueRoleAssignments => Securable.HasUniqueRoleAssignments;

        public SPRoleAssignmentCollection RoleAssignments => new SPRoleAssignmentCollection(this);

        /// <summary>
        /// A site collection administrator holds every permission, as does a member given full
        /// control (the Administrator role) on this object.
        /// </summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            var user = OwnerWeb.CurrentUser;
            return user.IsSiteAdmin || Securable.RoleAssignments.Any(r => r.PrincipalId == user.ID && r.Roles.Contains(SPRoleType.Administrator.ToString()));
        }

        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            CommitSecurity(s =>
            {
                s.HasUniqueRoleAssignments = true;
                if (!copyRoleAssignments) s.RoleAssignments.Clear();
            });
        }

        internal void CommitSecurity(Action<SecurableData> change)
        {
            change(Securable);
            Guid site = OwnerWeb.Site.ID, web = OwnerWeb.ID;
            FarmStore.Change(farm => change(Find(FarmStore.Web(farm, site, web))));
        }

        internal abstract SecurableData Find(WebData web);
    }

    public abstract class SPPrincipal : SPMember
    {
        internal readonly SPWeb Web;
        internal readonly PrincipalData Data;

        internal SPPrincipal(SPWeb web, PrincipalData data)
        {
            Web = web;
            Data = data;
        }

        public int ID => Data.Id;

        public string Name => Data.Name;

        public string LoginName => Data.LoginName ?? Data.Name;
    }

    public class SPUser : SPPrincipal
    {
        internal SPUser(SPWeb web, PrincipalData data) : base(web, data) { }

        public string Email => Data.Email;

        public string Notes => Data.Description;

        public SPUserToken UserToken => new SPUserToken();

        public bool IsDomainGroup => Data.IsDomainGroup;

        public bool IsSiteAdmin => Data.IsSiteAdmin;
    }

    public class SPGroup : SPPrincipal
    {
        internal SPGroup(SPWeb web, PrincipalData data) : base(web, data) { }

        public string Description => Data.Description;

        /// <summary>
        /// Adds the user (or domain group) to the group at once.
        /// </summary>
        public void AddUser(SPUser user)
        {
            int member = user.ID;
            if (!Data.Members.Contains(member)) Data.Members.Add(member);
            Guid site = Web.Site.ID;
            string name = Data.Name;
            FarmStore.Change(farm =>
            {
                PrincipalData group = FarmStore.Site(farm, site).Groups.First(g => g.Name == name);
                if (!group.Members.Contains(member)) group.Members.Add(member);
            });
        }

        public bool ContainsCurrentUser => Data.Members.Contains(Web.CurrentUser.ID);

        public void AddUser(string loginName, string email, string name, string notes)
        {
            AddUser(Web.EnsureUser(loginName));
        }

        public void RemoveUser(SPUser user)
        {
            int member = user.ID;
            Data.Members.Remove(member);
            Guid site = Web.Site.ID;
            int id = Data.Id;
            FarmStore.Change(farm => FarmStore.Site(farm, site).Groups.First(g => g.Id == id).Members.Remove(member));
        }

        public new string Name
        {
            get { return Data.Name; }
            set { Data.Name = value; }
        }

        /// <summary>
        /// Saves the group's name.
        /// </summary>
        public void Update()
        {
            Guid site = Web.Site.ID;
            int id = Data.Id;
            string name = Data.Name;
            FarmStore.Change(farm => FarmStore.Site(farm, site).Groups.First(g => g.Id == id).Name = name);
        }

        public SPUserCollection Users => new SPUserCollection(Web, Web.Site.Data.Users.Where(u => Data.Members.Contains(u.Id)));
    }

    public class SPUserCollection : IEnumerable
    {
        private readonly SPWeb web;
        private readonly List<PrincipalData> users;

        internal SPUserCollection(SPWeb web, IEnumerable<PrincipalData> users)
        {
            this.web = web;
            this.users = users.ToList();
        }

        public int Count => users.Count;

        public SPUser this[int index] => new SPUser(web, users[index]);

        public SPUser this[string loginName] => new SPUser(web, users.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase))
            ?? throw new SPException("User cannot be found."));

        public SPUser GetByID(int id) => new SPUser(web, users.FirstOrDefault(u => u.Id == id) ?? throw new SPException("User cannot be found."));

        public IEnumerator GetEnumerator() => users.Select(u => new SPUser(web, u)).GetEnumerator();
    }

    public class SPGroupCollection : IEnumerable
    {
        private readonly SPWeb web;

        internal SPGroupCollection(SPWeb web)
        {
            this.web = web;
        }

        private List<PrincipalData> Groups => web.Site.Data.Groups;

        public int Count => Groups.Count;

        public SPGroup this[string name] => new SPGroup(web, Groups.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new SPException("Group cannot be found."));

        public SPGroup this[int index] => new SPGroup(web, Groups[index]);

        public SPGroup GetByName(string name) => this[name];

        public void RemoveByID(int id)
        {
            Groups.RemoveAll(g => g.Id == id);
            Guid site = web.Site.ID;
            FarmStore.Change(farm => FarmStore.Site(farm, site).Groups.RemoveAll(g => g.Id == id));
        }

        public void Add(string name, SPMember owner, SPUser defaultUser, string description)
        {
            if (Groups.Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("The specified name is already in use.");
            SiteData site = web.Site.Data;
            var group = new PrincipalData { Id = site.NextPrincipalId++, Name = name, Description = description };
            if (defaultUser != null) group.Members.Add(defaultUser.ID);
            site.Groups.Add(group);
            FarmStore.Change(farm =>
            {
                SiteData fresh = FarmStore.Site(farm, site.Id);
                group.Id = fresh.NextPrincipalId++;
                fresh.Groups.Add(group);
            });
            site.NextPrincipalId = group.Id + 1;
        }

        public IEnumerator GetEnumerator() => Groups.Select(g => new SPGroup(web, g)).ToList().GetEnumerator();
    }

    /// <summary>
    /// A user or a group, as a group's owner.
    /// </summary>
    public abstract class SPMember
    {
    }
}
