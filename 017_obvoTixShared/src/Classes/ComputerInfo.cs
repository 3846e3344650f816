/*
 * Serializable data contract describing one computer: the client action to carry out, the
 * logged-on user with logon and logoff times, its MAC address and network drives, a screenshot
 * held as a memory stream, and school list items keyed by string. It refers to ClassRoomInfo three
 * times, for its parent room and for the source and destination rooms of a transfer, while
 * ClassRoomInfo in turn holds a list of ComputerInfo.
 */
using System;
using System.Collections.Generic;
using obvoTix.Shared.Enums;

namespace obvoTix.Shared.Classes
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ComputerInfo : CommonInfo
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ClientActionType ClientAction { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public UserInfo LoggedOnUser { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime LogoffDateTime { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime LogonDateTime { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MacAdress { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NetworkDrives { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ClassRoomInfo ParentClassRoom { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Dictionary<string, List<string>> SchoolListItems { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.IO.MemoryStream ScreenShot { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ClassRoomInfo TransferDestinationClassRoom { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ClassRoomInfo TransferSourceClassRoom { get; set; }
    }
}
