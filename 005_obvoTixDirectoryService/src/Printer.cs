/*
 * Looks up a printer queue object in the directory by name and wraps its entry for path queries,
 * deletion, moving, renaming and finding its room. The name passed in is always prefixed with
 * "SP01-" before the search. Any printer that is not inside a room OU, or whose room cannot be
 * read, is moved into the printer OU of the room NICHT_ZUGEWIESEN when getRoomName is called.
 */
using obvoTix.Shared;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Management.Automation;
using System.DirectoryServices.ActiveDirectory;

namespace obvoTix.DirectoryService
{
    public class Printer
    {
        private Connection _Connection;
        private Configuration _Configuration;
        private SearchResult _Printer;
        private DirectoryEntry _PrinterEntry;

        public Printer(Connection Connection, Configuration Configuration, String PrinterName)
        {
            PrinterName = "SP01-" + PrinterName;
            _Connection = Connection;
            _Configuration = Configuration;
            try
            {
                // The search matches the prefixed name against printerName, cn or dn.
                _Printer = _Connection.SearchOne("(&(objectCategory=printQueue)(|(printerName=" + Group.EscapeFilterValue(PrinterName) + ")(cn=" + Group.EscapeFilterValue(PrinterName) + ")(dn=" + Group.EscapeFilterValue(PrinterName) + ")))");

                _PrinterEntry = new DirectoryEntry(_Printer.Path);
            }
            catch
            {
                throw new ActiveDirectoryObjectNotFoundException("NICHT_GEFUNDEN");
            }
        }


        /// <summary>
        /// Liefert den Path des Druckers
        /// </summary>
        public String Path
        {
            get
            {
                return _PrinterEntry.Path;
            }

        }

        /// <summary>
        /// Schließt Instanzen
        /// </summary>
        public void Close()
        {
            _PrinterEntry.Close();
            // The Connection passed in is closed as well, not only the printer entry.
            _Connection.Close();
        }

        /// <summary>
        /// Löscht den Drucker
        /// </summary>
        public void Delete()
        {
            if (DirectoryEntry.Exists(_PrinterEntry.Path))
            {
                try
                {
                    DirectoryEntry parentEntry = new DirectoryEntry(_PrinterEntry.Parent.Path);
                    parentEntry.Children.Remove(_PrinterEntry);
                    _PrinterEntry.CommitChanges();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    // Unlike a failed deletion of a Group, the error is rethrown here after it is
                    // written to the console.
                    throw;
                }
            }
            else
            {
                Console.WriteLine(_PrinterEntry.Path + " doesn't exist");
            }
        }

        /// <summary>
        /// Verschiebt den Drucker in eine angegebene OU
        /// </summary>
        /// <param name="targetOU"></param>
        public void Move(String targetOU)
        {
            _Connection.Move(_PrinterEntry.Path, targetOU);
        }

        /// <summary>
        /// Benennt den Drucker um
        /// </summary>
        /// <param name="newName"></param>
        public void Rename(String newName)
        {
            // printerName is written and committed before the CN is renamed, so that the two match
            // once both steps have succeeded.
            _PrinterEntry.Properties["printerName"].Value = newName;
            _PrinterEntry.CommitChanges();
            _PrinterEntry.Rename("CN=" + newName);
        }
        /// <summary>
        /// Liefert den Namen des Raums, in dem sich der Drucker befindet
        /// </summary>
        /// <returns></returns>
        public String getRoomName()
        {
            try
            {
                // The parent's name is an RDN such as "OU=R101"; after the replacements, "R101"
                // remains.
                String Room = _PrinterEntry.Parent.Name;
                Room = Room.Replace("," + _Configuration.PrinterOU + "," + _Configuration.FQDN, "");
                Room = Room.Replace("CN=" + _PrinterEntry.Name, "");
                Room = Room.Replace("OU=", "");
                // A result of "cn=sp01", compared without regard to case, means the printer is not
                // inside a room OU, so it is moved to NICHT_ZUGEWIESEN.
                if (Room.ToLower() =="cn=sp01")
                {
                    // Create is false, so the NICHT_ZUGEWIESEN room's printer OU must already
                    // exist, otherwise RoomPrinterPath has no entry to read.
                    Room r = new Room(_Connection, _Configuration, "NICHT_ZUGEWIESEN",false);
                    Move(r.RoomPrinterPath);
                    return "NICHT_ZUGEWIESEN";
                } else
                    return Room;

            }
            catch {
                Room r = new Room(_Connection, _Configuration, "NICHT_ZUGEWIESEN", false);
                Move(r.RoomPrinterPath);
                return "NICHT_ZUGEWIESEN";
            }
           
        }

        
    }
}
