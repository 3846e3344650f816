/*
 * Builds and removes the folder tree on the file share for schools, classes, projects, exams,
 * students and teachers, and keeps the NTFS access rules on those folders in line with domain
 * groups. Public entry points find or create the groups they need through PrincipalContext and
 * CreateGroup, build PrincipalRights lists, and pass a path to the Perform*FolderOperation
 * helpers, which call CreateFolder or RemoveFolder and then ProtectFolder. Each ACL helper reads a
 * folder's DirectorySecurity, strips a fixed rights mask per principal, adds the new rule and
 * writes the whole set back once. Every path is built on GetRootFolder, so the "RootFolder" app
 * setting must exist before any call. Copy and move jobs run through robocopy.exe or background
 * tasks, so several methods return before the files have moved.
 */
using RestSharp;

using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices.AccountManagement;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;

using Microsoft.SharePoint;

using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Models;
using obvoTix.Service.Repositories;
using obvoTix.Shared.Enums;

namespace obvoTix.Service.Helper
{
    /// <summary>
    /// Verwaltet die Struktur der Dateiablagen (Tauschlaufwerke)
    /// </summary>
    public class FolderManager
    {
        // Ordner
        // ============================================================
        internal const string ClassesFolder = "Klassen";
        internal const string CommonFolder = "Allgemein";
        internal const string ExchangeFolder = "Tausch";
        internal const string StudentFolder = "Schueler";
        /// <summary>
        /// These segments are joined under GetRootFolder to form every path. CreateFolder tests
        /// TeacherFolder as a plain substring of the whole path, so any new folder whose path
        /// contains it gets an extra student deny rule.
        /// </summary>
        internal const string TeacherFolder = "Lehrer";
        internal const string ExamFolder = "Klassenarbeiten";
        internal const string UserFolder = "Benutzer";

        /// <summary>
        /// Erstellt einen neuen Ordner für eine Schulklasse
        /// </summary>
        /// <param name="schoolType">Der Schulname</param>
        /// <param name="className">Der Klassenname</param>
        /// <param name="year">Das Schuljahr</param>
        /// <returns>
        ///     Wahr, wenn der Ordner erstellt wurde. Ansonsten false
        /// </returns>
        /// <remarks>
        ///     Die Erstellung eines Ordners impliziert die Erstellung eines kompletten Sets von Ordnern, einschließlich der Eigentumsordner der Lehrer
        /// </remarks>
        public static bool AddClassFolder(string schoolType, string className, string year)
        {
            // The root is resolved first, so a missing "RootFolder" setting throws before any
            // group is created.
            var rootFolder = GetRootFolder();
            var lPrincipals = new List<PrincipalRights>();
            var sPrincipals = new List<PrincipalRights>();
            var tmpPrincipals = new List<PrincipalRights>();

            var ctx = new PrincipalContext(ContextType.Domain);

            // When GetSchoolYearFromString finds a year in the class name, the "year_" prefix is
            // removed. A name given with that prefix and one given without it then lead to the
            // same group and folder names.
            if (Common.GetSchoolYearFromString(className) != string.Empty)
            {
                className = className.Replace(Common.GetSchoolYearFromString(className) + "_", "");
            }

            // These two global groups are only made sure to exist here. ProtectFolder looks them
            // up again later and denies them rights on each folder it protects.
            if (GroupPrincipal.FindByIdentity(ctx, "G_Lehrer") == null)
            {
                CreateGroup(ctx, "G_Lehrer");
            }

            if (GroupPrincipal.FindByIdentity(ctx, "G_Schueler") == null)
            {
                CreateGroup(ctx, "G_Schueler");
            }

            var tmpGroupName = "G_Lehrer_" + Common.RemoveSpecialCharacters(schoolType);
            var globalGroupTeacher = GroupPrincipal.FindByIdentity(ctx, tmpGroupName) ?? CreateGroup(ctx, tmpGroupName);

            tmpGroupName = "G_Schueler_" + Common.RemoveSpecialCharacters(schoolType);
            var globalGroupGlobalStudent = GroupPrincipal.FindByIdentity(ctx, tmpGroupName) ?? CreateGroup(ctx, tmpGroupName);

            // Per-class student group. For example, school "GS", class "5a" and year "Y" give
            // "G_Schueler_GS_5a_Y" when RemoveSpecialCharacters leaves those parts unchanged.
            // UpdateFolderPermissions and UpgradeClass build the same pattern to find this group.
            tmpGroupName = "G_Schueler_" + Common.RemoveSpecialCharacters(schoolType) + "_" + Common.RemoveSpecialCharacters(className) + "_" + year;
            var groupStudent = GroupPrincipal.FindByIdentity(ctx, tmpGroupName) ?? CreateGroup(ctx, tmpGroupName);

            if (globalGroupTeacher != null)
            {
                lPrincipals.Add(new PrincipalRights { Principal = globalGroupTeacher, FileSystemRights = FileSystemRights.Modify });
            }

            if (groupStudent != null)
            {
                lPrincipals.Add(new PrincipalRights { Principal = groupStudent, FileSystemRights = FileSystemRights.Modify });
            }

            // Only the school-wide student group is granted on the three exchange parents below,
            // and only ReadAndExecute. AdjustRightsForFolder adds ReadAndExecute plus ReadData to
            // every grant in any case.
            if (globalGroupGlobalStudent != null)
            {
                sPrincipals.Add(new PrincipalRights { Principal = globalGroupGlobalStudent, FileSystemRights = FileSystemRights.ReadAndExecute });
            }

            // A new parent is created with these rights. If it already exists, CreateFolder
            // returns false and the same rights are applied again instead, so repeated calls end
            // with the same ACL. Inheritance is off, so the grant covers only the folder itself.
            var folder = string.Format("{0}{1}\\{2}", rootFolder, ExchangeFolder, Common.RemoveSpecialCharacters(schoolType));

            if (!CreateFolder(folder, sPrincipals, false))
            {
                AdjustRightsForFolder(folder, sPrincipals, false);
            }

            // ProtectFolder then denies both global groups the rights to delete the folder and to
            // change its attributes, permissions or owner.
            ProtectFolder(folder);

            folder = string.Format(@"{0}{1}\{2}\{3}", rootFolder, ExchangeFolder, Common.RemoveSpecialCharacters(schoolType), "Schulweit");

            if (!CreateFolder(folder, sPrincipals, false))
            {
                AdjustRightsForFolder(folder, sPrincipals, false);
            }

            ProtectFolder(folder);

            folder = string.Format(@"{0}{1}\{2}\{3}", rootFolder, ExchangeFolder, schoolType, ClassesFolder);

            if (!CreateFolder(folder, sPrincipals, false))
            {
                AdjustRightsForFolder(folder, sPrincipals, false);
            }

            ProtectFolder(folder);

            // Order matters here. PerformClassFolderOperation reads index 0 as the teacher group
            // and index 1 as the class student group when it sets the rules on the class exchange
            // folder.
            tmpPrincipals.Add(new PrincipalRights { Principal = globalGroupTeacher, FileSystemRights = FileSystemRights.ReadAndExecute });
            tmpPrincipals.Add(new PrincipalRights { Principal = groupStudent, FileSystemRights = FileSystemRights.ReadAndExecute });

            // The result reflects only the two class folders. Problems while preparing the shared
            // parents above show up as exceptions, not as false.
            return PerformClassFolderOperation(Common.RemoveSpecialCharacters(schoolType), Common.RemoveSpecialCharacters(className), year, false, tmpPrincipals);
        }

