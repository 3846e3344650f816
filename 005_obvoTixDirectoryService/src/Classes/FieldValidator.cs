using System.Runtime.Serialization;

namespace obvoTix.DirectoryService.Classes
{
    /// <summary>
    /// One validation rule of config.xml: the field it checks, the pattern its value must match
    /// and the message shown when it does not.
    /// </summary>
    [DataContract]
    public class FieldValidator
    {
        [DataMember]
        public string Field { get; set; }

        [DataMember]
        public string Pattern { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
