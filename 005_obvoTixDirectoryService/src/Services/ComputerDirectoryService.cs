/*
 * Exposes computer account operations (create, delete, move to a room, rename, group membership
 * changes and room lookup) as calls that each build a Computer object on the instance's Connection
 * and Configuration, perform one action, and close it. Each operation catches any exception and
 * passes it to ErrorLogHandling with an ErrorAuthorType tag. It then returns a StatusReport with a
 * German message: a success report when every step completed, otherwise a canceled report whose
 * text includes the exception message. getComputerRoom differs by returning a plain string.
 */
using System;
using System.ServiceModel;
using obvoTix.DirectoryService.Common;
using obvoTix.Shared;
using obvoTix.Shared.Classes;
using obvoTix.Shared.ErrorHandling;
using obvoTix.Shared.Enums;



namespace obvoTix.DirectoryService.Services
{
    public class ComputerDirectoryService : Interfaces.IComputerDirectoryService
    {
        private Configuration _Configuration;
        private Connection _Connection;
        /// <summary>
        /// Both helpers are static, so every new ComputerDirectoryService replaces the instances
        /// seen by all other instances of the class.
        /// </summary>
        private static StatusReport statusReport;
        private static obvoTix.Shared.ErrorHandling.ErrorLogHandling errorLogHandling;
     


        /// <summary>
        /// Builds one Configuration and a Connection bound to it, and every operation on this
        /// instance reuses that pair.
        /// </summary>
        public ComputerDirectoryService()
        {
            _Configuration = new Configuration();
            _Connection = new Connection(_Configuration);
            errorLogHandling = new ErrorLogHandling();
            statusReport = new StatusReport();

        }


        public StatusReport addComputer(string ComputerName, string Room)
        {
            try
            {
                // Only this call passes true and a room to the Computer constructor; every other
                // operation here passes false and an empty string.
                Computer computer = new Computer(_Connection, _Configuration, ComputerName, true, Room);
                computer.Close();
                // The success report is built only after construction and Close have both returned
                // without throwing.
                return statusReport.CreateSuccessFullStatusReport("Computer " + ComputerName + " wurde erfolgreich angelegt.");
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.ADD_COMPUTER);
                return statusReport.CreateCanceledStatusReport("Computer " + ComputerName + " konnte nicht angelegt werden:\n" + ex.Message);
             
            }
        }

        public StatusReport deleteComputer(string ComputerName)
        {
            try
            {
                Computer computer = new Computer(_Connection, _Configuration, ComputerName, false, "");
                computer.Delete();
                computer.Close();
                return statusReport.CreateSuccessFullStatusReport("Computer " + ComputerName + " wurde erfolgreich gelöscht.");
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.REMOVE_COMPUTER);
                return statusReport.CreateCanceledStatusReport("Computer " + ComputerName + " konnte nicht gelöscht werden:\n" + ex.Message);
            }
        }

        public StatusReport moveComputer(string ComputerName, string newRoom)
        {
            try
            {
                // The computer is opened first, then the target room, whose RoomComputerPath
                // supplies the destination; the room is closed before the computer.
                Computer computer = new Computer(_Connection, _Configuration, ComputerName, false, "");
                Room room = new Room(_Connection, _Configuration, newRoom, false);
                computer.Move(room.RoomComputerPath);
                room.Close();
                computer.Close();
                return statusReport.CreateSuccessFullStatusReport("Computer " + ComputerName + " wurde erfolgreich umgezogen.");
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.MOVE_COMPUTER);
                return statusReport.CreateCanceledStatusReport("Computer " + ComputerName + " konnte nicht umgezogen werden:\n" + ex.Message);
            }
        }

        public StatusReport renameComputer(string ComputerName, string newName)
        {
            try
            {
                Computer computer = new Computer(_Connection, _Configuration, ComputerName, false, "");
                // Rename receives only the new name, while both reports still identify the
                // computer by the old ComputerName.
                computer.Rename(newName);
                computer.Close();
                return statusReport.CreateSuccessFullStatusReport("Computer " + ComputerName + " wurde erfolgreich in " + newName + " umbenannt.");
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.MOVE_COMPUTER);
                return statusReport.CreateCanceledStatusReport("Computer " + ComputerName + " konnte nicht umbenannt werden:\n" + ex.Message);
            }
        }

        public StatusReport addtoGroup(string ComputerName,string GroupName)
        {
            try
            {
                Computer computer = new Computer(_Connection, _Configuration, ComputerName, false, "");
                // Group membership changes go through the Computer object rather than a Group
                // object, using the group name exactly as given.
                computer.AddToGroup(GroupName);
                computer.Close();
                return statusReport.CreateSuccessFullStatusReport("Computer "+ComputerName+" wurde erfolgreich der Gruppe "+GroupName+" hinzugefügt.");
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.ADD_COMPUTER_TO_ROOM);
                return statusReport.CreateCanceledStatusReport("Computer " + ComputerName + " konnte nicht der Gruppe "+GroupName+" hinzugefügt werden:\n" + ex.Message);
            }
        }

        public StatusReport removeFromGroup(string ComputerName, string GroupName)
        {
            try
            {
                Computer computer = new Computer(_Connection, _Configuration, ComputerName, false, "");
                computer.RemoveFromGroup(GroupName);
                computer.Close();
                return statusReport.CreateSuccessFullStatusReport("Computer " + ComputerName + " wurde erfolgreich aus der Gruppe " + GroupName + " entfernt.");
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.ADD_COMPUTER_TO_ROOM);
                return statusReport.CreateCanceledStatusReport("Computer " + ComputerName + " konnte nicht aus der Gruppe " + GroupName + " entfernt werden:\n" + ex.Message);
            }

           


        }


        /// <summary>
        /// Returns the room name on success but the exception message on failure, so a caller
        /// cannot tell an error from a room name by the return type alone.
        /// </summary>
        public string getComputerRoom(string ComputerName)
        {
            try
            {
                Computer computer = new Computer(_Connection, _Configuration, ComputerName, false, "");
                return computer.getRoomName();
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.GET_COMPUTER_ROOM);
                return ex.Message;
            }
        }

    }
}