        /// <summary>
        /// Looks for top-level folders under the fixed student path for the school whose names end
        /// with classTitle, and returns the year GetSchoolYearFromString reads from the matching
        /// path. With several matches the last one enumerated wins; with none the result is empty.
        /// A missing school folder makes EnumerateDirectories throw.
        /// </summary>
        internal static string GetClassSchoolYearFromFolder(string classTitle, string schoolType)
        {
            string result = "";
            IEnumerable<string> classFolders = Directory.EnumerateDirectories(@"D:\MLData\Benutzer\Schueler\" + schoolType, "*" + classTitle, SearchOption.TopDirectoryOnly);

            if (classFolders == null)
            {
                return result;
            }

            foreach (string classFolder in classFolders)
            {
                if (classFolder.Contains(classTitle))
                {
                    result = Common.GetSchoolYearFromString(classFolder);
                }
            }

            return result;
        }

        /// <summary>
        /// Aktualisiert die Berechtigungen für die Ordner
        /// </summary>
        /// <param name="FolderName">Ordnername</param>
        /// <param name="FolderType">Ordner-Typ (Projekt, Klasse)</param>
        /// <param name="Group">Gruppe mit Zugriff</param>
        /// <param name="StudentPermissions">Studenten-Berechtigung</param>
        /// <param name="schoolType">Der Schulname</param>
        public static bool UpdateFolderPermissions(
            string FolderName,
            string FolderType,
            string schoolType,
            string Group,
            string StudentPermissions)
        {
            var rootFolder = GetRootFolder();
            var AdminPrincipals = new List<PrincipalRights>();
            var StudentPrincipals = new List<PrincipalRights>();

            var ctx = new PrincipalContext(ContextType.Domain);

            // For classes, the year comes from the folder name itself or, failing that, from the
            // existing student folder on disk. That year is appended to a group name that has
            // none, e.g. group "G_Schueler_GS_5a" with year "Y" becomes "G_Schueler_GS_5a_Y".
            var SchoolYear = Common.GetSchoolYearFromString(FolderName);

            // This test lower-cases FolderType, but the path choice further down compares
            // "Project" and "Class" exactly. Only those two spellings produce a folder path; for
            // any other value the path stays empty and the first ACL call throws on it.
            if (FolderType.ToLower() != "project")
            {
                if (SchoolYear == string.Empty)
                {
                    SchoolYear = GetClassSchoolYearFromFolder(FolderName, schoolType);
                }

                if (Common.GetSchoolYearFromGroup(Group) == string.Empty)
                {
                    Group = Group + "_" + SchoolYear;
                }
            }

            // The same group receives both the Modify allow rule and, depending on
            // StudentPermissions, a deny rule. Windows evaluates explicit deny entries before
            // allow entries, so the deny rule limits what the members can really do.
            var tmpGroupAdmins = GroupPrincipal.FindByIdentity(ctx, Group) ?? CreateGroup(ctx, Group);

            if (tmpGroupAdmins != null)
            {
                AdminPrincipals.Add(new PrincipalRights { Principal = tmpGroupAdmins, FileSystemRights = FileSystemRights.Modify });

                // "Read" denies writing, deleting and changing permissions or owner, which leaves
                // read access. "Write" and "Modify" both deny only ChangePermissions and
                // TakeOwnership. "Nothing" denies every listed right. Any other value adds no deny
                // rule, so deny rules left by an earlier call stay as they were.
                switch (StudentPermissions)
                {
                    case "Read":
                        StudentPrincipals.Add(
                            new PrincipalRights
                            {
                                Principal = tmpGroupAdmins,
                                FileSystemRights = FileSystemRights.WriteData | FileSystemRights.AppendData
                                                   | FileSystemRights.WriteExtendedAttributes | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.WriteAttributes | FileSystemRights.Delete
                                                   | FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership
                            });
                        break;
                    case "Write":
                        StudentPrincipals.Add(
                            new PrincipalRights
                            {
                                Principal = tmpGroupAdmins,
                                FileSystemRights =
                                    FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership
                            });
                        break;
                    case "Modify":
                        StudentPrincipals.Add(
                            new PrincipalRights
                            {
                                Principal = tmpGroupAdmins,
                                FileSystemRights =
                                    FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership
                            });
                        break;
                    case "Nothing":
                        StudentPrincipals.Add(
                            new PrincipalRights
                            {
                                Principal = tmpGroupAdmins,
                                FileSystemRights = FileSystemRights.ReadData
                                                   | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes
                                                   | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.ReadAttributes
                                                   | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ReadPermissions | FileSystemRights.ChangePermissions
                                                   | FileSystemRights.TakeOwnership
                            });
                        break;
                    default:
                        break;
                }
            }

            // Class folders are named "year_name" inside the school's Klassen folder. A FolderName
            // without a year prefix gets SchoolYear in front, e.g. "5a" with "Y" becomes "Y_5a".
            var folder = "";

            if (FolderType == "Project")
            {
                folder = string.Format(@"{0}{1}\{2}\{3}", rootFolder, ExchangeFolder, "_Projekte", Common.RemoveSpecialCharacters(FolderName));
            }

            if (FolderType == "Class")
            {
                if (Common.GetSchoolYearFromString(FolderName) == string.Empty)
                {
                    folder = string.Format(@"{0}{1}\{2}\{3}\{4}", rootFolder, ExchangeFolder, Common.RemoveSpecialCharacters(schoolType), ClassesFolder,
                        SchoolYear + "_" + FolderName);
                }
                else
                {
                    folder = string.Format(@"{0}{1}\{2}\{3}\{4}", rootFolder, ExchangeFolder, Common.RemoveSpecialCharacters(schoolType), ClassesFolder,
                        FolderName);
                }
            }

            // Allow rules are written first and deny rules second. Each call first strips the full
            // rights mask of the same type for that principal, so a later call with a different
            // StudentPermissions replaces the earlier deny rule rather than adding to it. Both
            // calls create the folder if it is missing.
            ManageAccessForFolderAndSubfolder(folder, AdminPrincipals, AccessControlType.Allow);
            ManageAccessForFolderAndSubfolder(folder, StudentPrincipals, AccessControlType.Deny);

            return true;
        }

        /// <summary>
        /// Removal passes no principals, because only the folder path is used on the remove branch.
        /// </summary>
        internal static bool RemoveStudentExamFolder(string userName, string examId)
        {
            return PerformStudentExamFolderOperation(userName, examId, true, null);
        }

        /// <summary>
        /// Erstellt einen neuen Ordner für ein Projekt
        /// </summary>
        /// <param name="schoolType">Der Schule</param>
        /// <param name="projectName">Der Projekt</param>
        /// <returns>
        ///     Wahr, wenn Ordner erstellt wurde. Ansonsten false
        /// </returns>
        public static bool AddProjectFolder(string schoolType, string projectName)
        {
            var rootFolder = GetRootFolder();
            var groups = new List<PrincipalRights>();
            var allgroup = new List<PrincipalRights>();

            var ctx = new PrincipalContext(ContextType.Domain);

            var globalGroupTeacher = GroupPrincipal.FindByIdentity(ctx, "G_Lehrer") ?? CreateGroup(ctx, "G_Lehrer");
            var globalGroupGlobalStudent = GroupPrincipal.FindByIdentity(ctx, "G_Schueler") ?? CreateGroup(ctx, "G_Schueler");

            if (globalGroupTeacher != null)
            {
                // Both global groups may read the common project parent. The rights apply to that
                // folder only and are not inherited.
                allgroup.Add(new PrincipalRights { Principal = globalGroupTeacher, FileSystemRights = FileSystemRights.Read });
            }

            if (globalGroupGlobalStudent != null)
            {
                allgroup.Add(new PrincipalRights { Principal = globalGroupGlobalStudent, FileSystemRights = FileSystemRights.Read });
            }

            // This parent sits directly under the exchange folder, while
            // PerformProjectFolderOperation places the project folder itself under the school's
            // own "_Projekte" folder.
            var projektFolder = string.Format("{0}{1}\\{2}", rootFolder, ExchangeFolder, "_Projekte");

            if (!CreateFolder(projektFolder, allgroup, false))
            {
                AdjustRightsForFolder(projektFolder, allgroup, false);
            }

            ProtectFolder(projektFolder);

            // Project group names: project "Bio" gives "G_Projekte_Bio_Leiter" and
            // "G_Projekte_Bio_Mitglieder" when RemoveSpecialCharacters keeps the name. Both groups
            // get Modify, inherited throughout the project folder.
            var teamLeadGroupName = "G_Projekte_" + Common.RemoveSpecialCharacters(projectName) + "_Leiter";
            var teamMemberGroupName = "G_Projekte_" + Common.RemoveSpecialCharacters(projectName) + "_Mitglieder";

            var teamLeadGroup = GroupPrincipal.FindByIdentity(ctx, teamLeadGroupName) ?? CreateGroup(ctx, teamLeadGroupName);
            var teamMemberGroup = GroupPrincipal.FindByIdentity(ctx, teamMemberGroupName) ?? CreateGroup(ctx, teamMemberGroupName);

            if (teamLeadGroup != null)
            {
                groups.Add(new PrincipalRights { Principal = teamLeadGroup, FileSystemRights = FileSystemRights.Modify });
            }

            if (teamMemberGroup != null)
            {
                groups.Add(new PrincipalRights { Principal = teamMemberGroup, FileSystemRights = FileSystemRights.Modify });
            }

            return PerformProjectFolderOperation(Common.RemoveSpecialCharacters(schoolType), Common.RemoveSpecialCharacters(projectName), false, groups);
        }

        /// <summary>
        /// Erstelle einen neuen Ordner für die Schule an sich
        /// </summary>
        /// <param name="schoolType">Der Schulname</param>
        /// <returns>
        ///     Wahr, wenn der Ordner erstellt wurde. Ansonsten false
        /// </returns>
        public static bool AddSchoolFolder(string schoolType)
        {
            // The name is cleaned here and cleaned again inside PerformSchoolFolderOperation.
            return PerformSchoolFolderOperation(Common.RemoveSpecialCharacters(schoolType), false);
        }

        /// <summary>
        /// Erstelle einen neuen Ordner für den Studenten
        /// </summary>
        /// <param name="schoolType">Schulname</param>
        /// <param name="className">Klassenname</param>
        /// <param name="userName">Benutzername</param>
        public static bool AddStudentFolder(string schoolType, string className, string userName)
        {
            var principals = new List<PrincipalRights>();

            var ctx = new PrincipalContext(ContextType.Domain);
            var student = UserPrincipal.FindByIdentity(ctx, userName);
            var tmpGroupName = "G_Lehrer_" + Common.RemoveSpecialCharacters(schoolType);
            // The school's teacher group gets Modify on the personal folder alongside the student,
            // so teachers of that school can work in every student folder.
            var teacherGroup = GroupPrincipal.FindByIdentity(ctx, tmpGroupName) ?? CreateGroup(ctx, tmpGroupName);

            if (student != null)
            {
                principals.Add(new PrincipalRights { Principal = student, FileSystemRights = FileSystemRights.Modify });
            }

            if (teacherGroup != null)
            {
                principals.Add(new PrincipalRights { Principal = teacherGroup, FileSystemRights = FileSystemRights.Modify });
            }

            // If the student account is not found, only the teacher group is granted.
            // PerformStudentFolderOperation also builds the class folder set when it is missing.
            return PerformStudentFolderOperation(Common.RemoveSpecialCharacters(schoolType), Common.RemoveSpecialCharacters(className), userName, false, principals);
        }

        public static void MoveStudentFolder(string sourceDir, string destinationDir, string userName, string oldSchool, string newSchool)
        {
            // principals holds what the destination should grant. removerights names only the old
            // school's teacher group, because RemoveRightsFromFolder uses just the principal and
            // ignores its rights value.
            var principals = new List<PrincipalRights>();
            var removerights = new List<PrincipalRights>();

            var ctx = new PrincipalContext(ContextType.Domain);
            var student = UserPrincipal.FindByIdentity(ctx, userName);
            var tmpGroupName = "G_Lehrer_" + Common.RemoveSpecialCharacters(newSchool);
            var teacherGroup = GroupPrincipal.FindByIdentity(ctx, tmpGroupName) ?? CreateGroup(ctx, tmpGroupName);
            var tmpGroupName1 = "G_Lehrer_" + Common.RemoveSpecialCharacters(oldSchool);
            // With CreateGroup as the fallback, a missing old teacher group is created only so
            // that it can be removed from the destination ACL.
            var oldTeacherGroup = GroupPrincipal.FindByIdentity(ctx, tmpGroupName1) ?? CreateGroup(ctx, tmpGroupName1);

            if (student != null)
            {
                principals.Add(new PrincipalRights { Principal = student, FileSystemRights = FileSystemRights.Modify });
            }

            if (teacherGroup != null)
            {
                principals.Add(new PrincipalRights { Principal = teacherGroup, FileSystemRights = FileSystemRights.Modify });
            }

            if (oldTeacherGroup != null)
            {
                removerights.Add(new PrincipalRights { Principal = oldTeacherGroup });
            }

            try
            {
                if (Directory.Exists(sourceDir))
                {
                    try
                    {
                        // Creating the destination first means it exists even if robocopy exits
                        // without copying anything.
                        _ = Directory.CreateDirectory(destinationDir);

                        var psi = new ProcessStartInfo();

                        // With /MIR and /MOVE, robocopy mirrors the source into the destination
                        // and then deletes it from the source. /copy:DATSOU carries data,
                        // attributes, timestamps, security, owner and auditing information. /R:3
                        // /W:5 retry a failed file three times, five seconds apart. Quoting the
                        // paths keeps spaces intact.
                        psi.Arguments = "\"" + sourceDir + "\" \"" + destinationDir + "\" /copy:DATSOU /MIR /MOVE /R:3 /W:5";
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        psi.CreateNoWindow = true;
                        psi.FileName = "robocopy.exe";
                        using (var process = Process.Start(psi))
                        {
                            // Waiting here keeps the ACL changes in the finally block from running
                            // while files are still moving.
                            process?.WaitForExit();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogService.WriteLog("Versetzen", "DATEISYSTEM", "Fehler beim Verschieben von Dateien: " + ex.Message, LogLevels.Error, LogTypes.Filesystem);
                    }
                }
                else
                {
                    LogService.WriteLog("Versetzen", "DATEISYSTEM", "Quellverzeichnis " + sourceDir + " exisitiert nicht!", LogLevels.Warning, LogTypes.Filesystem);
                }
            }
            catch (Exception ex)
            {
                LogService.WriteLog("Versetzen", "DATEISYSTEM", "Verschieben von Dateien fehlgeschlagen! " + ex.Message, LogLevels.Error, LogTypes.Filesystem);
            }
            finally
            {
                // The finally block runs whether the move worked, failed, or the source was
                // missing, so the student always ends up with a destination folder that carries
                // the new rights.
                if (!Directory.Exists(destinationDir))
                {
                    LogService.WriteLog("Versetzen", "DATEISYSTEM", "Erstelle leeres Zielverzeichnis " + destinationDir + ", da Dateien nicht erfolgreich kopiert werden konnten!", LogLevels.Warning, LogTypes.Filesystem);
                    _ = Directory.CreateDirectory(destinationDir);
                }

                LogService.WriteLog("Versetzen", "DATEISYSTEM", "Entferne Berechtigungen vom Zielverzeichnis...", LogLevels.Debug, LogTypes.Filesystem);
                // Removal comes before the grant. If the old and new school are the same, the
                // teacher group is stripped and then given Modify again, so it still ends with
                // access.
                RemoveRightsFromFolder(destinationDir, removerights);

                LogService.WriteLog("Versetzen", "DATEISYSTEM", "Berechtige neue Benutzer im Zielverzeichnis...", LogLevels.Debug, LogTypes.Filesystem);
                // The rules are inherited, so moved files and subfolders get the student's and the
                // new teacher group's Modify, plus the ReadAndExecute and ReadData that
                // AdjustRightsForFolder always adds.
                AdjustRightsForFolder(destinationDir, principals, true);
            }
        }

        /// <summary>
        /// Clears a directory two levels deep. Files directly inside it are set to Normal
        /// attributes, so read-only files can be deleted, and then deleted. Each subdirectory then
        /// loses its files, has its own subdirectories passed to DeleteDirectory, and is passed to
        /// DeleteDirectory itself. Every failure is logged and skipped, so one locked file does not
        /// stop the rest.
        /// </summary>
        private static void Empty(DirectoryInfo directory)
        {
            foreach (FileInfo file in directory.GetFiles())
            {
                try
                {
                    File.SetAttributes(file.FullName, FileAttributes.Normal);
                    file.Delete();
                }
                catch (Exception ex)
                {
                    LogService.WriteLog("Versetzen", "DATEISYSTEM", "Datei " + file.FullName + " konnte nicht gelöscht werden! " + ex.Message, LogLevels.Warning, LogTypes.Filesystem);
                }
            }

            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                foreach (FileInfo file in subDirectory.GetFiles())
                {
                    try
                    {
                        File.SetAttributes(file.FullName, FileAttributes.Normal);
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        LogService.WriteLog("Versetzen", "DATEISYSTEM", "Datei " + file.FullName + " konnte nicht gelöscht werden! " + ex.Message, LogLevels.Warning, LogTypes.Filesystem);
                    }
                }

                // DeleteDirectory only queues a background delete and logs its own errors. These
                // catch blocks therefore see only failures in starting that task.
                foreach (var info in subDirectory.GetDirectories())
                {
                    try
                    {
                        DeleteDirectory(info.FullName);
                    }
                    catch (Exception ex)
                    {
                        LogService.WriteLog("Versetzen", "DATEISYSTEM", "Ordner " + info.FullName + " konnte nicht gelöscht werden! " + ex.Message, LogLevels.Warning, LogTypes.Filesystem);
                    }
                }

                try
                {
                    DeleteDirectory(subDirectory.FullName);
                }
                catch (Exception ex)
                {
                    LogService.WriteLog("Versetzen", "DATEISYSTEM", "Ordner " + subDirectory.FullName + " konnte nicht gelöscht werden! " + ex.Message, LogLevels.Warning, LogTypes.Filesystem);
                }
            }
        }

        /// <summary>
        /// Copies a directory's files into destDirName, overwriting existing ones. When copySubDirs
        /// is set, it recurses into each subdirectory with the same flag. Before each copy, the
        /// file owner is read as an NT account name so it can be set on the copy.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            var dir = new DirectoryInfo(sourceDirName);
            var dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            var files = dir.GetFiles();

            foreach (var file in files)
            {
                var owner = File.GetAccessControl(file.FullName).GetOwner(typeof(NTAccount)).ToString();

                var temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);

                try
                {
                    var tmpDestinationFileAccessControl = File.GetAccessControl(temppath);
                    var tmpNTAccount = new NTAccount(owner.Substring(0, owner.IndexOf("\\")), owner.Replace(owner.Substring(0, owner.IndexOf("\\")), "").Replace("\\", ""));
                    tmpDestinationFileAccessControl.SetOwner(tmpNTAccount);
                }

                catch (Exception ex)
                {
                    // A failure for one file is logged and the loop moves on to the next file.
                    LogService.WriteLog("Versetzen", "DATEISYSTEM", "Besitzer-Eigenschaften können für die Datei " + temppath + " nicht aktualisiert werden! (Besitzer: " + owner.Substring(0, owner.IndexOf("\\")) + " - " + owner.Replace(owner.Substring(0, owner.IndexOf("\\")), "").Replace("\\", "") + ") " + ex.Message, LogLevels.Error, LogTypes.Filesystem);
                }
            }

