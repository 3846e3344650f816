// Stand-in for System.DirectoryServices.AccountManagement (not part of the product): users and
// groups of the directory, kept with AD's meaning (userAccountControl bits, pwdLastSet, member
// and memberOf), made with the System.DirectoryServices stand-in against the LDAP server.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0, Domain = 1, ApplicationDirectory = 2
    }

    public enum IdentityType
    {
        SamAccountName = 0, Name = 1, UserPrincipalName = 2, DistinguishedName = 3, Sid = 4, Guid = 5
    }

    public class PrincipalOperationException : Exception
    {
        public PrincipalOperationException(string message) : base(message) { }
    }

    public class PrincipalExistsException : PrincipalOperationException
    {
        public PrincipalExistsException(string message) : base(message) { }
    }

    /// <summary>
    /// The domain (its name is not used: there is one directory) and the container new
    /// principals go to; credentials are not used (see the System.DirectoryServices stand-in).
    /// </summary>
    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType) : this(contextType, null, null) { }

        public PrincipalContext(ContextType contextType, string name) : this(contextType, name, null) { }

        public PrincipalContext(ContextType contextType, string name, string container)
        {
            ContextType = contextType;
            Name = name;
            Container = container ?? "CN=Users," + new DirectoryEntry().Properties["distinguishedName"].Value;
        }

        public PrincipalContext(ContextType contextType, string name, string userName, string password) : this(contextType, name, null) { }

        public ContextType ContextType { get; }

        public string Name { get; }

        public string Container { get; }

        public void Dispose() { }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> items;

        internal PrincipalSearchResult(IEnumerable<T> items)
        {
            this.items = items.ToList();
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        public void Dispose() { }
    }

    public abstract class Principal : IDisposable
    {
        internal DirectoryEntry Entry;
        internal readonly Dictionary<string, object> Pending = new Dictionary<string, object>();

        internal Principal(PrincipalContext context)
        {
            Context = context;
        }

        public PrincipalContext Context { get; }

        internal abstract string ObjectClass { get; }

        internal object Get(string attribute)
        {
            object value;
            if (Pending.TryGetValue(attribute, out value)) return value;
            return Entry?.Properties[attribute].Value;
        }

        internal void Set(string attribute, object value)
        {
            Pending[attribute] = value;
        }

        public string SamAccountName
        {
            get { return (string)Get("sAMAccountName"); }
            set { Set("sAMAccountName", value); }
        }

        public string Name
        {
            get { return Entry != null && !Pending.ContainsKey("cn") ? (string)Entry.Properties["name"].Value : (string)Get("cn"); }
            set { Set("cn", value); }
        }

        public string Description
        {
            get { return (string)Get("description"); }
            set { Set("description", value); }
        }

        public string DisplayName
        {
            get { return (string)Get("displayName"); }
            set { Set("displayName", value); }
        }

        public string UserPrincipalName
        {
            get { return (string)Get("userPrincipalName"); }
            set { Set("userPrincipalName", value); }
        }

        public string DistinguishedName => (string)Entry?.Properties["distinguishedName"].Value;

        public Guid? Guid => Entry?.Guid;

        /// <summary>
        /// A principal by the identity given: its sAMAccountName, userPrincipalName, cn or DN.
        /// </summary>
        internal static DirectoryEntry Find(string objectClass, IdentityType? type, string identity)
        {
            if (string.IsNullOrEmpty(identity)) return null;
            string value = Escape(identity);
            string match;
            switch (type)
            {
                case IdentityType.SamAccountName: match = "(sAMAccountName=" + value + ")"; break;
                case IdentityType.Name: match = "(cn=" + value + ")"; break;
                case IdentityType.UserPrincipalName: match = "(userPrincipalName=" + value + ")"; break;
                case IdentityType.DistinguishedName:
                    return DirectoryEntry.Exists("LDAP://" + identity) ? new DirectoryEntry("LDAP://" + identity) : null;
                default:
                    if (identity.Contains("=") && identity.Contains(","))
                        return Find(objectClass, IdentityType.DistinguishedName, identity);
                    string sam = identity.Contains("\\") ? identity.Substring(identity.IndexOf('\\') + 1) : identity;
                    match = "(|(sAMAccountName=" + Escape(sam) + ")(userPrincipalName=" + value + ")(cn=" + value + "))";
                    break;
            }
            SearchResult result = new DirectorySearcher("(&(objectClass=" + objectClass + ")" + match + ")").FindOne();
            return result?.GetDirectoryEntry();
        }

        internal static string Escape(string value) =>
            value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29");

        /// <summary>
        /// Writes the changed properties; a new principal is made in the context's container.
        /// </summary>
        public void Save()
        {
            SaveIn(Context.Container);
        }

        private void SaveIn(string container)
        {
            bool isNew = Entry == null;
            if (isNew)
            {
                string name = (string)Get("cn") ?? SamAccountName;
                if (Find(ObjectClass, IdentityType.SamAccountName, SamAccountName) != null)
                    throw new PrincipalExistsException("The object already exists.");
                Entry = new DirectoryEntry("LDAP://" + container).Children.Add("CN=" + name.Replace(",", "\\,"), ObjectClass);
                Pending.Remove("cn");
            }
            else if (Pending.ContainsKey("cn"))
            {
                Entry.Rename("CN=" + ((string)Pending["cn"]).Replace(",", "\\,"));
                Pending.Remove("cn");
            }
            foreach (var value in Pending)
                Entry.Properties[value.Key].Value = value.Value is List<object> ? ((List<object>)value.Value).ToArray()
                    : value.Value is string && (string)value.Value == "" ? null : value.Value;
            Pending.Clear();
            Entry.CommitChanges();
            Saved(isNew);
        }

        /// <summary>
        /// Saves into the container of the context given.
        /// </summary>
        public void Save(PrincipalContext context)
        {
            SaveIn(context.Container);
        }

        internal virtual void Saved(bool isNew) { }

        public void Delete()
        {
            Entry.DeleteTree();
            Entry = null;
        }

        public PrincipalSearchResult<Principal> GetGroups()
        {
            return new PrincipalSearchResult<Principal>(Entry.Properties["memberOf"].Cast<string>()
                .Select(dn => (Principal)new GroupPrincipal(Context) { Entry = new DirectoryEntry("LDAP://" + dn) }));
        }

        public bool IsMemberOf(GroupPrincipal group)
        {
            return Entry.Properties["memberOf"].Contains(group.DistinguishedName);
        }

        public object GetUnderlyingObject() => Entry;

        public override string ToString() => Name;

        public void Dispose() { }
    }
}
