using obvoTix.Shared.Enums;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace obvoTix.DirectoryService.Interfaces
{
    /// <summary>
    /// Interface for working with GroupDirectoryService
    /// </summary>
    [ServiceContract]
    public interface IGroupDirectoryService
    {
        /// <summary>
        /// Adds a group
        /// </summary>
        /// <param name="GroupName">group name</param>
        /// <param name="groupType">global or local group</param>
        /// <returns>
        /// true if succeeded
        /// </returns>
        [OperationContract]
        bool addGroup(string GroupName, groupType groupType);

        /// <summary>
        /// Adds a group with description
        /// </summary>
        /// <param name="GroupName">group name</param>
        /// <param name="Description">description</param>
        ///<param name="groupType">global or local group</param>
        /// <returns>
        /// true if succeeded
        /// </returns>
        [OperationContract]
        bool addGroupWithDescription(string GroupName, String Description, groupType groupType);

        /// <summary>
        /// Adds a user to a given group
        /// </summary>
        /// <param name="GroupName">name of the group</param>
        /// <param name="UserName">username of the user</param>
        /// <returns>
        /// true if succeeded
        /// </returns>
        [OperationContract]
        bool addUserToGroup(string GroupName, string UserName);

        /// <summary>
        /// Updates a group description
        /// </summary>
        /// <param name="GroupName">name of the group</param>
        /// <param name="Description">group description</param>
        /// <returns>
        /// true if succeeded
        /// </returns>
        [OperationContract]
        bool updateGroupWithDescription(string GroupName, string Description);

        /// <summary>
        /// Removes a user from a given group
        /// </summary>
        /// <param name="GroupName">name of the group</param>
        /// <param name="UserName">username of the user</param>
        /// <returns>
        /// true if succeeded
        /// </returns>
        [OperationContract]
        bool removeUser(string GroupName, string UserName);

        /// <summary>
        /// Delete a group
        /// </summary>
        /// <param name="GroupName">group name</param>
        /// <returns>
        /// true if succeeded
        /// </returns>
        /// <seealso cref="GroupDirectoryService.deleteGroup(string)" />
        [OperationContract]
        bool deleteGroup(string GroupName);

        /// <summary>
        /// Gets a list of all group passed by the first parameter
        /// </summary>
        /// <param name="groupType">Global or Local Enum</param>
        [OperationContract]
        bool getGroupList(groupType groupType);

        /// <summary>
        /// Get a list of all users in a group
        /// </summary>
        /// <param name="groupName">name of the group</param>
        /// <returns>
        /// List of the group name
        /// </returns>
        [OperationContract]
        string[] getUsersFromGroup(string groupName);


        /// <summary>
        /// Checks whether a group exists
        /// </summary>
        /// <param name="groupName">name of the group</param>
        /// <returns>
        /// true if the group exists
        /// </returns>
        [OperationContract]
        bool GroupExists(string groupName);
    }
}