            if (copySubDirs)
            {
                foreach (var subdir in dirs)
                {
                    var temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Erstellt neuen Ordner für die Klassenarbeit
        /// </summary>
        /// <param name="userName">Benutzername</param>
        /// <param name="examId">Klassenarbeits-ID</param>
        /// <returns>
        ///     Wahr, wenn Ordner erstellt wurde. Ansonsten false
        /// </returns>
        public static bool AddStudentExamFolder(string userName, string examId)
        {
            var userPrincipals = new List<PrincipalRights>();

            var ctx = new PrincipalContext(ContextType.Domain);
            var student = UserPrincipal.FindByIdentity(ctx, userName);
            var tmpGroupName = "G_" + examId;
            // If the exam group "G_" + examId does not exist yet, it is created with this student
            // as its first member. If it already exists, the student is not added to it here.
            var examGroup = GroupPrincipal.FindByIdentity(ctx, tmpGroupName) ?? CreateGroup(ctx, tmpGroupName, userName);

            if (student != null)
            {
                userPrincipals.Add(new PrincipalRights { Principal = student, FileSystemRights = FileSystemRights.Modify });
            }

            if (examGroup != null)
            {
                // The exam group is added with no rights set. AdjustRightsForFolder still gives it
                // ReadAndExecute and ReadData, so the group can read every student's exam folder
                // while only the student gets Modify.
                userPrincipals.Add(new PrincipalRights { Principal = examGroup });
            }

            return PerformStudentExamFolderOperation(userName, examId, false, userPrincipals);
        }

        /// <summary>
        /// Erstelle einen neuen Ordner für den Lehrer
        /// </summary>
        /// <param name="schoolType">Schulname</param>
        /// <param name="userName">Benutzername</param>
        public static bool AddTeacherFolder(string schoolType, string userName)
        {
            var userPrincipals = new List<PrincipalRights>();

            var ctx = new PrincipalContext(ContextType.Domain);
            var teacher = UserPrincipal.FindByIdentity(ctx, userName);

            if (teacher != null)
            {
                userPrincipals.Add(new PrincipalRights { Principal = teacher, FileSystemRights = FileSystemRights.Modify });
            }

            // Only the teacher is granted directly. Because the path contains the teacher segment,
            // CreateFolder also denies G_Schueler Modify there.
            return PerformTeacherFolderOperation(Common.RemoveSpecialCharacters(schoolType), userName, false, userPrincipals);
        }

        /// <summary>
        /// Entfernt komplette Sets von Klassenordnern
        /// </summary>
        /// <param name="schoolType">Der Schulname</param>
        /// <param name="className">Der Klassenname</param>
        /// <param name="year">Das Schuljahr</param>
        /// <returns>
        ///     Wahr, wenn der Ordner entfernt wurde. Ansonsten false
        /// </returns>
        public static bool RemoveClassFolder(string schoolType, string className, string year)
        {
            // The null principal list is fine, because the remove branch never reads it.
            return PerformClassFolderOperation(Common.RemoveSpecialCharacters(schoolType), Common.RemoveSpecialCharacters(className), year, true, null);
        }

        /// <summary>
        /// Entfernt den einzelnen Ordner für ein Projekt
        /// </summary>
        /// <param name="schoolType">Der Schulname</param>
        /// <param name="projectName">Der Projektname</param>
        /// <returns>
        ///     Wahr, wenn der Ordner entfernt wurde. Ansonsten false
        /// </returns>
        public static bool RemoveProjectFolder(string schoolType, string projectName)
        {
            // Only the project folder is queued for deletion; the project groups stay in the
            // directory.
            return PerformProjectFolderOperation(Common.RemoveSpecialCharacters(schoolType), Common.RemoveSpecialCharacters(projectName), true, null);
        }

        /// <summary>
        /// Entfernt den einzelnen Ordner für die Schule an sich
        /// </summary>
        /// <param name="schoolType">Der Schulname</param>
        /// <returns>
        ///     Wahr, wenn der Ordner entfernt wurde. Ansonsten false
        /// </returns>
        public static bool RemoveSchoolFolder(string schoolType)
        {
            // Queues deletion of each of the six school folders. The result is true only if all
            // six existed.
            return PerformSchoolFolderOperation(Common.RemoveSpecialCharacters(schoolType), true);
        }

        /// <summary>
        /// Entfernt den einzelnen Ordner für den Studenten
        /// </summary>
        /// <param name="schoolType">Der Schulname</param>
        /// <param name="className">Der Klassenname</param>
        /// <param name="userName">Der Benutzername des Studenten</param>
        /// <returns>
        ///     Wahr, wenn der Ordner entfernt wurde. Ansonsten false
        /// </returns>
        public static bool RemoveStudentFolder(string schoolType, string className, string userName)
        {
            // The path is built with Common.CurrentSchoolYear, so removal only finds students
            // filed under the current year.
            return PerformStudentFolderOperation(Common.RemoveSpecialCharacters(schoolType), Common.RemoveSpecialCharacters(className), userName, true, null);
        }

        /// <summary>
        /// Entfernt den einzelnen Ordner für den Lehrer
        /// </summary>
        /// <param name="schoolType">Der Schulname</param>
        /// <param name="userName">Benutzername des Lehrers</param>
        /// <returns>
        ///     Wahr, wenn der Ordner entfernt wurde. Ansonsten false
        /// </returns>
        public static bool RemoveTeacherFolder(string schoolType, string userName)
        {
            return PerformTeacherFolderOperation(Common.RemoveSpecialCharacters(schoolType), userName, true, null);
        }

        /// <summary>
        /// Liste von nicht persönlichen Laufwerken aufgrund eines Sharepoint-Benutzerprofils hinzufügen
        /// </summary>
        /// <param name="userName">Benutzername des Benutzers</param>
        private static List<string> AddStudentSharepointDrives(string userName)
        {
            // Each entry has the form "letter: target". A student found in StudentRepository
            // always gets T and K, so a non-empty list also shows that userName is a student. M is
            // added only when the record has a MySite value.
            var networkDrives = new List<string>();
            var driveLetter = string.Empty;

            try
            {
                var folderMappingServer = ConfigurationManager.AppSettings["FolderMappingServer"];
                var localProgramPath = ConfigurationManager.AppSettings["LocalProgramPath"];
                var shareProgramPath = ConfigurationManager.AppSettings["ShareProgramPath"];

                var tauschFolder = ConfigurationManager.AppSettings["TauschFolder"];

                var student = new StudentRepository().Find(userName);

                if (student != null)
                {
                    // GetRootFolder and GetAppsRootFolder throw when their settings are missing.
                    // The catch block then logs and returns the list, which is still empty at that
                    // point.
                    var rootFolder = GetRootFolder();

                    var appsRootFolder = GetAppsRootFolder();
                    var localPrograms = appsRootFolder + localProgramPath;
                    var sharePrograms = appsRootFolder + shareProgramPath;

                    if (!string.IsNullOrEmpty(student.MySite))
                    {
                        driveLetter = string.Format("{0}: {1}", "M", student.MySite);
                        networkDrives.Add(driveLetter);
                    }

                    // T uses the TauschFolder setting and K uses the raw ShareProgramPath setting,
                    // not the value prefixed with the apps root.
                    driveLetter = string.Format("T: {0}", tauschFolder);
                    networkDrives.Add(driveLetter);
                    driveLetter = string.Format("K: {0}", shareProgramPath);
                    networkDrives.Add(driveLetter);
                }

                return networkDrives;
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so callers get whatever entries were added
                // before the failure.
                LogService.WriteError(ex);
            }

            return networkDrives;
        }

        /// <summary>
        /// Liste von nicht persönlichen Laufwerken aufgrund eines Sharepoint-Benutzerprofils hinzufügen
        /// </summary>
        /// <param name="userName">Benutzername des Benutzers</param>
        private static List<string> AddTeacherSharepointDrives(string userName)
        {
            // Works like the student version, but looks the user up in TeacherRepository and also
            // adds S for the student folders.
            var networkDrives = new List<string>();
            var driveLetter = string.Empty;

            try
            {
                var folderMappingServer = ConfigurationManager.AppSettings["FolderMappingServer"];
                var localProgramPath = ConfigurationManager.AppSettings["LocalProgramPath"];
                var shareProgramPath = ConfigurationManager.AppSettings["ShareProgramPath"];
                var tauschFolder = ConfigurationManager.AppSettings["TauschFolder"];

                var teacher = new TeacherRepository().Find(userName);

                if (teacher != null)
                {
                    var rootFolder = GetRootFolder();

                    var appsRootFolder = GetAppsRootFolder();
                    var localPrograms = appsRootFolder + localProgramPath;
                    var sharePrograms = appsRootFolder + shareProgramPath;

                    if (!string.IsNullOrEmpty(teacher.MySite))
                    {
                        driveLetter = string.Format("{0}: {1}", "M", teacher.MySite);
                        networkDrives.Add(driveLetter);
                    }

                    driveLetter = string.Format("T: {0}", tauschFolder);
                    networkDrives.Add(driveLetter);
                    driveLetter = string.Format("K: {0}", shareProgramPath);
                    networkDrives.Add(driveLetter);

                    var studentPath = @"d:\MLData\Benutzer\Schueler";
                    // The fixed local path has its "d:" prefix replaced by the FolderMappingServer
                    // setting. "d:\MLData\Benutzer\Schueler" becomes that setting followed by
                    // "\MLData\Benutzer\Schueler".
                    driveLetter = string.Format("S: {0}", studentPath.Replace("d:", folderMappingServer));
                    networkDrives.Add(driveLetter);
                }

                return networkDrives;
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
            }

            return networkDrives;
        }

        /// <summary>
        /// Fallback for users who are neither student nor teacher: only K is mapped. A missing
        /// RootFolder or AppsRootFolder setting leaves the list empty, because both roots are
        /// resolved before K is added.
        /// </summary>
        public static List<string> AddDefaultNetworkDrives()
        {
            var networkDrives = new List<string>();
            var driveLetter = string.Empty;

            try
            {
                var folderMappingServer = ConfigurationManager.AppSettings["FolderMappingServer"];
                var localProgramPath = ConfigurationManager.AppSettings["LocalProgramPath"];
                var shareProgramPath = ConfigurationManager.AppSettings["ShareProgramPath"];

                var rootFolder = GetRootFolder();

                var appsRootFolder = GetAppsRootFolder();
                var localPrograms = appsRootFolder + localProgramPath;
                var sharePrograms = appsRootFolder + shareProgramPath;

                driveLetter = string.Format("K: {0}", shareProgramPath);
                networkDrives.Add(driveLetter);
                return networkDrives;
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
            }

            return networkDrives;
        }

        /// <summary>
        /// The single-principal overloads wrap the principal in a one-element list and call the
        /// list versions.
        /// </summary>
        private static void ManageAccessForFolderAndSubfolder(string folder, PrincipalRights group, AccessControlType accessControl)
        {
            var groups = new List<PrincipalRights>();
            groups.Add(group);
            ManageAccessForFolderAndSubfolder(folder, groups, accessControl);
        }

        /// <summary>
        /// Writes one rule per principal, of the given type (allow or deny), inherited by
        /// subfolders and files. The folder is created when missing. All rules are written back in
        /// one SetAccessControl call at the end, so nothing changes on disk if a lookup throws
        /// partway through.
        /// </summary>
        private static void ManageAccessForFolderAndSubfolder(string folder, IEnumerable<PrincipalRights> groups, AccessControlType accessControl)
        {
            var directoryInfo = Directory.CreateDirectory(folder);
            var directorySecurity = directoryInfo.GetAccessControl();

            // RemoveAccessRule clears these bits from existing rules with the same principal, type
            // and inheritance, so the new rule replaces what was there instead of widening it. For
            // example, an earlier Modify allow followed by a ReadAndExecute call leaves only
            // ReadAndExecute.
            foreach (var group in groups)
            {
                // Remove all Rights, including "change" and "delete", otherwise change can only be set via ACL directly 
                directorySecurity.RemoveAccessRule(new FileSystemAccessRule(
                    group.Principal.SamAccountName,
                    FileSystemRights.ReadData
                    | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes
                    | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.ReadAttributes
                    | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ReadPermissions | FileSystemRights.ChangePermissions
                    | FileSystemRights.TakeOwnership,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    accessControl));

                // Add
                directorySecurity.AddAccessRule(new FileSystemAccessRule(
                    group.Principal.SamAccountName,
                    group.FileSystemRights,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    accessControl));
            }

            directoryInfo.SetAccessControl(directorySecurity);
        }

        private static void ManageAccessForFolder(string folder, PrincipalRights group, AccessControlType accessControl)
        {
            var groups = new List<PrincipalRights>();
            groups.Add(group);
            ManageAccessForFolder(folder, groups, accessControl);
        }

        /// <summary>
        /// Same flow as above, but without inheritance, so the rules cover only the folder itself.
        /// The removal mask leaves out WriteExtendedAttributes, WriteAttributes, ChangePermissions
        /// and TakeOwnership, so those bits in an existing rule of the same type are kept and the
        /// new rule is merged in. ProtectFolder uses this overload.
        /// </summary>
        private static void ManageAccessForFolder(string folder, IEnumerable<PrincipalRights> groups, AccessControlType accessControl)
        {
            var directoryInfo = Directory.CreateDirectory(folder);
            var directorySecurity = directoryInfo.GetAccessControl();

            foreach (var group in groups)
            {
                // Remove all Rights, including "change" and "delete", otherwise change can only be set via ACL directly 
                directorySecurity.RemoveAccessRule(new FileSystemAccessRule(
                    group.Principal.SamAccountName,
                    FileSystemRights.ReadData
                    | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes
                    | FileSystemRights.ExecuteFile | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.ReadAttributes
                    | FileSystemRights.Delete | FileSystemRights.ReadPermissions,
                    InheritanceFlags.None,
                    PropagationFlags.None,
                    accessControl));

                // Add
                directorySecurity.AddAccessRule(new FileSystemAccessRule(
                    group.Principal.SamAccountName,
                    group.FileSystemRights,
                    InheritanceFlags.None,
                    PropagationFlags.None,
                    accessControl));
            }

            directoryInfo.SetAccessControl(directorySecurity);
        }

        /// <summary>
        /// Strips read, write, execute, delete and read-permission bits from the principal's
        /// inheritable allow rules on the folder, using only the Principal of each entry. Deny
        /// rules, rules with other inheritance flags and bits outside this mask stay. The folder is
        /// created if missing.
        /// </summary>
        private static void RemoveRightsFromFolder(string folder, IEnumerable<PrincipalRights> groups)
        {
            var directoryInfo = Directory.CreateDirectory(folder);
            var directorySecurity = directoryInfo.GetAccessControl();

            foreach (var group in groups)
            {
                // Remove all Rights, including "change" and "delete", otherwise change can only be set via ACL directly 
                directorySecurity.RemoveAccessRule(new FileSystemAccessRule(
                    group.Principal.SamAccountName,
                    FileSystemRights.ReadData
                    | FileSystemRights.WriteData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.ExecuteFile |  FileSystemRights.ReadAttributes |FileSystemRights.Delete | FileSystemRights.ReadPermissions,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
            }

            directoryInfo.SetAccessControl(directorySecurity);
        }

        /// <summary>
        /// Grants each principal its rights plus ReadAndExecute and ReadData as an allow rule,
        /// after stripping read and write bits from any existing allow rule with the same
        /// inheritance. InheritPermissions chooses between rules inherited by subfolders and files
        /// and rules for this folder alone. A principal passed with no rights still ends up with
        /// ReadAndExecute. A failed removal is logged and the add still happens. The folder is
        /// created when missing, which is how CreateFolder makes new folders.
        /// </summary>
        private static void AdjustRightsForFolder(string folder, IEnumerable<PrincipalRights> groups, bool InheritPermissions)
        {
            var directoryInfo = Directory.CreateDirectory(folder);
            var directorySecurity = directoryInfo.GetAccessControl();

            foreach (var group in groups)
            {

                if (InheritPermissions)
                {
                    // Remove all Rights, including "change" and "delete", otherwise change can only be set via ACL directly
                    try
                    {
                        directorySecurity.RemoveAccessRule(new FileSystemAccessRule(
                            group.Principal.SamAccountName,
                            FileSystemRights.ReadData
                            | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes
                            | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes
                            | FileSystemRights.WriteAttributes | FileSystemRights.ReadPermissions,
                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow));
                    }
                    catch (Exception ex)
                    {
                        LogService.WriteError(new Exception("Dateisystem-Berechtigung konnte im Verzeichnis " + folder + " nicht entfernt werden!\n\n" + ex.Message + ex.StackTrace));
                    }

                    // Add
                    directorySecurity.AddAccessRule(new FileSystemAccessRule(
                        group.Principal.SamAccountName,
                        group.FileSystemRights | FileSystemRights.ReadAndExecute | FileSystemRights.ReadData,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow));
                }
                else
                {
                    // Remove all Rights, including "change" and "delete", otherwise change can only be set via ACL directly
                    try
                    {
                        directorySecurity.RemoveAccessRule(new FileSystemAccessRule(
                        group.Principal.SamAccountName,
                        FileSystemRights.ReadData
                        | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes
                        | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes
                        | FileSystemRights.WriteAttributes | FileSystemRights.ReadPermissions,
                        InheritanceFlags.None,
                        PropagationFlags.None,
                        AccessControlType.Allow));
                    }
                    catch (Exception ex)
                    {
                        LogService.WriteError(new Exception("Dateisystem-Berechtigung konnte im Verzeichnis " + folder + " nicht entfernt werden!\n\n" + ex.Message + ex.StackTrace));
                    }

                    // Add
                    directorySecurity.AddAccessRule(new FileSystemAccessRule(
                        group.Principal.SamAccountName,
                        group.FileSystemRights | FileSystemRights.ReadAndExecute | FileSystemRights.ReadData,
                        InheritanceFlags.None,
                        PropagationFlags.None,
                        AccessControlType.Allow));
                }
            }

            directoryInfo.SetAccessControl(directorySecurity);
        }

        /// <summary>
        /// Returns false and changes nothing when the folder already exists, so callers that need
        /// rights on an existing folder call AdjustRightsForFolder themselves. Otherwise
        /// AdjustRightsForFolder creates the folder and grants rights, and the method returns true.
        /// A null or empty path throws.
        /// </summary>
        private static bool CreateFolder(string folder, IEnumerable<PrincipalRights> groups, bool InheritPermissionsToSub)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            if (folder.Length == 0)
            {
                throw new ArgumentException("Ungültiger Pfad");
            }

            if (Directory.Exists(folder))
            {
                return false;
            }

            AdjustRightsForFolder(folder, groups, InheritPermissionsToSub);

            // Any new folder whose path contains the teacher segment, whether a teacher's own
            // folder under Benutzer or the school's teacher exchange folder, gets an inherited
            // deny of Modify for G_Schueler. This happens only at creation, not for folders that
            // already exist.
            if (folder.Contains(TeacherFolder))
            {
                var ctx = new PrincipalContext(ContextType.Domain);
                var allgroup = new List<PrincipalRights>();
                var globalGroup = GroupPrincipal.FindByIdentity(ctx, "G_Schueler") ?? CreateGroup(ctx, "G_Schueler");

                if (globalGroup != null)
                {
                    allgroup.Add(new PrincipalRights { Principal = globalGroup, FileSystemRights = FileSystemRights.Modify });
                }

                ManageAccessForFolderAndSubfolder(folder, allgroup, AccessControlType.Deny);
            }

            return true;
        }

        /// <summary>
        /// The recursive delete runs on a thread-pool task that is not awaited. The method returns
        /// at once, and errors such as locked files are only logged, so callers like RemoveFolder
        /// report success before the folder is gone.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            _ = Task.Run(() =>
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch (Exception ex)
                {
                    LogService.WriteError(ex);
                }
            });
        }


