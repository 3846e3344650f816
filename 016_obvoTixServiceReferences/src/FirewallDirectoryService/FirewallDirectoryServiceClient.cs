namespace obvoTix.ServiceReferences.FirewallDirectoryService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class FirewallDirectoryServiceClient : System.ServiceModel.ClientBase<IFirewallDirectoryService>, IFirewallDirectoryService {
        
        public FirewallDirectoryServiceClient() {
        }
        
        public FirewallDirectoryServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public FirewallDirectoryServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FirewallDirectoryServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FirewallDirectoryServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public obvoTix.Shared.Classes.StatusReport CreateWhitelist(string Title, string[] URLs) {
            return base.Channel.CreateWhitelist(Title, URLs);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> CreateWhitelistAsync(string Title, string[] URLs) {
            return base.Channel.CreateWhitelistAsync(Title, URLs);
        }
        
        public obvoTix.Shared.Classes.StatusReport CreateBlacklist(string Title, string[] URLs) {
            return base.Channel.CreateBlacklist(Title, URLs);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> CreateBlacklistAsync(string Title, string[] URLs) {
            return base.Channel.CreateBlacklistAsync(Title, URLs);
        }
        
        public obvoTix.Shared.Classes.StatusReport RemoveWhitelist(string Title) {
            return base.Channel.RemoveWhitelist(Title);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> RemoveWhitelistAsync(string Title) {
            return base.Channel.RemoveWhitelistAsync(Title);
        }
        
        public obvoTix.Shared.Classes.StatusReport RemoveBlacklist(string Title) {
            return base.Channel.RemoveBlacklist(Title);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> RemoveBlacklistAsync(string Title) {
            return base.Channel.RemoveBlacklistAsync(Title);
        }
        
        public obvoTix.Shared.Classes.StatusReport EnableWhitelistOnlyMode(string GroupTitle) {
            return base.Channel.EnableWhitelistOnlyMode(GroupTitle);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> EnableWhitelistOnlyModeAsync(string GroupTitle) {
            return base.Channel.EnableWhitelistOnlyModeAsync(GroupTitle);
        }
        
        public obvoTix.Shared.Classes.StatusReport DisableWhitelistOnlyMode(string GroupTitle) {
            return base.Channel.DisableWhitelistOnlyMode(GroupTitle);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> DisableWhitelistOnlyModeAsync(string GroupTitle) {
            return base.Channel.DisableWhitelistOnlyModeAsync(GroupTitle);
        }
    }
}
