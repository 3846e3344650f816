using Microsoft.SharePoint;
using obvoTix.ServiceReferences.CommonService;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;

namespace obvoTix.School.Sharing.Objects
{
    public class ShareGroup
    {
        private SPWeb _web;

        private string _Title { get; set; }
        private bool _IsActiveDirectoryGroup { get; set; }
        private List<SPUser> _Users { get; set; }

        private CommonServiceClient CommonService = obvoTix.School.Sharing.Configuration.WebServicesConfiguration.CommonService;


        public ShareGroup(SPWeb Web, string GroupTitle, bool ActiveDirectoryGroup)
        {
            _IsActiveDirectoryGroup = ActiveDirectoryGroup;
            _Title = GroupTitle;
            _web = Web;

            if (!_IsActiveDirectoryGroup)
                _Users = getUsersFromSharePointGroup();
            else
                _Users = getUsersFromActiveDirectoryGroup();
        }

        public string Title
        {
            get { return _Title; }
        }

        public bool IsActiveDirectoryGroup
        {
            get { return _IsActiveDirectoryGroup; }
        }

        public List<SPUser> Users
        {
            get { return _Users; }
        }

        private List<SPUser> getUsersFromSharePointGroup()
        {
            List<SPUser> result = new List<SPUser>();

            SPGroup mGroup = _web.SiteGroups.GetByName(_Title);

            foreach (SPUser User in mGroup.Users)
                result.Add(User);

            return result;
        }

        private List<SPUser> getUsersFromActiveDirectoryGroup()
        {
            List<string> users = new List<string>();

            PrincipalContext ctx = new PrincipalContext(ContextType.Domain, CommonService.GetDomain(), "<service-account>", "<password>");
            GroupPrincipal ADGroup = GroupPrincipal.FindByIdentity(ctx, IdentityType.Name, _Title.Replace(CommonService.GetDomain() + @"\", ""));

            if (ADGroup != null)
            {
                foreach (Principal group in ADGroup.GetMembers(true))
                {
                    users.Add(CommonService.GetDomain() + @"\" + group.SamAccountName);
                }

                ADGroup.Dispose();
                ctx.Dispose();
            }

            List<SPUser> result = new List<SPUser>();

            foreach (string login in users)
            {
                SPUser user = _web.EnsureUser(login);
                result.Add(user);
            }

            return result;

        }
    }
}
