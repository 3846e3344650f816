// Stand-in for NTFS rights (not part of the product). Mono can't read or write a folder's or a
// file's access control list (GetAccessControl throws PlatformNotSupportedException, a domain
// account can't be translated, RemoveAccessRule is not implemented), so the build step in
// Patch/ points the parts' calls of these members at the static methods below, which have the
// same shape (an instance member takes its object first). Each path's owner and explicit rules
// are kept in one store file that every process shares: the setting NtfsRights (appSettings,
// else the variable NTFS_RIGHTS). Rules keep NTFS's meaning: a name without a domain is an
// account of the domain (setting Domain, else NTFS_DOMAIN), adding a rule merges it with the
// rule of the same account, type and inheritance, removing one takes its rights out of that
// rule, and a folder or file inherits its parents' inheritable rules.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;

namespace NtfsRights
{
    public static class Ntfs
    {
        private class Rule
        {
            public string Identity;
            public FileSystemRights Rights;
            public InheritanceFlags Inheritance;
            public PropagationFlags Propagation;
            public AccessControlType Type;

            public bool SameKind(Rule other) => string.Equals(Identity, other.Identity, StringComparison.OrdinalIgnoreCase)
                && Inheritance == other.Inheritance && Propagation == other.Propagation && Type == other.Type;
        }

        private class Entry
        {
            public string Path;
            public bool IsFolder;
            public string Owner;
            public List<Rule> Rules = new List<Rule>();
        }

        // The path and rules each security object that the code holds stands for.
        private static readonly ConditionalWeakTable<ObjectSecurity, Entry> opened = new ConditionalWeakTable<ObjectSecurity, Entry>();
        private static readonly object sync = new object();

        private static string Setting(string name, string variable, string fallback)
        {
            return ConfigurationManager.AppSettings[name] ?? Environment.GetEnvironmentVariable(variable) ?? fallback;
        }

        private static string StorePath => Setting("NtfsRights", "NTFS_RIGHTS", "ntfs-rights.txt");

        private static string Domain => Setting("Domain", "NTFS_DOMAIN", Environment.UserDomainName);

        public static DirectorySecurity GetAccessControl(DirectoryInfo folder) => Open(new DirectorySecurity(), folder.FullName, true);

        public static DirectorySecurity GetAccessControl(DirectoryInfo folder, AccessControlSections sections) => GetAccessControl(folder);

        public static void SetAccessControl(DirectoryInfo folder, DirectorySecurity security) => Save(folder.FullName, security);

        public static FileSecurity GetAccessControl(string path) => Open(new FileSecurity(), path, false);

        public static void SetAccessControl(string path, FileSecurity security) => Save(path, security);

        public static void AddAccessRule(FileSystemSecurity security, FileSystemAccessRule rule)
        {
            Rule added = Read(rule), same = Of(security).Rules.FirstOrDefault(r => r.SameKind(added));
            if (same == null) Of(security).Rules.Add(added);
            else same.Rights |= added.Rights;
        }

        public static bool RemoveAccessRule(FileSystemSecurity security, FileSystemAccessRule rule)
        {
            Rule removed = Read(rule);
            foreach (Rule same in Of(security).Rules.Where(r => r.SameKind(removed))) same.Rights &= ~removed.Rights;
            Of(security).Rules.RemoveAll(r => r.Rights == 0);
            return true;
        }

        public static IdentityReference GetOwner(ObjectSecurity security, Type targetType) =>
            new NTAccount(Of(security).Owner ?? Name(Environment.UserName));

        public static void SetOwner(ObjectSecurity security, IdentityReference identity) => Of(security).Owner = Name(identity.Value);

        public static AuthorizationRuleCollection GetAccessRules(CommonObjectSecurity security, bool includeExplicit, bool includeInherited, Type targetType)
        {
            Entry entry = Of(security);
            var rules = new AuthorizationRuleCollection();
            if (includeExplicit)
                foreach (Rule rule in entry.Rules) rules.AddRule(Make(security, rule, false, rule.Inheritance));
            if (!includeInherited) return rules;
            Dictionary<string, Entry> store = Locked(Load);
            InheritanceFlags reaches = entry.IsFolder ? InheritanceFlags.ContainerInherit : InheritanceFlags.ObjectInherit;
            int depth = 0;
            for (string parent = Parent(entry.Path); parent != null; parent = Parent(parent))
            {
                depth++;
                if (!store.TryGetValue(parent, out Entry above)) continue;
                foreach (Rule rule in above.Rules.Where(r => (r.Inheritance & reaches) != 0 && (depth == 1 || (r.Propagation & PropagationFlags.NoPropagateInherit) == 0)))
                {
                    bool passedOn = entry.IsFolder && (rule.Propagation & PropagationFlags.NoPropagateInherit) == 0;
                    rules.AddRule(Make(security, rule, true, passedOn ? rule.Inheritance : InheritanceFlags.None));
                }
            }
            return rules;
        }

