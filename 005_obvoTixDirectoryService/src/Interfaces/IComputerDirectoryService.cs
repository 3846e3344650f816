using obvoTix.Shared.Classes;
using System.ServiceModel;
 
namespace obvoTix.DirectoryService.Interfaces
{
    /// <summary>
    /// Interface for working with ComputerDirectoryService
    /// </summary>
    [ServiceContract]
    public interface IComputerDirectoryService
    {
        /// <summary>
        /// Adds a computer in a given room
        /// </summary>
        /// <param name="ComputerName">name of computer</param>
        /// <param name="Room">name of room</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport addComputer(string ComputerName, string Room);

        /// <summary>
        /// Removes a computer account
        /// </summary>
        /// <param name="ComputerName">name of computer</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport deleteComputer(string ComputerName);

        /// <summary>
        /// Moves a computer account to a new room
        /// </summary>
        /// <param name="ComputerName">name of computer</param>
        /// <param name="newRoom">new room of computer</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport moveComputer(string ComputerName, string newRoom);

        /// <summary>
        /// Renames a computer account
        /// </summary>
        /// <param name="ComputerName">name of computer</param>
        /// <param name="newName">new description for computer</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport renameComputer(string ComputerName, string newName);

        /// <summary>
        /// Adds a computer to a group
        /// </summary>
        /// <param name="ComputerName">name of computer</param>
        /// <param name="GroupName">name of group</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport addtoGroup(string ComputerName, string GroupName);

        /// <summary>
        /// Removes a computer from a group
        /// </summary>
        /// <param name="ComputerName">name of computer</param>
        /// <param name="GroupName">name of group</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport removeFromGroup(string ComputerName, string GroupName);

        /// <summary>
        /// Gets the actual room referenced in the description field
        /// </summary>
        /// <param name="ComputerName">name of computer</param>
        /// <returns>
        /// Name of the room
        /// </returns>
        [OperationContract]
        string getComputerRoom(string ComputerName);
    }
}
