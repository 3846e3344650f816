/*
 * Connects to a directory through LDAP and a domain principal context, and wraps common directory
 * tasks. It searches the directory, creates organizational units, and moves users into per-school
 * units. It creates, updates and deletes groups and group memberships. It reads a user into a
 * Student, Teacher or User model through reflection. It deletes a school unit after lifting its
 * deletion protection, and reads attributes or converts between GUIDs and DNs. Instances share
 * three pieces of state: the settings repository, an entry rooted at the configured base DN that
 * scopes searches, and a domain PrincipalContext used by the principal-based methods. Two methods
 * create a missing parent unit before using it.
 */
using objectClass = obvoTix.Shared.Enums.objectClass;
using obvoTix.Service.Helper;
using obvoTix.Service.Models;
using obvoTix.Service.Repositories;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Text;


namespace obvoTix.Service.Controllers.Directory
{
    public class ConnectionController
    {
        /// <summary>
        /// Supplies connection values, OU names and the mapping from model property names to
        /// directory attribute names.
        /// </summary>
        private SettingsRepository _Settings;
        /// <summary>
        /// Search root for SearchAll, SearchOne and GroupExists. Its Path is exposed through the
        /// Path property.
        /// </summary>
        private DirectoryEntry _Connection;
        /// <summary>
        /// Principal context used by the group and user lookups. RemoveUserFromGroup and GetGroups
        /// each open their own context instead.
        /// </summary>
        private PrincipalContext _ctx;

        public ConnectionController()
        {
            _Settings = new SettingsRepository();
            _Connection = new DirectoryEntry("LDAP://" + _Settings.Find("DomainController").Value + ":" + _Settings.Find("DomainControllerPort").Value + "/" + _Settings.Find("LDAPFQDN").Value);
            // A Domain context without a name binds to the domain of the current machine and
            // credentials, not to the configured host above.
            _ctx = new PrincipalContext(ContextType.Domain);
        }

        public string Path
        {
            get
            {
                return _Connection.Path;
            }
        }

        /// <summary>
        /// The filter is passed to the searcher unchanged, so callers must escape any user-supplied
        /// values first, as GroupExists does. The search covers the whole subtree under the base
        /// DN.
        /// </summary>
        public SearchResultCollection SearchAll(string Query)
        {
            DirectorySearcher searcher = new DirectorySearcher(_Connection, Query);
            searcher.SearchScope = SearchScope.Subtree;
            return searcher.FindAll();
        }

        /// <summary>
        /// Returns the first match, or null when nothing matches. GroupExists depends on that null.
        /// </summary>
        public SearchResult SearchOne(string Query)
        {
            DirectorySearcher searcher = new DirectorySearcher(_Connection, Query);
            searcher.SearchScope = SearchScope.Subtree;
            return searcher.FindOne();
        }

        public void CreateOU(string parentPath, string ouPath)
        {
            DirectoryEntry parent = new DirectoryEntry("LDAP://" + parentPath);
            DirectoryEntry child = parent.Children.Add(ouPath, "OrganizationalUnit");
            child.CommitChanges();
        }

        public bool Exists(string objectPath)
        {
            bool bExists = false;

            if (DirectoryEntry.Exists("LDAP://" + objectPath))
            {
                bExists = true;
            }

            return bExists;
        }

