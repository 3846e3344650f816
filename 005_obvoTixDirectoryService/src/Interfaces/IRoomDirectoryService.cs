using obvoTix.Shared.Classes;
using System.Collections;
using System.ServiceModel;
 
namespace obvoTix.DirectoryService.Interfaces
{
    /// <summary>
    /// Interface for working with RoomDirectoryService
    /// </summary>
    [ServiceContract]
    public interface IRoomDirectoryService
    {
        /// <summary>
        /// Adds a room
        /// </summary>
        /// <param name="RoomName">name of the room</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport addRoom(string RoomName);

        /// <summary>
        /// Removes a room
        /// </summary>
        /// <param name="RoomName">name of the room</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport deleteRoom(string RoomName);

        /// <summary>
        /// Renames a room
        /// </summary>
        /// <param name="RoomName">name of the room</param>
        /// <param name="newName">new name of the room</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport renameRoom(string RoomName, string newName);

        /// <summary>
        /// Gets a collection of all computer accounts in a given room
        /// </summary>
        /// <param name="RoomName">name of the room</param>
        /// <returns>
        /// Collection of all computers (arraylist)
        /// </returns>
        [OperationContract]
        ArrayList getComputers(string RoomName);

        /// <summary>
        /// Gets a collection of all printer accounts in a given room
        /// </summary>
        /// <param name="RoomName">name of the room</param>
        /// <returns>
        /// Collection of all printers (arraylist)
        /// </returns>
        [OperationContract]
        ArrayList getPrinters(string RoomName);
    }
}
