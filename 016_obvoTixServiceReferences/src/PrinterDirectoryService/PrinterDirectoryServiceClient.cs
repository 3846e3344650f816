namespace obvoTix.ServiceReferences.PrinterDirectoryService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PrinterDirectoryServiceClient : System.ServiceModel.ClientBase<IPrinterDirectoryService>, IPrinterDirectoryService {
        
        public PrinterDirectoryServiceClient() {
        }
        
        public PrinterDirectoryServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PrinterDirectoryServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PrinterDirectoryServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PrinterDirectoryServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public obvoTix.Shared.Classes.StatusReport deletePrinter(string PrinterName, string Room) {
            return base.Channel.deletePrinter(PrinterName, Room);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> deletePrinterAsync(string PrinterName, string Room) {
            return base.Channel.deletePrinterAsync(PrinterName, Room);
        }
        
        public obvoTix.Shared.Classes.StatusReport movePrinter(string PrinterName, string newRoom) {
            return base.Channel.movePrinter(PrinterName, newRoom);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> movePrinterAsync(string PrinterName, string newRoom) {
            return base.Channel.movePrinterAsync(PrinterName, newRoom);
        }
        
        public obvoTix.Shared.Classes.StatusReport renamePrinter(string PrinterName, string newName) {
            return base.Channel.renamePrinter(PrinterName, newName);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> renamePrinterAsync(string PrinterName, string newName) {
            return base.Channel.renamePrinterAsync(PrinterName, newName);
        }
        
        public obvoTix.Shared.Classes.StatusReport enablePrinter(string PrinterName, string ADGroupName, string Permission) {
            return base.Channel.enablePrinter(PrinterName, ADGroupName, Permission);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> enablePrinterAsync(string PrinterName, string ADGroupName, string Permission) {
            return base.Channel.enablePrinterAsync(PrinterName, ADGroupName, Permission);
        }
        
        public obvoTix.Shared.Classes.StatusReport disablePrinter(string PrinterName, string ADGroupName) {
            return base.Channel.disablePrinter(PrinterName, ADGroupName);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> disablePrinterAsync(string PrinterName, string ADGroupName) {
            return base.Channel.disablePrinterAsync(PrinterName, ADGroupName);
        }
        
        public string getPrinterRoom(string PrinterName) {
            return base.Channel.getPrinterRoom(PrinterName);
        }
        
        public System.Threading.Tasks.Task<string> getPrinterRoomAsync(string PrinterName) {
            return base.Channel.getPrinterRoomAsync(PrinterName);
        }
    }
}
