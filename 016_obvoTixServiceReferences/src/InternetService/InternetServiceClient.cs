namespace obvoTix.ServiceReferences.InternetService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class InternetServiceClient : System.ServiceModel.ClientBase<IInternetService>, IInternetService {
        
        public InternetServiceClient() {
        }
        
        public InternetServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public InternetServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public InternetServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public InternetServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public obvoTix.Shared.Classes.StatusReport ClassInternetAccess(obvoTix.Shared.Classes.ClassInfo classInfo) {
            return base.Channel.ClassInternetAccess(classInfo);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ClassInternetAccessAsync(obvoTix.Shared.Classes.ClassInfo classInfo) {
            return base.Channel.ClassInternetAccessAsync(classInfo);
        }
        
        public obvoTix.Shared.Classes.StatusReport ClassRoomInternetAccess(obvoTix.Shared.Classes.ClassRoomInfo classRoomInfo) {
            return base.Channel.ClassRoomInternetAccess(classRoomInfo);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ClassRoomInternetAccessAsync(obvoTix.Shared.Classes.ClassRoomInfo classRoomInfo) {
            return base.Channel.ClassRoomInternetAccessAsync(classRoomInfo);
        }
        
        public obvoTix.Shared.Classes.StatusReport ComputerInternetAccess(obvoTix.Shared.Classes.ComputerInfo computerInfo) {
            return base.Channel.ComputerInternetAccess(computerInfo);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ComputerInternetAccessAsync(obvoTix.Shared.Classes.ComputerInfo computerInfo) {
            return base.Channel.ComputerInternetAccessAsync(computerInfo);
        }
        
        public obvoTix.Shared.Classes.StatusReport UserInternetAccess(obvoTix.Shared.Classes.UserInfo studentInfo) {
            return base.Channel.UserInternetAccess(studentInfo);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> UserInternetAccessAsync(obvoTix.Shared.Classes.UserInfo studentInfo) {
            return base.Channel.UserInternetAccessAsync(studentInfo);
        }
    }
}
