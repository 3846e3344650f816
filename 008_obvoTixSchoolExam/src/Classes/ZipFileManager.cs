/*
 * Gathers an exam's files and delivers them as one zip to the exam lead's personal site. ZipExam
 * is the entry point. It fills the shared state (ExamInformation, ExamUrl, participants,
 * ListCollection, TempDownloadFolder) that the private helpers read, so they only work after it.
 * The flow is: clear the root folder named in the root web's "ZIPRootFolder" property, copy the
 * exam's local server folder into a "Filesystem" subfolder, download matching participant
 * libraries into a "SharePoint" subfolder, zip the per-exam folder into the root folder, upload
 * the zip, and clear the root again. Most failures are written to the SharePoint trace log rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.School.Exam.Configuration;
using obvoTix.School.Exam.Communication;
using obvoTix.Shared.Classes;


namespace obvoTix.School.Exam.Classes
{
    internal class ZipFileManager
    {
        /// <summary>
        /// Its RootWeb property bag supplies the root folder that all temporary and zip paths are
        /// built under.
        /// </summary>
        private SPSite _KlassenarbeitenSite;
        private ExamInfo ExamInformation;
        private SPListItem _ExamItem;
        private string _siteNumber;

        internal List<string> ExamParticipants { get; set; }

        /// <summary>
        /// Source for zipping, read from FirstPageInfos
        /// </summary>
        internal string ExamUrl { get; set; }

        internal SPListCollection ListCollection { get; set; }

        internal string TargetUploadFolder { get; set; }

        internal string TargetUploadSiteUrl { get; set; }

        /// <summary>
        /// Destination, where the zip-folder and it's files were exported to; The string is a zip folder path
        /// </summary>
        internal string TempDownloadFolder { get; set; }

        internal string TeacherMySiteUrl { get; set; }

        /// <summary>
        /// Creates a Member
        /// </summary>
        public ZipFileManager(SPListItem Exam, SPSite ExamSite)
        {
            this._KlassenarbeitenSite = ExamSite;
            this._ExamItem = Exam;
            this._siteNumber = SharePointService.GetSiteNumberFromUrl(ExamSite.Url);

            // Calls the common service from the constructor. TeacherMySiteUrl stays null when the
            // exam is not active or not found, or when no teacher matches.
            GetMySiteUrlFromCreator();
        }



        private void CheckAndCreateLocalDirectory(string directory)
        {
            // Check if a local Directory already exists else create one
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// Get's the Teacher's MySite inside the Exam
        /// </summary>
        private void GetMySiteUrlFromCreator()
        {
            var CommonService = WebServicesConfiguration.CommonService;

            // Matches the list item ID as a string against the service's exam IDs, and considers
            // only active exams.
            var activeExam = CommonService.GetExams().Where(e => e.Active && e.ID == _ExamItem.ID.ToString()).FirstOrDefault();
            if (activeExam == null) return;

            // Usernames are compared case-insensitively by lowering both sides.
            var teacher = CommonService.GetTeacher().Where(t => t.Username.ToLower() == activeExam.Teacher.ToLower()).FirstOrDefault();
            if (teacher != null)
                TeacherMySiteUrl = teacher.NetworkDrive;

        }

        /// <summary>
        /// Iterates through every SPList inside the SPWeb and determines, which
        /// one it needs to download
        /// </summary>
        private void CollectExamData()
        {
            try
            {
                // An exception in any library stops the loop for the remaining lists. It is only
                // logged, so zipping goes on with whatever was downloaded.
                foreach (SPList spList in ListCollection)
                {
                    // An exact type comparison, so types derived from SPDocumentLibrary are
                    // skipped along with ordinary lists.
                    if (spList.GetType() != typeof(Microsoft.SharePoint.SPDocumentLibrary)) continue;

                    SPDocumentLibrary spDocumentLibrary = (SPDocumentLibrary)spList;
                    
                    // A library is taken when its title is a substring of any participant name,
                    // not only when it equals one.
                    if (ExamParticipants.Exists(p => p.Contains(spDocumentLibrary.Title)))
                    {
                        string downloadPath = string.Format("{0}\\{1}", TempDownloadFolder, spDocumentLibrary.RootFolder.Name);
                        CheckAndCreateLocalDirectory(downloadPath);
                        DownloadUserFiles(spDocumentLibrary.RootFolder, downloadPath);
                        // Files in the root folder are written just above. Subfolders get their
                        // own paths from the recursion.
                        CollectUserDataRecursiv(spDocumentLibrary.RootFolder);
                    }
                }
            }
            catch (Exception exception)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix exam", TraceSeverity.Unexpected, EventSeverity.Error),
                    TraceSeverity.Unexpected, exception.Message, exception.StackTrace);
            }
        }

        /// <summary>
        /// Helper method for collecting children
        /// </summary>
        /// <param name="folder">The folder to recursiv iterate</param>
        private void CollectUserDataRecursiv(SPFolder folder)
        {          
            foreach (SPFolder subFolder in folder.SubFolders)
            {
                // Skips folders whose names end in "Forms" or "Document", together with everything
                // beneath them.
                if (subFolder.Name.EndsWith("Forms") || subFolder.Name.EndsWith("Document"))
                    continue;
                // build path like "\\tempDownloadFolder\\UserA\\Arbeitsblätter"
                string downloadPath = string.Format("{0}\\{1}", TempDownloadFolder, subFolder.ToString()).Replace("/", "\\");
                CheckAndCreateLocalDirectory(downloadPath);
                // Recursion runs before this folder's own files are downloaded, so the tree is
                // processed depth-first.
                CollectUserDataRecursiv(subFolder);
                DownloadUserFiles(subFolder, downloadPath);
            }
        }

        /// <summary>
        /// The two branches differ. A missing directory is created and a FullControl rule for a
        /// domain account is added, inheriting to files and subfolders. An existing directory is
        /// deleted with everything in it and is not recreated, with errors ignored. Later
        /// CreateDirectory calls rebuild the path without the added rule.
        /// </summary>
        private void CreateOrCleanTempDirectory(string directory)
        {
            if (!Directory.Exists(directory))
            {
                DirectoryInfo dir = Directory.CreateDirectory(directory);
                DirectorySecurity secure = dir.GetAccessControl();
                PrincipalContext pc = new PrincipalContext(ContextType.Domain);
                UserPrincipal user = UserPrincipal.FindByIdentity(pc, "spsqlaccess");
                secure.AddAccessRule(new FileSystemAccessRule(user.SamAccountName, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                dir.SetAccessControl(secure);
            }
            else
            {
                try { Directory.Delete(directory, true); }
                catch { }
            }
        }

        /// <summary>
        /// Download all files from a SPFolder to a temporary folder
        /// </summary>
        /// <param name="folder">SPFolder from where the files should be downloaded from</param>
        /// <param name="folderPath">Path to a temporary folder</param>
        private void DownloadUserFiles(SPFolder folder, string folderPath)
        {
            // Iterate through all UserFiles (SPFiles)
            foreach (SPFile spFile in folder.Files)
            {
                string fileName = spFile.Name;
                // The whole file is read into memory. A read failure here is outside the try block
                // and ends up in CollectExamData's catch, which stops the rest of the collection.
                byte[] content = spFile.OpenBinary();

                try
                {
                    // FileMode.Create overwrites a local file of the same name.
                    FileStream fileStream = new FileStream(string.Format("{0}\\{1}", folderPath, fileName), System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                    BinaryWriter writer = new BinaryWriter(fileStream);
                    // Write the contents from the SPWeb to the FileStream (=File)
                    writer.Write(content);
                    // Closing the writer flushes it and closes the underlying FileStream.
                    writer.Close();
                }
                catch (Exception exception)
                {
                    // A failed write is logged, and the loop goes on with the next file.
                    SPDiagnosticsService.Local.WriteTrace(0,
                        new SPDiagnosticsCategory("obvoTix Exam", TraceSeverity.Unexpected, EventSeverity.Error),
                        TraceSeverity.Unexpected, exception.Message, exception.StackTrace);
                }
            }
        }

        private string GetRootFolder()
        {
            var rootFolderPath = _KlassenarbeitenSite.RootWeb.Properties["ZIPRootFolder"];

            // Throws when the property is missing or empty. ZipExam then fails before anything is
            // copied.
            if (String.IsNullOrEmpty(rootFolderPath))
                throw new Exception("AppSetting 'RootFolder' not found in app.config");

            // A trailing backslash is guaranteed, so appending the site number forms a child path:
            // "C:\Zip" becomes "C:\Zip\".
            if (!rootFolderPath.EndsWith("\\"))
                rootFolderPath += "\\";

            return rootFolderPath;
        }

        private void GetZippedDirectory(string examTitle)
        {
            try
            {
                //Zusammenfassen der Dateien zu einem abschicken und downloaden des Docuemnt Sets
                CollectExamData();

                // The per-exam folder holding the "Filesystem" and "SharePoint" subfolders. The
                // zip is written next to it in the root, not inside it.
                string sourceFolder = string.Format("{0}{1}", GetRootFolder() , SharePointService.GetSiteNumberFromUrl(ExamInformation.ExamUrl));
                string zipPath = string.Format("{0}\\{1}_{2}.zip", GetRootFolder(), examTitle, DateTime.Now.ToString("dd-MM-yyyy"));

                // ZipFile.CreateFromDirectory throws if the zip path already exists. That is
                // caught below, logged and rethrown.
                ZipFile.CreateFromDirectory(sourceFolder, zipPath);
            }
            catch (Exception exception)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix exam", TraceSeverity.Unexpected, EventSeverity.Error),
                    TraceSeverity.Unexpected, exception.Message, exception.StackTrace);
                // The rethrow ends ZipExam, so no upload and no final cleanup happen after a
                // failed zip.
                throw;
            }
        }

        private void UploadZipFile(string examTitle)
        {
            // Store target-Directory in SharePoint (MySite - Dokumente/Eingesammelte Daten
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite site = new SPSite(TargetUploadSiteUrl))
                    {
                        using (SPWeb targetSiteCollection = site.OpenWeb())
                        {
                            // If the target folder does not exist, nothing is uploaded and nothing
                            // is reported.
                            if (targetSiteCollection.GetFolder(TargetUploadFolder).Exists)
                            {
                                SPFolder uploadFolder = targetSiteCollection.Folders[TargetUploadFolder];
                                // Must produce the same path as GetZippedDirectory. Both build it
                                // from the exam title and the current date, formatted as
                                // day-month-year.
                                string localFilePath = string.Format("{0}\\{1}_{2}.zip", GetRootFolder(), examTitle, DateTime.Now.ToString("dd-MM-yyyy"));
                                Boolean replaceExisting = true;
                                string fileName = System.IO.Path.GetFileName(localFilePath);
                                FileStream fileStream = File.OpenRead(localFilePath);
                                // replaceExisting overwrites a zip of the same name, for example
                                // one from an earlier run on the same day.
                                SPFile uploadedFile = uploadFolder.Files.Add(fileName, fileStream, replaceExisting);
                                fileStream.Dispose();
                            }
                        }
                    }
                });

            }
            catch (Exception exception)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix exam", TraceSeverity.Unexpected, EventSeverity.Error),
                    TraceSeverity.Unexpected, exception.Message, exception.StackTrace);
            }
        }

        internal void ZipExam(ExamInfo examInfo)
        {
            ExamInformation = examInfo;

            SPClaimProviderManager mgr = SPClaimProviderManager.Local;
            string upn = string.Empty;
            // The system account has no personal site, so the method returns without zipping
            // anything.
            if (examInfo.ExamLead.UserName.ToLower() == "sharepoint\\system") return;

            if (mgr != null)
            {
                upn = mgr.DecodeClaim(examInfo.ExamLead.UserName).Value;
                upn = Regex.Replace(upn, @".*\\(.*)", "$1", RegexOptions.None);
            }
            // Also reached when no claim provider manager is available, because upn is then still
            // empty.
            if (upn == string.Empty) throw new Exception("Lehrer MySite konnte nicht gefunden werden");

            ExamUrl = examInfo.ExamUrl;
            TargetUploadSiteUrl = $"https://mysites/lehrer/{upn.ToLower()}";
            TargetUploadFolder = "Eingesammelte Dokumente";
            FillParticpantsList(examInfo);

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(ExamUrl))
                {
                    using (SPWeb workspaceWeb = site.OpenWeb())
                    {
                        // ListCollection belongs to workspaceWeb and is only valid inside this
                        // using block, which is why the zip step runs in here.
                        ListCollection = workspaceWeb.Lists;
                        // First holds the per-exam folder (root + site number), which is the
                        // target of the filesystem copy below.
                        TempDownloadFolder = string.Format("{0}{1}", GetRootFolder(), SharePointService.GetSiteNumberFromUrl(examInfo.ExamUrl));
                        string localFileSystemDataPath = $@"D:\MLData\Klassenarbeiten\KA_{SharePointService.GetSiteNumberFromUrl(examInfo.ExamUrl)}";

                        // Clears output left by a previous run. The next line recreates the
                        // per-exam folder.
                        CreateOrCleanTempDirectory(GetRootFolder());
                        CheckAndCreateLocalDirectory(TempDownloadFolder);

                        if (Directory.Exists(localFileSystemDataPath))
                        {
                            DirectoryInfo dir = new DirectoryInfo(localFileSystemDataPath);
                            // Copies the exam's local server folder into a "Filesystem" subfolder,
                            // then empties the source. Emptying errors are ignored, so the copy
                            // still counts.
                            DirectoryCopy(localFileSystemDataPath, $"{TempDownloadFolder}\\Filesystem", true);
                            try
                            {
                                Empty(dir);                                
                            }
                            catch { }
                        }

                        // Redirected to a "SharePoint" subfolder next to "Filesystem".
                        // CollectExamData reads this field, so the change must happen before
                        // GetZippedDirectory.
                        TempDownloadFolder = string.Format("{0}{1}\\\\SharePoint", GetRootFolder(), SharePointService.GetSiteNumberFromUrl(examInfo.ExamUrl));
                        CheckAndCreateLocalDirectory(TempDownloadFolder);

                        GetZippedDirectory(workspaceWeb.Title);
                        UploadZipFile(workspaceWeb.Title);
                        // Deletes the whole root tree, including the zip that was just uploaded.
                        CreateOrCleanTempDirectory(GetRootFolder());
                    }
                }
            });

        }

        /// <summary>
        /// Clears read-only attributes and deletes the files at the top level and one level down.
        /// Deeper folders are deleted recursively. The first-level subfolders themselves remain,
        /// empty.
        /// </summary>
        private static void Empty(System.IO.DirectoryInfo directory)
        {
            foreach (System.IO.FileInfo file in directory.GetFiles()) { File.SetAttributes(file.FullName, FileAttributes.Normal); file.Delete(); }
            foreach (System.IO.DirectoryInfo subDirectory in directory.GetDirectories())
            {
                foreach(FileInfo subFile in subDirectory.GetFiles())
                {
                    File.SetAttributes(subFile.FullName, FileAttributes.Normal);
                    subFile.Delete();
                }
                foreach (System.IO.DirectoryInfo subDir in subDirectory.GetDirectories()) subDir.Delete(true);                
            }
        }

        /// <summary>
        /// Recursive copy that overwrites existing files at the destination and creates missing
        /// destination folders.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Rebuilt on each call. CollectExamData matches library titles against these names.
        /// </summary>
        private void FillParticpantsList(ExamInfo examInfo)
        {
            ExamParticipants = new List<string>();

            foreach (UserInfo participant in examInfo.ExamParticipants)
            {
                ExamParticipants.Add(participant.Name);
            }
        }

    }
}
