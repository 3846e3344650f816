/*
 * Defines a fixed set of four site groups, each paired with a SharePoint role type: "Besitzer von
 * Klassenarbeiten" with Administrator, "Besucher von Klassenarbeiten" and "Schüler" with Reader,
 * and "Lehrer" with Contributor. GetGroupPermissions appends these four entries to the instance
 * list and returns that list.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Xml.Serialization;

namespace obvoTix.School.Exam.Classes
{
    public class GroupPermissionsInfo
    {
        /// <summary>
        /// Held as an instance field, so the list returned by GetGroupPermissions is the same
        /// object this instance keeps.
        /// </summary>
        List<GroupInfo> Groups = new List<GroupInfo>();

        public List<GroupInfo> GetGroupPermissions()
        {
            GroupInfo OwnerGroup = new GroupInfo();
            OwnerGroup.GroupName = @"Besitzer von Klassenarbeiten";
            OwnerGroup.RoleType = SPRoleType.Administrator;
            Groups.Add(OwnerGroup);

            GroupInfo VisitorGroup = new GroupInfo();
            VisitorGroup.GroupName = @"Besucher von Klassenarbeiten";
            VisitorGroup.RoleType = SPRoleType.Reader;
            Groups.Add(VisitorGroup);

            GroupInfo TeacherGroup = new GroupInfo();
            TeacherGroup.GroupName = @"Lehrer";
            TeacherGroup.RoleType = SPRoleType.Contributor;
            Groups.Add(TeacherGroup);

            GroupInfo StudentGroup = new GroupInfo();
            StudentGroup.GroupName = @"Schüler";
            StudentGroup.RoleType = SPRoleType.Reader;
            Groups.Add(StudentGroup);
            return Groups;
        }

    }
    /// <summary>
    /// Plain pair of a group name and the role type that GetGroupPermissions assigns to it.
    /// </summary>
    public class GroupInfo
    {
        public string GroupName;
        public Microsoft.SharePoint.SPRoleType RoleType;
    }
}