        /// <summary>
        /// Subdirectories are deleted in the background, while files directly in path are deleted
        /// synchronously. A file that cannot be deleted throws to the caller, and later files stay
        /// in place.
        /// </summary>
        public static void CleanDirectory(string path)
        {
            // Delete subdiretories    
            var directories = Directory.EnumerateDirectories(path);
            foreach (var directory in directories)
            {
                DeleteDirectory(directory);
            }

            // Delete files in a directory 
            var files = Directory.EnumerateFiles(path);
            foreach (var file in files)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Erstellt eine neue AD-Gruppe, wenn nötig
        /// </summary>
        /// <param name="ctx">Benutzerkontext</param>
        /// <param name="groupName">Gruppenname des AD</param>
        /// <returns>Gruppenkonto</returns>
        private static GroupPrincipal CreateGroup(PrincipalContext ctx, string groupName)
        {
            // Creates the group through ConnectionController with type Fileshare, then looks it up
            // again. The lookup can return null, which is why callers test the result before using
            // it.
            var r = new ConnectionController();
            r.AddGroup(groupName, null, GroupType.Fileshare);

            return GroupPrincipal.FindByIdentity(ctx, groupName);
        }

        /// <summary>
        /// Erstellt eine neue AD-Gruppe, wenn nötig
        /// </summary>
        /// <param name="ctx">Benutzerkontext</param>
        /// <param name="groupName">Gruppenname des AD</param>
        /// <param name="userName">Bei Benutzerordnergruppen den Benutzername</param>
        /// <returns>Gruppenkonto</returns>
        private static GroupPrincipal CreateGroup(PrincipalContext ctx, string groupName, string userName)
        {
            var r = new ConnectionController();
            r.AddGroup(groupName, null, GroupType.Fileshare);

            // The group is created before userName is checked, so a null userName throws after the
            // group already exists, leaving it without members.
            if (userName == null)
            {
                throw new NullReferenceException("Der Benutzername muss vorhanden sein, damit der Benutzer der Gruppe hinzugefügt werden kann");
            }

            var grp = GroupPrincipal.FindByIdentity(ctx, groupName);
            var usr = UserPrincipal.FindByIdentity(ctx, userName);

            grp.Members.Add(usr);
            grp.Save();

            return GroupPrincipal.FindByIdentity(ctx, groupName);
        }

        /// <summary>
        /// Adds "letter: value" from the item's "Netzlaufwerk" field when that field is present and
        /// not empty; otherwise the list is unchanged.
        /// </summary>
        private static void GetMySiteNetworkDrive(List<string> networkDrives, SPListItem item, string driveLetter)
        {
            if ((item["Netzlaufwerk"] != null) && !string.IsNullOrEmpty(item["Netzlaufwerk"].ToString()))
            {
                var tmpDriveMapping = string.Format("{0}: {1}", driveLetter, item["Netzlaufwerk"].ToString());
                networkDrives.Add(tmpDriveMapping);
            }
        }

        /// <summary>
        /// Reads "RootFolder" from the app settings and makes sure it ends with a backslash, e.g.
        /// "R:\Data" becomes "R:\Data\", so callers can append segments directly. A missing or
        /// empty setting throws.
        /// </summary>
        public static string GetRootFolder()
        {
            var rootFolder = ConfigurationManager.AppSettings["RootFolder"];

            if (string.IsNullOrEmpty(rootFolder))
            {
                throw new Exception("AppSetting 'RootFolder' not found in web.config");
            }

            if (!rootFolder.EndsWith("\\"))
            {
                rootFolder = rootFolder + @"\";
            }

            return rootFolder;
        }

        /// <summary>
        /// Same rule for "AppsRootFolder": a trailing backslash is added, and a missing or empty
        /// setting throws.
        /// </summary>
        public static string GetAppsRootFolder()
        {
            var appsRootFolder = ConfigurationManager.AppSettings["AppsRootFolder"];

            if (string.IsNullOrEmpty(appsRootFolder))
            {
                throw new Exception("AppSetting 'AppsRootFolder' not found in web.config");
            }

            if (!appsRootFolder.EndsWith("\\"))
            {
                appsRootFolder = appsRootFolder + @"\";
            }

            return appsRootFolder;
        }

        /// <summary>
        /// These fixed sub-roots repeat the segments of ExamFolder, UserFolder with StudentFolder
        /// or TeacherFolder, and ExchangeFolder, each with a trailing backslash.
        /// </summary>
        public static string GetExamShareRootFolder()
        {
            return GetRootFolder() + @"Klassenarbeiten\";
        }

        public static string GetStudentShareRootFolder()
        {
            return GetRootFolder() + @"Benutzer\Schueler\";
        }

        public static string GetTeacherShareRootFolder()
        {
            return GetRootFolder() + @"Benutzer\Lehrer\";
        }

        public static string GetShareRootFolder()
        {
            return GetRootFolder() + @"Tausch\";
        }

        /// <summary>
        /// Handles the two folders a class owns: its folder under the student user tree and its
        /// exchange folder. Both names put the year first: school "GS", class "5a" and year "Y"
        /// give root\Benutzer\Schueler\GS\Y_GS_5a and root\Tausch\GS\Klassen\Y_GS_5a. The first
        /// folder gets rights for itself only, the exchange folder gets inherited rights. The
        /// results are combined with a non-short-circuit AND, so both folders are always handled,
        /// and true means both were created or both removed.
        /// </summary>
        private static bool PerformClassFolderOperation(
            string schoolType,
            string className,
            string year,
            bool remove,
            IList<PrincipalRights> groups)
        {
            // Set root
            var rootFolder = GetRootFolder();

            // Create base folder identifier
            var classFolder = string.Format(@"{0}{1}\{2}\{3}\{5}_{3}_{4}", rootFolder, UserFolder, StudentFolder, Common.RemoveSpecialCharacters(schoolType), Common.RemoveSpecialCharacters(className),
                year);

            // Perform operation on base server folder
            var processed = remove ? RemoveFolder(classFolder) : CreateFolder(classFolder, groups, false);
            // ProtectFolder skips folders that do not exist, so on removal it acts only if the
            // background delete has not finished yet.
            ProtectFolder(classFolder);

            // Create base share folder identifier
            classFolder = string.Format(@"{0}{1}\{2}\{3}\{5}_{2}_{4}", rootFolder, ExchangeFolder, Common.RemoveSpecialCharacters(schoolType), ClassesFolder, Common.RemoveSpecialCharacters(className), year);

            // Perform operation on base client folder
            processed &= remove ? RemoveFolder(classFolder) : CreateFolder(classFolder, groups, true);

            // When creating, the class student group (index 1) is denied changing attributes,
            // deleting, and altering permissions or owner on the exchange folder itself. The
            // teacher group (index 0) gets inherited Modify there, which replaces the
            // ReadAndExecute it was granted with. This block runs whatever CreateFolder returned,
            // so an existing folder gets these rules too.
            if (groups != null)
            {
                ManageAccessForFolder(
                    classFolder,
                    new PrincipalRights
                    {
                        Principal = groups[1].Principal,
                        FileSystemRights = FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes
                                           | FileSystemRights.Delete | FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership
                    }, AccessControlType.Deny);

                ManageAccessForFolderAndSubfolder(classFolder, new PrincipalRights { Principal = groups[0].Principal, FileSystemRights = FileSystemRights.Modify }, AccessControlType.Allow);
            }

            ProtectFolder(classFolder);

            return processed;
        }

        /// <summary>
        /// Denies both global groups WriteExtendedAttributes, WriteAttributes, Delete,
        /// ChangePermissions and TakeOwnership on the folder itself, without inheritance, while
        /// rights on its contents come from other rules. Missing folders are skipped without a
        /// message. Both groups are created if they do not exist.
        /// </summary>
        private static void ProtectFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                // Configure Ownership
                var ctx = new PrincipalContext(ContextType.Domain);
                var protectPrincipals = new List<PrincipalRights>();
                // Create Adminstration Groups FIRST
                var globalGroupTeacher = GroupPrincipal.FindByIdentity(ctx, "G_Lehrer") ?? CreateGroup(ctx, "G_Lehrer");

                var globalGroupStudent = GroupPrincipal.FindByIdentity(ctx, "G_Schueler") ?? CreateGroup(ctx, "G_Schueler");

                protectPrincipals.Add(new PrincipalRights { Principal = globalGroupTeacher, FileSystemRights = FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership });
                protectPrincipals.Add(new PrincipalRights { Principal = globalGroupStudent, FileSystemRights = FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership });

                ManageAccessForFolder(folder, protectPrincipals, AccessControlType.Deny);
            }
        }

