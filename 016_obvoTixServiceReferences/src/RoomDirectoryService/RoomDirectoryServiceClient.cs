namespace obvoTix.ServiceReferences.RoomDirectoryService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class RoomDirectoryServiceClient : System.ServiceModel.ClientBase<IRoomDirectoryService>, IRoomDirectoryService {
        public RoomDirectoryServiceClient() {
        }

        public RoomDirectoryServiceClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        public RoomDirectoryServiceClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public RoomDirectoryServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public RoomDirectoryServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        public obvoTix.Shared.Classes.StatusReport addRoom(string RoomName) {
            return base.Channel.addRoom(RoomName);
        }

        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> addRoomAsync(string RoomName) {
            return base.Channel.addRoomAsync(RoomName);
        }

        public obvoTix.Shared.Classes.StatusReport deleteRoom(string RoomName) {
            return base.Channel.deleteRoom(RoomName);
        }

        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> deleteRoomAsync(string RoomName) {
            return base.Channel.deleteRoomAsync(RoomName);
        }

        public obvoTix.Shared.Classes.StatusReport renameRoom(string RoomName, string newName) {
            return base.Channel.renameRoom(RoomName, newName);
        }

        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> renameRoomAsync(string RoomName, string newName) {
            return base.Channel.renameRoomAsync(RoomName, newName);
        }

        public object[] getComputers(string RoomName) {
            return base.Channel.getComputers(RoomName);
        }

        public System.Threading.Tasks.Task<object[]> getComputersAsync(string RoomName) {
            return base.Channel.getComputersAsync(RoomName);
        }

        public object[] getPrinters(string RoomName) {
            return base.Channel.getPrinters(RoomName);
        }

        public System.Threading.Tasks.Task<object[]> getPrintersAsync(string RoomName) {
            return base.Channel.getPrintersAsync(RoomName);
        }
    }
}
