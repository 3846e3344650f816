using obvoTix.Shared.Enums;
using System;
using System.Collections.Generic;

namespace obvoTix.Shared.Models
{
    /// <summary>
    /// Carries one account between components. Enabled and the three password flags are nullable,
    /// so each can be true, false or null, and readers must handle null apart from false.
    /// SecurityGroups and WorkspaceUrls get no default and are null on a new instance until
    /// assigned. Birthday is a non-nullable DateTime, so an unset value reads as DateTime.MinValue
    /// and cannot mark a missing date. An unassigned Role holds the enum's zero value.
    /// </summary>
    public class DtoUser
    {
        #region public methods
        /// <summary>
        /// gets or sets ID that represents ID in DB 
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// gets or sets role (admin, staff or student) as defined in obvoTix.Shared.Enums
        /// </summary>
        public UserType Role { get; set; }

        /// <summary>
        /// gets or sets user name
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// gets or sets lastname (surname) from the user
        /// </summary>
        public string Lastname { get; set; }

        /// <summary>
        /// gets or sets firstname (given name) from the user
        /// </summary>
        public string Firstname { get; set; }

        /// <summary>
        /// gets or sets the users eMail
        /// </summary>
        public string eMail { get; set; }

        /// <summary>
        /// gets or sets the users school (shortname)
        /// </summary>
        public string School { get; set; }

        /// <summary>
        /// gets or sets the users schools long-name
        /// </summary>
        public string SchoolLong { get; set; }

        /// <summary>
        /// gets or sets the users password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// whether or not the users account is enabled
        /// </summary>
        public bool? Enabled { get; set; }

        /// <summary>
        /// gets or sets whether or not the user can change his own password.
        /// </summary>
        public bool? UserCannotChangePassword { get; set; }

        /// <summary>
        /// gets or sets whether or not the users password is set to expire at his next login
        /// </summary>
        public bool? ExpirePasswordNow { get; set; }

        /// <summary>
        /// gets or sets whether or not the the users password is set to never expire
        /// </summary>
        public bool? PasswordNeverExpires { get; set; }

        /// <summary>
        /// gets or sets the users profile path (generally "sAMAccountName\profile")
        /// </summary>
        public string ProfilePath { get; set; }

        /// <summary>
        /// gets or sets all security groups the user belongs to as list.
        /// </summary>
        public List<string> SecurityGroups { get; set; }

        /// <summary>
        /// gets or sets the users home directory (generally "sAMAccountName\eingabe")
        /// </summary>
        public string HomeDirectory { get; set; }

        /// <summary>
        /// gets or sets the users MySite URL 
        /// </summary>
        public string MySite { get; set; }

        /// <summary>
        /// gets or sets all SharePoint workspaces the user is member of
        /// </summary>
        public List<string> WorkspaceUrls { get; set; }

        /// <summary>
        /// gets or sets the users birthday
        /// </summary>
        public DateTime Birthday { get; set; }

        #endregion public methods

    }
}
