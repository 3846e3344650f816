using obvoTix.DirectoryService.Interfaces;
using obvoTix.Shared;
using obvoTix.Shared.Classes;
using obvoTix.Shared.ErrorHandling;
using obvoTix.Shared.Enums;
using System;
using obvoTix.DirectoryService.Common;

namespace obvoTix.DirectoryService.Services
{
    /// <summary>
    /// Each call opens the printer or room anew through the shared connection, and every failure is
    /// logged and turned into a canceled status report instead of being thrown to the caller.
    /// </summary>
    public class PrinterDirectoryService : IPrinterDirectoryService
    {
        private Configuration _Configuration;
        private Connection _Connection;

        /// <summary>
        /// These fields are static but assigned in the constructor, so every new instance replaces
        /// the report and error handler used by all instances.
        /// </summary>
        static private StatusReport statusReport;
        static ErrorLogHandling errorLogHandling;

        public PrinterDirectoryService()
        {
            _Configuration = new Configuration();
            _Connection = new Connection(_Configuration);
            errorLogHandling = new ErrorLogHandling();
            statusReport = new StatusReport();
        }
        /// <summary>
        /// Löscht einen Drucker im AD
        /// </summary>
        /// <param name="PrinterName"></param>
        /// <returns></returns>
        public StatusReport deletePrinter(string PrinterName, string Room)
        {
            try
            {
                // The Room argument is never read; the printer is found by name alone.
                Printer p = new Printer(_Connection, _Configuration, PrinterName);

                // Drucker löschen
                p.Delete();

                // Close is reached only on success; if Delete throws, the printer object is left
                // open.
                p.Close();

                return statusReport.CreateSuccessFullStatusReport("Drucker " + PrinterName + " wurde erfolgreich gelöscht.");
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, ErrorAuthorType.PrinterDeletion);
                return statusReport.CreateCanceledStatusReport("Drucker " + PrinterName + " konnte nicht gelöscht werden:\n" + e.Message);
            }
        }


