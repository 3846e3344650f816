#pragma warning disable 1591

namespace obvoTix.ServiceReferences.RoomDirectoryService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="RoomDirectoryService.IRoomDirectoryService")]
    public interface IRoomDirectoryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRoomDirectoryService/addRoom", ReplyAction="http://tempuri.org/IRoomDirectoryService/addRoomResponse")]
        obvoTix.Shared.Classes.StatusReport addRoom(string RoomName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRoomDirectoryService/addRoom", ReplyAction="http://tempuri.org/IRoomDirectoryService/addRoomResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> addRoomAsync(string RoomName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRoomDirectoryService/deleteRoom", ReplyAction="http://tempuri.org/IRoomDirectoryService/deleteRoomResponse")]
        obvoTix.Shared.Classes.StatusReport deleteRoom(string RoomName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRoomDirectoryService/deleteRoom", ReplyAction="http://tempuri.org/IRoomDirectoryService/deleteRoomResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> deleteRoomAsync(string RoomName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRoomDirectoryService/renameRoom", ReplyAction="http://tempuri.org/IRoomDirectoryService/renameRoomResponse")]
        obvoTix.Shared.Classes.StatusReport renameRoom(string RoomName, string newName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRoomDirectoryService/renameRoom", ReplyAction="http://tempuri.org/IRoomDirectoryService/renameRoomResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> renameRoomAsync(string RoomName, string newName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRoomDirectoryService/getComputers", ReplyAction="http://tempuri.org/IRoomDirectoryService/getComputersResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Exception))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.IO.MemoryStream))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.MarshalByRefObject))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.ExamInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.IO.Stream))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.StatusReport))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.CommonInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.UserInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.ClassInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.UserInfo[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.WhitelistInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.CommonlistInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.ComputerInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.ExamParticipiantStatusInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.BlacklistInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.ClassRoomInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.ComputerInfo[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Enums.ExamActionType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Enums.InternetAccessLockType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Enums.ActionType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Enums.ClientActionType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.Dictionary<string, string[]>))]
        object[] getComputers(string RoomName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRoomDirectoryService/getComputers", ReplyAction="http://tempuri.org/IRoomDirectoryService/getComputersResponse")]
        System.Threading.Tasks.Task<object[]> getComputersAsync(string RoomName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRoomDirectoryService/getPrinters", ReplyAction="http://tempuri.org/IRoomDirectoryService/getPrintersResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.CommonInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.UserInfo[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.StatusReport))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Enums.ActionType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.ClassInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.WhitelistInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.CommonlistInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.ExamInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.ExamParticipiantStatusInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.BlacklistInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.ClassRoomInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.ComputerInfo[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.ComputerInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Enums.InternetAccessLockType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Enums.ExamActionType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Enums.ClientActionType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.Dictionary<string, string[]>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.IO.MemoryStream))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.IO.Stream))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.MarshalByRefObject))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(obvoTix.Shared.Classes.UserInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Exception))]
        object[] getPrinters(string RoomName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRoomDirectoryService/getPrinters", ReplyAction="http://tempuri.org/IRoomDirectoryService/getPrintersResponse")]
        System.Threading.Tasks.Task<object[]> getPrintersAsync(string RoomName);
    }
}

#pragma warning restore 1591
