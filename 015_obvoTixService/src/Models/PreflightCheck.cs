/*
 * Runs every readiness check for a new user in the constructor and exposes the outcome as
 * read-only flags. The checks do not stop at the first failure, so each flag reports on its own
 * while IsOk collects the results. The lookups use DirectoryUserController, SharePointController
 * and FileshareRepository.
 */
using System.IO;
using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Controllers.SharePoint;
using obvoTix.Service.Repositories;

namespace obvoTix.Service.Models
{
    /// <summary>
    /// Checks that a new user's directory account, obvoTix entry, personal site and file share
    /// exist. IsOk stays true only if every check passes.
    /// </summary>
    public class PreflightCheck
    {
        public PreflightCheck(User newItem)
        {
            Item = newItem;

            // With no username, every flag stays false, IsOk included.
            if (string.IsNullOrEmpty(newItem.Username)) return;

            // Set before the checks so that any check below that fails can clear it.
            IsOk = true;

            if (DirectoryUserController.DoesUserExists(newItem.Username)) IsInPrincipalDirectory = true;
            else IsOk = false;

            using (SharePointController ctrl = new SharePointController())
            {
                // This is an exact type comparison, so subclasses of Student or Teacher, and any
                // other User type, fail this check.
                if (newItem.GetType() == typeof(Student))
                {
                    if (ctrl.GetStudentByName(newItem.Username) != null) IsInObvoTix = true;
                    else IsOk = false;
                }
                else if (newItem.GetType() == typeof(Teacher))
                {
                    if (ctrl.GetTeacherByName(newItem.Username) != null) IsInObvoTix = true;
                    else IsOk = false;
                }
                else IsOk = false;
            }

            // check mysite
            Microsoft.SharePoint.SPSite mysite;
            // With no stored site URL, the site is looked up by username and role. When it is
            // found, its URL is written back into the user that was passed in.
            if (string.IsNullOrEmpty(newItem.MySite))
            {
                mysite = SharePointController.IsExistingMySite(newItem.Username, newItem.Role);
                if (mysite != null)
                {
                    IsMySiteReady = true;
                    newItem.MySite = mysite.Url;
                }
                else
                {
                    IsOk = false;
                }
            }
            else
            {
                mysite = SharePointController.IsExistingMySite(newItem.MySite);
                if (mysite != null)
                {
                    IsMySiteReady = true;
                }
                else
                {
                    IsOk = false;
                }
            }

            // check existing fileshare
            if (Directory.Exists(FileshareRepository.GetPathFromTypes(newItem)))
            {
                // Only checks that a folder exists at the path
                // FileshareRepository.GetPathFromTypes derives; its contents and permissions are
                // not checked.
                IsFileshareReady = true;
            }
            else
            {
                IsFileshareReady = false;
                IsOk = false;
            }
        }

        public User Item { get; private set; }
        public bool IsInObvoTix { get; private set; }
        public bool IsInPrincipalDirectory { get; private set; }
        public bool IsMySiteReady { get; private set; }
        public bool IsFileshareReady { get; private set; }
        public bool IsOk { get; private set; }
    }
}
