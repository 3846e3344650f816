namespace obvoTix.ServiceReferences.BlacklistService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="BlacklistService.IBlacklistService")]
    public interface IBlacklistService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBlacklistService/BlackList", ReplyAction="http://tempuri.org/IBlacklistService/BlackListResponse")]
        obvoTix.Shared.Classes.StatusReport BlackList(obvoTix.Shared.Classes.BlacklistInfo blackListInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBlacklistService/BlackList", ReplyAction="http://tempuri.org/IBlacklistService/BlackListResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> BlackListAsync(obvoTix.Shared.Classes.BlacklistInfo blackListInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBlacklistService/ShowBlackList", ReplyAction="http://tempuri.org/IBlacklistService/ShowBlackListResponse")]
        obvoTix.Shared.Classes.StatusReport ShowBlackList(obvoTix.Shared.Classes.BlacklistInfo blackListInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBlacklistService/ShowBlackList", ReplyAction="http://tempuri.org/IBlacklistService/ShowBlackListResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ShowBlackListAsync(obvoTix.Shared.Classes.BlacklistInfo blackListInfo);
    }
}

namespace obvoTix.ServiceReferences.ClientWebService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ClientWebService.IClientWebService")]
    public interface IClientWebService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientWebService/ClientExam", ReplyAction="http://tempuri.org/IClientWebService/ClientExamResponse")]
        obvoTix.Shared.Classes.StatusReport ClientExam(obvoTix.Shared.Classes.ExamInfo examInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientWebService/ClientExam", ReplyAction="http://tempuri.org/IClientWebService/ClientExamResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ClientExamAsync(obvoTix.Shared.Classes.ExamInfo examInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientWebService/ClientWeb", ReplyAction="http://tempuri.org/IClientWebService/ClientWebResponse")]
        obvoTix.Shared.Classes.StatusReport ClientWeb(obvoTix.Shared.Classes.ComputerInfo computerInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientWebService/ClientWeb", ReplyAction="http://tempuri.org/IClientWebService/ClientWebResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ClientWebAsync(obvoTix.Shared.Classes.ComputerInfo computerInfo);
    }
}

