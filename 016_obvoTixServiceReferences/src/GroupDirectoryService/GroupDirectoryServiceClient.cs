namespace obvoTix.ServiceReferences.GroupDirectoryService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GroupDirectoryServiceClient : System.ServiceModel.ClientBase<IGroupDirectoryService>, IGroupDirectoryService {
        
        public GroupDirectoryServiceClient() {
        }
        
        public GroupDirectoryServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public GroupDirectoryServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public GroupDirectoryServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public GroupDirectoryServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool addGroup(string GroupName, obvoTix.Shared.Enums.groupType groupType) {
            return base.Channel.addGroup(GroupName, groupType);
        }
        
        public System.Threading.Tasks.Task<bool> addGroupAsync(string GroupName, obvoTix.Shared.Enums.groupType groupType) {
            return base.Channel.addGroupAsync(GroupName, groupType);
        }
        
        public bool addGroupWithDescription(string GroupName, string Description, obvoTix.Shared.Enums.groupType groupType) {
            return base.Channel.addGroupWithDescription(GroupName, Description, groupType);
        }
        
        public System.Threading.Tasks.Task<bool> addGroupWithDescriptionAsync(string GroupName, string Description, obvoTix.Shared.Enums.groupType groupType) {
            return base.Channel.addGroupWithDescriptionAsync(GroupName, Description, groupType);
        }
        
        public bool addUserToGroup(string GroupName, string UserName) {
            return base.Channel.addUserToGroup(GroupName, UserName);
        }
        
        public System.Threading.Tasks.Task<bool> addUserToGroupAsync(string GroupName, string UserName) {
            return base.Channel.addUserToGroupAsync(GroupName, UserName);
        }
        
        public bool updateGroupWithDescription(string GroupName, string Description) {
            return base.Channel.updateGroupWithDescription(GroupName, Description);
        }
        
        public System.Threading.Tasks.Task<bool> updateGroupWithDescriptionAsync(string GroupName, string Description) {
            return base.Channel.updateGroupWithDescriptionAsync(GroupName, Description);
        }
        
        public bool removeUser(string GroupName, string UserName) {
            return base.Channel.removeUser(GroupName, UserName);
        }
        
        public System.Threading.Tasks.Task<bool> removeUserAsync(string GroupName, string UserName) {
            return base.Channel.removeUserAsync(GroupName, UserName);
        }
        
        public bool deleteGroup(string GroupName) {
            return base.Channel.deleteGroup(GroupName);
        }
        
        public System.Threading.Tasks.Task<bool> deleteGroupAsync(string GroupName) {
            return base.Channel.deleteGroupAsync(GroupName);
        }
        
        public bool getGroupList(obvoTix.Shared.Enums.groupType groupType) {
            return base.Channel.getGroupList(groupType);
        }
        
        public System.Threading.Tasks.Task<bool> getGroupListAsync(obvoTix.Shared.Enums.groupType groupType) {
            return base.Channel.getGroupListAsync(groupType);
        }
        
        public string[] getUsersFromGroup(string groupName) {
            return base.Channel.getUsersFromGroup(groupName);
        }
        
        public System.Threading.Tasks.Task<string[]> getUsersFromGroupAsync(string groupName) {
            return base.Channel.getUsersFromGroupAsync(groupName);
        }

        public bool GroupExists(string groupName) {
            return base.Channel.GroupExists(groupName);
        }

        public System.Threading.Tasks.Task<bool> GroupExistsAsync(string groupName) {
            return base.Channel.GroupExistsAsync(groupName);
        }
    }
}
