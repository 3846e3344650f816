/*
 * Serializable data contract for a class that adds, beside the fields taken from CommonInfo, its
 * list of users and its whitelist.
 */
using System.Collections.Generic;

namespace obvoTix.Shared.Classes
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ClassInfo : CommonInfo
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<UserInfo> ClassUserList { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public WhitelistInfo WhiteList { get; set; }

    }
}
