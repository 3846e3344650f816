// Stand-in for System.DirectoryServices (not part of the product): Active Directory's calls
// made against the OpenLDAP server of stubs/ldap through Mono's Novell.Directory.Ldap.
// Server, port and bind account come from the settings LdapServer, LdapPort, LdapBindDn,
// LdapBindPassword (appSettings, else the variables LDAP_SERVER, LDAP_PORT, LDAP_BIND_DN,
// LDAP_BIND_PASSWORD): every path goes to that server, as AD's serverless paths go to the
// domain controller, and the process's own account is the bind account.
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    internal static class Ldap
    {
        private static string Setting(string name, string variable, string fallback)
        {
            return ConfigurationManager.AppSettings[name] ?? Environment.GetEnvironmentVariable(variable) ?? fallback;
        }

        internal static string BaseDn => Setting("LdapBase", "LDAP_BASE", "DC=musterschule,DC=schule,DC=obvotix");

        private static readonly object sync = new object();
        private static LdapConnection shared;

        /// <summary>
        /// One bound connection to the configured server, kept open: Novell's reader thread may
        /// fail on a closed stream after Disconnect and take the process with it.
        /// </summary>
        private static LdapConnection Open()
        {
            if (shared == null || !shared.Connected)
            {
                var connection = new LdapConnection();
                connection.Connect(Setting("LdapServer", "LDAP_SERVER", "127.0.0.1"), int.Parse(Setting("LdapPort", "LDAP_PORT", "389")));
                connection.Bind(3, Setting("LdapBindDn", "LDAP_BIND_DN", "cn=admin," + BaseDn), Setting("LdapBindPassword", "LDAP_BIND_PASSWORD", "obvotix"));
                shared = connection;
            }
            return shared;
        }

        internal static T Run<T>(Func<LdapConnection, T> work)
        {
            lock (sync)
            {
                try
                {
                    return work(Open());
                }
                catch (LdapException e)
                {
                    if (e.ResultCode == LdapException.CONNECT_ERROR || e.ResultCode == LdapException.SERVER_DOWN) shared = null;
                    throw new DirectoryServicesCOMException(e.LdapErrorMessage ?? e.Message, e.ResultCode);
                }
            }
        }

        internal static void Run(Action<LdapConnection> work)
        {
            Run<object>(c => { work(c); return null; });
        }

        /// <summary>
        /// The server part ("dc01:389/") and the DN of an ADsPath; a &lt;GUID=...&gt; path is looked up.
        /// </summary>
        internal static void SplitPath(string path, out string server, out string dn)
        {
            string rest = path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path.Substring(7) : path;
            server = "";
            int slash = rest.IndexOf('/');
            if (slash >= 0 && !rest.Substring(0, slash).Contains("="))
            {
                server = rest.Substring(0, slash + 1);
                rest = rest.Substring(slash + 1);
            }
            Match guid = Regex.Match(rest, @"^<GUID=([0-9a-fA-F-]+)>$");
            if (guid.Success)
            {
                string uuid = new Guid(guid.Groups[1].Value).ToString();
                rest = Run(c =>
                {
                    LdapSearchResults results = c.Search(BaseDn, LdapConnection.SCOPE_SUB, "(entryUUID=" + uuid + ")", new[] { "1.1" }, false);
                    return results.hasMore() ? results.next().DN : throw new DirectoryServicesCOMException("There is no such object on the server.", LdapException.NO_SUCH_OBJECT);
                });
            }
            dn = Normalize(rest);
        }

        /// <summary>
        /// AD writes the attribute types of a DN in capitals: CN=max,OU=Schueler,DC=....
        /// </summary>
        internal static string Normalize(string dn)
        {
            return string.Join(",", SplitDn(dn).Select(rdn =>
            {
                int eq = rdn.IndexOf('=');
                return eq < 0 ? rdn : rdn.Substring(0, eq).Trim().ToUpperInvariant() + "=" + rdn.Substring(eq + 1);
            }));
        }

        internal static List<string> SplitDn(string dn)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            for (int i = 0; i < dn.Length; i++)
            {
                if (dn[i] == '\\' && i + 1 < dn.Length) { current.Append(dn[i]).Append(dn[++i]); continue; }
                if (dn[i] == ',') { parts.Add(current.ToString().Trim()); current.Clear(); continue; }
                current.Append(dn[i]);
            }
            if (current.Length > 0) parts.Add(current.ToString().Trim());
            return parts;
        }

        internal static string Parent(string dn)
        {
            List<string> parts = SplitDn(dn);
            return string.Join(",", parts.Skip(1));
        }

        internal static string Rdn(string dn) => SplitDn(dn).FirstOrDefault() ?? "";

        /// <summary>
        /// AD's objectCategory is matched by the class here: (objectCategory=Person) means users.
        /// </summary>
        internal static string Filter(string filter)
        {
            if (string.IsNullOrEmpty(filter)) return "(objectClass=*)";
            filter = Regex.Replace(filter, @"\(objectCategory=person\)", "(objectClass=user)", RegexOptions.IgnoreCase);
            filter = Regex.Replace(filter, @"\(objectCategory=", "(objectClass=", RegexOptions.IgnoreCase);
            return filter.StartsWith("(") ? filter : "(" + filter + ")";
        }

        private static readonly HashSet<string> integers = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "userAccountControl", "groupType", "versionNumber" };

        /// <summary>
        /// The values of an entry's attributes as AD gives them, plus AD's distinguishedName,
        /// objectGUID and name.
        /// </summary>
        internal static Dictionary<string, List<object>> Values(LdapEntry entry)
        {
            var values = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
            foreach (LdapAttribute attribute in entry.getAttributeSet())
            {
                string name = attribute.Name;
                if (name.Equals("entryUUID", StringComparison.OrdinalIgnoreCase))
                {
                    values["objectGUID"] = new List<object> { new Guid(attribute.StringValue).ToByteArray() };
                    continue;
                }
                if (name.Equals("entryDN", StringComparison.OrdinalIgnoreCase)) continue;
                IEnumerable<object> list = attribute.StringValueArray;
                if (integers.Contains(name)) list = list.Select(v => (object)int.Parse((string)v));
                else if (name.Equals("pwdLastSet", StringComparison.OrdinalIgnoreCase)) list = list.Select(v => (object)long.Parse((string)v));
                else if (name.Equals("member", StringComparison.OrdinalIgnoreCase) || name.Equals("memberOf", StringComparison.OrdinalIgnoreCase) || name.Equals("managedBy", StringComparison.OrdinalIgnoreCase))
                    list = list.Select(v => (object)Normalize((string)v));
                values[name] = list.ToList();
            }
            string dn = Normalize(entry.DN);
            values["distinguishedName"] = new List<object> { dn };
            string rdn = Rdn(dn);
            values["name"] = new List<object> { rdn.Substring(rdn.IndexOf('=') + 1) };
            return values;
        }

        internal static string Text(object value)
        {
            if (value is bool) return (bool)value ? "TRUE" : "FALSE";
            return Convert.ToString(value, Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value of an RDN without its escapes: CN=Muster\, Max is "Muster, Max".
        /// </summary>
        internal static string Unescape(string value) => Regex.Replace(value, @"\\(.)", "$1");

        internal static readonly string[] AllAttributes = { "*", "entryUUID", "memberOf" };

        internal static LdapEntry Read(LdapConnection c, string dn)
        {
            LdapSearchResults results = c.Search(dn, LdapConnection.SCOPE_BASE, "(objectClass=*)", AllAttributes, false);
            return results.next();
        }
    }
}
