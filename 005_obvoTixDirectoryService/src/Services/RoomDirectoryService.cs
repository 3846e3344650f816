/*
 * Turns room requests into directory operations: each public method builds a Room from the
 * instance's Connection and Configuration, performs one action on it and converts the outcome into
 * a StatusReport or, for the two getters, an ArrayList. Exceptions never leave these methods; they
 * go to ErrorLogHandling tagged with an ErrorAuthorType for the operation. The caller then gets a
 * canceled report carrying e.Message, or null from the getters.
 */
namespace obvoTix.DirectoryService.Services
{
    #region << Using >>

    using System;
    using System.Collections;

    using obvoTix.Shared;
    using obvoTix.Shared.Classes;
    using obvoTix.Shared.ErrorHandling;

    using DirectoryService.Interfaces;

    #endregion

    public class RoomDirectoryService : IRoomDirectoryService
    {
        private Configuration _Configuration;
        private Connection _Connection;

        /// <summary>
        /// Static, so every instance shares it and every constructor resets it; getComputers stores
        /// its result here and then returns that same list.
        /// </summary>
        private static ArrayList computerArray;
        private static ErrorLogHandling errorLogHandling;
        private static StatusReport statusReport;

        public RoomDirectoryService()
        {
            _Configuration = new Configuration();
            _Connection = new Connection(_Configuration);
            // These two are static as well: each new instance replaces the logger and report
            // builder used by all instances.
            errorLogHandling = new ErrorLogHandling();
            statusReport = new StatusReport();

            computerArray = new ArrayList();
        }

        public StatusReport addRoom(string RoomName)
        {
            try
            {
                // addRoom is the only method here that passes true as Room's last constructor
                // argument; every other method passes false.
                Room room = new Room(_Connection, _Configuration, RoomName, true);
                return statusReport.CreateSuccessFullStatusReport($"Raum {room.RoomName} wurde erfolgreich angelegt.");
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, Shared.Enums.ErrorAuthorType.AddRoom);
                return statusReport.CreateCanceledStatusReport($"Raum {RoomName} konnte nicht angelegt werden:\n{e.Message}");
            }
        }

        public StatusReport deleteRoom(string RoomName)
        {
            try
            {
                Room room = new Room(_Connection, _Configuration, RoomName, false);
                room.Delete();
                return statusReport.CreateSuccessFullStatusReport($"Raum {room.RoomName} wurde erfolgreich gelöscht.");
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, Shared.Enums.ErrorAuthorType.DeleteRoom);
                return statusReport.CreateCanceledStatusReport($"Raum {RoomName} konnte nicht gelöscht werden:\n{e.Message}");
            }
        }

        public ArrayList getComputers(string RoomName)
        {
            try
            {
                Room room = new Room(_Connection, _Configuration, RoomName, false);
                computerArray = room.GetComputers();
                return computerArray;
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, Shared.Enums.ErrorAuthorType.ReadRoom);
                // Null rather than an empty list marks a failure, so callers must check for null
                // before iterating.
                return null;
            }
        }

        public ArrayList getPrinters(string RoomName)
        {
            try
            {
                Room room = new Room(_Connection, _Configuration, RoomName, false);
                return room.GetPrinters();
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, Shared.Enums.ErrorAuthorType.ReadRoom);
                return null;
            }
        }

        public StatusReport renameRoom(string RoomName, string newName)
        {
            try
            {
                Room room = new Room(_Connection, _Configuration, RoomName, false);
                room.Rename(newName);
                // room.RoomName is read after Rename, so the message shows whatever name the Room
                // object holds after renaming.
                return statusReport.CreateSuccessFullStatusReport($"Raum {room.RoomName} wurde erfolgreich umbenannt.");
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, Shared.Enums.ErrorAuthorType.RenameRoom);
                return statusReport.CreateCanceledStatusReport($"Raum {RoomName} konnte nicht umbenannt werden:\n{e.Message}");
            }
        }
    }
}
