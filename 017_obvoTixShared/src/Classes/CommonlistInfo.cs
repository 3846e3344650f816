/*
 * Extends the shared exchange contract with website-list fields: the class and classroom a list
 * belongs to, a single URL, a flag for removing it, and the former URLs kept across renames. Each
 * property only reads or writes its backing field without checks, and all five are serialized as
 * data members alongside the inherited ones.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace obvoTix.Shared.Classes
{
    /// <summary>
    ///     Gemeinsamer Datenvertrag <see cref="DataContract" />, der das gemeinsame Austauschformat für die Verwaltung von
    ///     Webseiten enthält.
    ///     Über diese Seite
    /// </summary>
    [DataContract]
    public class CommonlistInfo : CommonInfo
    {
        [DataMember]
        public string AssociateClassName
        {
            get { return _associateClassName; }
            set { _associateClassName = value; }
        }

        [DataMember]
        public string AssociateClassRoomName
        {
            get { return _associateClassRoomName; }
            set { _associateClassRoomName = value; }
        }

        /// <summary>
        ///     alte Webseitennamen bei Umbenennungen
        /// </summary>
        [DataMember]
        public List<string> OldUrlCollection
        {
            get { return _oldUrlCollection; }
            set { _oldUrlCollection = value; }
        }

        [DataMember]
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }


        /// <summary>
        /// Separate from the inherited Remove flag; both are serialized, and neither is set from
        /// the other.
        /// </summary>
        [DataMember]
        public bool RemoveUrl
        {
            get { return _removeUrl; }
            set { _removeUrl = value; }
        }

        private string _associateClassName;
        private string _associateClassRoomName;
        /// <summary>
        /// Stays null until assigned, since no list is created here.
        /// </summary>
        private List<string> _oldUrlCollection;
        private bool _removeUrl;
        private string _url;
    }
}
