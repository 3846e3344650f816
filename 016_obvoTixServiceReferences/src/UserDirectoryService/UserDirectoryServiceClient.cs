namespace obvoTix.ServiceReferences.UserDirectoryService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UserDirectoryServiceClient : System.ServiceModel.ClientBase<IUserDirectoryService>, IUserDirectoryService {
        
        public UserDirectoryServiceClient() {
        }
        
        public UserDirectoryServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public UserDirectoryServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UserDirectoryServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UserDirectoryServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public obvoTix.Shared.Classes.StatusReport addTeacher(string FirstName, string LastName, string Username, string Password, string eMail, string SchoolType) {
            return base.Channel.addTeacher(FirstName, LastName, Username, Password, eMail, SchoolType);
        }
        
        public obvoTix.Shared.Classes.StatusReport addStudent(string FirstName, string LastName, string Username, string Password, string eMail, string SchoolType, string SchoolClass) {
            return base.Channel.addStudent(FirstName, LastName, Username, Password, eMail, SchoolType, SchoolClass);
        }
        
        public obvoTix.Shared.Classes.StatusReport updateUser(string UserName, string Firstname, string Lastname, string eMail, string SchoolClass, string SchoolType) {
            return base.Channel.updateUser(UserName, Firstname, Lastname, eMail, SchoolClass, SchoolType);
        }
        
        public obvoTix.Shared.Classes.StatusReport renameUser(string UserName, string newUserName) {
            return base.Channel.renameUser(UserName, newUserName);
        }
        
        public obvoTix.Shared.Classes.StatusReport deleteUser(string UserName, obvoTix.Shared.Enums.userType usertype) {
            return base.Channel.deleteUser(UserName, usertype);
        }
        
        public obvoTix.Shared.Classes.StatusReport enableAccount(string UserName) {
            return base.Channel.enableAccount(UserName);
        }
        
        public obvoTix.Shared.Classes.StatusReport disableAccount(string UserName) {
            return base.Channel.disableAccount(UserName);
        }
        
        public obvoTix.Shared.Classes.StatusReport setPassword(string UserName, string Password) {
            return base.Channel.setPassword(UserName, Password);
        }
        
        public obvoTix.Shared.Classes.StatusReport needToChangePassword(string UserName, bool change) {
            return base.Channel.needToChangePassword(UserName, change);
        }
        
        public obvoTix.Shared.Classes.StatusReport addtoGroup(string UserName, string GroupName) {
            return base.Channel.addtoGroup(UserName, GroupName);
        }
        
        public obvoTix.Shared.Classes.StatusReport removeFromGroup(string UserName, string GroupName) {
            return base.Channel.removeFromGroup(UserName, GroupName);
        }
        
        public string[] getGroups(string UserName) {
            return base.Channel.getGroups(UserName);
        }
        
        public obvoTix.Shared.Classes.StatusReport AddClass(string className, string schoolType, string year) {
            return base.Channel.AddClass(className, schoolType, year);
        }
        
        public obvoTix.Shared.Classes.StatusReport AddSchoolType(string schoolType) {
            return base.Channel.AddSchoolType(schoolType);
        }
        
        public obvoTix.Shared.Classes.StatusReport AddProject(string schoolType, string projectName) {
            return base.Channel.AddProject(schoolType, projectName);
        }
        
        public obvoTix.Shared.Classes.StatusReport DeleteProject(string schoolType, string projectName) {
            return base.Channel.DeleteProject(schoolType, projectName);
        }
        
        public obvoTix.Shared.Classes.StatusReport DeleteClass(string className, string schoolType, string year) {
            return base.Channel.DeleteClass(className, schoolType, year);
        }
        
        public obvoTix.Shared.Classes.StatusReport UpgradeClass(string actualSchoolType, string actualClassname, string newSchoolType, string newClassname, string userName) {
            return base.Channel.UpgradeClass(actualSchoolType, actualClassname, newSchoolType, newClassname, userName);
        }
        
        public obvoTix.Shared.Classes.StatusReport UpdateFolderPermissions(string folder, string folderType, string schoolType, string group, string studentPermissions) {
            return base.Channel.UpdateFolderPermissions(folder, folderType, schoolType, group, studentPermissions);
        }
        
        public obvoTix.Shared.Classes.StatusReport MoveTeacherToSchoolType(string currentSchoolType, string newSchoolType, string userName) {
            return base.Channel.MoveTeacherToSchoolType(currentSchoolType, newSchoolType, userName);
        }
    }
}
