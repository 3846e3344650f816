/*
 * Builds a fixed list of SharePoint group names, each paired with the built-in SPRoleType it
 * should receive. GroupPermissionsInfo fills its own Groups list with twelve GroupInfo entries in
 * GetGroupPermissions and hands that list back. GroupInfo is only a pair of a name and a role
 * type. The entries come back in the order of the Add calls, starting with Benutzer and ending
 * with Programmadministratoren.
 */
using Microsoft.SharePoint;
using System.Collections.Generic;

namespace obvoTix.Shared.Classes
{
    /// <summary>
    /// Hilfsklasse zur Erstellung der Sharepointgruppen
    /// </summary>
    public class GroupPermissionsInfo
    {
        /// <summary>
        /// The list is created once per instance and never cleared, so each call to
        /// GetGroupPermissions appends another twelve entries. A fresh instance yields twelve
        /// entries, and a second call on the same instance yields twenty-four.
        /// </summary>
        List<GroupInfo> Groups = new List<GroupInfo>();

        /// <summary>
        /// Gets the group permissions.
        /// </summary>
        /// <returns></returns>
        public List<GroupInfo> GetGroupPermissions()
        {
            // Fixed set of SharePoint groups, each mapped to one built-in SPRoleType.
            // Administratoren gets Administrator, Lehrer and Netzwerkadministratoren get
            // Contributor, and all others get Reader.
            GroupInfo myGroup = new GroupInfo();
            // Each entry is a separate GroupInfo object, so changing one item in the returned list
            // never changes another item.
            myGroup.GroupName = "Benutzer";
            myGroup.RoleType = SPRoleType.Reader;
            Groups.Add(myGroup);

            GroupInfo myGroup1 = new GroupInfo();
            myGroup1.GroupName = "Administratoren";
            myGroup1.RoleType = SPRoleType.Administrator;
            Groups.Add(myGroup1);

            GroupInfo myGroup2 = new GroupInfo();
            myGroup2.GroupName = "Global-Blacklist-Administratoren";
            myGroup2.RoleType = SPRoleType.Reader;
            Groups.Add(myGroup2);

            GroupInfo myGroup3 = new GroupInfo();
            myGroup3.GroupName = "Global-Whitelist-Administratoren";
            myGroup3.RoleType = SPRoleType.Reader;
            Groups.Add(myGroup3);

            GroupInfo myGroup4 = new GroupInfo();
            myGroup4.GroupName = "Klassenadministratoren";
            myGroup4.RoleType = SPRoleType.Reader;
            Groups.Add(myGroup4);

            GroupInfo myGroup5 = new GroupInfo();
            myGroup5.GroupName = "Lehrer";
            myGroup5.RoleType = SPRoleType.Contributor;
            Groups.Add(myGroup5);

            GroupInfo myGroup6 = new GroupInfo();
            myGroup6.GroupName = "Lehreradministratoren";
            myGroup6.RoleType = SPRoleType.Reader;
            Groups.Add(myGroup6);

            GroupInfo myGroup7 = new GroupInfo();
            myGroup7.GroupName = "Netzwerkadministratoren";
            myGroup7.RoleType = SPRoleType.Contributor;
            Groups.Add(myGroup7);

            GroupInfo myGroup8 = new GroupInfo();
            myGroup8.GroupName = "Projektadministratoren";
            myGroup8.RoleType = SPRoleType.Reader;
            Groups.Add(myGroup8);

            GroupInfo myGroup9 = new GroupInfo();
            myGroup9.GroupName = "Raumadministratoren";
            myGroup9.RoleType = SPRoleType.Reader;
            Groups.Add(myGroup9);

            GroupInfo myGroup10 = new GroupInfo();
            myGroup10.GroupName = "Schüleradministratoren";
            myGroup10.RoleType = SPRoleType.Reader;
            Groups.Add(myGroup10);

            GroupInfo myGroup11 = new GroupInfo();
            myGroup11.GroupName = "Programmadministratoren";
            myGroup11.RoleType = SPRoleType.Reader;
            Groups.Add(myGroup11);

            // The method returns the field itself, not a copy, so a caller that adds or removes
            // items changes the list this instance appends to on its next call.
            return Groups;
        }
    }


    /// <summary>
    /// Holds a group name and its SPRoleType in public fields with no constructor logic. An entry
    /// that is never filled keeps a null name and the enum's zero value.
    /// </summary>
    public class GroupInfo
    {
        public string GroupName;

        public SPRoleType RoleType;
    }
}
