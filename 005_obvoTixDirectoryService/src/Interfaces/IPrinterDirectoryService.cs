using obvoTix.Shared.Classes;
using System.ServiceModel;
 
namespace obvoTix.DirectoryService.Interfaces
{
    /// <summary>
    /// Interface for working with PrinterDirectoryService
    /// </summary>
    [ServiceContract]
    public interface IPrinterDirectoryService
    {
        /// <summary>
        /// Deletes a printer.
        /// </summary>
        /// <param name="PrinterName">Name of the printer.</param>
        /// <param name="Room">Name of the room.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport deletePrinter(string PrinterName, string Room);

        /// <summary>
        /// Moves a printer to the new room
        /// </summary>
        /// <param name="PrinterName">Name of the printer.</param>
        /// <param name="newRoom">Name of the room.</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport movePrinter(string PrinterName, string newRoom);

        /// <summary>
        /// Renames the printer.
        /// </summary>
        /// <param name="PrinterName">Name of the printer.</param>
        /// <param name="newName">new Description.</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport renamePrinter(string PrinterName, string newName);

        /// <summary>
        /// Enables printer for a given AD-Group
        /// </summary>
        /// <param name="PrinterName">Name of the printer.</param>
        /// <param name="ADGroupName">Name of the AD-group.</param>
        /// <param name="Permission">enable "true" or disable "false"</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport enablePrinter(string PrinterName, string ADGroupName, string Permission);

        /// <summary>
        /// Disables printer for a given AD-Group
        /// </summary>
        /// <param name="PrinterName">Name of the printer.</param>
        /// <param name="ADGroupName">Name of the AD-group.</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport disablePrinter(string PrinterName, string ADGroupName);

        /// <summary>
        /// Gets the actual printer referenced in the description field.
        /// </summary>
        /// <param name="PrinterName">Name of the printer.</param>
        /// <returns>
        /// Name of the room
        /// </returns>
        [OperationContract]
        string getPrinterRoom(string PrinterName);
    }
}
