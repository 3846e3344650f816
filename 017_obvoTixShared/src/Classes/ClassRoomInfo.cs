using System.Collections.Generic;

namespace obvoTix.Shared.Classes
{
    /// <summary>
    /// Klasse um ClassRoomInfo abzubilden
    /// die Klasse vererbt von CommonInfo
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ClassRoomInfo : CommonInfo
    {
        /// <summary>
        /// Computers in this room. ComputerInfo.ParentClassRoom can point back here, so an object
        /// graph may contain cycles.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<ComputerInfo> ClassComputerList { get; set; }
    }
}