        /// <summary>
        /// The path is root\Tausch\school\_Projekte\project. A new folder gets inherited rights for
        /// the project groups, and the folder is then protected.
        /// </summary>
        private static bool PerformProjectFolderOperation(
            string schoolType,
            string projectName,
            bool remove,
            IEnumerable<PrincipalRights> groups)
        {
            // Set root
            var rootFolder = GetRootFolder();

            // Create base folder identifier
            var projectFolder = string.Format(@"{0}{1}\{2}\{3}\{4}", rootFolder, ExchangeFolder, Common.RemoveSpecialCharacters(schoolType), "_Projekte", Common.RemoveSpecialCharacters(projectName));

            // Perform operation on base folder
            var processed = remove ? RemoveFolder(projectFolder) : CreateFolder(projectFolder, groups, true);
            ProtectFolder(projectFolder);
            return processed;
        }

        private static bool PerformStudentExamFolderOperation(
            string userName,
            string examId,
            bool remove,
            IEnumerable<PrincipalRights> groups)
        {
            // Set root
            var rootFolder = GetRootFolder();

            // Create base folder identifier
            var teacherFolder = string.Format(@"{0}{1}\{2}\{3}", rootFolder, ExamFolder, examId, userName);

            // Perform operation on base folder
            var processed = remove ? RemoveFolder(teacherFolder) : CreateFolder(teacherFolder, groups, true);
            ProtectFolder(teacherFolder);
            return processed;
        }