        /// <summary>
        /// Verschiebt den Drucker in den entsprechenden Raum
        /// </summary>
        /// <param name="PrinterName"></param>
        /// <param name="newRoom"></param>
        /// <returns></returns>
        public StatusReport movePrinter(string PrinterName, string newRoom)
        {
            try
            {
                // Drucker und neuen Raum setzen
                Log.WriteInformation("Preparing to move printer " + PrinterName + " to " + newRoom);
                // The room is opened with false as its last argument before the move, so a room
                // that cannot be resolved ends the call before the printer is touched.
                Printer p = new Printer(_Connection, _Configuration, PrinterName);
                Room r = new Room(_Connection, _Configuration, newRoom, false);
                Log.WriteInformation("PrinterPath: " + p.Path + "\nRoomPath: " + r.RoomPrinterPath);
                // Drucker Verschieben
                p.Move(r.RoomPrinterPath);
                Log.WriteInformation("Printer moved successfully");
                // Both objects are closed only after a successful move; an exception skips these
                // calls.
                r.Close();
                p.Close();
                return statusReport.CreateSuccessFullStatusReport("Drucker " + PrinterName + " wurde erfolgreich umgezogen.");
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, ErrorAuthorType.PrinterDirectoryService);
                return statusReport.CreateCanceledStatusReport("Drucker " + PrinterName + " konnte nicht umgezogen werden:\n" + e.Message);
            }
        }

        /// <summary>
        /// Benennt den Drucker um
        /// </summary>
        /// <param name="PrinterName"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public StatusReport renamePrinter(string PrinterName, string newName)
        {
            try
            {
                Printer p = new Printer(_Connection, _Configuration, PrinterName);
                // The success message names both the old and new name, so the old name must still
                // be held in PrinterName after Rename.
                p.Rename(newName);
                p.Close();
                return statusReport.CreateSuccessFullStatusReport("Drucker " + PrinterName + " wurde erfolgreich in " + newName + " umbenannt.");
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, ErrorAuthorType.PrinterDirectoryService);
                return statusReport.CreateCanceledStatusReport("Drucker " + PrinterName + " konnte nicht umbenannt werden:\n" + e.Message);
            }
        }

        /// <summary>
        /// Gibt den Raum des Druckers zurück
        /// </summary>
        /// <param name="PrinterName"></param>
        /// <returns></returns>
        public string getPrinterRoom(string PrinterName)
        {
            try
            {
                Printer p = new Printer(_Connection, _Configuration, PrinterName);
                // The printer object is never closed here.
                return p.getRoomName();
            }
            catch (Exception ex)
            {
                // On failure the exception message comes back in place of a room name, so a caller
                // cannot tell an error from a room by the return type.
                errorLogHandling.ProcessError(ex, ErrorAuthorType.PrinterRoom);
                return ex.Message;
            }
        }

        /// <summary>
        /// Aktiviert einen Drucker für eine AD-Gruppe
        /// </summary>
        /// <param name="PrinterName"></param>
        /// <param name="ADGroupName"></param>
        /// <param name="Permission"></param>
        /// <returns></returns>
        public StatusReport enablePrinter(string PrinterName, string ADGroupName, string Permission)
        {
            // Every SetACL call returns 0 on success; any other value throws a numbered exception,
            // so the number in the report shows which step failed.
            try
            {
                // Create instance
                // The interop type's coclass is the component (CLSID 13379563-8F21-4579-8AC7-CBCD488735DB);
                // Mono has no Marshal.GetTypeFromCLSID.
                SetACLCOMLibrary.SetACLCOMServer objSetACL = new SetACLCOMLibrary.SetACLCOMServer();

                // Each step reuses this variable, and only Run's failure message carries the code
                // itself.
                long returnValue;

                // Set message events
                returnValue = objSetACL.SendMessageEvents(true);

                if (returnValue != 0)
                    throw new Exception("1. Setting message events failed");

                // Set DACL object
                returnValue = objSetACL.SetObject(PrinterName, 3);

                if (returnValue != 0)
                    throw new Exception("2. Setting object failed");

                // Set DACL action
                returnValue = objSetACL.SetAction(1);

                if (returnValue != 0)
                    throw new Exception("3. Setting action failed");

                // Add DACL ace
                returnValue = objSetACL.AddACE(
                    ADGroupName,
                    Permission,
                    0, //Grant
                    true,
                    2, //Only Container
                    1); //Replace
                // Applying to 2 with mode 1 replaces the group's existing entry rather than adding
                // a second one next to it.
                if (returnValue != 0)
                {
                    throw new Exception("4. Setting ACE failed");
                }

                //Add action SACL configuration
                returnValue = objSetACL.AddAction(64);

                if (returnValue != 0)
                    throw new Exception("5. Setting action failed");

                // Set policy flags
                returnValue = objSetACL.SetObjectFlags(4, 0, true, false);

                if (returnValue != 0)
                    throw new Exception("6. Setting object flags failed");

                // Execute
                returnValue = objSetACL.Run();

                if (returnValue != 0)
                    throw new Exception("7. Run() failed. Code: " + returnValue);


                // Permission is passed through unchecked, so its text must be a permission name
                // the SetACL component accepts.
                return statusReport.CreateSuccessFullStatusReport("Printer " + PrinterName + " enabled for " + ADGroupName + " with " + Permission + " permission");
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, ErrorAuthorType.PrinterDirectoryService);
                return statusReport.CreateCanceledStatusReport("Printer " + PrinterName + " could not be enabled:\n" + e.Message);
            }
        }

        /// <summary>
        /// Deaktiviert einen Drucker für eine AD-Gruppe
        /// </summary>
        /// <param name="PrinterName"></param>
        /// <param name="ADGroupName"></param>
        /// <returns></returns>
        public StatusReport disablePrinter(string PrinterName, string ADGroupName)
        {
            // Apart from the fixed Print permission, denied instead of granted, and an apply-to of
            // 3 instead of 2, this follows the same seven steps as enablePrinter.
            try
            {
                // Create instance
                // The interop type's coclass is the component (CLSID 13379563-8F21-4579-8AC7-CBCD488735DB);
                // Mono has no Marshal.GetTypeFromCLSID.
                SetACLCOMLibrary.SetACLCOMServer objSetACL = new SetACLCOMLibrary.SetACLCOMServer();

                long returnValue;

                // Set message events
                returnValue = objSetACL.SendMessageEvents(true);

                if (returnValue != 0)
                    throw new Exception("1. Setting message events failed");

                // Set DACL object
                returnValue = objSetACL.SetObject(PrinterName, 3);

                if (returnValue != 0)
                    throw new Exception("2. Setting object failed");

                // Set DACL action
                returnValue = objSetACL.SetAction(1);

                if (returnValue != 0)
                    throw new Exception("3. Setting action failed");

                //AddACE(trustee: string, permission: string, type: int, inheritance: bool, applyto: int, mode: int) Add DACL ace
                returnValue = objSetACL.AddACE(
                    ADGroupName,
                    "Print",
                    1, //Deny
                    true,
                    3, // Only Object
                    1); //Replace
                if (returnValue != 0)
                {
                    throw new Exception("4. Setting ACE failed");
                }

                //Add action SACL configuration
                returnValue = objSetACL.AddAction(64);

                if (returnValue != 0)
                    throw new Exception("5. Setting action failed");

                // Set policy flags
                returnValue = objSetACL.SetObjectFlags(4, 0, true, false);

                if (returnValue != 0)
                    throw new Exception("6. Setting object flags failed");

                // Execute
                returnValue = objSetACL.Run();

                // Unlike the enable path, this message leaves out the return code.
                if (returnValue != 0)
                    throw new Exception("7. Run() failed");

                return statusReport.CreateSuccessFullStatusReport("Printer " + PrinterName + " disabled for " + ADGroupName);
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, ErrorAuthorType.PrinterDirectoryService);
                return statusReport.CreateCanceledStatusReport("Printer " + PrinterName + " could not be disabled:\n" + e.Message);
            }
        }
    }
}
