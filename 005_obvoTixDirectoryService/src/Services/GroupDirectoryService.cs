/*
 * Wraps group operations (create, describe, add and remove members, delete, existence checks and
 * member listing) behind calls that construct a Group on the instance's Connection and
 * Configuration. Most calls return true when they finish and false after an exception has been
 * passed to ErrorLogHandling, so a false result carries no detail. getUsersFromGroup signals
 * failure with null instead, and GroupExists passes exceptions straight to the caller.
 */
using System;
using System.ServiceModel;
using obvoTix.DirectoryService.Common;
using obvoTix.Shared.Enums;

namespace obvoTix.DirectoryService.Services
{

    public class GroupDirectoryService : Interfaces.IGroupDirectoryService
    {
        private obvoTix.Shared.Configuration _Configuration;
        private Connection _Connection;
        /// <summary>
        /// Static, so each new GroupDirectoryService replaces the handler used by every instance.
        /// </summary>
        private static obvoTix.Shared.ErrorHandling.ErrorLogHandling errorLogHandling;


        public GroupDirectoryService()
        {
            _Configuration = new obvoTix.Shared.Configuration(); 
            _Connection = new Connection(_Configuration);
            errorLogHandling = new obvoTix.Shared.ErrorHandling.ErrorLogHandling();
        }


        /// <summary>
        /// The constructor taking a groupType runs only when GroupExists does not report the name.
        /// True is returned in both cases, so repeated calls with one name succeed without
        /// constructing the group again.
        /// </summary>
        public bool addGroup(string GroupName, groupType groupType)
        {
            try
            {
                if (!Group.GroupExists(_Connection, GroupName))
                {
                    Group groupNode = new Group(_Connection, _Configuration, GroupName, groupType);
                }
                return true;
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.COULD_NOT_CREATE_GROUP);
                return false;
            }
        }

        /// <summary>
        /// Same existence check as addGroup. The description reaches the constructor only when the
        /// group is absent; for an existing group it is not passed on here, and
        /// updateGroupWithDescription covers that case.
        /// </summary>
        public bool addGroupWithDescription(string GroupName, string Description, groupType groupType)
        {
            try
            {
                if (!Group.GroupExists(_Connection, GroupName))
                {
                    Group groupNode = new Group(_Connection, _Configuration, GroupName, Description, groupType);
                }
                return true;
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.COULD_NOT_CREATE_GROUP);
                return false;
            }
        }

        public bool addUserToGroup(string GroupName,string UserName)
        {
            try
            {
                // Membership changes open the group by name, apply the change, then call Close.
                // Close is reached only when AddUser returns without throwing.
                Group groupNode = new Group(_Connection, _Configuration, GroupName);
                groupNode.AddUser(UserName);
                groupNode.Close();
                return true;
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.COULD_NOT_CREATE_GROUP);
                return false;
            }
        }

        public bool removeUser(string GroupName, string UserName)
        {
            try
            {
                Group groupNode = new Group(_Connection, _Configuration, GroupName);
                groupNode.RemoveUser(UserName);
                groupNode.Close();
                return true;
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.COULD_NOT_DELETE_GROUP);
                return false;
            }
        }

        public bool deleteGroup(string GroupName)
        {
            try
            {
                Group groupNode = new Group(_Connection, _Configuration, GroupName);
                groupNode.Delete();
                groupNode.Close();
                return true;
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.COULD_NOT_DELETE_GROUP);
                return false;
            }
        }

        public bool getGroupList(groupType groupType)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.GET_GROUPS_LIST);
                return false;
            }
        }

        /// <summary>
        /// There is no try block here, so a failure in Group.GroupExists reaches the caller instead
        /// of being logged.
        /// </summary>
        public bool GroupExists(string groupName)
        {
           return Group.GroupExists(_Connection, groupName);
        }

        /// <summary>
        /// Returns null both for a group that does not exist and after an exception, and otherwise
        /// an array built from GetMembers, so callers must check for null before iterating.
        /// </summary>
        public string[] getUsersFromGroup(string groupName)
        {
            try
            {
                if (Group.GroupExists(_Connection, groupName))
                {
                    Group group = new Group(_Connection, _Configuration, groupName);
                    return group.GetMembers().ToArray();
                }
                return null;
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.COULD_NOT_CREATE_GROUP);
                return null;
            }
        }

        /// <summary>
        /// The reverse guard of addGroupWithDescription: the description constructor runs only for
        /// an existing group, and a missing group still yields true.
        /// </summary>
        public bool updateGroupWithDescription(string GroupName, string Description)
        {
            try
            {
                if (Group.GroupExists(_Connection, GroupName))
                {
                    Group groupNode = new Group(_Connection, _Configuration, GroupName, Description);
                }
                return true;
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.COULD_NOT_CREATE_GROUP);
                return false;
            }
        }

    }
}
