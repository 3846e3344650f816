#pragma warning disable 1591

namespace obvoTix.ServiceReferences.UserDirectoryService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="UserDirectoryService.IUserDirectoryService")]
    public interface IUserDirectoryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/addTeacher", ReplyAction="http://tempuri.org/IUserDirectoryService/addTeacherResponse")]
        obvoTix.Shared.Classes.StatusReport addTeacher(string FirstName, string LastName, string Username, string Password, string eMail, string SchoolType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/addStudent", ReplyAction="http://tempuri.org/IUserDirectoryService/addStudentResponse")]
        obvoTix.Shared.Classes.StatusReport addStudent(string FirstName, string LastName, string Username, string Password, string eMail, string SchoolType, string SchoolClass);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/updateUser", ReplyAction="http://tempuri.org/IUserDirectoryService/updateUserResponse")]
        obvoTix.Shared.Classes.StatusReport updateUser(string UserName, string Firstname, string Lastname, string eMail, string SchoolClass, string SchoolType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/renameUser", ReplyAction="http://tempuri.org/IUserDirectoryService/renameUserResponse")]
        obvoTix.Shared.Classes.StatusReport renameUser(string UserName, string newUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/deleteUser", ReplyAction="http://tempuri.org/IUserDirectoryService/deleteUserResponse")]
        obvoTix.Shared.Classes.StatusReport deleteUser(string UserName, obvoTix.Shared.Enums.userType usertype);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/enableAccount", ReplyAction="http://tempuri.org/IUserDirectoryService/enableAccountResponse")]
        obvoTix.Shared.Classes.StatusReport enableAccount(string UserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/disableAccount", ReplyAction="http://tempuri.org/IUserDirectoryService/disableAccountResponse")]
        obvoTix.Shared.Classes.StatusReport disableAccount(string UserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/setPassword", ReplyAction="http://tempuri.org/IUserDirectoryService/setPasswordResponse")]
        obvoTix.Shared.Classes.StatusReport setPassword(string UserName, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/needToChangePassword", ReplyAction="http://tempuri.org/IUserDirectoryService/needToChangePasswordResponse")]
        obvoTix.Shared.Classes.StatusReport needToChangePassword(string UserName, bool change);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/addtoGroup", ReplyAction="http://tempuri.org/IUserDirectoryService/addtoGroupResponse")]
        obvoTix.Shared.Classes.StatusReport addtoGroup(string UserName, string GroupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/removeFromGroup", ReplyAction="http://tempuri.org/IUserDirectoryService/removeFromGroupResponse")]
        obvoTix.Shared.Classes.StatusReport removeFromGroup(string UserName, string GroupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/getGroups", ReplyAction="http://tempuri.org/IUserDirectoryService/getGroupsResponse")]
        string[] getGroups(string UserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/AddClass", ReplyAction="http://tempuri.org/IUserDirectoryService/AddClassResponse")]
        obvoTix.Shared.Classes.StatusReport AddClass(string className, string schoolType, string year);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/AddSchoolType", ReplyAction="http://tempuri.org/IUserDirectoryService/AddSchoolTypeResponse")]
        obvoTix.Shared.Classes.StatusReport AddSchoolType(string schoolType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/AddProject", ReplyAction="http://tempuri.org/IUserDirectoryService/AddProjectResponse")]
        obvoTix.Shared.Classes.StatusReport AddProject(string schoolType, string projectName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/DeleteProject", ReplyAction="http://tempuri.org/IUserDirectoryService/DeleteProjectResponse")]
        obvoTix.Shared.Classes.StatusReport DeleteProject(string schoolType, string projectName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/DeleteClass", ReplyAction="http://tempuri.org/IUserDirectoryService/DeleteClassResponse")]
        obvoTix.Shared.Classes.StatusReport DeleteClass(string className, string schoolType, string year);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/UpgradeClass", ReplyAction="http://tempuri.org/IUserDirectoryService/UpgradeClassResponse")]
        obvoTix.Shared.Classes.StatusReport UpgradeClass(string actualSchoolType, string actualClassname, string newSchoolType, string newClassname, string userName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/UpdateFolderPermissions", ReplyAction="http://tempuri.org/IUserDirectoryService/UpdateFolderPermissionsResponse")]
        obvoTix.Shared.Classes.StatusReport UpdateFolderPermissions(string folder, string folderType, string schoolType, string group, string studentPermissions);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUserDirectoryService/MoveTeacherToSchoolType", ReplyAction="http://tempuri.org/IUserDirectoryService/MoveTeacherToSchoolTypeResponse")]
        obvoTix.Shared.Classes.StatusReport MoveTeacherToSchoolType(string currentSchoolType, string newSchoolType, string userName);
    }
}

#pragma warning restore 1591