        /// <summary>
        /// Creates or removes six folders for a school: its student and teacher parents under
        /// Benutzer, and under Tausch the school folder, Klassen, Schulweit and the teacher
        /// exchange folder. Each folder is protected after it is handled.
        /// </summary>
        private static bool PerformSchoolFolderOperation(string schoolType, bool remove)
        {
            // Set root
            var rootFolder = GetRootFolder();
            var pPrincipals = new List<PrincipalRights>();
            var lPrincipals = new List<PrincipalRights>();
            var sPrincipals = new List<PrincipalRights>();
            var ctx = new PrincipalContext(ContextType.Domain);

            schoolType = Common.RemoveSpecialCharacters(schoolType);

            var tmpGroupName = "G_Lehrer_" + schoolType;
            var teacherGroup = GroupPrincipal.FindByIdentity(ctx, tmpGroupName) ?? CreateGroup(ctx, tmpGroupName);
            tmpGroupName = "G_Schueler_" + schoolType;
            var globalstudentGroup = GroupPrincipal.FindByIdentity(ctx, tmpGroupName) ?? CreateGroup(ctx, tmpGroupName);

            // pPrincipals grants the teacher group Modify for folders teachers write to.
            // lPrincipals grants it read only, for the teacher user parent. sPrincipals lets both
            // groups read the parents that students must pass through.
            pPrincipals.Add(new PrincipalRights { Principal = teacherGroup, FileSystemRights = FileSystemRights.Modify });
            lPrincipals.Add(new PrincipalRights { Principal = teacherGroup, FileSystemRights = FileSystemRights.ReadAndExecute });
            sPrincipals.Add(new PrincipalRights { Principal = teacherGroup, FileSystemRights = FileSystemRights.ReadAndExecute });
            sPrincipals.Add(new PrincipalRights { Principal = globalstudentGroup, FileSystemRights = FileSystemRights.ReadAndExecute });

            var folder = string.Format(@"{0}{1}\{2}\{3}", rootFolder, UserFolder, StudentFolder, schoolType);

            // Each step is combined with & rather than &&, so every folder is visited even after
            // one fails. The result is true only when all six were newly created or all six
            // removed.
            var processed = remove ? RemoveFolder(folder) : CreateFolder(folder, sPrincipals, false);
            ProtectFolder(folder);

            // This path contains the teacher segment, so CreateFolder also adds the G_Schueler
            // Modify deny when the folder is new.
            folder = string.Format(@"{0}{1}\{2}\{3}", rootFolder, UserFolder, TeacherFolder, schoolType);

            processed = (remove ? RemoveFolder(folder) : CreateFolder(folder, lPrincipals, false)) & processed;
            ProtectFolder(folder);

            folder = string.Format(@"{0}{1}\{2}", rootFolder, ExchangeFolder, schoolType);

            processed = (remove ? RemoveFolder(folder) : CreateFolder(folder, sPrincipals, false))
                        & processed;
            ProtectFolder(folder);

            folder = string.Format(@"{0}{1}\{2}\{3}", rootFolder, ExchangeFolder, schoolType, ClassesFolder);

            processed = (remove ? RemoveFolder(folder) : CreateFolder(folder, sPrincipals, false))
                        & processed;
            ProtectFolder(folder);

            folder = string.Format(@"{0}{1}\{2}\{3}", rootFolder, ExchangeFolder, schoolType, "Schulweit");

            processed = (remove ? RemoveFolder(folder) : CreateFolder(folder, pPrincipals, true)) & processed;
            ProtectFolder(folder);

            // Schulweit also gives the school's student group inherited read access, in addition
            // to the teacher group's Modify.
            ManageAccessForFolderAndSubfolder(folder, new PrincipalRights { Principal = globalstudentGroup, FileSystemRights = FileSystemRights.ReadAndExecute }, AccessControlType.Allow);

            folder = string.Format(@"{0}{1}\{2}\{3}", rootFolder, ExchangeFolder, schoolType, TeacherFolder);

            // The school's teacher exchange folder. Its path also contains the teacher segment, so
            // a new folder here denies G_Schueler Modify as well.
            processed = (remove ? RemoveFolder(folder) : CreateFolder(folder, pPrincipals, true)) & processed;
            ProtectFolder(folder);

            return processed;
        }

        private static bool PerformStudentFolderOperation(
            string schoolType,
            string className,
            string userName,
            bool remove,
            IEnumerable<PrincipalRights> groups)
        {
            var ctx = new PrincipalContext(ContextType.Domain);
            // Set root
            var rootFolder = GetRootFolder();

            // Create base folder identifier
            var classFolder = string.Format(@"{0}{1}\{2}\{3}\{5}_{3}_{4}", rootFolder, UserFolder, StudentFolder, schoolType, className, Common.CurrentSchoolYear);

            // Create base folder identifier
            var studentFolder = string.Format(@"{0}{1}\{2}\{3}\{5}_{3}_{4}\{6}", rootFolder, UserFolder, StudentFolder, schoolType, className, Common.CurrentSchoolYear, userName);

            if (!remove && !Directory.Exists(classFolder))
            {
                AddClassFolder(schoolType, className, Common.CurrentSchoolYear);
            }

            // Perform operation on base folder
            var processed = remove ? RemoveFolder(studentFolder) : CreateFolder(studentFolder, groups, true);
            // Rights and protection are applied only when creating; on removal the folder is only
            // queued for deletion.
            if (!remove)
            {
                var student = UserPrincipal.FindByIdentity(ctx, userName);
                if (student != null)
                {
                    // The student keeps Modify from CreateFolder but is denied changing
                    // permissions or taking ownership anywhere in the folder tree, so the student
                    // cannot alter the ACL set here. This is applied even when the folder already
                    // existed.
                    ManageAccessForFolderAndSubfolder(studentFolder,
                       new PrincipalRights
                       {
                           Principal = student,
                           FileSystemRights = FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership
                       }, AccessControlType.Deny);
                }

                ProtectFolder(studentFolder);
            }
            return processed;
        }

