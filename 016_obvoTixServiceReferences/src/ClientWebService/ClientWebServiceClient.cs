namespace obvoTix.ServiceReferences.ClientWebService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ClientWebServiceClient : System.ServiceModel.ClientBase<IClientWebService>, IClientWebService {
        
        public ClientWebServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public obvoTix.Shared.Classes.StatusReport ClientExam(obvoTix.Shared.Classes.ExamInfo examInfo) {
            return base.Channel.ClientExam(examInfo);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ClientExamAsync(obvoTix.Shared.Classes.ExamInfo examInfo) {
            return base.Channel.ClientExamAsync(examInfo);
        }
        
        public obvoTix.Shared.Classes.StatusReport ClientWeb(obvoTix.Shared.Classes.ComputerInfo computerInfo) {
            return base.Channel.ClientWeb(computerInfo);
        }
        
        public System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ClientWebAsync(obvoTix.Shared.Classes.ComputerInfo computerInfo) {
            return base.Channel.ClientWebAsync(computerInfo);
        }
    }
}
