using System;
using Microsoft.SharePoint;

namespace obvoTix.DirectoryService.Enums
{
    /// <summary>
    /// Provides sharepoint list urls
    /// </summary>
    internal static class Components
    {
        /// <summary>
        /// Gets the class list URL.
        /// </summary>
        /// <value>The class list URL.</value>
        internal static string CLASS_LIST_URL
        {
            // These folder-style URLs end in a slash and differ from the /schulkonsole/Lists/
            // paths in FieldNames and ListItemId, so the two kinds cannot be swapped.
            get { return "/schulkonsole/Klassen/"; }
        }

        /// <summary>
        /// Gets the room list URL.
        /// </summary>
        /// <value>The room list URL.</value>
        internal static string ROOM_LIST_URL
        {
            get { return "/schulkonsole/Raeume/"; }
        }

        /// <summary>
        /// Gets the user list URL.
        /// </summary>
        /// <value>The user list URL.</value>
        internal static string USER_LIST_URL
        {
            get { return "/schulkonsole/schueler/"; }
        }

        /// <summary>
        /// Gets the computer list URL.
        /// </summary>
        /// <value>The computer list URL.</value>
        internal static string COMPUTER_LIST_URL
        {
            get { return "/schulkonsole/computer/"; }
        }
    }

    /// <summary>
    /// Provides sharepoint field references
    /// </summary>
    public static class FieldNames
    {
        /// <summary>
        /// The reset password
        /// </summary>
        internal const string ResetPassword = "Kennwortzuruecksetzen";

        /// <summary>
        /// The username
        /// </summary>
        internal const string Username = "Benutzername";

        internal static string Computer
        {
            get { return "Computer"; }
        }

        /// <summary>
        /// Gets the blacklist.
        /// </summary>
        /// <value>The blacklist.</value>
        internal static string Blacklist
        {
            get { return "Blackliste"; }
        }

        /// <summary>
        /// Gets the blacklist view.
        /// </summary>
        /// <value>The blacklist view.</value>
        internal static string BlacklistView
        {
            // This is a view name, not a field name, and its value differs from Blacklist.
            get { return "Blacklist0"; }
        }
        
        internal static string Class
        {
            get { return "Klasse"; }
        }

        internal static string ClassList
        {
            // This is a list URL, not a field name. It has the same value as ListItemId.Class, so
            // both must change together.
            get { return "/schulkonsole/Lists/Klassen"; }
        }

        /// <summary>
        /// Gets the class mode string.
        /// </summary>
        /// <value>The class mode string.</value>
        internal static string ClassMode
        {
            get { return "Klassenarbeitsmodus"; }
        }

        
        /// <summary>
        /// Gets the default ip gateway string.
        /// </summary>
        /// <value>The default ip gateway string.</value>
        internal static string DefaultiPingGateway
        {
            // The property is spelled DefaultiPingGateway, but the stored field name is
            // "DefaultPingGateway". SPHelper writes the gateway through this key.
            get { return "DefaultPingGateway"; }
        }

        /// <summary>
        /// Gets the description string.
        /// </summary>
        /// <value>The description string.</value>
        internal static string Description
        {
            get { return "Beschreibung"; }
        }

        /// <summary>
        /// Gets the name of the display.
        /// </summary>
        /// <value>The name of the display.</value>
        internal static string DisplayName
        {
            // The value contains a space and a non-ASCII letter. The key must match the field
            // exactly, including that letter.
            get { return "Vollständiger Name"; }
        }

        /// <summary>
        /// Gets the e mail.
        /// </summary>
        /// <value>The e mail.</value>
        internal static string eMail
        {
            get { return "EMail"; }
        }

        
        /// <summary>
        /// Gets the title string which is used in the computer list
        /// </summary>
        /// <value>The title string.</value>
        internal static string en_Title
        {
            // This has the same value as Title. Both name the built-in Title field.
            get { return "Title"; }
        }

        /// <summary>
        /// Gets the first name.
        /// </summary>
        /// <value>The first name.</value>
        internal static string FirstName
        {
            get { return "FirstName"; }
        }

        /// <summary>
        /// Gets the group string.
        /// </summary>
        /// <value>The group string.</value>
        internal static string Group
        {
            get { return "Gruppe"; }
        }

        /// <summary>
        /// Gets the host name string.
        /// </summary>
        /// <value>The host name string.</value>
        internal static string HostName
        {
            get { return "HostName"; }
        }

        /// <summary>
        /// Gets the internet access lock string.
        /// </summary>
        /// <value>The internet access lock string.</value>
        internal static string InternetAccessLock
        {
            get { return "Internetsperre"; }
        }

        /// <summary>
        /// Gets the IP adress string.
        /// </summary>
        /// <value>The name of the ip adress.</value>
        internal static string IpAdress
        {
            get { return "IpAdresse"; }
        }