namespace obvoTix.ServiceReferences.CommonService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CommonService.ICommonService")]
    public interface ICommonService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetSchoolUrl", ReplyAction="http://tempuri.org/ICommonService/GetSchoolUrlResponse")]
        string GetSchoolUrl();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetSchoolUrl", ReplyAction="http://tempuri.org/ICommonService/GetSchoolUrlResponse")]
        System.Threading.Tasks.Task<string> GetSchoolUrlAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetDomain", ReplyAction="http://tempuri.org/ICommonService/GetDomainResponse")]
        string GetDomain();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetDomain", ReplyAction="http://tempuri.org/ICommonService/GetDomainResponse")]
        System.Threading.Tasks.Task<string> GetDomainAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetSettingItem", ReplyAction="http://tempuri.org/ICommonService/GetSettingItemResponse")]
        string GetSettingItem(string Setting);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetSettingItem", ReplyAction="http://tempuri.org/ICommonService/GetSettingItemResponse")]
        System.Threading.Tasks.Task<string> GetSettingItemAsync(string Setting);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetConfiguration", ReplyAction="http://tempuri.org/ICommonService/GetConfigurationResponse")]
        SettingsItem[] GetConfiguration();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetConfiguration", ReplyAction="http://tempuri.org/ICommonService/GetConfigurationResponse")]
        System.Threading.Tasks.Task<SettingsItem[]> GetConfigurationAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetStudents", ReplyAction="http://tempuri.org/ICommonService/GetStudentsResponse")]
        Student[] GetStudents();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetStudents", ReplyAction="http://tempuri.org/ICommonService/GetStudentsResponse")]
        System.Threading.Tasks.Task<Student[]> GetStudentsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetTeacher", ReplyAction="http://tempuri.org/ICommonService/GetTeacherResponse")]
        Teacher[] GetTeacher();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetTeacher", ReplyAction="http://tempuri.org/ICommonService/GetTeacherResponse")]
        System.Threading.Tasks.Task<Teacher[]> GetTeacherAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetComputer", ReplyAction="http://tempuri.org/ICommonService/GetComputerResponse")]
        Computer[] GetComputer();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetComputer", ReplyAction="http://tempuri.org/ICommonService/GetComputerResponse")]
        System.Threading.Tasks.Task<Computer[]> GetComputerAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetRooms", ReplyAction="http://tempuri.org/ICommonService/GetRoomsResponse")]
        Room[] GetRooms();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetRooms", ReplyAction="http://tempuri.org/ICommonService/GetRoomsResponse")]
        System.Threading.Tasks.Task<Room[]> GetRoomsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetExams", ReplyAction="http://tempuri.org/ICommonService/GetExamsResponse")]
        Exam[] GetExams();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/GetExams", ReplyAction="http://tempuri.org/ICommonService/GetExamsResponse")]
        System.Threading.Tasks.Task<Exam[]> GetExamsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/RemoveCache", ReplyAction="http://tempuri.org/ICommonService/RemoveCacheResponse")]
        void RemoveCache(string key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/RemoveCache", ReplyAction="http://tempuri.org/ICommonService/RemoveCacheResponse")]
        System.Threading.Tasks.Task RemoveCacheAsync(string key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/UpdateComputer", ReplyAction="http://tempuri.org/ICommonService/UpdateComputerResponse")]
        void UpdateComputer(string ComputerName, string IPAddress, string MACAddress, string Username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommonService/UpdateComputer", ReplyAction="http://tempuri.org/ICommonService/UpdateComputerResponse")]
        System.Threading.Tasks.Task UpdateComputerAsync(string ComputerName, string IPAddress, string MACAddress, string Username);
    }
}

namespace obvoTix.ServiceReferences.ComputerDirectoryService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ComputerDirectoryService.IComputerDirectoryService")]
    public interface IComputerDirectoryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/addComputer", ReplyAction="http://tempuri.org/IComputerDirectoryService/addComputerResponse")]
        obvoTix.Shared.Classes.StatusReport addComputer(string ComputerName, string Room);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/addComputer", ReplyAction="http://tempuri.org/IComputerDirectoryService/addComputerResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> addComputerAsync(string ComputerName, string Room);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/deleteComputer", ReplyAction="http://tempuri.org/IComputerDirectoryService/deleteComputerResponse")]
        obvoTix.Shared.Classes.StatusReport deleteComputer(string ComputerName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/deleteComputer", ReplyAction="http://tempuri.org/IComputerDirectoryService/deleteComputerResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> deleteComputerAsync(string ComputerName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/moveComputer", ReplyAction="http://tempuri.org/IComputerDirectoryService/moveComputerResponse")]
        obvoTix.Shared.Classes.StatusReport moveComputer(string ComputerName, string newRoom);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/moveComputer", ReplyAction="http://tempuri.org/IComputerDirectoryService/moveComputerResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> moveComputerAsync(string ComputerName, string newRoom);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/renameComputer", ReplyAction="http://tempuri.org/IComputerDirectoryService/renameComputerResponse")]
        obvoTix.Shared.Classes.StatusReport renameComputer(string ComputerName, string newName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/renameComputer", ReplyAction="http://tempuri.org/IComputerDirectoryService/renameComputerResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> renameComputerAsync(string ComputerName, string newName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/addtoGroup", ReplyAction="http://tempuri.org/IComputerDirectoryService/addtoGroupResponse")]
        obvoTix.Shared.Classes.StatusReport addtoGroup(string ComputerName, string GroupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/addtoGroup", ReplyAction="http://tempuri.org/IComputerDirectoryService/addtoGroupResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> addtoGroupAsync(string ComputerName, string GroupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/removeFromGroup", ReplyAction="http://tempuri.org/IComputerDirectoryService/removeFromGroupResponse")]
        obvoTix.Shared.Classes.StatusReport removeFromGroup(string ComputerName, string GroupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/removeFromGroup", ReplyAction="http://tempuri.org/IComputerDirectoryService/removeFromGroupResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> removeFromGroupAsync(string ComputerName, string GroupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/getComputerRoom", ReplyAction="http://tempuri.org/IComputerDirectoryService/getComputerRoomResponse")]
        string getComputerRoom(string ComputerName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IComputerDirectoryService/getComputerRoom", ReplyAction="http://tempuri.org/IComputerDirectoryService/getComputerRoomResponse")]
        System.Threading.Tasks.Task<string> getComputerRoomAsync(string ComputerName);
    }
}

namespace obvoTix.ServiceReferences.FirewallDirectoryService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FirewallDirectoryService.IFirewallDirectoryService")]
    public interface IFirewallDirectoryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFirewallDirectoryService/CreateWhitelist", ReplyAction="http://tempuri.org/IFirewallDirectoryService/CreateWhitelistResponse")]
        obvoTix.Shared.Classes.StatusReport CreateWhitelist(string Title, string[] URLs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFirewallDirectoryService/CreateWhitelist", ReplyAction="http://tempuri.org/IFirewallDirectoryService/CreateWhitelistResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> CreateWhitelistAsync(string Title, string[] URLs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFirewallDirectoryService/CreateBlacklist", ReplyAction="http://tempuri.org/IFirewallDirectoryService/CreateBlacklistResponse")]
        obvoTix.Shared.Classes.StatusReport CreateBlacklist(string Title, string[] URLs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFirewallDirectoryService/CreateBlacklist", ReplyAction="http://tempuri.org/IFirewallDirectoryService/CreateBlacklistResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> CreateBlacklistAsync(string Title, string[] URLs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFirewallDirectoryService/RemoveWhitelist", ReplyAction="http://tempuri.org/IFirewallDirectoryService/RemoveWhitelistResponse")]
        obvoTix.Shared.Classes.StatusReport RemoveWhitelist(string Title);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFirewallDirectoryService/RemoveWhitelist", ReplyAction="http://tempuri.org/IFirewallDirectoryService/RemoveWhitelistResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> RemoveWhitelistAsync(string Title);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFirewallDirectoryService/RemoveBlacklist", ReplyAction="http://tempuri.org/IFirewallDirectoryService/RemoveBlacklistResponse")]
        obvoTix.Shared.Classes.StatusReport RemoveBlacklist(string Title);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFirewallDirectoryService/RemoveBlacklist", ReplyAction="http://tempuri.org/IFirewallDirectoryService/RemoveBlacklistResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> RemoveBlacklistAsync(string Title);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFirewallDirectoryService/EnableWhitelistOnlyMode", ReplyAction="http://tempuri.org/IFirewallDirectoryService/EnableWhitelistOnlyModeResponse")]
        obvoTix.Shared.Classes.StatusReport EnableWhitelistOnlyMode(string GroupTitle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFirewallDirectoryService/EnableWhitelistOnlyMode", ReplyAction="http://tempuri.org/IFirewallDirectoryService/EnableWhitelistOnlyModeResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> EnableWhitelistOnlyModeAsync(string GroupTitle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFirewallDirectoryService/DisableWhitelistOnlyMode", ReplyAction="http://tempuri.org/IFirewallDirectoryService/DisableWhitelistOnlyModeResponse")]
        obvoTix.Shared.Classes.StatusReport DisableWhitelistOnlyMode(string GroupTitle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFirewallDirectoryService/DisableWhitelistOnlyMode", ReplyAction="http://tempuri.org/IFirewallDirectoryService/DisableWhitelistOnlyModeResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> DisableWhitelistOnlyModeAsync(string GroupTitle);
    }
}

namespace obvoTix.ServiceReferences.GroupDirectoryService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="GroupDirectoryService.IGroupDirectoryService")]
    public interface IGroupDirectoryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/addGroup", ReplyAction="http://tempuri.org/IGroupDirectoryService/addGroupResponse")]
        bool addGroup(string GroupName, obvoTix.Shared.Enums.groupType groupType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/addGroup", ReplyAction="http://tempuri.org/IGroupDirectoryService/addGroupResponse")]
        System.Threading.Tasks.Task<bool> addGroupAsync(string GroupName, obvoTix.Shared.Enums.groupType groupType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/addGroupWithDescription", ReplyAction="http://tempuri.org/IGroupDirectoryService/addGroupWithDescriptionResponse")]
        bool addGroupWithDescription(string GroupName, string Description, obvoTix.Shared.Enums.groupType groupType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/addGroupWithDescription", ReplyAction="http://tempuri.org/IGroupDirectoryService/addGroupWithDescriptionResponse")]
        System.Threading.Tasks.Task<bool> addGroupWithDescriptionAsync(string GroupName, string Description, obvoTix.Shared.Enums.groupType groupType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/addUserToGroup", ReplyAction="http://tempuri.org/IGroupDirectoryService/addUserToGroupResponse")]
        bool addUserToGroup(string GroupName, string UserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/addUserToGroup", ReplyAction="http://tempuri.org/IGroupDirectoryService/addUserToGroupResponse")]
        System.Threading.Tasks.Task<bool> addUserToGroupAsync(string GroupName, string UserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/updateGroupWithDescription", ReplyAction="http://tempuri.org/IGroupDirectoryService/updateGroupWithDescriptionResponse")]
        bool updateGroupWithDescription(string GroupName, string Description);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/updateGroupWithDescription", ReplyAction="http://tempuri.org/IGroupDirectoryService/updateGroupWithDescriptionResponse")]
        System.Threading.Tasks.Task<bool> updateGroupWithDescriptionAsync(string GroupName, string Description);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/removeUser", ReplyAction="http://tempuri.org/IGroupDirectoryService/removeUserResponse")]
        bool removeUser(string GroupName, string UserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/removeUser", ReplyAction="http://tempuri.org/IGroupDirectoryService/removeUserResponse")]
        System.Threading.Tasks.Task<bool> removeUserAsync(string GroupName, string UserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/deleteGroup", ReplyAction="http://tempuri.org/IGroupDirectoryService/deleteGroupResponse")]
        bool deleteGroup(string GroupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/deleteGroup", ReplyAction="http://tempuri.org/IGroupDirectoryService/deleteGroupResponse")]
        System.Threading.Tasks.Task<bool> deleteGroupAsync(string GroupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/getGroupList", ReplyAction="http://tempuri.org/IGroupDirectoryService/getGroupListResponse")]
        bool getGroupList(obvoTix.Shared.Enums.groupType groupType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/getGroupList", ReplyAction="http://tempuri.org/IGroupDirectoryService/getGroupListResponse")]
        System.Threading.Tasks.Task<bool> getGroupListAsync(obvoTix.Shared.Enums.groupType groupType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/getUsersFromGroup", ReplyAction="http://tempuri.org/IGroupDirectoryService/getUsersFromGroupResponse")]
        string[] getUsersFromGroup(string groupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/getUsersFromGroup", ReplyAction="http://tempuri.org/IGroupDirectoryService/getUsersFromGroupResponse")]
        System.Threading.Tasks.Task<string[]> getUsersFromGroupAsync(string groupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/GroupExists", ReplyAction="http://tempuri.org/IGroupDirectoryService/GroupExistsResponse")]
        bool GroupExists(string groupName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGroupDirectoryService/GroupExists", ReplyAction="http://tempuri.org/IGroupDirectoryService/GroupExistsResponse")]
        System.Threading.Tasks.Task<bool> GroupExistsAsync(string groupName);
    }
}

namespace obvoTix.ServiceReferences.InternetService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="InternetService.IInternetService")]
    public interface IInternetService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternetService/ClassInternetAccess", ReplyAction="http://tempuri.org/IInternetService/ClassInternetAccessResponse")]
        obvoTix.Shared.Classes.StatusReport ClassInternetAccess(obvoTix.Shared.Classes.ClassInfo classInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternetService/ClassInternetAccess", ReplyAction="http://tempuri.org/IInternetService/ClassInternetAccessResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ClassInternetAccessAsync(obvoTix.Shared.Classes.ClassInfo classInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternetService/ClassRoomInternetAccess", ReplyAction="http://tempuri.org/IInternetService/ClassRoomInternetAccessResponse")]
        obvoTix.Shared.Classes.StatusReport ClassRoomInternetAccess(obvoTix.Shared.Classes.ClassRoomInfo classRoomInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternetService/ClassRoomInternetAccess", ReplyAction="http://tempuri.org/IInternetService/ClassRoomInternetAccessResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ClassRoomInternetAccessAsync(obvoTix.Shared.Classes.ClassRoomInfo classRoomInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternetService/ComputerInternetAccess", ReplyAction="http://tempuri.org/IInternetService/ComputerInternetAccessResponse")]
        obvoTix.Shared.Classes.StatusReport ComputerInternetAccess(obvoTix.Shared.Classes.ComputerInfo computerInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternetService/ComputerInternetAccess", ReplyAction="http://tempuri.org/IInternetService/ComputerInternetAccessResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> ComputerInternetAccessAsync(obvoTix.Shared.Classes.ComputerInfo computerInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternetService/UserInternetAccess", ReplyAction="http://tempuri.org/IInternetService/UserInternetAccessResponse")]
        obvoTix.Shared.Classes.StatusReport UserInternetAccess(obvoTix.Shared.Classes.UserInfo studentInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternetService/UserInternetAccess", ReplyAction="http://tempuri.org/IInternetService/UserInternetAccessResponse")]
        System.Threading.Tasks.Task<obvoTix.Shared.Classes.StatusReport> UserInternetAccessAsync(obvoTix.Shared.Classes.UserInfo studentInfo);
    }
}
