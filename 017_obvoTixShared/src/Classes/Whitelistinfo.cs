/*
 * Data-contract subclass of CommonlistInfo that adds no members of its own.
 */
using System.Runtime.Serialization;

namespace obvoTix.Shared.Classes
{
    [DataContract]
    public class WhitelistInfo : CommonlistInfo
    {
        public WhitelistInfo()
        {

        }
    }
}