        /// <summary>
        /// Gets the last name.
        /// </summary>
        /// <value>The last name.</value>
        internal static string LastName
        {
            get { return "Nachname"; }
        }

        /// <summary>
        /// Gets the name of the login string.
        /// </summary>
        /// <value>The name of the login string.</value>
        internal static string LoginName
        {
            get { return "LoginName"; }
        }

        /// <summary>
        /// Gets the mac adress string.
        /// </summary>
        /// <value>The mac adress string.</value>
        internal static string MacAdress
        {
            // Unlike most keys here, this value contains a space.
            get { return "MAC Adresse"; }
        }

        /// <summary>
        /// Gets the name string.
        /// </summary>
        /// <value>The name string.</value>
        internal static string Name
        {
            get { return "Name"; }
        }

        /// <summary>
        /// Gets the network share string.
        /// </summary>
        /// <value>The network share string.</value>
        internal static string NetworkShare
        {
            get { return "Netzlaufwerk"; }
        }

        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <value>The password.</value>
        internal static string Password
        {
            get { return "Passwort"; }
        }

        internal static string Project
        {
            get { return "Projekt"; }
        }

        internal static string ProjectList
        {
            // This has the same value as ListItemId.Project. Keep both in step if the list URL
            // changes.
            get { return "/schulkonsole/Lists/Projekte"; }
        }

        /// <summary>
        /// Gets the room.
        /// </summary>
        /// <value>The room.</value>
        internal static string Room
        {
            get { return "Raum"; }
        }

        internal static string SchoolType 
        {
            get { return "Schulart"; }
        }

        /// <summary>
        /// Gets the name of the user list.
        /// </summary>
        /// <value>The name of the user list.</value>
        internal static string StudentList
        {
            // This has the same value as ListItemId.Student. Keep both in step if the list URL
            // changes.
            get { return "/schulkonsole/Lists/Schueler"; }
        }

        /// <summary>
        /// Gets the subnet max string.
        /// </summary>
        /// <value>The subnet mask string.</value>
        internal static string SubnetMask
        {
            get { return "SubnetMask"; }
        }

        internal static string TeacherList
        {
            // This has the same value as ListItemId.Teacher. Keep both in step if the list URL
            // changes.
            get { return "/schulkonsole/Lists/Lehrer";}
        }

        /// <summary>
        /// Gets the title string which is used in the computer list
        /// </summary>
        /// <value>The title string.</value>
        internal static string Title
        {
            get { return "Title"; }
        }

        /// <summary>
        /// Gets the url.
        /// </summary>
        /// <value>The url.</value>
        internal static string Url
        {
            get { return "Internetadresse"; }
        }

        /// <summary>
        /// Gets the whitelist.
        /// </summary>
        /// <value>The whitelist.</value>
        internal static string Whitelist
        {
            get { return "Whiteliste"; }
        }

        /// <summary>
        /// Gets the whitelist view.
        /// </summary>
        /// <value>The whitelist view.</value>
        internal static string WhitelistView
        {
            // This is a view name, not a field name, and its value differs from Whitelist.
            get { return "Whitelist0"; }
        } 
    }

    /// <summary>
    /// Provides guids of sharepoint list API to access the list item values
    /// </summary>
    internal static class ListItemId
    {
        /// <summary>
        /// Despite the class summary, these members are server-relative list URLs, not GUIDs.
        /// GetListByUrl resolves one to the list ID.
        /// </summary>
        internal static string Class
        {
            get { return "/schulkonsole/Lists/Klassen"; }
        }

        internal static string SchoolTypes
        {
            get { return "/schulkonsole/Lists/Schularten"; }
        }

        internal static string ClassRoom
        {
            get { return "/schulkonsole/Lists/Raeume"; }
        }

        internal static string Computer
        {
            get { return "/schulkonsole/Lists/Computer"; }
        }

        internal static string Project
        {
            get { return "/schulkonsole/Lists/Projekte"; }
        }

        internal static string Student
        {
            get { return "/schulkonsole/Lists/Schueler"; }
        }

        internal static string Teacher
        {
            get { return "/schulkonsole/Lists/Lehrer"; }
        }
        
        internal static Guid GetListByUrl(SPWeb web, string url)
        {
            // Both sides are lowercased, so matching ignores case. A null url throws here.
            url = url.ToLower();

            // Lists are scanned in web.Lists order and the first one whose root folder URL ends
            // with url wins. A short suffix can therefore match more than one list.
            foreach (SPList list in web.Lists)
            {
                if (list.RootFolder.ServerRelativeUrl.ToLower().EndsWith(url))
                {
                    return list.ID;
                }
            }

            // new Guid() equals Guid.Empty. Callers must check for it before using the result as a
            // list ID.
            return new Guid();
        }
    }
}
