#pragma warning disable 1591

namespace obvoTix.ServiceReferences.PrinterDirectoryService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PrinterDirectoryService.IPrinterDirectoryService")]
    public interface IPrinterDirectoryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinterDirectoryService/deletePrinter", ReplyAction="http://tempuri.org/IPrinterDirectoryService/deletePrinterResponse")]
        obvoTix.Shared.Classes.StatusReport deletePrinter(string PrinterName, string Room);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinterDirectoryService/deletePrinter", ReplyAction="http://tempuri.org/IPrinterDirectoryService/deletePrinterResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> deletePrinterAsync(string PrinterName, string Room);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinterDirectoryService/movePrinter", ReplyAction="http://tempuri.org/IPrinterDirectoryService/movePrinterResponse")]
        obvoTix.Shared.Classes.StatusReport movePrinter(string PrinterName, string newRoom);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinterDirectoryService/movePrinter", ReplyAction="http://tempuri.org/IPrinterDirectoryService/movePrinterResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> movePrinterAsync(string PrinterName, string newRoom);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinterDirectoryService/renamePrinter", ReplyAction="http://tempuri.org/IPrinterDirectoryService/renamePrinterResponse")]
        obvoTix.Shared.Classes.StatusReport renamePrinter(string PrinterName, string newName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinterDirectoryService/renamePrinter", ReplyAction="http://tempuri.org/IPrinterDirectoryService/renamePrinterResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> renamePrinterAsync(string PrinterName, string newName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinterDirectoryService/enablePrinter", ReplyAction="http://tempuri.org/IPrinterDirectoryService/enablePrinterResponse")]
        obvoTix.Shared.Classes.StatusReport enablePrinter(string PrinterName, string ADGroupName, string Permission);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinterDirectoryService/enablePrinter", ReplyAction="http://tempuri.org/IPrinterDirectoryService/enablePrinterResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> enablePrinterAsync(string PrinterName, string ADGroupName, string Permission);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinterDirectoryService/disablePrinter", ReplyAction="http://tempuri.org/IPrinterDirectoryService/disablePrinterResponse")]
        obvoTix.Shared.Classes.StatusReport disablePrinter(string PrinterName, string ADGroupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinterDirectoryService/disablePrinter", ReplyAction="http://tempuri.org/IPrinterDirectoryService/disablePrinterResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> disablePrinterAsync(string PrinterName, string ADGroupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinterDirectoryService/getPrinterRoom", ReplyAction="http://tempuri.org/IPrinterDirectoryService/getPrinterRoomResponse")]
        string getPrinterRoom(string PrinterName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPrinterDirectoryService/getPrinterRoom", ReplyAction="http://tempuri.org/IPrinterDirectoryService/getPrinterRoomResponse")]
        System.Threading.Tasks.Task<string> getPrinterRoomAsync(string PrinterName);
    }
}

#pragma warning restore 1591
