using System.Collections.Generic;
using System.Runtime.Serialization;
using obvoTix.Shared.Enums;

namespace obvoTix.Shared.Classes
{
    /// <summary>
    ///     Gemeinsamer Datenvertrag <see cref="DataContract" />, der das gemeinsame Austauschformat für die Verwaltung von
    ///     Klassen enthält.
    ///     Über diese Seite
    /// </summary>
    [DataContract]
    [KnownType(typeof (UserInfo))]
    [KnownType(typeof (ClassInfo))]
    [KnownType(typeof (ClassRoomInfo))]
    [KnownType(typeof (ComputerInfo))]
    [KnownType(typeof (StatusReport))]
    [KnownType(typeof (WhitelistInfo))]
    [KnownType(typeof (BlacklistInfo))]
    [KnownType(typeof (ExamInfo))]
    public class CommonInfo
    {
        /// <summary>
        /// These fields back the [DataMember] properties below. The serializer reads and writes
        /// through those properties, so any logic added to a setter also runs during
        /// deserialization.
        /// </summary>
        private ActionType _action;
        private bool _activate;
        private string _description;
        private InternetAccessLockType _internetAccessLock;
        private string _ipAddress;
        private string _hostname;
        private string _subnetMask;
        private string _defaultPingGateway;
        private string _name;
        private string _oldName;
        private bool _remove;
        /// <summary>
        /// Nothing initializes this list. It stays null unless a sender sets it, so readers must
        /// handle null.
        /// </summary>
        private List<string> _urlCollection;
        private bool _userSelfAuthentification;

        /// <summary>
        /// Each wire name is the property name. Renaming a property breaks the exchange with
        /// services built against the old name.
        /// </summary>
        [DataMember]
        public ActionType Action
        {
            get { return _action; }
            set { _action = value; }
        }

        [DataMember]
        public bool Activate
        {
            get { return _activate; }
            set { _activate = value; }
        }

        /// <summary>
        ///     Ruft die Beschreibung ab oder legt diese fest.
        /// </summary>
        [DataMember]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [DataMember]
        public InternetAccessLockType InternetAccessLock
        {
            get { return _internetAccessLock; }
            set { _internetAccessLock = value; }
        }

        /// <summary>
        ///     Ruft die IP-Adresse ab oder legt diese fest.
        ///     <para>z.B. 172.24.24.1</para>
        /// </summary>
        [DataMember]
        public string IPAddress
        {
            get { return _ipAddress; }
            // This is a plain string with no format check. Any text, including null, is passed
            // through as is.
            set { _ipAddress = value; }
        }

        [DataMember]
        public string HostName
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        [DataMember]
        public string SubnetMask
        {
            get { return _subnetMask; }
            set { _subnetMask = value; }
        }

        [DataMember]
        public string DefaultPingGateway
        {
            get { return _defaultPingGateway; }
            set { _defaultPingGateway = value; }
        }

        /// <summary>
        ///     Ruft den Namen ab oder legt diesen fest.
        ///     <para>z.B. WP3-PC001 bzw 09ab.wp3</para>
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public string OldName
        {
            get { return _oldName; }
            set { _oldName = value; }
        }

        /// <summary>
        ///     Ruft einen Wert, der angibt, ob die Webseite entfernt werden soll ab oder legt diesen fest.
        /// </summary>
        [DataMember]
        public bool Remove
        {
            get { return _remove; }
            set { _remove = value; }
        }

        [DataMember]
        public List<string> UrlCollection
        {
            // The caller's list instance is stored without a copy, so later changes to it show
            // through this property.
            get { return _urlCollection; }
            set { _urlCollection = value; }
        }

        /// <summary>
        /// The wire name is UserSelfAuthentificationMode, not the field name, so keep this spelling
        /// when changing the property.
        /// </summary>
        [DataMember]
        public bool UserSelfAuthentificationMode
        {
            get { return _userSelfAuthentification; }
            set { _userSelfAuthentification = value; }
        }
    }
}
