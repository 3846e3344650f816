namespace obvoTix.ServiceReferences.ComputerDirectoryService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ComputerDirectoryServiceClient : System.ServiceModel.ClientBase<IComputerDirectoryService>, IComputerDirectoryService {
        public ComputerDirectoryServiceClient() {
        }

        public ComputerDirectoryServiceClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        public ComputerDirectoryServiceClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public ComputerDirectoryServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public ComputerDirectoryServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        public obvoTix.Shared.Classes.StatusReport addComputer(string ComputerName, string Room) {
            return base.Channel.addComputer(ComputerName, Room);
        }

        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> addComputerAsync(string ComputerName, string Room) {
            return base.Channel.addComputerAsync(ComputerName, Room);
        }
        
        public obvoTix.Shared.Classes.StatusReport deleteComputer(string ComputerName) {
            return base.Channel.deleteComputer(ComputerName);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> deleteComputerAsync(string ComputerName) {
            return base.Channel.deleteComputerAsync(ComputerName);
        }
        
        public obvoTix.Shared.Classes.StatusReport moveComputer(string ComputerName, string newRoom) {
            return base.Channel.moveComputer(ComputerName, newRoom);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> moveComputerAsync(string ComputerName, string newRoom) {
            return base.Channel.moveComputerAsync(ComputerName, newRoom);
        }
        
        public obvoTix.Shared.Classes.StatusReport renameComputer(string ComputerName, string newName) {
            return base.Channel.renameComputer(ComputerName, newName);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> renameComputerAsync(string ComputerName, string newName) {
            return base.Channel.renameComputerAsync(ComputerName, newName);
        }
        
        public obvoTix.Shared.Classes.StatusReport addtoGroup(string ComputerName, string GroupName) {
            return base.Channel.addtoGroup(ComputerName, GroupName);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> addtoGroupAsync(string ComputerName, string GroupName) {
            return base.Channel.addtoGroupAsync(ComputerName, GroupName);
        }
        
        public obvoTix.Shared.Classes.StatusReport removeFromGroup(string ComputerName, string GroupName) {
            return base.Channel.removeFromGroup(ComputerName, GroupName);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> removeFromGroupAsync(string ComputerName, string GroupName) {
            return base.Channel.removeFromGroupAsync(ComputerName, GroupName);
        }

        public string getComputerRoom(string ComputerName) {
            return base.Channel.getComputerRoom(ComputerName);
        }

        public System.Threading.Tasks.Task<string> getComputerRoomAsync(string ComputerName) {
            return base.Channel.getComputerRoomAsync(ComputerName);
        }
    }
}
