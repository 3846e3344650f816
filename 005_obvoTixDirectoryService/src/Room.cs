/*
 * Represents a room as a pair of same-named OUs, one under the computer OU and one under the
 * printer OU. The room can create both OUs, list the computers and printers in them, rename them
 * and delete them together. Both base paths are built from Configuration before anything else
 * runs, because creation and the existence checks depend on them.
 */
using obvoTix.Shared;
using System;
using System.Collections;
using System.DirectoryServices;

namespace obvoTix.DirectoryService
{
    public class Room
    {
        private String _ComputerPath;
        private Configuration _Configuration;
        private Connection _Connection;
        private String _PrinterPath;
        private DirectoryEntry _RoomComputerEntry;
        private DirectoryEntry _RoomPrinterEntry;

        public Room(
            Connection Connection,
            Configuration Configuration,
            String RoomName,
            Boolean Create)
        {
            _Connection = Connection;
            _Configuration = Configuration;

            // The base paths must be set before _Create and the Exists checks below.
            _GetPaths();

            if (Create)
            {
                _Create(RoomName);
            }

            // Each entry is bound only if its OU exists; otherwise it stays null, and the path
            // properties, Close, Delete, Rename and the list methods fail for that side.
            if (_Connection.Exists("OU=" + RoomName + "," + _ComputerPath))
            {
                _RoomComputerEntry = new DirectoryEntry("LDAP://dc01/OU=" + RoomName + "," + _ComputerPath);
            }

            if (_Connection.Exists("OU=" + RoomName + "," + _PrinterPath))
            {
                _RoomPrinterEntry = new DirectoryEntry("LDAP://dc01/OU=" + RoomName + "," + _PrinterPath);
            }


            this.RoomName = RoomName;
        }

        public String RoomComputerPath
        {
            get
            {
                return _RoomComputerEntry.Path;
            }
        }

        public String RoomName { get; set; }

        public String RoomPrinterPath
        {
            get
            {
                return _RoomPrinterEntry.Path;
            }
        }

        /// <summary>
        /// Schließt Instanzen
        /// </summary>
        public void Close()
        {
            _RoomComputerEntry.Close();
            _RoomPrinterEntry.Close();
        }

        public Boolean Delete()
        {
            try
            {
                // Both trees are deleted before either commit. If the printer side fails, the
                // computer OU is already gone, and false is still returned.
                _RoomComputerEntry.DeleteTree();
                _RoomPrinterEntry.DeleteTree();
                _RoomComputerEntry.CommitChanges();
                _RoomPrinterEntry.CommitChanges();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public ArrayList GetComputers()
        {
            return _Connection.EnumerateOU(_RoomComputerEntry.Path, Shared.Enums.objectClass.Computer);
        }

        public ArrayList GetPrinters()
        {
            return _Connection.EnumerateOU(_RoomPrinterEntry.Path, Shared.Enums.objectClass.Printer);
        }

        /// <summary>
        /// Benennt den Raum um.
        /// </summary>
        /// <param name="newName"></param>
        public void Rename(String newName)
        {
            // Both OUs get the same new name, which keeps the computer and printer sides of the
            // room paired.
            _RoomComputerEntry.Rename("OU=" + newName);
            _RoomPrinterEntry.Rename("OU=" + newName);
            _RoomComputerEntry.CommitChanges();
            _RoomPrinterEntry.CommitChanges();
        }

        private void _Create(String name)
        {
            string _createpath = "OU=" + name;

            // The same "OU=name" RDN is created under both the computer base path and the printer
            // base path.
            _Connection.CreateOU(_ComputerPath, _createpath);
            _Connection.CreateOU(_PrinterPath, _createpath);
        }

        private void _GetPaths()
        {
            _ComputerPath = _Configuration.ComputerOU + "," + _Configuration.FQDN;
            _PrinterPath = _Configuration.PrinterOU + "," + _Configuration.FQDN;
        }
    }
}
