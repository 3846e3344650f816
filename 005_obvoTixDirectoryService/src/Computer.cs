using obvoTix.Shared;
using obvoTix.Shared.Enums;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace obvoTix.DirectoryService
{
    /// <summary>
    /// Wraps one computer account found by its cn. Every lookup throws if the search finds nothing,
    /// because the result's Path is read without a null check.
    /// </summary>
    public class Computer
    {
        private SearchResult _Computer;
        private DirectoryEntry _ComputerEntry;
        private Configuration _Configuration;
        private Connection _Connection;

        /// <summary>
        /// Initialisiert ein neues Objekt vom Typ Computer
        /// </summary>
        /// <param name="Connection">Die zu verwendende Connection</param>
        /// <param name="Configuration">Die zu verwendende Configuration</param>
        /// <param name="ComputerName">Der Name des Computers</param>
        /// <param name="Create">Bei gleich true wird der Computer bei nicht vorhandensein erzeugt</param>
        /// <param name="Room">Der Raum in dem der Computer zu finden bzw. hin erzeugt werden soll</param>
        public Computer(
            Connection Connection,
            Configuration Configuration,
            string ComputerName,
            bool Create,
            string Room = "")
        {
            _Connection = Connection;
            _Configuration = Configuration;

            // With Create, an empty Room is rejected, since the account must be placed in a room
            // container, which is "OU=Room,ComputerOU,FQDN".
            if (Create)
            {
                if (Room == String.Empty)
                {
                    throw new Exception();
                }

                string _createpath = _GetPath(Room);

                // If the account already exists, _Create only writes to the console, so the search
                // that follows still binds to whatever account with that name is found, possibly
                // one in another room. A failed creation is passed on to the caller.
                _Create(_createpath, ComputerName);

                // Matching on cn or dn, with both values escaped, lets a name with parentheses or
                // an asterisk match literally instead of widening the filter.
                _Computer = _Connection.SearchOne("(&(objectClass=computer)(|(cn=" + Group.EscapeFilterValue(ComputerName) + ")(dn=" + Group.EscapeFilterValue(ComputerName) + ")))");

                _ComputerEntry = new DirectoryEntry(_Computer.Path);
            }
            else
            {
                _Computer = _Connection.SearchOne("(&(objectClass=computer)(|(cn=" + Group.EscapeFilterValue(ComputerName) + ")(dn=" + Group.EscapeFilterValue(ComputerName) + ")))");

                _ComputerEntry = new DirectoryEntry(_Computer.Path);
            }
        }

        /// <summary>
        /// Liefert den Path des Computers
        /// </summary>
        public String Path
        {
            get
            {
                return _ComputerEntry.Path;
            }

        }

        /// <summary>
        /// Schließt Instanzen
        /// </summary>
        public void Close()
        {
            _ComputerEntry.Close();
            _Connection.Close();
        }

        /// <summary>
        /// Löscht den Computer
        /// </summary>
        public void Delete()
        {
            // Removes the entry through its parent's Children collection. Errors go to the console
            // only, so a caller cannot tell whether the delete worked.
            if (DirectoryEntry.Exists(_ComputerEntry.Path))
            {
                try
                {
                    DirectoryEntry parentEntry = new DirectoryEntry(_ComputerEntry.Parent.Path);
                    parentEntry.Children.Remove(_ComputerEntry);
                    _ComputerEntry.CommitChanges();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                Console.WriteLine(_ComputerEntry.Path + " doesn't exist");
            }
        }

        /// <summary>
        /// Liefert den Namen des Raums, in dem sich der Computer befindet
        /// </summary>
        /// <returns></returns>
        public String getRoomName()
        {
            // Reduces the parent's name to the bare room name, for example "OU=R101" gives "R101".
            // The first two Replace calls only matter when the name still carries the full path or
            // the CN part.
            return _ComputerEntry.Parent.Name 
                .Replace("," + _Configuration.ComputerOU + "," + _Configuration.FQDN, "")
                .Replace("CN=" + _ComputerEntry.Name, "")
                .Replace("OU=", "");
        }

        /// <summary>
        /// Fügt den Computer einer Gruppe hinzu.
        /// </summary>
        /// <param name="GroupName"></param>
        public void AddToGroup(String GroupName)
        {
            try
            {
                // When the group is missing, it is created as a firewall group, so adding a
                // computer can create a group as a side effect.
                if (Group.GroupExists(_Connection, GroupName))
                {
                    DirectoryEntry _group = new DirectoryEntry(_Connection.SearchOne("(&(objectClass=group)(|(cn=" + Group.EscapeFilterValue(GroupName) + ")(dn=" + Group.EscapeFilterValue(GroupName) + ")))").Path);
                    _group.Properties["member"].Add(_ComputerEntry.Path.Replace("LDAP://" + _Configuration.IP + ":" + _Configuration.Port + "/", ""));
                    _group.CommitChanges();
                }
                else
                {
                    Group g = new Group(_Connection, _Configuration,GroupName,groupType.firewall);
                    DirectoryEntry _group = new DirectoryEntry(g.Path);
                    _group.Properties["member"].Add(_ComputerEntry.Path.Replace("LDAP://" + _Configuration.IP + ":" + _Configuration.Port + "/",""));
                    _group.CommitChanges();
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Entfernt den Computer aus einer Gruppe.
        /// </summary>
        /// <param name="GroupName"></param>
        public void RemoveFromGroup(String GroupName)
        {
            try
            {
                if (Group.GroupExists(_Connection, GroupName))
                {
                    DirectoryEntry _group = new DirectoryEntry(_Connection.SearchOne("(&(objectClass=group)(|(cn=" + Group.EscapeFilterValue(GroupName) + ")(dn=" + Group.EscapeFilterValue(GroupName) + ")))").Path);
                    _group.Properties["member"].Remove(_ComputerEntry.Path.Replace("LDAP://" + _Configuration.IP + ":" + _Configuration.Port + "/", ""));
                    _group.CommitChanges();
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Verschiebt den Computer in eine angegebene OU
        /// </summary>
        /// <param name="targetOU"></param>
        public void Move(String targetOU)
        {
            _Connection.Move(_ComputerEntry.Path, targetOU);
        }

        /// <summary>
        /// Benennt den Computer um
        /// </summary>
        /// <param name="newName"></param>
        public void Rename(String newName)
        {
            // The new sAMAccountName is committed before the CN rename. If Rename throws, the
            // account name and the CN will no longer match.
            _ComputerEntry.Properties["sAMAccountName"].Value = newName;
            _ComputerEntry.CommitChanges();
            _ComputerEntry.Rename("CN=" + newName);
        }

        private void _Create(String ouPath, String ComputerName)
        {
            string _createpath = "CN=" + ComputerName + "," + ouPath;

            if (!DirectoryEntry.Exists("LDAP://" + _createpath))
            {
                try
                {
                    DirectoryEntry parentOU = new DirectoryEntry("LDAP://" + ouPath);
                    DirectoryEntry computer = parentOU.Children.Add("CN=" + ComputerName, "computer");

                    computer.Properties["sAMAccountName"].Value = ComputerName;
                    computer.CommitChanges();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    throw;
                }
            }
            else
            {
                Console.WriteLine(_createpath + " already exists");
            }

        }

        /// <summary>
        /// Builds the room container path for computers, for example Room "R101" gives
        /// "OU=R101,&lt;ComputerOU&gt;,&lt;FQDN&gt;".
        /// </summary>
        private String _GetPath(String Room)
        {
            return "OU=" + Room + "," + _Configuration.ComputerOU + "," + _Configuration.FQDN;
        }
    }
}
