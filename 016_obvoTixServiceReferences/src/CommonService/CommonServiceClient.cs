namespace obvoTix.ServiceReferences.CommonService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CommonServiceClient : System.ServiceModel.ClientBase<ICommonService>, ICommonService {
        
        public CommonServiceClient() {
        }
        
        public CommonServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CommonServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CommonServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CommonServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GetSchoolUrl() {
            return base.Channel.GetSchoolUrl();
        }
        
        public System.Threading.Tasks.Task<string> GetSchoolUrlAsync() {
            return base.Channel.GetSchoolUrlAsync();
        }
        
        public string GetDomain() {
            return base.Channel.GetDomain();
        }
        
        public System.Threading.Tasks.Task<string> GetDomainAsync() {
            return base.Channel.GetDomainAsync();
        }
        
        public string GetSettingItem(string Setting) {
            return base.Channel.GetSettingItem(Setting);
        }
        
        public System.Threading.Tasks.Task<string> GetSettingItemAsync(string Setting) {
            return base.Channel.GetSettingItemAsync(Setting);
        }
        
        public obvoTix.ServiceReferences.CommonService.SettingsItem[] GetConfiguration() {
            return base.Channel.GetConfiguration();
        }
        
        public System.Threading.Tasks.Task<obvoTix.ServiceReferences.CommonService.SettingsItem[]> GetConfigurationAsync() {
            return base.Channel.GetConfigurationAsync();
        }
        
        public obvoTix.ServiceReferences.CommonService.Student[] GetStudents() {
            return base.Channel.GetStudents();
        }
        
        public System.Threading.Tasks.Task<obvoTix.ServiceReferences.CommonService.Student[]> GetStudentsAsync() {
            return base.Channel.GetStudentsAsync();
        }
        
        public obvoTix.ServiceReferences.CommonService.Teacher[] GetTeacher() {
            return base.Channel.GetTeacher();
        }
        
        public System.Threading.Tasks.Task<obvoTix.ServiceReferences.CommonService.Teacher[]> GetTeacherAsync() {
            return base.Channel.GetTeacherAsync();
        }
        
        public obvoTix.ServiceReferences.CommonService.Computer[] GetComputer() {
            return base.Channel.GetComputer();
        }
        
        public System.Threading.Tasks.Task<obvoTix.ServiceReferences.CommonService.Computer[]> GetComputerAsync() {
            return base.Channel.GetComputerAsync();
        }
        
        public obvoTix.ServiceReferences.CommonService.Room[] GetRooms() {
            return base.Channel.GetRooms();
        }
        
        public System.Threading.Tasks.Task<obvoTix.ServiceReferences.CommonService.Room[]> GetRoomsAsync() {
            return base.Channel.GetRoomsAsync();
        }
        
        public obvoTix.ServiceReferences.CommonService.Exam[] GetExams() {
            return base.Channel.GetExams();
        }
        
        public System.Threading.Tasks.Task<obvoTix.ServiceReferences.CommonService.Exam[]> GetExamsAsync() {
            return base.Channel.GetExamsAsync();
        }
        
        public void RemoveCache(string key) {
            base.Channel.RemoveCache(key);
        }

        public System.Threading.Tasks.Task RemoveCacheAsync(string key) {
            return base.Channel.RemoveCacheAsync(key);
        }
        
        public void UpdateComputer(string ComputerName, string IPAddress, string MACAddress, string Username) {
            base.Channel.UpdateComputer(ComputerName, IPAddress, MACAddress, Username);
        }
        
        public System.Threading.Tasks.Task UpdateComputerAsync(string ComputerName, string IPAddress, string MACAddress, string Username) {
            return base.Channel.UpdateComputerAsync(ComputerName, IPAddress, MACAddress, Username);
        }
    }
}
