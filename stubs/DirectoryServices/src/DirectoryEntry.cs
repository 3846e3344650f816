// Stand-in for System.DirectoryServices (not part of the product): see Ldap.cs.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    public enum AuthenticationTypes
    {
        None = 0, Secure = 1, Encryption = 2, SecureSocketsLayer = 2, ReadonlyServer = 4, Anonymous = 16,
        FastBind = 32, Signing = 64, Sealing = 128, Delegation = 256, ServerBind = 512
    }

    public enum SearchScope
    {
        Base = 0, OneLevel = 1, Subtree = 2
    }

    public class DirectoryServicesCOMException : COMException
    {
        public DirectoryServicesCOMException(string message, int extendedError) : base(message)
        {
            ExtendedError = extendedError;
            ExtendedErrorMessage = message;
        }

        public int ExtendedError { get; }

        public string ExtendedErrorMessage { get; }
    }

    /// <summary>
    /// An entry of the directory. Its attributes are read when first used; changes to them, and a
    /// new entry made by Children.Add, reach the server on CommitChanges().
    /// </summary>
    public class DirectoryEntry : Component
    {
        private string server = "";
        private string dn;
        private string schemaClass;
        private bool isNew;
        private Dictionary<string, List<object>> values;
        private readonly HashSet<string> changed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The members as read, before this entry changed them (see CommitChanges).
        private List<object> members;

        public DirectoryEntry() : this("LDAP://" + Ldap.BaseDn) { }

        public DirectoryEntry(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The credentials are not used: the configured bind account is (see Ldap.cs).
        /// </summary>
        public DirectoryEntry(string path, string username, string password) : this(path)
        {
            Username = username;
            Password = password;
        }

        public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType) : this(path, username, password)
        {
            AuthenticationType = authenticationType;
        }

        internal DirectoryEntry(Dictionary<string, List<object>> values, string server, string dn)
        {
            this.server = server;
            this.dn = dn;
            this.values = values;
        }

        public string Path
        {
            get { return "LDAP://" + server + dn; }
            set { Ldap.SplitPath(value, out server, out dn); }
        }

        internal string Server => server;

        internal string DistinguishedName => dn;

        public string Username { get; set; }

        public string Password { get; set; }

        public AuthenticationTypes AuthenticationType { get; set; }

        public string Name => Ldap.Rdn(dn);

        public string SchemaClassName => schemaClass ?? (Properties["objectClass"].Cast<object>().LastOrDefault() as string);

        public Guid Guid => new Guid((byte[])Properties["objectGUID"].Value);

        public string NativeGuid => Guid.ToString("N");

        public DirectoryEntry Parent => new DirectoryEntry("LDAP://" + server + Ldap.Parent(dn));

        public DirectoryEntries Children => new DirectoryEntries(this);

        public ActiveDirectorySecurity ObjectSecurity { get; set; } = new ActiveDirectorySecurity();

        public PropertyCollection Properties => new PropertyCollection(this);

        internal Dictionary<string, List<object>> Values
        {
            get
            {
                if (values == null)
                    values = isNew ? new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase) : Ldap.Run(c => Ldap.Values(Ldap.Read(c, dn)));
                return values;
            }
        }

        internal void Changed(string name)
        {
            if (!isNew && members == null && name.Equals("member", StringComparison.OrdinalIgnoreCase))
                members = Values.TryGetValue(name, out List<object> read) ? read.ToList() : new List<object>();
            changed.Add(name);
        }

        public static bool Exists(string path)
        {
            try
            {
                string server, dn;
                Ldap.SplitPath(path, out server, out dn);
                return Ldap.Run(c => Ldap.Read(c, dn) != null);
            }
            catch (DirectoryServicesCOMException e) when (e.ExtendedError == LdapException.NO_SUCH_OBJECT)
            {
                return false;
            }
        }

        internal static DirectoryEntry CreateChild(DirectoryEntry parent, string name, string schemaClassName)
        {
            var child = new DirectoryEntry((Dictionary<string, List<object>>)null, parent.server, Ldap.Normalize(name + "," + parent.dn)) { isNew = true, schemaClass = schemaClassName };
            return child;
        }

        /// <summary>
        /// Adds a new entry with its class and attributes, or writes the changed attributes.
        /// New users and computers get AD's userAccountControl (disabled, no password needed).
        /// </summary>
        public void CommitChanges()
        {
            if (isNew)
            {
                string rdn = Name;
                string rdnType = rdn.Substring(0, rdn.IndexOf('=')).ToLowerInvariant();
                string objectClass = char.ToLowerInvariant(schemaClass[0]) + schemaClass.Substring(1);
                var attributes = new LdapAttributeSet();
                attributes.Add(new LdapAttribute("objectClass", objectClass));
                attributes.Add(new LdapAttribute(rdnType, Ldap.Unescape(rdn.Substring(rdn.IndexOf('=') + 1))));
                if ((objectClass == "user" || objectClass == "computer") && !Values.ContainsKey("userAccountControl"))
                    attributes.Add(new LdapAttribute("userAccountControl", objectClass == "user" ? "546" : "4128"));
                foreach (var value in Values.Where(v => v.Value.Count > 0 && !v.Key.Equals(rdnType, StringComparison.OrdinalIgnoreCase)))
                    attributes.Add(new LdapAttribute(value.Key, value.Value.Select(Ldap.Text).ToArray()));
                Ldap.Run(c => c.Add(new LdapEntry(dn, attributes)));
                isNew = false;
            }
            else if (changed.Count > 0)
            {
                LdapModification[] modifications = changed.SelectMany(name =>
                {
                    List<object> list;
                    Values.TryGetValue(name, out list);
                    list = list ?? new List<object>();
                    // AD changes a group's members value by value, so members that others add or
                    // remove meanwhile stay as they are.
                    if (members != null && name.Equals("member", StringComparison.OrdinalIgnoreCase))
                    {
                        string[] now = list.Select(Ldap.Text).ToArray(), before = members.Select(Ldap.Text).ToArray();
                        return new[] { (LdapModification.DELETE, before.Except(now, StringComparer.OrdinalIgnoreCase).ToArray()), (LdapModification.ADD, now.Except(before, StringComparer.OrdinalIgnoreCase).ToArray()) }
                            .Where(change => change.Item2.Length > 0).Select(change => new LdapModification(change.Item1, new LdapAttribute(name, change.Item2)));
                    }
                    return new[] { list.Count == 0
                        ? new LdapModification(LdapModification.REPLACE, new LdapAttribute(name))
                        : new LdapModification(LdapModification.REPLACE, new LdapAttribute(name, list.Select(Ldap.Text).ToArray())) };
                }).ToArray();
                if (modifications.Length > 0) Ldap.Run(c => c.Modify(dn, modifications));
            }
            changed.Clear();
            members = null;
            values = null;
        }

        public void RefreshCache()
        {
            values = null;
            members = null;
            changed.Clear();
        }

        /// <summary>
        /// Deletes the entry with everything below it.
        /// </summary>
        public void DeleteTree()
        {
            Ldap.Run(c => Delete(c, dn));
        }

        private static void Delete(LdapConnection c, string dn)
        {
            LdapSearchResults children = c.Search(dn, LdapConnection.SCOPE_ONE, "(objectClass=*)", new[] { "1.1" }, false);
            var names = new List<string>();
            while (children.hasMore()) names.Add(children.next().DN);
            foreach (string child in names) Delete(c, child);
            c.Delete(dn);
        }

        public void MoveTo(DirectoryEntry newParent)
        {
            MoveTo(newParent, Name);
        }

        public void MoveTo(DirectoryEntry newParent, string newName)
        {
            string parentDn = newParent.dn;
            Ldap.Run(c => c.Rename(dn, newName, parentDn, true));
            dn = Ldap.Normalize(newName + "," + parentDn);
            values = null;
        }

        public void Rename(string newName)
        {
            MoveTo(Parent, newName);
        }

        /// <summary>
        /// The ADSI methods the programs call: SetPassword sets the password the account binds with.
        /// </summary>
        public object Invoke(string methodName, params object[] args)
        {
            if (methodName != "SetPassword")
                throw new NotSupportedException(methodName);
            string password = (string)args[0];
            Ldap.Run(c => c.Modify(dn, new LdapModification(LdapModification.REPLACE, new LdapAttribute("userPassword", password))));
            return null;
        }

        public void Close() { }
    }

    public class DirectoryEntries : IEnumerable
    {
        private readonly DirectoryEntry parent;

        internal DirectoryEntries(DirectoryEntry parent)
        {
            this.parent = parent;
        }

        public DirectoryEntry Add(string name, string schemaClassName) => DirectoryEntry.CreateChild(parent, name, schemaClassName);

        public void Remove(DirectoryEntry entry)
        {
            Ldap.Run(c => c.Delete(entry.DistinguishedName));
        }

        public DirectoryEntry Find(string name)
        {
            DirectoryEntry child = new DirectoryEntry("LDAP://" + parent.Server + Ldap.Normalize(name + "," + parent.DistinguishedName));
            if (!DirectoryEntry.Exists(child.Path))
                throw new DirectoryServicesCOMException("There is no such object on the server.", LdapException.NO_SUCH_OBJECT);
            return child;
        }

        public IEnumerator GetEnumerator()
        {
            string dn = parent.DistinguishedName, server = parent.Server;
            return Ldap.Run(c =>
            {
                var entries = new List<DirectoryEntry>();
                LdapSearchResults results = c.Search(dn, LdapConnection.SCOPE_ONE, "(objectClass=*)", Ldap.AllAttributes, false);
                while (results.hasMore())
                {
                    LdapEntry entry = results.next();
                    entries.Add(new DirectoryEntry(Ldap.Values(entry), server, Ldap.Normalize(entry.DN)));
                }
                return entries;
            }).GetEnumerator();
        }
    }

    public class PropertyCollection : IEnumerable
    {
        private readonly DirectoryEntry entry;

        internal PropertyCollection(DirectoryEntry entry)
        {
            this.entry = entry;
        }

        public PropertyValueCollection this[string propertyName] => new PropertyValueCollection(entry, propertyName);

        public bool Contains(string propertyName) => entry.Values.ContainsKey(propertyName);

        public int Count => entry.Values.Count;

        public ICollection PropertyNames => entry.Values.Keys.ToList();

        public IEnumerator GetEnumerator() => entry.Values.Keys.Select(k => this[k]).GetEnumerator();
    }

    public class PropertyValueCollection : CollectionBase
    {
        private readonly DirectoryEntry entry;

        internal PropertyValueCollection(DirectoryEntry entry, string name)
        {
            this.entry = entry;
            PropertyName = name;
            List<object> values;
            if (entry.Values.TryGetValue(name, out values))
                foreach (object value in values) InnerList.Add(value);
        }

        public string PropertyName { get; }

        /// <summary>
        /// The one value, an array for several, null for none; setting null clears the property.
        /// </summary>
        public object Value
        {
            get { return Count == 0 ? null : Count == 1 ? InnerList[0] : InnerList.ToArray(); }
            set
            {
                InnerList.Clear();
                if (value is object[]) InnerList.AddRange((object[])value);
                else if (value != null) InnerList.Add(value);
                Store();
            }
        }

        public object this[int index]
        {
            get { return InnerList[index]; }
            set { InnerList[index] = value; Store(); }
        }

        public int Add(object value)
        {
            int index = InnerList.Add(value);
            Store();
            return index;
        }

        public void Remove(object value)
        {
            object found = InnerList.Cast<object>().FirstOrDefault(v => string.Equals(Ldap.Text(v), Ldap.Text(value), StringComparison.OrdinalIgnoreCase));
            if (found != null) InnerList.Remove(found);
            Store();
        }

        public bool Contains(object value) => InnerList.Cast<object>().Any(v => string.Equals(Ldap.Text(v), Ldap.Text(value), StringComparison.OrdinalIgnoreCase));

        public new void Clear()
        {
            InnerList.Clear();
            Store();
        }

        private void Store()
        {
            entry.Changed(PropertyName);
            entry.Values[PropertyName] = InnerList.Cast<object>().ToList();
        }
    }
}
