// Stand-in for System.DirectoryServices.AccountManagement (not part of the product).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public abstract class AuthenticablePrincipal : Principal
    {
        private const int Disabled = 0x2, CannotChangePassword = 0x40, NormalAccount = 0x200, DontExpirePassword = 0x10000;
        private string password;
        private bool expire;

        internal AuthenticablePrincipal(PrincipalContext context) : base(context) { }

        private int Control => (int?)Get("userAccountControl") ?? NormalAccount | Disabled;

        private bool Flag(int bit) => (Control & bit) != 0;

        private void Flag(int bit, bool on) => Set("userAccountControl", on ? Control | bit : Control & ~bit);

        public bool? Enabled
        {
            get { return !Flag(Disabled); }
            set { Flag(Disabled, value != true); }
        }

        public bool UserCannotChangePassword
        {
            get { return Flag(CannotChangePassword); }
            set { Flag(CannotChangePassword, value); }
        }

        public bool PasswordNeverExpires
        {
            get { return Flag(DontExpirePassword); }
            set { Flag(DontExpirePassword, value); }
        }

        /// <summary>
        /// Sets the password at once on a saved account, else when it is saved.
        /// </summary>
        public void SetPassword(string newPassword)
        {
            password = newPassword;
            if (Entry != null) Saved(false);
        }

        /// <summary>
        /// The user must change the password at the next logon (pwdLastSet = 0).
        /// </summary>
        public void ExpirePasswordNow()
        {
            expire = true;
            if (Entry != null) Saved(false);
        }

        internal override void Saved(bool isNew)
        {
            if (password != null) Entry.Invoke("SetPassword", password);
            if (expire)
            {
                Entry.Properties["pwdLastSet"].Value = 0;
                Entry.CommitChanges();
            }
            password = null;
            expire = false;
        }
    }

    public class UserPrincipal : AuthenticablePrincipal
    {
        public UserPrincipal(PrincipalContext context) : base(context) { }

        public UserPrincipal(PrincipalContext context, string samAccountName, string password, bool enabled) : base(context)
        {
            SamAccountName = samAccountName;
            SetPassword(password);
            Enabled = enabled;
        }

        internal override string ObjectClass => "user";

        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue) => Wrap(context, Find("user", null, identityValue));

        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue) => Wrap(context, Find("user", identityType, identityValue));

        private static UserPrincipal Wrap(PrincipalContext context, DirectoryEntry entry) => entry == null ? null : new UserPrincipal(context) { Entry = entry };

        public string GivenName
        {
            get { return (string)Get("givenName"); }
            set { Set("givenName", value); }
        }

        public string Surname
        {
            get { return (string)Get("sn"); }
            set { Set("sn", value); }
        }

        public string EmailAddress
        {
            get { return (string)Get("mail"); }
            set { Set("mail", value); }
        }

        public string HomeDirectory
        {
            get { return (string)Get("homeDirectory"); }
            set { Set("homeDirectory", value); }
        }

        public string HomeDrive
        {
            get { return (string)Get("homeDrive"); }
            set { Set("homeDrive", value); }
        }
    }

    public class PrincipalCollection : IEnumerable<Principal>
    {
        private readonly GroupPrincipal group;

        internal PrincipalCollection(GroupPrincipal group)
        {
            this.group = group;
        }

        private List<object> Members
        {
            get
            {
                object value;
                if (!group.Pending.TryGetValue("member", out value))
                    group.Pending["member"] = value = group.Entry == null ? new List<object>() : group.Entry.Properties["member"].Cast<object>().ToList();
                return (List<object>)value;
            }
        }

        public int Count => Members.Count;

        public void Add(Principal principal)
        {
            if (!Contains(principal)) Members.Add(principal.DistinguishedName);
        }

        public bool Remove(Principal principal) => Members.RemoveAll(m => string.Equals((string)m, principal.DistinguishedName, StringComparison.OrdinalIgnoreCase)) > 0;

        public bool Contains(Principal principal) => Members.Any(m => string.Equals((string)m, principal.DistinguishedName, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<Principal> GetEnumerator() => Members.Select(m => GroupPrincipal.Member(group.Context, (string)m)).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context) : base(context) { }

        public GroupPrincipal(PrincipalContext context, string samAccountName) : base(context)
        {
            SamAccountName = samAccountName;
        }

        internal override string ObjectClass => "group";

        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue) => Wrap(context, Find("group", null, identityValue));

        public static GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue) => Wrap(context, Find("group", identityType, identityValue));

        private static GroupPrincipal Wrap(PrincipalContext context, DirectoryEntry entry) => entry == null ? null : new GroupPrincipal(context) { Entry = entry };

        public PrincipalCollection Members => new PrincipalCollection(this);

        internal static Principal Member(PrincipalContext context, string dn)
        {
            var entry = new DirectoryEntry("LDAP://" + dn);
            return entry.Properties["objectClass"].Contains("group") ? (Principal)new GroupPrincipal(context) { Entry = entry } : new UserPrincipal(context) { Entry = entry };
        }

        /// <summary>
        /// The members, with the members of member groups when recursive.
        /// </summary>
        public PrincipalSearchResult<Principal> GetMembers(bool recursive)
        {
            var found = new List<Principal>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Collect(this, recursive, found, seen);
            return new PrincipalSearchResult<Principal>(found);
        }

        public PrincipalSearchResult<Principal> GetMembers() => GetMembers(false);

        private static void Collect(GroupPrincipal group, bool recursive, List<Principal> found, HashSet<string> seen)
        {
            foreach (Principal member in group.Members)
            {
                if (!seen.Add(member.DistinguishedName)) continue;
                if (recursive && member is GroupPrincipal) Collect((GroupPrincipal)member, true, found, seen);
                else found.Add(member);
            }
        }
    }
}
