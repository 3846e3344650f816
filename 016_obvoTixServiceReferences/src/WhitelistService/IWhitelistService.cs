#pragma warning disable 1591

namespace obvoTix.ServiceReferences.WhitelistService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WhitelistService.IWhitelistService")]
    public interface IWhitelistService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWhitelistService/ShowWhiteList", ReplyAction="http://tempuri.org/IWhitelistService/ShowWhiteListResponse")]
        obvoTix.Shared.Classes.StatusReport ShowWhiteList(obvoTix.Shared.Classes.WhitelistInfo whiteListInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWhitelistService/ShowWhiteList", ReplyAction="http://tempuri.org/IWhitelistService/ShowWhiteListResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ShowWhiteListAsync(obvoTix.Shared.Classes.WhitelistInfo whiteListInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWhitelistService/WhiteList", ReplyAction="http://tempuri.org/IWhitelistService/WhiteListResponse")]
        obvoTix.Shared.Classes.StatusReport WhiteList(obvoTix.Shared.Classes.WhitelistInfo whiteListInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWhitelistService/WhiteList", ReplyAction="http://tempuri.org/IWhitelistService/WhiteListResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> WhiteListAsync(obvoTix.Shared.Classes.WhitelistInfo whiteListInfo);
    }
}

#pragma warning restore 1591
