using System.Runtime.Serialization;

namespace obvoTix.DirectoryService.Common
{
    /// <summary>
    /// This class represents internet access computerobjects in computerlist
    /// </summary>
    [DataContract]
    public class Computer
    {
        /// <summary>
        /// ID from computerlist
        /// </summary>
        /// <value>The ID.</value>
        [DataMember]
        public int ID { get; set; }

        /// <summary>
        /// Name of the computer (Hostname) from computerlist
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// IP Address
        /// </summary>
        /// <value>The IP.</value>
        [DataMember]
        public string IP { get; set; }

        /// <summary>
        /// Mac Address
        /// </summary>
        /// <value>The MAC.</value>
        [DataMember]
        public string MAC { get; set; }

        /// <summary>
        /// current logged on User
        /// </summary>
        /// <value>The user.</value>
        [DataMember]
        public string User { get; set; }

        /// <summary>
        /// Room of the computer from computerlist
        /// </summary>
        /// <value>The room.</value>
        [DataMember]
        public string Room { get; set; }

        /// <summary>
        /// represents ID from roomlist
        /// </summary>
        /// <value>The room id.</value>
        [DataMember]
        public int RoomId { get; set; }

        /// <summary>
        /// represents Internetaccess status from computerlist
        /// </summary>
        /// <value><c>true</c> if [internet lock]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool InternetLock { get; set; }

        /// <summary>
        /// represents Lock status from classes from computerlist
        /// </summary>
        /// <value><c>true</c> if [computer lock]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool ComputerLock { get; set; }
    }
}
