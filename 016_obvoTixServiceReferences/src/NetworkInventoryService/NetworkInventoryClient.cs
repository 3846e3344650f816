namespace obvoTix.ServiceReferences.NetworkInventoryService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class NetworkInventoryClient : System.ServiceModel.ClientBase<INetworkInventory>, INetworkInventory {
        public NetworkInventoryClient() {
        }

        public NetworkInventoryClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        public NetworkInventoryClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public NetworkInventoryClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public NetworkInventoryClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        public obvoTix.Shared.Classes.StatusReport Class(obvoTix.Shared.Classes.ClassInfo classInfo) {
            return base.Channel.Class(classInfo);
        }

        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ClassAsync(obvoTix.Shared.Classes.ClassInfo classInfo) {
            return base.Channel.ClassAsync(classInfo);
        }

        public obvoTix.Shared.Classes.StatusReport ClassRoom(obvoTix.Shared.Classes.ClassRoomInfo classRoomInfo) {
            return base.Channel.ClassRoom(classRoomInfo);
        }

        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ClassRoomAsync(obvoTix.Shared.Classes.ClassRoomInfo classRoomInfo) {
            return base.Channel.ClassRoomAsync(classRoomInfo);
        }

        public obvoTix.Shared.Classes.StatusReport Computer(obvoTix.Shared.Classes.ComputerInfo computerInfo) {
            return base.Channel.Computer(computerInfo);
        }

        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ComputerAsync(obvoTix.Shared.Classes.ComputerInfo computerInfo) {
            return base.Channel.ComputerAsync(computerInfo);
        }

        public obvoTix.Shared.Classes.StatusReport TransferComputer(obvoTix.Shared.Classes.ComputerInfo computerInfo) {
            return base.Channel.TransferComputer(computerInfo);
        }

        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> TransferComputerAsync(obvoTix.Shared.Classes.ComputerInfo computerInfo) {
            return base.Channel.TransferComputerAsync(computerInfo);
        }

        public obvoTix.Shared.Classes.StatusReport TransferUser(obvoTix.Shared.Classes.UserInfo userInfo) {
            return base.Channel.TransferUser(userInfo);
        }

        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> TransferUserAsync(obvoTix.Shared.Classes.UserInfo userInfo) {
            return base.Channel.TransferUserAsync(userInfo);
        }

        public obvoTix.Shared.Classes.StatusReport User(obvoTix.Shared.Classes.UserInfo userInfo) {
            return base.Channel.User(userInfo);
        }

        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> UserAsync(obvoTix.Shared.Classes.UserInfo userInfo) {
            return base.Channel.UserAsync(userInfo);
        }
    }
}