        public void MoveUserToSchool(User user)
        {
            // The target is a container DN whose first component is meant to be the school unit.
            string path = DirectoryUserController.GetRelativeUserPath(user);
            try
            {
                // If no user matches Username, usr is null and reading DistinguishedName throws.
                // That exception ends in the catch below and is only logged.
                using (UserPrincipal usr = UserPrincipal.FindByIdentity(_ctx, user.Username))
                {
                    if (!Exists(path))
                    {
                        // The text after the first comma of the target path is taken as the
                        // parent container, and the school's unit is created there before the
                        // move. Without it, MoveTo would fail on a target that does not exist.
                        string ou = path.Substring(path.IndexOf(',') + 1, (path.Length - path.IndexOf(',') - 1));
                        // Example: a path of "OU=ABC,OU=Students,DC=x" gives the parent
                        // "OU=Students,DC=x" and creates "OU=" plus the school in upper case. That
                        // result matches the path only when its first component is exactly that
                        // upper-case school name.
                        CreateOU(ou, "OU=" + user.School.ToUpper());
                    }
                    // Both arguments are full ADsPaths, which Move hands straight to
                    // DirectoryEntry.
                    Move("LDAP://" + usr.DistinguishedName, "LDAP://" + path);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the caller gets no sign that the move
                // failed.
                LogService.WriteError(e);
            }
        }

        /// <summary>
        /// Keeps the object's own RDN, such as "CN=Jane", and re-parents it under newLocation. Both
        /// locations must be full ADsPaths.
        /// </summary>
        private void Move(string objectLocation, string newLocation)
        {
            DirectoryEntry eLocation = new DirectoryEntry(objectLocation);
            DirectoryEntry nLocation = new DirectoryEntry(newLocation);
            string name = eLocation.Name;
            eLocation.MoveTo(nLocation, name);

            nLocation.Close();
            eLocation.Close();
        }

        /// <summary>
        /// Binds serverless to objectDn, given without a prefix, and lists the attribute names
        /// present in the entry's property cache.
        /// </summary>
        public static List<string> GetUsedAttributes(string objectDn)
        {
            DirectoryEntry newObject = new DirectoryEntry("LDAP://" + objectDn);

            List<string> attributes = new List<string>();
            foreach (string property in newObject.Properties.PropertyNames)
            {
                attributes.Add(property);
            }

            return attributes;
        }

        /// <summary>
        /// Builds a new T and copies every public instance property value, by name, from the
        /// runtime type of user. Each such property must exist and be writable on T. Otherwise
        /// GetProperty returns null or SetValue throws. Reference-typed values such as lists are
        /// shared with the source rather than duplicated.
        /// </summary>
        public static T CloneAndUpcast<T>(User user) where T : User, new()
        {
            var newObj = new T();
            var members = user.GetType().GetMembers(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty);

            for (var i = 0; i < members.Length; i++)
            {
                if (members[i].MemberType == System.Reflection.MemberTypes.Property)
                {
                    newObj.GetType().GetProperty(members[i].Name).SetValue(newObj, user.GetType().GetProperty(members[i].Name).GetValue(user, null), null);
                }
            }

            return newObj;
        }

        /// <summary>
        /// Returns false for an empty name or when the outer block throws. It returns true when the
        /// group already exists, when it is created, and when creation throws inside the inner try,
        /// because that error is only logged.
        /// </summary>
        public bool AddGroup(string GroupName, string Description, GroupType groupType)
        {
            try
            {
                if (string.IsNullOrEmpty(GroupName))
                {
                    return false;
                }

                // The existence check runs on a fresh instance, which reloads the settings and
                // opens its own connection.
                var temp = new ConnectionController();
                if (!temp.GroupExists(GroupName))
                {
                    // May create the unit for this group type under GroupOU as a side effect.
                    string path = GetGroupPath(groupType);

                    // Example: "Sales" under "OU=Firewall,OU=Groups,DC=x" gives
                    // "CN=Sales,OU=Firewall,OU=Groups,DC=x".
                    string fqdnPath = "CN=" + GroupName + "," + path;

                    // GroupExists matches the cn anywhere under the root. This second check tests
                    // only the exact target DN.
                    if (!DirectoryEntry.Exists("LDAP://" + fqdnPath))
                    {
                        try
                        {
                            DirectoryEntry group = new DirectoryEntry("LDAP://" + path);
                            DirectoryEntry item = group.Children.Add("CN=" + GroupName, "group");
                            // Setting sAMAccountName to the same name is what lets the
                            // FindByIdentity(_ctx, name) lookups in AddUserToGroup find the new
                            // group.
                            item.Properties["sAmAccountName"].Value = GroupName;

                            if (!string.IsNullOrEmpty(Description))
                                item.Properties["description"].Value = Description;

                            item.CommitChanges();

                            string escapedName = EscapeLdapFilterValue(GroupName);
                            SearchOne("(&(objectClass=group)(|(cn=" + escapedName + ")(dn=" + escapedName + ")))");
                            return true;
                        }
                        catch (Exception e)
                        {
                            LogService.WriteError(e);
                        }
                    }
                }
                return true;

            }
            catch (Exception e)
            {
                LogService.WriteError(e);
                return false;
            }
        }

        /// <summary>
        /// Changes only the description. It does nothing when the group is not found, and any error
        /// is logged.
        /// </summary>
        public void UpdateGroup(string Groupname, string Description)
        {
            try
            {
                if (GroupExists(Groupname))
                {
                    using (GroupPrincipal group = GroupPrincipal.FindByIdentity(_ctx, Groupname))
                    {
                        group.Description = Description;
                        group.Save();
                    }
                }
            }
            catch (Exception e)
            {
                LogService.WriteError(e);
            }
        }

        /// <summary>
        /// Returns a GroupPrincipal the caller is responsible for disposing. It returns null when
        /// the group is missing or the lookup throws.
        /// </summary>
        public GroupPrincipal GetGroup(string Groupname)
        {
            try
            {
                if (GroupExists(Groupname))
                {
                    return GroupPrincipal.FindByIdentity(_ctx, Groupname);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                LogService.WriteError(e);
                return null;
            }
        }

        /// <summary>
        /// If the group is missing, it is created first. The group type decides the target unit: a
        /// name containing Common.FirewallPrefix, compared case-insensitively, goes to the Firewall
        /// unit and all others to Active Directory. Every exception, including the one for a
        /// missing user, ends in the empty catch at the end, so failures are neither logged nor
        /// returned.
        /// </summary>
        public void AddUserToGroup(string Username, string Groupname)
        {
            try
            {
                GroupType t = GroupType.ActiveDirectory;
                if (Groupname.ToLower().Contains(Common.FirewallPrefix.ToLower())) t = GroupType.Firewall;

                if (GroupPrincipal.FindByIdentity(_ctx, Groupname) != null)
                {
                    GroupPrincipal Group = GroupPrincipal.FindByIdentity(_ctx, Groupname);
                    UserPrincipal User = UserPrincipal.FindByIdentity(_ctx, Username);
                    if (User == null) throw new Exception("Der Benutzer " + Username + " wurde nicht gefunden. Der Benutzer konnte nicht zur Gruppe " + Groupname + " hinzugefügt werden!");
                    // Members.Add throws when the user is already a member, so membership is
                    // checked first.
                    if (!User.IsMemberOf(Group))
                    {
                        Group.Members.Add(User);
                        Group.Save();
                    }
                    User.Dispose();
                    Group.Dispose();
                }
                else
                {
                    // The group is created with an empty description, then the same membership
                    // steps run on the new group.
                    if (AddGroup(Groupname, "", t))
                    {
                        GroupPrincipal Group = GroupPrincipal.FindByIdentity(_ctx, Groupname);
                        UserPrincipal User = UserPrincipal.FindByIdentity(_ctx, Username);
                        if (User == null) throw new Exception("Der Benutzer " + Username + " wurde nicht gefunden. Der Benutzer konnte nicht zur Gruppe " + Groupname + " hinzugefügt werden!");
                        if (!User.IsMemberOf(Group))
                        {
                            Group.Members.Add(User);
                            Group.Save();
                        }
                        User.Dispose();
                        Group.Dispose();
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens its own domain context instead of _ctx. It does nothing when the group or user is
        /// missing or the user is not a member. Errors are logged.
        /// </summary>
        public void RemoveUserFromGroup(string Username, string Groupname)
        {
            try
            {
                var _context = new PrincipalContext(ContextType.Domain);

                if (GroupPrincipal.FindByIdentity(_context, Groupname) != null)
                {
                    GroupPrincipal Group = GroupPrincipal.FindByIdentity(_context, Groupname);
                    UserPrincipal User = UserPrincipal.FindByIdentity(_context, Username);


                    if (Group != null && User != null && User.IsMemberOf(Group))
                    {
                        Group.Members.Remove(User);
                        Group.Save();
                    }
                }

            }
            catch (Exception e)
            {
                LogService.WriteError(e);
            }
        }

        /// <summary>
        /// An empty or null name counts as not existing. Otherwise a group matching the escaped
        /// name in any unit under the root counts as existing.
        /// </summary>
        public bool GroupExists(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return false;
            }
            else
            {
                string escapedName = EscapeLdapFilterValue(groupName);
                return SearchOne("(&(objectClass=group)(|(cn=" + escapedName + ")(dn=" + escapedName + ")))") != null;
            }
        }

        /// <summary>
        /// Replaces the five characters with special meaning in an LDAP filter by a backslash and
        /// their two-digit hex code. Example: "Klasse(5a)" becomes "Klasse\285a\29". Null or empty
        /// input is returned unchanged, and all other characters pass through as they are.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Builds "OU=&lt;type&gt;," + GroupOU + "," + LDAPFQDN for the group type. The groupOU
        /// variable holds the same type name for creating the unit when it is missing.
        /// </summary>
        private string GetGroupPath(GroupType groupType)
        {
            string path = "";
            string groupOU = "";

            switch (groupType)
            {
                case GroupType.ActiveDirectory:
                    path = "OU=Active Directory," + _Settings.Find("GroupOU").Value + "," + _Settings.Find("LDAPFQDN").Value;
                    groupOU = "Active Directory";
                    break;
                case GroupType.Exchange:
                    path = "OU=Exchange," + _Settings.Find("GroupOU").Value + "," + _Settings.Find("LDAPFQDN").Value;
                    groupOU = "Exchange";
                    break;
                case GroupType.Fileshare:
                    path = "OU=Fileshare," + _Settings.Find("GroupOU").Value + "," + _Settings.Find("LDAPFQDN").Value;
                    groupOU = "Fileshare";
                    break;
                case GroupType.Firewall:
                    path = "OU=Firewall," + _Settings.Find("GroupOU").Value + "," + _Settings.Find("LDAPFQDN").Value;
                    groupOU = "Firewall";
                    break;
                case GroupType.SharePoint:
                    path = "OU=SharePoint," + _Settings.Find("GroupOU").Value + "," + _Settings.Find("LDAPFQDN").Value;
                    groupOU = "SharePoint";
                    break;
                default:
                    break;
            }

            if (!Exists(path))
            {
                // Everything after the first comma, "<GroupOU>,<LDAPFQDN>", is the parent. It must
                // already exist, because CreateOU creates only the type unit.
                string ou = path.Substring(path.IndexOf(',') + 1, (path.Length - path.IndexOf(',') - 1));
                CreateOU(ou, "OU=" + groupOU);
            }
            return path;
        }

        public IEnumerable<T> EnumerateOU<T>(String OuDn, objectClass itemClass)
        {
            List<T> usersAD = new List<T>();

            try
            {
                DirectoryEntry OU = new DirectoryEntry(OuDn);
                DirectorySearcher Searcher = new DirectorySearcher(OU);

                Searcher.SearchScope = SearchScope.Subtree;
                // Example: objectClass user with T = Student gives
                // "(&(objectClass=user)(employeeType=Student))". The employeeType value must equal
                // the model class's simple name.
                Searcher.Filter = "(&(objectClass=" + itemClass.ToString() + ")(employeeType=" + typeof(T).Name + "))";
                foreach (SearchResult result in Searcher.FindAll())
                {
                    DirectoryEntry AD_User = result.GetDirectoryEntry();

                    T user = this.GetUserInformation<T>(AD_User.Properties["sAMAccountName"].Value.ToString());
                    usersAD.Add(user);

                    AD_User.Close();
                }
                OU.Close();
                OU.Dispose();
            }
            catch (DirectoryServicesCOMException ex)
            {
                LogService.WriteError(ex);
            }

            // OfType drops the null entries that GetUserInformation returns for users it could not
            // load.
            return usersAD.OfType<T>();
        }

        /// <summary>
        /// Only Student and Teacher reach a return with data. For any other T, the properties are
        /// filled but the method falls through to default(T). A username that is not found logs a
        /// warning and returns default(T).
        /// </summary>
        public T GetUserInformation<T>(string Username)
        {
            using (var User = UserPrincipal.FindByIdentity(_ctx, Username))
            {
                if (User == null)
                {
                    LogService.WriteWarning("Der Benutzer " + Username + " wurde im Active Directory nicht gefunden!");
                    return default(T);
                }
                var DUser = new DirectoryEntry("LDAP://" + User.DistinguishedName);

                obvoTix.Service.Models.User noMoreUser = new obvoTix.Service.Models.User();

                // Exact type comparison, so subclasses of Student or Teacher get the base User
                // instance and fall through to default(T).
                if (typeof(T) == typeof(Student)) noMoreUser = new Student();
                else if (typeof(T) == typeof(Teacher)) noMoreUser = new Teacher();


                // Every property the concrete model type reports is filled. Each one's directory
                // attribute name comes from the settings mapping.
                var props = noMoreUser.GetType().GetRuntimeProperties().ToList();

                foreach (var prop in props)
                {
                    string propValueName = _Settings.GetDirectoryPropertyName(prop.Name);


                    // Group names come from GetGroups. If that lookup throws, for example because
                    // the user was not found, the property is set to null.
                    if (prop.Name == "SecurityGroups")
                    {
                        try
                        {
                            prop.SetValue(noMoreUser, GetGroups(Username));
                        }
                        catch
                        {
                            prop.SetValue(noMoreUser, null);
                        }
                    }
                    else if (prop.Name == "WorkspaceUrls")
                    {
                        try
                        {
                            // Wraps the attribute's value in a one-item list. A missing attribute
                            // has a null Value, so ToString throws and the property becomes null.
                            prop.SetValue(noMoreUser, new List<string> { DUser.Properties[propValueName].Value.ToString() });
                        }
                        catch
                        {
                            prop.SetValue(noMoreUser, null);
                        }

                    }
                    else if (prop.PropertyType == typeof(List<string>))
                    {
                        try
                        {
                            prop.SetValue(noMoreUser, new List<string> { DUser.Properties[propValueName].Value.ToString() });
                        }
                        catch
                        {
                            prop.SetValue(noMoreUser, null);
                        }
                    }
                    else if (prop.PropertyType == typeof(int))
                    {
                        try
                        {
                            // Example: "12" gives 12. A missing or non-numeric value gives 0.
                            prop.SetValue(noMoreUser, Convert.ToInt32(DUser.Properties[propValueName].Value.ToString()));
                        }
                        catch
                        {
                            prop.SetValue(noMoreUser, 0);
                        }
                    }
                    else if (prop.PropertyType == typeof(UserType))
                    {
                        try
                        {
                            // Enum.Parse matches the attribute text against UserType names
                            // case-sensitively. Anything unparseable becomes UserType.System.
                            prop.SetValue(noMoreUser, (UserType)Enum.Parse(typeof(UserType), DUser.Properties[propValueName].Value.ToString()));
                        }
                        catch
                        {
                            prop.SetValue(noMoreUser, UserType.System);
                        }
                    }
                    else if (prop.PropertyType == typeof(bool?) || prop.PropertyType == typeof(bool))
                    {

                        // Enabled and PasswordNeverExpires are read from the UserPrincipal rather
                        // than a mapped attribute. Other booleans parse text such as "TRUE" or
                        // "false" through Convert.ToBoolean.
                        switch (prop.Name.ToLower())
                        {
                            case "enabled":
                                prop.SetValue(noMoreUser, User.Enabled);
                                break;
                            case "passwordneverexpires":
                                prop.SetValue(noMoreUser, User.PasswordNeverExpires);
                                break;
                            default:
                                try
                                {
                                    prop.SetValue(noMoreUser, Convert.ToBoolean(DUser.Properties[propValueName].Value.ToString()));
                                }
                                catch
                                {
                                    prop.SetValue(noMoreUser, null);
                                }
                                break;
                        }
                    }
                    else if (prop.PropertyType == typeof(DateTime))
                    {
                        try
                        {
                            // DateTime.Parse uses the current culture, so the attribute text must
                            // be in a format that culture accepts.
                            prop.SetValue(noMoreUser, DateTime.Parse(DUser.Properties[propValueName].Value.ToString()));
                        }
                        catch
                        {
                            prop.SetValue(noMoreUser, null);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Every remaining property is treated as text, and a missing attribute
                            // becomes an empty string.
                            prop.SetValue(noMoreUser, DUser.Properties[propValueName].Value.ToString());
                        }
                        catch
                        {
                            prop.SetValue(noMoreUser, string.Empty);
                        }
                    }
                }

                {
                    try
                    {
                        if (noMoreUser.GetType() == typeof(Student))
                        {

                            try
                            {
                                // A student counts as internet-locked when the group list contains
                                // "g_kein_internet", compared case-insensitively. If
                                // SecurityGroups is null, the exception is swallowed and the flag
                                // keeps its default.
                                if (noMoreUser.SecurityGroups.Exists(s => s.ToLower() == "g_kein_internet"))
                                {
                                    ((Student)noMoreUser).IsInternetLocked = true;
                                }
                                else
                                {
                                    ((Student)noMoreUser).IsInternetLocked = false;
                                }
                            }
                            catch { }
                            // SchoolClass, SchoolYear and, for teachers, SchoolLong come from the
                            // fixed attributes department, departmentNumber and initials, not
                            // through the settings mapping. Each becomes empty when missing.
                            try
                            {
                                ((Student)noMoreUser).SchoolClass = DUser.Properties["department"].Value.ToString();
                            }
                            catch
                            {
                                ((Student)noMoreUser).SchoolClass = "";
                            }
                            try
                            {
                                ((Student)noMoreUser).SchoolYear = DUser.Properties["departmentNumber"].Value.ToString();
                            }
                            catch
                            {
                                ((Student)noMoreUser).SchoolYear = "";
                            }

                            // The cast goes through object because the compiler cannot convert a
                            // concrete model type straight to an unconstrained T.
                            return (T)(object)noMoreUser;
                        }
                        else if (noMoreUser.GetType() == typeof(Teacher))
                        {
                            try
                            {
                                ((Teacher)noMoreUser).SchoolLong = DUser.Properties["initials"].Value.ToString();
                            }
                            catch
                            {
                                ((Teacher)noMoreUser).SchoolLong = "";
                            }

                            return (T)(object)noMoreUser;
                        }
                    }
                    catch { return default(T); }
                }
            }
            // Reached when T is neither Student nor Teacher.
            return default(T);
        }

        public MLTaskStatus RemoveStudentSchoolOrganizationalUnit(string School)
        {
            return RemoveSchoolOrganizationalUnit<Student>(School);
        }

        public MLTaskStatus RemoveTeacherSchoolOrganizationalUnit(string School)
        {
            return RemoveSchoolOrganizationalUnit<Teacher>(School);
        }

        /// <summary>
        /// Example: School "abc" as Student gives "OU=ABC," + StudentOU + "," + UserOU + "," +
        /// LDAPFQDN. Returns Completed after deletion, or Error with a log entry on any exception.
        /// </summary>
        public MLTaskStatus RemoveSchoolOrganizationalUnit<T>(string School)
        {
            string path = string.Empty;

            try
            {
                if (typeof(T) == typeof(Student))
                {
                    path = "OU=" + School.ToUpper() + "," + _Settings.Find("StudentOU").Value + "," + this._Settings.Find("UserOU").Value + "," + this._Settings.Find("LDAPFQDN").Value;
                }
                else if (typeof(T) == typeof(Teacher))
                {
                    path = "OU=" + School.ToUpper() + "," + _Settings.Find("TeacherOU").Value + "," + this._Settings.Find("UserOU").Value + "," + this._Settings.Find("LDAPFQDN").Value;
                }
                DirectoryEntry tmp = new DirectoryEntry("LDAP://" + path);
                // The Everyone Deny rule for Delete and DeleteTree on the unit would block
                // DeleteTree, so protection is lifted before deleting.
                ConnectionController.SetProtectADObject(tmp, false);
                // Removes the unit and every object beneath it in one operation.
                tmp.DeleteTree();
                tmp.CommitChanges();
                return MLTaskStatus.Completed;
            }
            catch (Exception e)
            {
                LogService.WriteError(e);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Protecting adds two Deny rules for the Everyone SID, each only when no explicit Everyone
        /// rule with a matching rights combination exists yet. The first denies Delete and
        /// DeleteTree on the object; the second denies DeleteChild on its parent. Unprotecting
        /// removes only the object's Delete and DeleteTree rule and leaves the parent rule in
        /// place. Failures are rethrown wrapped with the object's path.
        /// </summary>
        public static void SetProtectADObject(DirectoryEntry ent, bool Protect = true)
        {
            // RefreshCache loads both entries' properties, including the security descriptors read
            // below, before they are inspected.
            var parent = new DirectoryEntry(ent.Parent.Path);
            ent.RefreshCache();
            parent.RefreshCache();

            if (Protect)
            {
                try
                {
                    // Get the Security Identity (SID) of the "Everyone" group
                    System.Security.Principal.IdentityReference identityReference = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);

                    // Rule to configure for Protect from accidental deletion (recursively)      
                    ActiveDirectoryAccessRule rule1 = new ActiveDirectoryAccessRule(identityReference,
                        ActiveDirectoryRights.Delete | ActiveDirectoryRights.DeleteTree, AccessControlType.Deny);

                    // Rule to configure for Prevent deletion of child objects (recursively)         
                    ActiveDirectoryAccessRule rule2 = new ActiveDirectoryAccessRule(identityReference,
                        ActiveDirectoryRights.DeleteChild, AccessControlType.Deny);

                    // Get the Security Descriptor of child OU
                    ActiveDirectorySecurity ouSecurityDescriptor = ent.ObjectSecurity;
                    // GetAccessRules(true, false, …) returns only explicit rules, so inherited
                    // Everyone rules do not count as existing protection.
                    bool bProtect1 = false;

                    // to check whether it's already an existing, NOT to add it if it exists
                    foreach (ActiveDirectoryAccessRule ouAccessRule in ouSecurityDescriptor.GetAccessRules(true, false, typeof(System.Security.Principal.SecurityIdentifier)))
                    {
                        if (ouAccessRule.IdentityReference.Value == identityReference.Value)
                        {
                            if (ouAccessRule.ActiveDirectoryRights == (ActiveDirectoryRights.Delete | ActiveDirectoryRights.DeleteTree))
                            {
                                bProtect1 = true;
                                break;
                            }
                            else if (ouAccessRule.ActiveDirectoryRights == (ActiveDirectoryRights.Delete | ActiveDirectoryRights.DeleteChild | ActiveDirectoryRights.DeleteTree))
                            {
                                bProtect1 = true;
                                break;
                            }
                        }
                    }
                    if (!bProtect1)
                    {
                        // adding the rule to configure for protect from accidental deletion (recursively)      
                        ouSecurityDescriptor.AddAccessRule(rule1);
                        // The edited descriptor is written to the directory only when the entry
                        // commits.
                        ent.CommitChanges();
                    }

                    // Get the Security Descriptor of parent OU
                    ActiveDirectorySecurity parentSecurityDescriptor = parent.ObjectSecurity;

                    // On the parent, either DeleteChild alone or all three delete rights counts as
                    // existing protection.
                    bool bProtect2 = false;

                    // to check whether it's already an existing, NOT to add it if it exists
                    foreach (ActiveDirectoryAccessRule parentAccessosRule in parentSecurityDescriptor.GetAccessRules(true, false, typeof(System.Security.Principal.SecurityIdentifier)))
                    {
                        if (parentAccessosRule.IdentityReference.Value == identityReference.Value)
                        {
                            if (parentAccessosRule.ActiveDirectoryRights == ActiveDirectoryRights.DeleteChild)
                            {
                                bProtect2 = true;
                                break;
                            }
                            else if (parentAccessosRule.ActiveDirectoryRights == (ActiveDirectoryRights.Delete | ActiveDirectoryRights.DeleteChild | ActiveDirectoryRights.DeleteTree))
                            {
                                bProtect2 = true;
                                break;
                            }
                        }
                    }

                    if (!bProtect2)
                    {
                        // adding the rule to configure for adding prevent deletion of child objects (recursively)  
                        parentSecurityDescriptor.AddAccessRule(rule2);
                        parent.CommitChanges();
                    }
                }
                catch (Exception exc)
                {
                    throw new Exception(string.Format("Error protecting object {0}", ent.Path), exc);
                }
            }
            else
            {
                // Remove the protection from accidental deletion
                try
                {
                    // Get the Security Identity (SID) of the "Everyone" group
                    System.Security.Principal.IdentityReference identityReference = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);

                    // Rule to configure for Protect from accidental deletion (recursively)      
                    ActiveDirectoryAccessRule ouRule1 = new ActiveDirectoryAccessRule(identityReference,
                        ActiveDirectoryRights.Delete | ActiveDirectoryRights.DeleteTree, AccessControlType.Deny);


                    // Get the Security Descriptor of child OU
                    ActiveDirectorySecurity ouSecurityDescriptor = ent.ObjectSecurity;
                    // The same explicit-rule check as protecting decides whether there is anything
                    // to remove.
                    bool bToUnprotect = false;

                    // to check whether ot's already an existing and only then remove it if exists.
                    foreach (ActiveDirectoryAccessRule ouAccessRule in ouSecurityDescriptor.GetAccessRules(true, false, typeof(System.Security.Principal.SecurityIdentifier)))
                    {
                        if (ouAccessRule.IdentityReference.Value == identityReference.Value)
                        {
                            if (ouAccessRule.ActiveDirectoryRights == (ActiveDirectoryRights.Delete | ActiveDirectoryRights.DeleteTree))
                            {
                                bToUnprotect = true;
                                break;
                            }
                            else if (ouAccessRule.ActiveDirectoryRights == (ActiveDirectoryRights.Delete | ActiveDirectoryRights.DeleteChild | ActiveDirectoryRights.DeleteTree))
                            {
                                bToUnprotect = true;
                                break;
                            }
                        }
                    }
                    if (bToUnprotect)
                    {
                        // removing the rule that protects from accidental deletion
                        ent.ObjectSecurity.RemoveAccessRule(ouRule1);
                        ent.CommitChanges();
                    }
                }
                catch (Exception exc)
                {
                    throw new Exception(string.Format("Error unprotecting object {0}", ent.Path), exc);
                }
            }
        }

        /// <summary>
        /// Reports protection only when both checks pass. The object must have a Deny rule for
        /// Delete and DeleteTree, with or without DeleteChild, including inherited rules. Its
        /// parent must have an explicit Deny rule for DeleteChild alone or all three rights. The
        /// identity on the rule is not compared, so a Deny rule for any account counts.
        /// </summary>
        public static bool IsADObjectProtected(DirectoryEntry ent)
        {
            DirectoryEntry parent = new DirectoryEntry(ent.Parent.Path);
            ent.RefreshCache();
            parent.RefreshCache();
            bool isProtected;

            ActiveDirectorySecurity ouSecurityDescriptor = ent.ObjectSecurity;
            ActiveDirectorySecurity parentSecurityDescriptor = ent.Parent.ObjectSecurity;


            // Get all access control rules.
            AuthorizationRuleCollection colAccessRules1 = ouSecurityDescriptor.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
            AuthorizationRuleCollection colAccessRules2 = parentSecurityDescriptor.GetAccessRules(true, false, typeof(System.Security.Principal.NTAccount));


            bool bProtect1 = false;

            foreach (ActiveDirectoryAccessRule ouAccessRule in colAccessRules1)
            {
                AccessControlType actulType = ouAccessRule.AccessControlType;
                System.Console.WriteLine(actulType.ToString());
                if (ouAccessRule.AccessControlType == AccessControlType.Deny)
                {
                    if (ouAccessRule.ActiveDirectoryRights == (ActiveDirectoryRights.Delete | ActiveDirectoryRights.DeleteTree))
                    {
                        bProtect1 = true;
                        break;
                    }
                    else if (ouAccessRule.ActiveDirectoryRights == (ActiveDirectoryRights.Delete | ActiveDirectoryRights.DeleteChild | ActiveDirectoryRights.DeleteTree))
                    {
                        bProtect1 = true;
                        break;
                    }
                }
            }

            bool bProtect2 = false;
            foreach (ActiveDirectoryAccessRule parentAccessosRule in colAccessRules2)
            {
                if (parentAccessosRule.AccessControlType == AccessControlType.Deny)
                {
                    if (parentAccessosRule.ActiveDirectoryRights == ActiveDirectoryRights.DeleteChild)
                    {
                        bProtect2 = true;
                        break;
                    }
                    else if (parentAccessosRule.ActiveDirectoryRights == (ActiveDirectoryRights.Delete | ActiveDirectoryRights.DeleteChild | ActiveDirectoryRights.DeleteTree))
                    {
                        bProtect2 = true;
                        break;
                    }
                }
            }

            // Both halves are required, so an object protected only on itself reports false.
            isProtected = bProtect2 && bProtect1;

            return isProtected;
        }

        /// <summary>
        /// Deletes the group through GroupPrincipal.Delete when it is found. An error during the
        /// delete is logged.
        /// </summary>
        public void RemoveGroup(string Groupname)
        {

            if (GroupPrincipal.FindByIdentity(_ctx, Groupname) != null)
            {
                try
                {
                    GroupPrincipal Group = GroupPrincipal.FindByIdentity(_ctx, Groupname);
                    if (Group != null) Group.Delete();
                }
                catch (Exception e)
                {
                    LogService.WriteError(e);
                }
            }
        }

        /// <summary>
        /// Static, with its own domain context, and looks up by SamAccountName only. When the user
        /// is not found the call throws, which GetUserInformation turns into a null SecurityGroups.
        /// </summary>
        public static List<string> GetGroups(string Username)
        {
            List<string> _GroupNames = new List<string>();
            foreach (Principal prin in UserPrincipal.FindByIdentity(new PrincipalContext(ContextType.Domain), IdentityType.SamAccountName, Username).GetGroups().ToList())
            {
                _GroupNames.Add(prin.Name);
            }
            return _GroupNames;
        }

        /// <summary>
        /// objectDn must be a full ADsPath, because no prefix is added. An attribute without a
        /// value has a null Value, so ToString throws and the exception reaches the caller.
        /// </summary>
        public string GetAttributeFromDN(string attributeName, string objectDn)
        {
            var objectEntry = new DirectoryEntry(objectDn);

            string attributeValue = objectEntry.Properties[attributeName].Value.ToString();
            objectEntry.Close();
            objectEntry.Dispose();
            return attributeValue;
        }

        public List<object> AttributeValuesMultiString(string attributeName, string objectDn, ArrayList valuesCollection, bool recursive)
        {
            var objDirectoryEntry = new DirectoryEntry(objectDn);
            var pColl = objDirectoryEntry.Properties[attributeName];
            IEnumerator valueEnumerator = pColl.GetEnumerator();
            while (valueEnumerator.MoveNext())
            {
                if (valueEnumerator.Current != null && !valuesCollection.Contains(valueEnumerator.Current.ToString()))
                {
                    valuesCollection.Add(valueEnumerator.Current.ToString());
                    if (recursive)
                        AttributeValuesMultiString(attributeName, "LDAP://" + valueEnumerator.Current, valuesCollection, true);
                }
            }

            objDirectoryEntry.Close();
            objDirectoryEntry.Dispose();
            // Returns everything in valuesCollection, including any entries the caller passed in.
            return valuesCollection.ToArray().ToList();
        }

        /// <summary>
        /// objectDN must be a full ADsPath. The result is the objectGUID in the standard hyphenated
        /// Guid format.
        /// </summary>
        public string ConvertDNtoGUID(string objectDN)
        {
            DirectoryEntry entry = new DirectoryEntry(objectDN);
            return entry.Guid.ToString();
        }

        public static string ConvertGuidToDn(string GUID)
        {
            DirectoryEntry passedG = new DirectoryEntry();
            var newGUID = GUID;


            var objDirectoryEntry = new DirectoryEntry("LDAP://<GUID=" + newGUID + ">");

            return objDirectoryEntry.Properties["distinguishedName"].Value.ToString();
        }
    }
}
