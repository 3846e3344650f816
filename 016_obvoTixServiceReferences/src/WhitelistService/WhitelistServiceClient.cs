namespace obvoTix.ServiceReferences.WhitelistService {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class WhitelistServiceClient : System.ServiceModel.ClientBase<obvoTix.ServiceReferences.WhitelistService.IWhitelistService>, obvoTix.ServiceReferences.WhitelistService.IWhitelistService {
        
        public WhitelistServiceClient() {
        }

        public WhitelistServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WhitelistServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WhitelistServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WhitelistServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public obvoTix.Shared.Classes.StatusReport ShowWhiteList(obvoTix.Shared.Classes.WhitelistInfo whiteListInfo) {
            return base.Channel.ShowWhiteList(whiteListInfo);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ShowWhiteListAsync(obvoTix.Shared.Classes.WhitelistInfo whiteListInfo) {
            return base.Channel.ShowWhiteListAsync(whiteListInfo);
        }
        
        public obvoTix.Shared.Classes.StatusReport WhiteList(obvoTix.Shared.Classes.WhitelistInfo whiteListInfo) {
            return base.Channel.WhiteList(whiteListInfo);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> WhiteListAsync(obvoTix.Shared.Classes.WhitelistInfo whiteListInfo) {
            return base.Channel.WhiteListAsync(whiteListInfo);
        }
    }
}
