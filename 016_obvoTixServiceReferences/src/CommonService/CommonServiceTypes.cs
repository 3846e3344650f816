namespace obvoTix.ServiceReferences.CommonService {
    using System.Runtime.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="SettingsItem", Namespace="http://schemas.datacontract.org/2004/07/obvoTix.DirectoryService.Common")]
    public partial class SettingsItem {
        [DataMember] public string Name { get; set; }
        [DataMember] public object Value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="Student", Namespace="http://schemas.datacontract.org/2004/07/obvoTix.DirectoryService.Common")]
    public partial class Student {
        [DataMember] public int ID { get; set; }
        [DataMember] public string Firstname { get; set; }
        [DataMember] public string Lastname { get; set; }
        [DataMember] public int ClassId { get; set; }
        [DataMember] public int SchoolId { get; set; }
        [DataMember] public string Username { get; set; }
        [DataMember] public string NetworkDrive { get; set; }
        [DataMember] public string SchoolYear { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="Teacher", Namespace="http://schemas.datacontract.org/2004/07/obvoTix.DirectoryService.Common")]
    public partial class Teacher {
        [DataMember] public int ID { get; set; }
        [DataMember] public string Firstname { get; set; }
        [DataMember] public string Lastname { get; set; }
        [DataMember] public int SchoolId { get; set; }
        [DataMember] public string Username { get; set; }
        [DataMember] public string NetworkDrive { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="Computer", Namespace="http://schemas.datacontract.org/2004/07/obvoTix.DirectoryService.Common")]
    public partial class Computer {
        [DataMember] public int ID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string IP { get; set; }
        [DataMember] public string MAC { get; set; }
        [DataMember] public string User { get; set; }
        [DataMember] public string Room { get; set; }
        [DataMember] public int RoomId { get; set; }
        [DataMember] public bool InternetLock { get; set; }
        [DataMember] public bool ComputerLock { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="Room", Namespace="http://schemas.datacontract.org/2004/07/obvoTix.DirectoryService.Common")]
    public partial class Room {
        [DataMember] public int ID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public bool BSA { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="Exam", Namespace="http://schemas.datacontract.org/2004/07/obvoTix.DirectoryService.Common")]
    public partial class Exam {
        [DataMember] public string ID { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Teacher { get; set; }
        [DataMember] public string Substitude { get; set; }
        [DataMember] public string[] Participants { get; set; }
        [DataMember] public string[] LogonAccounts { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public string[] WhitelistUrls { get; set; }
        [DataMember] public string Url { get; set; }
        [DataMember] public bool Active { get; set; }
    }
}
