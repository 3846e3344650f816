using obvoTix.Shared.Classes;
using System.ServiceModel;

namespace obvoTix.DirectoryService.Interfaces
{
    /// <summary>
    /// Interface for working with FirewallDirectoryService
    /// </summary>
    [ServiceContract]
    public interface IFirewallDirectoryService
    {
        /// <summary>
        /// Creates a whitelist
        /// </summary>
        /// <param name="Title">Title of the whitelist, should not contain special characters or umlaute</param>
        /// <param name="URLs">Url strings, seperate with a semicolon</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport CreateWhitelist(string Title, string[] URLs);

        /// <summary>
        /// Creates a blacklist
        /// </summary>
        /// <param name="Title">Title of the blacklist, should not contain special characters or umlaute</param>
        /// <param name="URLs">Url strings, seperate with a semicolon</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport CreateBlacklist(string Title, string[] URLs);

        /// <summary>
        /// Removes a whitelist
        /// </summary>
        /// <param name="Title">Title of the blacklist, should not contain special characters or umlaute</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport RemoveWhitelist(string Title);

        /// <summary>
        /// Removes a blacklist
        /// </summary>
        /// <param name="Title">Title of the blacklist</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport RemoveBlacklist(string Title);

        /// <summary>
        /// Enables the whitelist only mode(Proxy) for one group
        /// </summary>
        /// <param name="GroupTitle">Title of the Group</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport EnableWhitelistOnlyMode(string GroupTitle);

        /// <summary>
        /// Disables the whitelist only mode(Proxy) for one group
        /// </summary>
        /// <param name="GroupTitle">Title of the Group</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport DisableWhitelistOnlyMode(string GroupTitle);
    }
}
