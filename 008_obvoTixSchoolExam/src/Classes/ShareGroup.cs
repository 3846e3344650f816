/*
 * Loads the members of a named group as SharePoint users, all at construction time. For a
 * SharePoint group it reads the site group's users directly. For an Active Directory group it
 * looks the group up in the domain the common service reports, flattens nested membership into
 * domain logins, and resolves each login with EnsureUser. Logins that cannot be resolved go to
 * UserErrors instead of stopping the load.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using obvoTix.School.Exam.Configuration;
using Microsoft.SharePoint;


namespace obvoTix.School.Exam.Classes
{
    /// <summary>
    /// Any Sharepoint or ActiveDirectory Group
    /// </summary>
    public class ShareGroup
    {
        private readonly SPWeb _web;

        private string _Title { get; set; }
        private bool _IsActiveDirectoryGroup { get; set; }
        private List<SPUser> _Users { get; set; }
        /// <summary>
        /// Filled only on the Active Directory path, with the "DOMAIN\sam" logins that EnsureUser
        /// rejected.
        /// </summary>
        private List<string> _UserErrors { get; set; }

        public ShareGroup(SPWeb Web, string GroupTitle, bool ActiveDirectoryGroup)
        {
            _IsActiveDirectoryGroup = ActiveDirectoryGroup;
            _Title = GroupTitle;
            _web = Web;
            _UserErrors = new List<string>();

            // Members are loaded once here. The properties hand out these same list instances, so
            // later group changes are not seen and callers share the lists.
            if (!_IsActiveDirectoryGroup)
                _Users = getUsersFromSharePointGroup();
            else
                _Users = getUsersFromActiveDirectoryGroup();
        }

        /// <summary>
        /// A field initializer runs before the constructor body, so this client is already set when
        /// the constructor calls getUsersFromActiveDirectoryGroup.
        /// </summary>
        private obvoTix.ServiceReferences.CommonService.CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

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

        public List<string> UserErrors
        {
            get { return _UserErrors; }
        }

        private List<SPUser> getUsersFromSharePointGroup()
        {
            List<SPUser> _users = new List<SPUser>();

            var spGroup = _web.SiteGroups.GetByName(_Title);

            foreach (SPUser user in spGroup.Users)
                _users.Add(user);

            return _users;
        }

        private List<SPUser> getUsersFromActiveDirectoryGroup()
        {
            List<string> groupUsers = new List<string>();

            PrincipalContext context = new PrincipalContext(ContextType.Domain, this.CommonService.GetDomain(), "spsqlaccess", "<PASSWORD_PLACEHOLDER>");
            // Removes a "DOMAIN\" prefix from the title, so "DOMAIN\Teachers" is searched as
            // "Teachers".
            GroupPrincipal group = GroupPrincipal.FindByIdentity(context, IdentityType.Name, this._Title.Replace(this.CommonService.GetDomain() + "\\", ""));

            // If the group is not found, no logins are collected and an empty user list is
            // returned, with nothing added to UserErrors.
            if (group != null)
            {
                // Recursive enumeration, so members of nested groups are included as individual
                // principals.
                foreach (Principal p in group.GetMembers(true))
                {
                    groupUsers.Add(this.CommonService.GetDomain() + "\\" + p.SamAccountName);
                }

                group.Dispose();
                context.Dispose();
            }

            List<SPUser> _users = new List<SPUser>();

            foreach (string userLogin in groupUsers)
            {
                // Each login is resolved on its own. One failure is recorded and skipped, and the
                // remaining members still load.
                try
                {
                    SPUser user = _web.EnsureUser(userLogin);
                    _users.Add(user);
                }
                catch
                {
                    _UserErrors.Add(userLogin);
                }
            }
            
            return _users;

        }

    }
}