        private static bool PerformTeacherFolderOperation(
            string schoolType,
            string username,
            bool remove,
            IEnumerable<PrincipalRights> groups)
        {
            // Set root
            var rootFolder = GetRootFolder();

            // Create base folder identifier
            var teacherFolder = string.Format(@"{0}{1}\{2}\{3}\{4}", rootFolder, UserFolder, TeacherFolder, Common.RemoveSpecialCharacters(schoolType), username);

            // Perform operation on base folder
            var processed = remove ? RemoveFolder(teacherFolder) : CreateFolder(teacherFolder, groups, true);
            ProtectFolder(teacherFolder);

            return processed;
        }

        /// <summary>
        /// Returns false when the folder does not exist. Otherwise it queues a background delete
        /// and returns true at once, before the deletion finishes and even if it fails later.
        /// </summary>
        private static bool RemoveFolder(string folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            if (folder.Length == 0)
            {
                throw new ArgumentException("Ungültiger Pfad");
            }

            if (!Directory.Exists(folder))
            {
                return false;
            }

            DeleteDirectory(folder);
            return true;
        }


        /// <summary>
        /// Validiert das Benutzer-Item
        /// </summary>
        /// <param name="item">Basis-Item der SharePoint-Datenbank</param>
        /// <param name="userName">Benutzername</param>
        /// <returns>Wahr, wenn Eintrag mit dem Benutzernamen korreliert. Ansonsten falsch.</returns>
        private static bool ValidateUserItem(SPItem item, string userName)
        {
            // Compares the item's "Benutzername" field with userName, ignoring surrounding
            // whitespace and case. A missing field counts as no match.
            if (item["Benutzername"] == null)
            {
                return false;
            }

            if (item["Benutzername"].ToString().Trim().ToLower() != userName.Trim().ToLower())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Berechtigung und Netzlaufwerke für den den Benutzer liefern
        /// </summary>
        /// <param name="userName">Benutzername</param>
        /// <returns>Liste von Netzlaufwerken</returns>
        internal List<string> GetNetworkDrives(string userName)
        {
            // Tries the roles in order (student, teacher, default), and the first non-empty list
            // wins. A found student or teacher always gets T and K, so an empty list means the
            // user was not found or the lookup failed, and the next role is tried.
            var networkDrives = new List<string>();

            try
            {
                networkDrives = AddStudentSharepointDrives(userName);

                if (networkDrives.Count > 0)
                {
                    return networkDrives;
                }

                networkDrives = AddTeacherSharepointDrives(userName);

                if (networkDrives.Count > 0)
                {
                    return networkDrives;
                }

                networkDrives = AddDefaultNetworkDrives();
                return networkDrives;
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
            }

            return networkDrives;
        }

        /// <summary>
        /// Reads the school year from the student record found by user name.
        /// </summary>
        private static string GetStudentSchoolYear(string Username)
        {
            return new StudentRepository().Find(Username).SchoolYear;
        }

        /// <summary>
        /// Copies the teacher's "_Austeilen" folder into "_Ausgeteilt\teacher\Title" inside each
        /// recipient's personal folder. Each copy is a separate robocopy process started without
        /// waiting, so the method returns while copies are still running and copy errors are not
        /// seen here. An exception while building paths or starting a process is logged and ends
        /// the loop.
        /// </summary>
        public static void ShareFilesToUsersFromPrivateFolder(string Title, Teacher Initiator, List<User> Users)
        {
            try
            {

                // Basic File-Share
                var sourceDir = GetTeacherShareRootFolder() + Initiator.School + "\\" + Initiator.Username + "\\_Austeilen";

                // Destination
                foreach (var user in Users)
                {
                    var destinationDir = string.Empty;
                    if (user.Role == UserType.Student)
                    {
                        var student = new Student(user.Username);
                        destinationDir = GetStudentShareRootFolder() + user.School + "\\" + student.SchoolYear + "_" + user.School + "_" + student.SchoolClass + "\\" + user.Username;
                    }
                    if (user.Role == UserType.Teacher)
                    {
                        destinationDir = GetTeacherShareRootFolder() + user.School + "\\" + user.Username;
                    }

                    destinationDir = destinationDir + "\\_Ausgeteilt\\" + Initiator.Username + "\\" + Title;

                    LogService.WriteInformation("Teile Dateien an Benutzer " + user.Username + " aus...");

                    if (!Directory.Exists(destinationDir))
                    {
                        _ = Directory.CreateDirectory(destinationDir);
                    }

                    // Process Class-Folder
                    var psi = new ProcessStartInfo();
                    // /E copies all subfolders, including empty ones. /copy:DAT keeps data,
                    // attributes and timestamps but not the source ACL, so the files take their
                    // rights from the destination folder. The source is left in place.
                    psi.Arguments = "\"" + sourceDir + "\" \"" + destinationDir + "\" /E /copy:DAT /R:3 /W:5";
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    psi.CreateNoWindow = true;
                    psi.FileName = "robocopy.exe";
                    _ = Process.Start(psi);
                }
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
            }
        }


        /// <summary>
        /// Copies the same source into "_Ausgeteilt" under every folder found directly inside the
        /// exam folder root\Klassenarbeiten\ID, with the ID formatted with "N". A failure for one
        /// folder is logged and the next one is tried. A missing exam folder makes
        /// EnumerateDirectories throw, which the outer catch logs. The copy processes are not
        /// awaited.
        /// </summary>
        public static void ShareFilesToExamFromPrivateFolder(string Title, Teacher Initiator, Exam exam)
        {
            try
            {

                var sourceDir = GetTeacherShareRootFolder() + Initiator.School + "\\" + Initiator.Username + "\\_Austeilen";

                var examFolder = GetExamShareRootFolder();
                var destinationDir = examFolder + exam.ID.ToString("N");


                // Destination
                foreach (var directory in Directory.EnumerateDirectories(destinationDir))
                {
                    try
                    {

                        // destinationDir is reassigned for each subfolder. The enumeration was
                        // already bound to the exam folder, so this does not change which folders
                        // the loop visits.
                        destinationDir = directory + "\\_Ausgeteilt";

                        LogService.WriteInformation("Teile Dateien an Klassenarbeit " + exam.Title + " aus...");

                        if (!Directory.Exists(destinationDir))
                        {
                            _ = Directory.CreateDirectory(destinationDir);
                        }

                        // Process Class-Folder
                        var psi = new ProcessStartInfo();
                        psi.Arguments = "\"" + sourceDir + "\" \"" + destinationDir + "\" /E /copy:DAT /R:3 /W:5";
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        psi.CreateNoWindow = true;
                        psi.FileName = "robocopy.exe";
                        _ = Process.Start(psi);
                    }
                    catch (Exception ex)
                    {
                        LogService.WriteError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
            }
        }

        /// <summary>
        /// Packs the whole exam folder into one ZIP in the teacher's "_Eingesammelt" folder,
        /// without the exam folder itself as the top entry. The file name combines exam.Created in
        /// the sortable "s" format (colons replaced by dashes) with the cleaned title. The
        /// destination folder is created outside the try block, so a failure there reaches the
        /// caller.
        /// </summary>
        public static void CollectExamFiles(Exam exam, User Initiator)
        {
            var examFolder = GetExamShareRootFolder() + exam.ID.ToString("N");
            var destinationDir = GetTeacherShareRootFolder() + Initiator.School + "\\" + Initiator.Username + "\\_Eingesammelt";

            if (!Directory.Exists(destinationDir))
            {
                _ = Directory.CreateDirectory(destinationDir);
            }
            try
            {
                System.IO.Compression.ZipFile.CreateFromDirectory(examFolder, destinationDir + "\\" + string.Format("{0:s}", exam.Created).Replace(':', '-') + "_Klassenarbeit - " + Common.RemoveSpecialCharacters(exam.Title) + ".zip", CompressionLevel.Optimal, false);
            }
            catch (PathTooLongException)
            {
                // When a path is too long for the ZIP, the files are moved instead, with robocopy
                // /MIR /MOVE, into a folder named like the ZIP without its extension. This empties
                // the exam folder, and the process is not awaited.
                LogService.WriteWarning("Die Klassenarbeit " + exam.ID.ToString("N") + " enthält zu lange Dateinamen, um eine ZIP-Datei zu erstellen. Es wird versucht die Dateien in das Lehrerverzeichnis zu verschieben");
                destinationDir = destinationDir + "\\" + string.Format("{0:s}", exam.Created).Replace(':', '-') + "_Klassenarbeit - " + Common.RemoveSpecialCharacters(exam.Title);
                var psi = new ProcessStartInfo();
                psi.Arguments = "\"" + examFolder + "\" \"" + destinationDir + "\" /copy:DAT /MIR /MOVE /R:3 /W:5";
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                psi.FileName = "robocopy.exe";
                _ = Process.Start(psi);
            }
            catch (Exception ex)
            {
                // Other errors are logged, including an existing ZIP file with the same name.
                LogService.WriteError(ex);
            }
        }
        public static void CollectShareFiles(string Title, User Initiator, List<User> Users)
        {
            try
            {

                // Zielverzeichnis
                var destinationDir = GetTeacherShareRootFolder() + Initiator.School + "\\" + Initiator.Username + "\\_Eingesammelt\\" + Title;
                var sourceDir = string.Empty;

                if (!Directory.Exists(destinationDir))
                {
                    _ = Directory.CreateDirectory(destinationDir);
                }

                // Einsammeln der Dateien
                foreach (var user in Users)
                {
                    if (user.Role == UserType.Student)
                    {
                        var student = new Student(user.Username);
                        sourceDir = GetStudentShareRootFolder() + user.School + "\\" + student.SchoolYear + "_" + user.School + "_" + student.SchoolClass + "\\" + user.Username;
                    }
                    if (user.Role == UserType.Teacher)
                    {
                        sourceDir = GetTeacherShareRootFolder() + user.School + "\\" + user.Username;
                    }

                    sourceDir = sourceDir + "\\_Ausgeteilt\\" + Initiator.Username + "\\" + Title;

                    LogService.WriteInformation("Sammle Dateien von " + user.Username + " ein...");

                    // A recipient with no such folder gets one created with a Leer.txt note, so
                    // the teacher's collection still shows a folder for that user.
                    if (!Directory.Exists(sourceDir))
                    {
                        _ = Directory.CreateDirectory(sourceDir);
                        File.WriteAllText(sourceDir + "\\Leer.txt", "Verzeichnis war beim Einsammeln leer");
                    }

                    // Process Class-Folder
                    var psi = new ProcessStartInfo();
                    // /MIR /MOVE moves the files and removes them from the source. Each user's
                    // move runs in its own robocopy process that is not awaited.
                    psi.Arguments = "\"" + sourceDir + "\" \"" + destinationDir + "\\" + user.Username + "\" /copy:DAT /MIR /MOVE /R:3 /W:5";
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    psi.CreateNoWindow = true;
                    psi.FileName = "robocopy.exe";
                    _ = Process.Start(psi);

                }
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                // Unlike the other share methods, this one rethrows errors after logging them.
                throw;
            }
        }
        public static bool UpgradeClass(string currentSchoolType, string currentClass, string currentYear, string newSchoolType, string newClass, string newYear, string Username)
        {
            LogService.WriteLog("Versetzen", "DATEISYSTEM", "Initiiere Versetzen im Dateisystem...", LogLevels.Debug, LogTypes.Filesystem);
            // Read-only group for the old class. School "GS", class "Y_5a" and year "Y" give
            // "G_Schueler_GS_5a_Y_Lesend" when RemoveSpecialCharacters leaves those parts
            // unchanged.
            var tmpGroupName = "G_Schueler_" + Common.RemoveSpecialCharacters(currentSchoolType) + "_" + Common.RemoveSpecialCharacters(currentClass.Replace(currentYear + "_", "")) + "_" + currentYear + "_Lesend";

            var principals = new List<PrincipalRights>();
            var ctx = new PrincipalContext(ContextType.Domain);
            var Student = UserPrincipal.FindByIdentity(ctx, Username);

            // Only on a year change is the student added to that read-only group and the group
            // queued for read rights on the old exchange folder. Within the same year, principals
            // stays empty.
            if (currentYear != newYear)
            {
                var globalAdminChangeClassOldYear = GroupPrincipal.FindByIdentity(ctx, tmpGroupName) ?? CreateGroup(ctx, tmpGroupName);

                if (globalAdminChangeClassOldYear != null)
                {
                    principals.Add(new PrincipalRights { Principal = globalAdminChangeClassOldYear, FileSystemRights = FileSystemRights.Read });
                }

                // add to read-only group of the old class
                if (Student != null && globalAdminChangeClassOldYear != null)
                {
                    globalAdminChangeClassOldYear.Members.Add(Student);
                    globalAdminChangeClassOldYear.Save();
                }
            }

            try
            {
                var rootFolder = GetRootFolder();
                var oldfolder = string.Format(@"{0}{1}\{2}\{3}\{5}_{3}_{4}\{6}", rootFolder, UserFolder, StudentFolder, Common.RemoveSpecialCharacters(currentSchoolType), Common.RemoveSpecialCharacters(currentClass.Replace(currentYear + "_", "")), currentYear, Username);
                var newFolder = string.Format(@"{0}{1}\{2}\{3}\{5}_{3}_{4}\{6}", rootFolder, UserFolder, StudentFolder, Common.RemoveSpecialCharacters(newSchoolType), Common.RemoveSpecialCharacters(newClass.Replace(newYear + "_", "")), newYear, Username);

                LogService.WriteLog("Versetzen", "DATEISYSTEM", "Erstelle neues Tauschlaufwerk für Klasse " + newClass + "...", LogLevels.Debug, LogTypes.Filesystem);

                // The new class folder set is built before the move, so the destination's parent
                // folder and the new class group both exist.
                AddClassFolder(newSchoolType, newClass.Replace(newYear + "_", ""), newYear);

                LogService.WriteLog("Versetzen", "DATEISYSTEM", "Verschiebe Ordner " + oldfolder + " nach " + newFolder + "...", LogLevels.Debug, LogTypes.Filesystem);

                // The move runs on a background task, so this method returns true before any files
                // have moved. Errors in MoveStudentFolder are logged there and are not returned.
                _ = Task.Run(() =>
                {
                    MoveStudentFolder(oldfolder, newFolder, Username, currentSchoolType, newSchoolType);
                });

                var oldfolderShare = string.Format(@"{0}{1}\{2}\{3}\{5}_{2}_{4}", rootFolder, ExchangeFolder, currentSchoolType, ClassesFolder, Common.RemoveSpecialCharacters(currentClass), currentYear);
                var newFolderShare = string.Format(@"{0}{1}\{2}\{3}\{5}_{2}_{4}", rootFolder, ExchangeFolder, newSchoolType, ClassesFolder, Common.RemoveSpecialCharacters(newClass), newYear);

                // This is the regular student group of the old class. The student is removed from
                // it and keeps, at most, the read access of the "_Lesend" group.
                var tmpShareGroupName = "G_Schueler_" + Common.RemoveSpecialCharacters(currentSchoolType) + "_" + Common.RemoveSpecialCharacters(currentClass.Replace(currentYear + "_", "")) + "_" + currentYear;

                // remove from old group Students
                var globalAdminChangeClassOldYearShare = GroupPrincipal.FindByIdentity(ctx, tmpShareGroupName) ?? CreateGroup(ctx, tmpShareGroupName);
                if (Student != null && globalAdminChangeClassOldYearShare != null)
                {
                    globalAdminChangeClassOldYearShare.Members.Remove(Student);
                    globalAdminChangeClassOldYearShare.Save();
                }

                LogService.WriteLog("Versetzen", "DATEISYSTEM", "Berechtigungen von Tauschlaufwerk " + oldfolderShare + " werden angepasst...", LogLevels.Debug, LogTypes.Filesystem);
                // Creating the old exchange folder makes sure it exists for the permission check
                // below.
                var di = Directory.CreateDirectory(oldfolderShare);
                var ds = di.GetAccessControl();
                // Read rights are added only when the "_Lesend" group has no readable rule yet, so
                // repeated promotions do not add duplicate rules.
                if (!PrincipalHasReadPermissions(oldfolderShare, tmpGroupName))
                {
                    AdjustRightsForFolder(oldfolderShare, principals, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return false;
            }
        }

        public static bool PrincipalHasReadPermissions(string folder, string group)
        {
            // The group name is prefixed with the fixed "MUSTERSCHULE" qualifier, because the
            // rules are read as NTAccount names of the form "prefix\name".
            group = "MUSTERSCHULE" + "\\" + group;
            var info = new DirectoryInfo(folder);
            AuthorizationRuleCollection rules = info.GetAccessControl(AccessControlSections.All).
                                                  GetAccessRules(true, true, typeof(NTAccount));
            // Both explicit and inherited rules are scanned. The first rule whose identity
            // matches, ignoring case, decides the result: true if it carries Read or ReadData
            // bits, false otherwise, even if a later rule for the same group would grant read.
            foreach (AuthorizationRule rule in rules)
            {
                if (rule.IdentityReference.Value.Equals(group, StringComparison.CurrentCultureIgnoreCase))
                {
                    if ((((FileSystemAccessRule)rule).FileSystemRights & (FileSystemRights.Read | FileSystemRights.ReadData)) > 0)
                    {
                        return true;
                    }

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches the whole student share tree, at all depths, for folders ending with className,
        /// and returns the year from the last such path that contains one. An empty className, no
        /// match, or an error when the search starts gives an empty string.
        /// </summary>
        public static string GetClassYearFromFolder(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                return string.Empty;
            }

            string result = "";
            IEnumerable<string> classFolders = null;
            try
            {
                classFolders = Directory.EnumerateDirectories(GetStudentShareRootFolder(), "*" + className, SearchOption.AllDirectories);
            }
            catch (Exception exception)
            {
                LogService.WriteError(exception);
            }

            if (classFolders == null)
            {
                return result;
            }

            foreach (string classFolder in classFolders)
            {
                if (classFolder.Contains(className) && Common.GetSchoolYearFromString(classFolder) != string.Empty)
                {
                    result = Common.GetSchoolYearFromString(classFolder);
                }
            }

            return result;
        }
        internal static bool MoveTeacherFolder(string currentSchoolType, string newSchoolType, string userName)
        {
            try
            {
                var rootFolder = GetRootFolder();

                string fromFolder = rootFolder + @"Benutzer\Lehrer\" + Common.RemoveSpecialCharacters(currentSchoolType) + "\\" + userName;
                string toFolder = rootFolder + @"Benutzer\Lehrer\" + Common.RemoveSpecialCharacters(newSchoolType) + "\\" + userName;

                MoveTeacherFolderAndPermission(fromFolder, toFolder, userName, currentSchoolType, newSchoolType);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        internal static void MoveTeacherFolderAndPermission(string sourceDir, string destinationDir, string userName, string oldSchool, string newSchool)
        {
            var principals = new List<PrincipalRights>();
            var removerights = new List<PrincipalRights>();

            var ctx = new PrincipalContext(ContextType.Domain);
            var teacher = UserPrincipal.FindByIdentity(ctx, userName);

            if (teacher != null)
            {
                principals.Add(new PrincipalRights { Principal = teacher, FileSystemRights = FileSystemRights.Modify });
            }

            // If there is no old folder to move, a new teacher folder is created under the new
            // school instead.
            if (Directory.Exists(sourceDir))
            {
                try
                {
                    // Creating and then deleting the destination builds its missing parent folders
                    // while leaving the final folder free, because Directory.Move fails when the
                    // target already exists.
                    var di = Directory.CreateDirectory(destinationDir);
                    var pi = di.Parent;
                    di.Delete();
                    Directory.Move(sourceDir, destinationDir);

                    AdjustRightsForFolder(destinationDir, principals, true);
                    RemoveRightsFromFolder(destinationDir, removerights);
                }
                catch (Exception ex)
                {
                    // Errors are logged, not thrown, so MoveTeacherFolder still returns true.
                    LogService.WriteError(new Exception("Fehler beim Verschieben des Lehrerverzeichnisses von " + userName + ": "+ex.Message+ex.StackTrace+""));
                }
            }
            else
            {
                // Lehrer Ordner erstellen wenn nicht vorhanden
                AddTeacherFolder(newSchool, userName);
            }
        }
    }
}