        private static AuthorizationRule Make(CommonObjectSecurity security, Rule rule, bool inherited, InheritanceFlags inheritance) =>
            security.AccessRuleFactory(new NTAccount(rule.Identity), (int)rule.Rights, inherited, inheritance, PropagationFlags.None, rule.Type);

        private static Rule Read(FileSystemAccessRule rule) => new Rule
        {
            Identity = Name(rule.IdentityReference.Value), Rights = rule.FileSystemRights, Inheritance = rule.InheritanceFlags,
            Propagation = rule.PropagationFlags, Type = rule.AccessControlType
        };

        // An account's name as NTFS shows it: with its domain.
        private static string Name(string account) => account.Contains("\\") ? account : Domain + "\\" + account;

        private static Entry Of(ObjectSecurity security) => opened.GetValue(security, s => new Entry());

        private static T Open<T>(T security, string path, bool isFolder) where T : ObjectSecurity
        {
            string key = Key(path);
            Locked(Load).TryGetValue(key, out Entry stored);
            opened.Add(security, new Entry { Path = key, IsFolder = isFolder, Owner = stored?.Owner, Rules = stored?.Rules ?? new List<Rule>() });
            return security;
        }

        private static void Save(string path, ObjectSecurity security)
        {
            Entry entry = Of(security);
            entry.Path = Key(path);
            Locked(() =>
            {
                Dictionary<string, Entry> store = Load();
                store[entry.Path] = entry;
                File.WriteAllLines(StorePath, store.Values.Select(e => string.Join("\t", new[] { e.Path, e.Owner ?? "" }
                    .Concat(e.Rules.Select(r => string.Join("|", r.Identity, (int)r.Rights, (int)r.Inheritance, (int)r.Propagation, (int)r.Type))))));
                return store;
            });
        }

        // One line a path: path, owner, then a rule a field (account|rights|inheritance|propagation|type).
        private static Dictionary<string, Entry> Load()
        {
            var store = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(StorePath)) return store;
            foreach (string[] fields in File.ReadAllLines(StorePath).Where(l => l.Length > 0).Select(l => l.Split('\t')))
            {
                store[fields[0]] = new Entry
                {
                    Path = fields[0], Owner = fields[1] == "" ? null : fields[1],
                    Rules = fields.Skip(2).Select(f => f.Split('|')).Select(r => new Rule
                    {
                        Identity = r[0], Rights = (FileSystemRights)int.Parse(r[1]), Inheritance = (InheritanceFlags)int.Parse(r[2]),
                        Propagation = (PropagationFlags)int.Parse(r[3]), Type = (AccessControlType)int.Parse(r[4])
                    }).ToList()
                };
            }
            return store;
        }

        // A Windows path from its drive on ("D:\MLData\x"), however Mono wrote it (with the working
        // folder before it, or "/" for "\"); Windows reads "\\" inside a path as one "\".
        private static string Key(string path)
        {
            path = Regex.Replace(path.Replace('/', '\\'), @"\\+", "\\");
            int drive = path.LastIndexOf(":\\", StringComparison.Ordinal);
            return (drive > 0 ? path.Substring(drive - 1) : path).TrimEnd('\\');
        }

        private static string Parent(string key)
        {
            int last = key.LastIndexOf('\\');
            return last > 0 ? key.Substring(0, last) : null;
        }

        private static T Locked<T>(Func<T> work)
        {
            lock (sync)
            {
                using (Lock()) return work();
            }
        }

        // The store's lock across processes: a lock file made exclusively; one left by a dead process expires.
        private static FileStream Lock()
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return new FileStream(StorePath + ".lock", FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose);
                }
                catch (IOException) when (i < 2000)
                {
                    try
                    {
                        if (File.GetLastWriteTimeUtc(StorePath + ".lock") < DateTime.UtcNow.AddSeconds(-30)) File.Delete(StorePath + ".lock");
                    }
                    catch (IOException) { }
                    Thread.Sleep(10);
                }
            }
        }
    }
}
