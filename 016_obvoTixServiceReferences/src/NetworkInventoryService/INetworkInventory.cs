#pragma warning disable 1591

namespace obvoTix.ServiceReferences.NetworkInventoryService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NetworkInventoryService.INetworkInventory")]
    public interface INetworkInventory {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INetworkInventory/Class", ReplyAction="http://tempuri.org/INetworkInventory/ClassResponse")]
        obvoTix.Shared.Classes.StatusReport Class(obvoTix.Shared.Classes.ClassInfo classInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INetworkInventory/Class", ReplyAction="http://tempuri.org/INetworkInventory/ClassResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ClassAsync(obvoTix.Shared.Classes.ClassInfo classInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INetworkInventory/ClassRoom", ReplyAction="http://tempuri.org/INetworkInventory/ClassRoomResponse")]
        obvoTix.Shared.Classes.StatusReport ClassRoom(obvoTix.Shared.Classes.ClassRoomInfo classRoomInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INetworkInventory/ClassRoom", ReplyAction="http://tempuri.org/INetworkInventory/ClassRoomResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ClassRoomAsync(obvoTix.Shared.Classes.ClassRoomInfo classRoomInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INetworkInventory/Computer", ReplyAction="http://tempuri.org/INetworkInventory/ComputerResponse")]
        obvoTix.Shared.Classes.StatusReport Computer(obvoTix.Shared.Classes.ComputerInfo computerInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INetworkInventory/Computer", ReplyAction="http://tempuri.org/INetworkInventory/ComputerResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ComputerAsync(obvoTix.Shared.Classes.ComputerInfo computerInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INetworkInventory/TransferComputer", ReplyAction="http://tempuri.org/INetworkInventory/TransferComputerResponse")]
        obvoTix.Shared.Classes.StatusReport TransferComputer(obvoTix.Shared.Classes.ComputerInfo computerInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INetworkInventory/TransferComputer", ReplyAction="http://tempuri.org/INetworkInventory/TransferComputerResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> TransferComputerAsync(obvoTix.Shared.Classes.ComputerInfo computerInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INetworkInventory/TransferUser", ReplyAction="http://tempuri.org/INetworkInventory/TransferUserResponse")]
        obvoTix.Shared.Classes.StatusReport TransferUser(obvoTix.Shared.Classes.UserInfo userInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INetworkInventory/TransferUser", ReplyAction="http://tempuri.org/INetworkInventory/TransferUserResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> TransferUserAsync(obvoTix.Shared.Classes.UserInfo userInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INetworkInventory/User", ReplyAction="http://tempuri.org/INetworkInventory/UserResponse")]
        obvoTix.Shared.Classes.StatusReport User(obvoTix.Shared.Classes.UserInfo userInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INetworkInventory/User", ReplyAction="http://tempuri.org/INetworkInventory/UserResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> UserAsync(obvoTix.Shared.Classes.UserInfo userInfo);
    }
}

#pragma warning restore 1591
