/*
 * Finds, creates, describes and deletes directory security groups through a shared Connection and
 * Configuration, and manages their member lists. The constructors that take a groupType pick a
 * sub-OU under the configured group OU, create that OU first if it is missing, then add the group
 * and search for it again so that _Group and _GroupEntry point at it. Every search by name builds
 * an LDAP filter matching either cn or dn, and the name is first passed through EscapeFilterValue.
 * The instance members work on _GroupEntry, so they need a constructor that has set it.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using obvoTix.Shared;
using obvoTix.Shared.Enums;

namespace obvoTix.DirectoryService
{
    public class Group
    {
        private Connection _Connection;
        private Configuration _Configuration;
        private SearchResult _Group;
        private DirectoryEntry _GroupEntry;

        public Group(Connection Connection, Configuration Configuration, String GroupName)
        {
            _Connection = Connection;
            _Configuration = Configuration;
            // SearchOne gets a filter in which both cn and dn must equal the escaped name. A name
            // such as "a*" therefore matches only that exact name and is not treated as a
            // wildcard.
            _Group = _Connection.SearchOne("(&(objectClass=group)(|(cn=" + EscapeFilterValue(GroupName) + ")(dn=" + EscapeFilterValue(GroupName) + ")))");

            // A missing group stops construction with an exception, so an object built by this
            // constructor always has _GroupEntry set.
            if (_Group == null)
            {
                throw new Exception("Sicherheitsgruppe ist nicht vorhanden. Prüfen Sie, ob die Sicherheitsgruppe ggf. manuell gelöscht wurde.");
            }
            _GroupEntry = new DirectoryEntry(_Group.Path);
        }

        public Group(
            Connection Connection, 
            Configuration Configuration, 
            String GroupName,
            groupType groupType  )
        {
            _Connection = Connection;
            _Configuration = Configuration;
            
            // The target OU is resolved, and created if needed, before the group is added, because
            // _Create binds directly to that OU path.
            string _createpath = _GetGroupPath(groupType);

            // _Group and _GroupEntry are set only inside _Create, and only when the group did not
            // exist before and was created without error.
            _Create(_createpath, GroupName);
        }

        public Group(
            Connection Connection,
            Configuration Configuration,
            String GroupName,
            String Description,
            groupType groupType)
        {
            _Connection = Connection;
            _Configuration = Configuration;

            string _createpath = _GetGroupPath(groupType);

            _Create(_createpath, GroupName, Description);
        }

        /// <summary>
        /// Updates the description of an existing group that is found by name. The entry is closed
        /// after the commit, and _Group and _GroupEntry are not set by this constructor.
        /// </summary>
        public Group(
            Connection Connection,
            Configuration Configuration,
            String GroupName,
            String Description)
        {
            _Connection = Connection;
            _Configuration = Configuration;

            // If no group matches, SearchOne's result is dereferenced here, and the error reaches
            // the caller.
            DirectoryEntry _group = new DirectoryEntry(_Connection.SearchOne("(&(objectClass=group)(|(cn=" + EscapeFilterValue(GroupName) + ")(dn=" + EscapeFilterValue(GroupName) + ")))").Path);
            _group.Properties["description"].Value = Description;
            _group.CommitChanges();
            _group.Close();
        }
        public static bool GroupExists(Connection connection, string groupName)
        {
            // Returns true when a search with the same cn/dn filter used elsewhere in this class
            // finds a match. Apart from escaping, the name is not checked.
            return connection.SearchOne("(&(objectClass=group)(|(cn=" + EscapeFilterValue(groupName) + ")(dn=" + EscapeFilterValue(groupName) + ")))") != null;
        }

        /// <summary>
        /// Maskiert Sonderzeichen für die Verwendung in einem LDAP-Filter
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static String EscapeFilterValue(String value)
        {
            // Null and empty strings are returned as they are.
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            // Backslash is replaced first, so that the backslashes added by the later replacements
            // are not escaped a second time. For example, "a*(b)" becomes "a\2a\28b\29".
            return value
                .Replace("\\", "\\5c")
                .Replace("*", "\\2a")
                .Replace("(", "\\28")
                .Replace(")", "\\29")
                .Replace("\0", "\\00");
        }

        /// <summary>
        /// Liefert den Path der Gruppe
        /// </summary>
        public String Path
        {
            get
            {
                return _GroupEntry.Path;
            }
            
        }

        /// <summary>
        /// Schließt die Instanzen
        /// </summary>
        public void Close()
        {
            _GroupEntry.Close();
        }

        /// <summary>
        /// Fügt einen Benutzer zur Gruppe hinzu.
        /// </summary>
        /// <param name="UserName"></param>
        public void AddUser(String UserName)
        {
            try
            {
                User u = new User(_Connection, _Configuration, UserName);
                _GroupEntry.Properties["member"].Add(u.Path.Replace(@"LDAP://", ""));
                _GroupEntry.CommitChanges();
            }
            catch (DirectoryServicesCOMException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Entfernt einen Benutzer aus der Gruppe.
        /// </summary>
        /// <param name="UserName"></param>
        public void RemoveUser(String UserName)
        {
            try
            {
                User u = new User(_Connection, _Configuration, UserName);
                // The DN is built the same way as in AddUser, so the text to remove matches the
                // text that was added.
                _GroupEntry.Properties["member"].Remove(u.Path.Replace(@"LDAP://", ""));
                _GroupEntry.CommitChanges();
            }
            catch (DirectoryServicesCOMException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Liefert die Mitglieder
        /// </summary>
        /// <returns></returns>
        public List<String> GetMembers()
        {
            List<String> Members = new List<string>();

            try
            {
                // The principal context is the domain of the machine that runs this code, not the
                // server behind _Connection.
                PrincipalContext ct = new PrincipalContext(ContextType.Domain);
                // The entry name has the form "CN=Name"; removing the prefix gives the plain group
                // name that is used for the lookup.
                GroupPrincipal gp = GroupPrincipal.FindByIdentity(ct, IdentityType.Name, _GroupEntry.Name.Replace("CN=", ""));
                if (gp != null)
                {
                    // Passing true to GetMembers also returns members of nested groups, so users
                    // who belong only through a subgroup are listed too.
                    foreach (Principal user in gp.GetMembers(true))
                    {
                        // Each member is returned as Domain\sAMAccountName. For example, with
                        // Domain "SCHOOL", the account "mmuster" becomes "SCHOOL\mmuster".
                        Members.Add(_Configuration.Domain + @"\" + user.SamAccountName);
                    }
                    // The principal and the context are disposed only when the group was found.
                    gp.Dispose();
                    ct.Dispose();
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                Console.WriteLine(ex.Message);
            }

            // If the group is not found, or a directory error is caught, the list is returned
            // empty or only partly filled.
            return Members;
        }
        /// <summary>
        /// Liefert die Beschreibung
        /// </summary>
        /// <returns></returns>
        public String GetDescription()
        {
            try
            {
                // A group without a description gives an empty text. Directory errors are returned
                // as if they were the description text.
                return Convert.ToString(_GroupEntry.Properties["description"].Value);
            }
            catch (DirectoryServicesCOMException ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Setzt die Beschreibung
        /// </summary>
        /// <param name="description"></param>
        public void SetDescription(String description)
        {
            try
            {
                _GroupEntry.Properties["description"].Value = description;
                _GroupEntry.CommitChanges();
            }
            catch (DirectoryServicesCOMException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private String _GetGroupPath(groupType groupType)
        {
            String GroupOU = "";
            String Type = "";

            // Each groupType maps to its own sub-OU directly under the configured GroupOU. Type
            // holds the OU name that is used if that sub-OU has to be created.
            switch (groupType)
            {
                case groupType.activedirectory:
                    GroupOU = @"OU=Active Directory," + _Configuration.GroupOU + @"," + _Configuration.FQDN;
                    Type = @"Active Directory";
                    break;
                case groupType.exchange:
                    GroupOU = @"OU=Exchange," + _Configuration.GroupOU + @"," + _Configuration.FQDN;
                    Type = @"Exchange";
                    break;
                case groupType.fileshare:
                    GroupOU = @"OU=Fileshare," + _Configuration.GroupOU + @"," + _Configuration.FQDN;
                    Type = @"Fileshare";
                    break;
                case groupType.firewall:
                    GroupOU = @"OU=Firewall," + _Configuration.GroupOU + @"," + _Configuration.FQDN;
                    Type = @"Firewall";
                    break;
                case groupType.sharepoint:
                    GroupOU = @"OU=SharePoint," + _Configuration.GroupOU + @"," + _Configuration.FQDN;
                    Type = @"SharePoint";
                    break;
                case groupType.global:
                    GroupOU = @"OU=Global," + _Configuration.GroupOU + @"," + _Configuration.FQDN;
                    Type = @"Global";
                    break;
                case groupType.team:
                    GroupOU = @"OU=Team," + _Configuration.GroupOU + @"," + _Configuration.FQDN;
                    Type = @"Team";
                    break;
            }

            if (!_Connection.Exists(GroupOU))
            {
                // basePath is everything after the first comma. For example,
                // "OU=Firewall,OU=Groups,DC=x" gives "OU=Groups,DC=x", and the sub-OU
                // "OU=Firewall" is then created there.
                String basePath = GroupOU.Substring(GroupOU.IndexOf(',') + 1, GroupOU.Length - GroupOU.IndexOf(',') - 1);

                _Connection.CreateOU(basePath, "OU=" + Type);
            }

            return GroupOU;
        }

        private void _Create(String ouPath, String GroupName, String Description="")
        {
            string _createpath = "CN=" + GroupName + "," + ouPath;

            // If a group with this DN already exists, only a console line is written and nothing
            // is bound.
            if (!DirectoryEntry.Exists("LDAP://" + _createpath))
            {
                try
                {
                    DirectoryEntry parentOU = new DirectoryEntry("LDAP://" + ouPath);
                    DirectoryEntry user = parentOU.Children.Add("CN=" + GroupName, "group");
                    // The sAMAccountName is set to the group name. The CN and the account name
                    // therefore stay the same until one of them is changed.
                    user.Properties["sAmAccountName"].Value = GroupName;
                    // The description attribute is written only when text is given, because the
                    // parameter's default is empty.
                    if (!String.IsNullOrEmpty(Description))
                    {
                    user.Properties["description"].Value = Description;
                    }
                    user.CommitChanges();
                    
                    // After the commit, the new group is found again through the search so that
                    // _Group and _GroupEntry refer to the created object.
                    _Group = _Connection.SearchOne("(&(objectClass=group)(|(cn=" + EscapeFilterValue(GroupName) + ")(dn=" + EscapeFilterValue(GroupName) + ")))");                    
                    _GroupEntry = new DirectoryEntry(_Group.Path);
                }
                catch (Exception ex)
                {
                    // A creation error is only written to the console and is not passed on. The
                    // caller then holds an object whose entry is unset.
                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                Console.WriteLine(_createpath + " already exists");
            }
        }

        /// <summary>
        /// Löscht die Gruppe
        /// </summary>
        public void Delete()
        {
            if (DirectoryEntry.Exists(_GroupEntry.Path))
            {
                try
                {
                    DirectoryEntry parentEntry = new DirectoryEntry(_GroupEntry.Parent.Path);
                    // The entry is removed through the parent's Children collection, which deletes
                    // the object from the directory. Any error is written to the console and not
                    // passed on.
                    parentEntry.Children.Remove(_GroupEntry);
                    _GroupEntry.CommitChanges();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                Console.WriteLine(_Group.Path + " doesn't exist");
            }
        }
    }
}
