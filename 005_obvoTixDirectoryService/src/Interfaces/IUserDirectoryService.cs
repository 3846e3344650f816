using obvoTix.DirectoryService.Common;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using System.Collections.Generic;
using System.ServiceModel;
 
namespace obvoTix.DirectoryService.Interfaces
{
    /// <summary>
    /// Interface for working with UserDirectoryService.
    /// </summary>
    [ServiceContract]
    public interface IUserDirectoryService
    {
        /// <summary>
        /// Adds a teacher.
        /// </summary>
        /// <param name="FirstName">First name of the teacher.</param>
        /// <param name="LastName">Last name of the teacher.</param>
        /// <param name="Username">User name of the teacher. Prefix with "sus" if not specified.</param>
        /// <param name="Password">Clear text password. Random password will be generated if not specified.</param>
        /// <param name="eMail">The teacher's e-mail.</param>
        /// <param name="SchoolType">Name of the school type.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport addTeacher(string FirstName, string LastName, string Username, string Password, string eMail,
            string SchoolType);

        /// <summary>
        /// Adds a student.
        /// </summary>
        /// <param name="FirstName">First name of the student.</param>
        /// <param name="LastName">Last name of the student.</param>
        /// <param name="Username">User name of the student. Prefix with "sus" if not specified.</param>
        /// <param name="Password">Clear text password. Random password will be generated if not specified.</param>
        /// <param name="eMail">Name of the student's email.</param>
        /// <param name="SchoolType">Name of the school type.</param>
        /// <param name="SchoolClass">Name of the school class.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport addStudent(string FirstName, string LastName, string Username, string Password,
            string eMail, string SchoolType, string SchoolClass);

        /// <summary>
        /// Updates a user.
        /// </summary>
        /// <param name="UserName">User name of the user.</param>
        /// <param name="Firstname">Firstname of the user. Ignored if not specified.</param>
        /// <param name="Lastname">Lastname of the user. Ignored if not specified.</param>
        /// <param name="eMail">E-Mail of the user. Ignored if not specified.</param>
        /// <param name="SchoolClass">SchoolClass of the user. Ignored if not specified.</param>
        /// <param name="SchoolType">SchoolType of the user. Ignored if not specified.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport updateUser(string UserName, string Firstname = "", string Lastname = "", string eMail = "", string SchoolClass = "", string SchoolType = "");

        /// <summary>
        /// Renames a user.
        /// </summary>
        /// <param name="UserName">Current user name of the user.</param>
        /// <param name="newUserName">New user name of the user.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport renameUser(string UserName, string newUserName);

        /// <summary>
        /// Deletes a user.
        /// </summary>
        /// <param name="UserName">User name of the user to delete.</param>
        /// <param name="usertype">Type of the user <see cref="userType"/>. Usefull if a User contains a teacher and student with the same username.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport deleteUser(string UserName, userType usertype);

        /// <summary>
        /// Enables an account.
        /// </summary>
        /// <param name="UserName">User name of the account to enable.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport enableAccount(string UserName);

        /// <summary>
        /// Disables the account.
        /// </summary>
        /// <param name="UserName">User name of the account to disable.</param>
        [OperationContract]
        StatusReport disableAccount(string UserName);

        /// <summary>
        /// Sets the password.
        /// </summary>
        /// <param name="UserName">User name of the user.</param>
        /// <param name="Password">New Password of the user.</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport setPassword(string UserName, string Password);

        /// <summary>
        /// Sets a user to need to change password.
        /// </summary>
        /// <param name="UserName">User name of the user.</param>
        /// <param name="change">Enable or disable setting</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport needToChangePassword(string UserName, bool change);

        /// <summary>
        /// Adds a user to a group.
        /// </summary>
        /// <param name="UserName">User name of the user.</param>
        /// <param name="GroupName">Name of the group.</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport addtoGroup(string UserName, string GroupName);

        /// <summary>
        /// Removes a user from a group.
        /// </summary>
        /// <param name="UserName">User name of the user.</param>
        /// <param name="GroupName">Name of the group.</param>
        /// <returns>
        /// Status Code
        /// </returns>
        [OperationContract]
        StatusReport removeFromGroup(string UserName, string GroupName);

        /// <summary>
        /// Gets a list of all groups of a given username.
        /// </summary>
        /// <param name="UserName">User name of the user.</param>
        /// <returns>
        /// List of group names
        /// </returns>
        [OperationContract]
        List<string> getGroups(string UserName);

        /// <summary>
        /// Adds a class.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="schoolType">Name of the schooltype.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport AddClass(string className, string schoolType, string year);

        /// <summary>
        /// Adds a schooltype.
        /// </summary>
        /// <param name="schoolType">Name of the schooltype.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport AddSchoolType(string schoolType);

        /// <summary>
        /// Adds a project.
        /// </summary>
        /// <param name="schoolType">Name of the parent schooltype.</param>
        /// <param name="projectName">Name of the project to add.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport AddProject(string schoolType, string projectName);

        /// <summary>
        /// Deletes a project.
        /// </summary>
        /// <param name="schoolType">Name of the parent schooltype.</param>
        /// <param name="projectName">Name of the project to delete.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport DeleteProject(string schoolType, string projectName);

        /// <summary>
        /// Deletes a class.
        /// </summary>
        /// <param name="className">Name of the class. Ignored if schoolType is null or empty.</param>
        /// <param name="schoolType">Name of the schooltype. If null or emtpy every class and schooltype where a student is part of is deleted.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport DeleteClass(string className, string schoolType, string year);

        /// <summary>
        /// Upgrades a class.
        /// </summary>
        /// <param name="actualSchoolType">Name of the school type where the class is located</param>
        /// <param name="actualClassname">Name of the class.</param>
        /// <param name="newSchoolType">Name of the school type where the class gets moved to</param>
        /// <param name="newClassname">Name to rename class to. Ignored if empty.</param>
        /// <param name="userName">Username of the student to move. If null or empty every student of the class will be moved</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport UpgradeClass(string actualSchoolType, string actualClassname, string newSchoolType, string newClassname, string userName);

        /// <summary>
        /// Updates a folder permissions.
        /// </summary>
        /// <param name="folder">Name of the school class. Sample: 20-E1K (with the year prefix).</param>
        /// <param name="folderType">Type of the folder <see cref="FolderType"/></param>
        /// <param name="schoolType">Name of the schooltype.</param>
        /// <param name="group">Name of the group.</param>
        /// <param name="studentPermissions">If students get permission, there are separate rights needed</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport UpdateFolderPermissions(string folder, string folderType, string schoolType, string group, string studentPermissions);

        /// <summary>
        /// Moves the teacher to school type.
        /// </summary>
        /// <param name="currentSchoolType">Name of the current school type.</param>
        /// <param name="newSchoolType">Name of the new school type.</param>
        /// <param name="userName">Username of the teacher to move.</param>
        /// <returns>Status Code</returns>
        [OperationContract]
        StatusReport MoveTeacherToSchoolType(string currentSchoolType, string newSchoolType, string userName);
    }
}
