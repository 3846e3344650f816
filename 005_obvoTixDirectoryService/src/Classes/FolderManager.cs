/*
 * Creates, deletes, moves and re-permissions a school file server's user, exchange and exam folder
 * trees, keyed by school type, class, school year and user, and builds network-drive mapping
 * strings for users. Public entry points look up or create domain groups through a domain
 * PrincipalContext, build PrincipalRights lists, and pass them to the Perform…FolderOperation
 * helpers. Those helpers build paths under GetRootFolder() and call CreateFolder or RemoveFolder,
 * then ProtectFolder. Folder ACL changes go through four helpers that read the folder's security,
 * strip a fixed right set per account, add the requested rights and write the security back in one
 * call. School years are parsed from names and paths by GetSchoolYearFromString and put in front
 * of class folder names as "year_".
 */
#region

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using Microsoft.SharePoint;
using obvoTix.DirectoryService.Common;
using obvoTix.DirectoryService.Services;
using obvoTix.Shared.Enums;
using obvoTix.Shared.ErrorHandling;

#endregion

namespace obvoTix.DirectoryService.Classes
{
    /// <summary>
    ///     This manages all the folders
    /// </summary>
    public class FolderManager
    {
        #region Declarations

        // Declarations
        const string ClassesFolder = "Klassen";
        const string CommonFolder = "Allgemein";
        /// <summary>
        /// Shared by every catch block that reports through ProcessError; one static instance
        /// serves all calls.
        /// </summary>
        private static ErrorLogHandling errorLogHandling = new ErrorLogHandling();
        /// <summary>
        /// Path segments appended to the result of GetRootFolder(): user folders sit under
        /// UserFolder plus StudentFolder or TeacherFolder, shared folders under ExchangeFolder with
        /// ClassesFolder below each school, and exam folders under ExamFolder.
        /// </summary>
        const string ExchangeFolder = "Tausch";
        const string StudentFolder = "Schueler";
        const string TeacherFolder = "Lehrer";
		const string ExamFolder = "Klassenarbeiten";

        const string UserFolder = "Benutzer";

        #endregion

        #region Add functions

        /// <summary>
        /// Ensures that the global teacher and student groups, the school's teacher and student
        /// groups and the per-class student group exist. It gives the school's student group read
        /// access on the school, school-wide and class-parent exchange folders, then has
        /// PerformClassFolderOperation create the class user folder and exchange folder. The
        /// teacher group must stay first in the list passed on, because PerformClassFolderOperation
        /// grants Modify on the exchange folder to groups[0]. Only that last call decides the
        /// return value; the exchange folder steps before it report nothing.
        /// </summary>
        public static bool AddClassFolder(string schoolType, string className, string year)
        {
            // Declarations
            var rootFolder = GetRootFolder();
            var modifyGroup = new List<PrincipalRights>();
            var readGroup = new List<PrincipalRights>();
            var listNetworkdrive = new List<PrincipalRights>();
			var ctx = new PrincipalContext(ContextType.Domain);

            //For old tables where years were added to classname
            if (GetSchoolYearFromString(className) != string.Empty)
            {
                // Class names stored with a year prefix are reduced to the bare name, so the year
                // appears only once in folder and group names. Example: "2019_5a" yields "2019"
                // and becomes "5a". A name without a prefix makes GetSchoolYearFromString write an
                // error log entry and return an empty string, and the name is kept.
                className = className.Replace(GetSchoolYearFromString(className) + "_", "");
            }

            //create needed G_Lehrer and G_Schueler
            if (GroupPrincipal.FindByIdentity(ctx, "G_Lehrer") == null) CreateGroup(ctx, "G_Lehrer");
            // ProtectFolder and CreateFolder look up G_Lehrer and G_Schueler by exactly these
            // names, so both are created here before any folder is built.
            if (GroupPrincipal.FindByIdentity(ctx, "G_Schueler") == null) CreateGroup(ctx, "G_Schueler");

            // G_Lehrer_SchoolType
            var userGroup = "G_Lehrer_" + RemoveSpecialCharacters(schoolType);
            // FindByIdentity returns null when the group is absent, and the ?? operator then
            // creates it. CreateGroup returns a fresh lookup that can itself be null, which is why
            // each group is tested for null below.
            var groupTeacher = GroupPrincipal.FindByIdentity(ctx, userGroup) ??
                               CreateGroup(ctx, userGroup);

            // G_Schueler_SchoolType
            userGroup = "G_Schueler_" + RemoveSpecialCharacters(schoolType);
            var groupStudent = GroupPrincipal.FindByIdentity(ctx, userGroup) ??
                               CreateGroup(ctx, userGroup);

            // G_Schueler_SchoolType_Class_Year
            userGroup = "G_Schueler_" + RemoveSpecialCharacters(schoolType) + "_" + RemoveSpecialCharacters(className) +
                        "_" + year;
            // Example: schoolType "Real Schule", className "5a" and year "2019" give
            // "G_Schueler_Real-Schule_5a_2019", because RemoveSpecialCharacters turns spaces into
            // hyphens.
            var groupStudentClass = GroupPrincipal.FindByIdentity(ctx, userGroup) ??
                                    CreateGroup(ctx, userGroup);

            //Sets rights for Teacher
            if (groupTeacher != null)
            {
                modifyGroup.Add(new PrincipalRights
                {
                    Principal = groupTeacher,
                    FileSystemRights = FileSystemRights.Modify
                });
            }
            if (groupStudentClass != null)
            {
                modifyGroup.Add(new PrincipalRights
                {
                    Principal = groupStudentClass,
                    FileSystemRights = FileSystemRights.Modify
                });
            }
            if (groupStudent != null)
            {
                // Only the school's student group goes into readGroup. The three exchange folders
                // below therefore get ReadAndExecute for students, which AdjustRightsForFolder
                // widens with ReadData.
                readGroup.Add(new PrincipalRights
                {
                    Principal = groupStudent,
                    FileSystemRights = FileSystemRights.ReadAndExecute
                });
            }


            // Sets the exchange folders for the class
            // Set Access with Schulname/Klassenname name (ohne Schulabschluss)
            var exchangeFolder = string.Format("{0}{1}\\{2}", rootFolder, ExchangeFolder,
                                               RemoveSpecialCharacters(schoolType));
            // CreateFolder returns false and changes nothing when the folder already exists, so
            // the else branch applies the same rights to an existing folder. With false, the entry
            // covers only the folder object and is not inherited by its contents.
            if (!CreateFolder(exchangeFolder, readGroup, false))
            {
                AdjustRightsForFolder(exchangeFolder, readGroup, false);
            }

            //Sets the permissions
            ProtectFolder(exchangeFolder);

            //Create directory for all the other shared items
            var exchangeFolderOther = string.Format("{0}{1}\\{2}\\{3}", rootFolder, ExchangeFolder,
                                              RemoveSpecialCharacters(schoolType),"Schulweit" );
            // The school-wide folder and the class parent folder below get the same folder-only
            // student read entry and the same protection as the school's exchange folder.
            if (!CreateFolder(exchangeFolderOther, readGroup, false))
            {
                AdjustRightsForFolder(exchangeFolderOther, readGroup, false);
            }
            // ProtectFolder runs on new and existing folders alike and adds folder-only Deny
            // entries for the global teacher and student groups.
            ProtectFolder(exchangeFolderOther);

            // Set Access with parent class Permissions            
            var exchangeParentClassFolder = string.Format("{0}{1}\\{2}\\{3}", rootFolder, ExchangeFolder,
                                                          RemoveSpecialCharacters(schoolType), ClassesFolder);
            if (!CreateFolder(exchangeParentClassFolder, readGroup, false))
            {
                AdjustRightsForFolder(exchangeParentClassFolder, readGroup, false);
            }
            ProtectFolder(exchangeParentClassFolder);

            // This list reaches PerformClassFolderOperation. There the class student group gets
            // ReadAndExecute on the class user folder itself and inherited on the class exchange
            // folder. The teacher group at index 0 also gets those grants, plus inherited Modify
            // on the exchange folder.
            listNetworkdrive.Add(new PrincipalRights
            {
                Principal = groupTeacher,
                FileSystemRights = FileSystemRights.ReadAndExecute
            });

            listNetworkdrive.Add(new PrincipalRights
            {
                Principal = groupStudentClass,
                FileSystemRights = FileSystemRights.ReadAndExecute
            });

            // Creates the class folders perform class operation
            return PerformClassFolderOperation(RemoveSpecialCharacters(schoolType), RemoveSpecialCharacters(className),
                                               year, false, listNetworkdrive);
        }

        /// <summary>
        /// It is not possible to get the schoolyear from group when the group has been deleted, therefore read it from the folder name.
        /// </summary>
        /// <returns></returns>
        internal static string GetClassSchoolYearFromFolder(string classTitle, string schoolType)
        {
            // Searches only the top level of the school's student folder for directories whose
            // names end with classTitle. When several match, the year of the last one enumerated
            // is kept. Example: a directory ending in "\2019_5a" for classTitle "5a" gives "2019";
            // with no match the empty string is returned.
            string schoolyear = "";
            //Lookup the class folder
            var classFolder = System.IO.Directory.EnumerateDirectories(@"D:\MLData\Benutzer\Schueler\"  + schoolType, "*" +  classTitle, System.IO.SearchOption.TopDirectoryOnly);
            if (classFolder == null) return schoolyear;
            foreach (var folder in classFolder)
            {
                if (folder.Contains(classTitle))
                {
                    schoolyear = GetSchoolYearFromString(folder);
                }
            }
            return schoolyear;
        }

        /// <summary>
        /// Grants a class or project group inherited Modify on its exchange folder, then adds an
        /// inherited Deny entry chosen by StudentPermissions. For anything but a project, a missing
        /// year is taken from the folder name or from the class folders on disk and appended to the
        /// group name. Only the exact FolderType values "Project" and "Class" produce a path.
        /// Returns true whenever no exception escapes from the directory service or ACL calls.
        /// </summary>
        public static bool UpdateFolderPermissions(string FolderName,string FolderType, string schoolType, string Group, string StudentPermissions)
        {
            // Declarations
            var rootFolder = GetRootFolder();
            var modifyGroup = new List<PrincipalRights>();
            var listNetworkdrive = new List<PrincipalRights>();
            var ctx = new PrincipalContext(ContextType.Domain);
            // Empty when FolderName has no "digits_" prefix; in that case the call also writes an
            // error log entry.
            string Schuljahr = GetSchoolYearFromString(FolderName);
            // Only needed for classes and not for projects:

            if (FolderType.ToLower() != "project")
            {
                if (Schuljahr == string.Empty)
                {
                    Schuljahr = GetClassSchoolYearFromFolder(FolderName, schoolType);
                }
                if (GetSchoolYearFromGroup(Group) == string.Empty)
                {
                    // Example: Group "G_Schueler_X_5a" has no trailing "_digits", so with
                    // Schuljahr "2019" it becomes "G_Schueler_X_5a_2019", the name AddClassFolder
                    // gives the class group.
                    Group = Group + "_" + Schuljahr;
                }
            }
            // If the group still cannot be found after creation, both lists stay empty. The folder
            // is then created if missing, but its ACL gains no entries.
            var newGroup = GroupPrincipal.FindByIdentity(ctx, Group) ?? CreateGroup(ctx, Group);

            //Modify permissions if new group is available
            if (newGroup != null)
                {
                    // The Modify grant is applied through ManageAccessForFolderAndSubfolder with
                    // Allow, so every file and subfolder below the exchange folder inherits it.
                    modifyGroup.Add(new PrincipalRights
                    {
                        Principal = newGroup,
                        FileSystemRights = FileSystemRights.Modify
                    });

                    // Each case lists rights to deny, not to grant. "Read" denies writing,
                    // deleting and permission or ownership changes, so the group keeps read access
                    // from the Modify allow. "Write" and "Modify" deny only permission and
                    // ownership changes. "Nothing" denies all listed rights, and Deny entries take
                    // precedence over the Allow. Any other value adds no entry, so a Deny left by
                    // an earlier call stays in place.
                    switch (StudentPermissions)
                    {
                        case "Read":
                            listNetworkdrive.Add(new PrincipalRights
                            {
                                Principal = newGroup,
                                FileSystemRights = FileSystemRights.WriteData | // Write file
                                                   FileSystemRights.AppendData | // Write folder
                                                   FileSystemRights.WriteExtendedAttributes | // Write extended attributes
                                                   FileSystemRights.DeleteSubdirectoriesAndFiles | // Delete folder and file
                                                   FileSystemRights.WriteAttributes | // Write attributes
                                                   FileSystemRights.Delete | // Delete folder and files
                                                   FileSystemRights.ChangePermissions | // Change permissions
                                                   FileSystemRights.TakeOwnership // Take ownership
                            });
                            break;

                        case "Write":
                            listNetworkdrive.Add(new PrincipalRights
                            {
                                Principal = newGroup,
                                FileSystemRights = FileSystemRights.ChangePermissions | // Change permissions
                                                   FileSystemRights.TakeOwnership // Take ownership
                            });
                            break;

                        case "Modify":
                            listNetworkdrive.Add(new PrincipalRights
                            {
                                Principal = newGroup,
                                FileSystemRights = FileSystemRights.ChangePermissions | // Change permissions
                                                   FileSystemRights.TakeOwnership // Take ownership
                            });
                            break;

                        case "Nothing":
                            //Deny everything including read and write
                            listNetworkdrive.Add(new PrincipalRights
                            {
                                Principal = newGroup,
                                FileSystemRights = FileSystemRights.ReadData | // Read file
                                                   FileSystemRights.WriteData | // Write file
                                                   FileSystemRights.AppendData | // Write folder
                                                   FileSystemRights.ReadExtendedAttributes | // Read extended attributes
                                                   FileSystemRights.WriteExtendedAttributes | // Write extended attributes
                                                   FileSystemRights.ExecuteFile | // Execute file
                                                   FileSystemRights.DeleteSubdirectoriesAndFiles | // Delete folder and file
                                                   FileSystemRights.ReadAttributes | // Read attributes
                                                   FileSystemRights.WriteAttributes | // Write attributes
                                                   FileSystemRights.Delete | // Delete folder and files
                                                   FileSystemRights.ReadPermissions | // Read permissions
                                                   FileSystemRights.ChangePermissions | // Change permissions
                                                   FileSystemRights.TakeOwnership // Take ownership
                            });
                            break;

                        default:
                            break;
                    }
                }

                string path = "";
                // Project folders sit under the school's "_Projekte" exchange folder, the same
                // path PerformProjectFolderOperation creates.
                if (FolderType == "Project" )
                {
                    // Set Access with Schulname/Klassenname name (ohne Schulabschluss)
                    path = string.Format("{0}{1}\\{2}\\{3}\\{4}", rootFolder, ExchangeFolder, RemoveSpecialCharacters(schoolType), "_Projekte",
                                         RemoveSpecialCharacters(FolderName));
                }
                if (FolderType == "Class")
                {
                    // Set Access with parent class Permissions
                    if (GetSchoolYearFromString(FolderName) == string.Empty)
                    {                        
                        // FolderName carries no year, so the year found above is put in front.
                        // Example: FolderName "5a" with Schuljahr "2019" gives root +
                        // "Tausch\X\Klassen\2019_5a" for school X.
                        path = string.Format("{0}{1}\\{2}\\{3}\\{4}", rootFolder, ExchangeFolder,                            
                                     RemoveSpecialCharacters(schoolType), ClassesFolder,                       
                                     Schuljahr + "_" + RemoveSpecialCharacters(FolderName));
                    }
                    else
                    {
                        // FolderName already starts with its year and is used as it stands after
                        // cleaning; RemoveSpecialCharacters keeps the underscore.
                        path = string.Format("{0}{1}\\{2}\\{3}\\{4}", rootFolder, ExchangeFolder,           
                                 RemoveSpecialCharacters(schoolType), ClassesFolder,
                                 RemoveSpecialCharacters(FolderName));
                    }
                }
            //Create/Adjust/Delete Share with Permissions for folder
            ManageAccessForFolderAndSubfolder(path, modifyGroup, AccessControlType.Allow);
            // Deny entries are written after the Allow entry. For each group,
            // ManageAccessForFolderAndSubfolder first strips the broad right set from that group's
            // existing inherited Deny entries. Switching from "Nothing" to "Read", for example,
            // therefore replaces the earlier denial instead of adding to it.
            ManageAccessForFolderAndSubfolder(path, listNetworkdrive, AccessControlType.Deny);
            return true;
        }
        /// <summary>
        /// Makes the shared "_Projekte" folder directly under the exchange root readable by the
        /// global teacher and student groups and creates per-project leader and member groups.
        /// PerformProjectFolderOperation then creates the project folder under the school's
        /// exchange folder, with inherited Modify for both groups. Those inherited grants are
        /// written only when the project folder is new, because CreateFolder skips existing
        /// folders.
        /// </summary>
        public static bool AddProjectFolder(string schoolType, string projectName)
        {
            // Declarations
            var rootFolder = GetRootFolder();
            var readGroup = new List<PrincipalRights>();
            var listNetworkdrive = new List<PrincipalRights>();
            var ctx = new PrincipalContext(ContextType.Domain);

            // G_Lehrer
            var groupTeacher = GroupPrincipal.FindByIdentity(ctx, "G_Lehrer") ?? CreateGroup(ctx, "G_Lehrer");

            // G_Schueler
            var groupStudent = GroupPrincipal.FindByIdentity(ctx, "G_Schueler") ?? CreateGroup(ctx, "G_Schueler");

            // Sets rights, which groups can access a folder
            if (groupTeacher != null)
            {
                readGroup.Add(new PrincipalRights
                {
                    Principal = groupTeacher,
                    FileSystemRights = FileSystemRights.Read
                });
            }
            if (groupStudent != null)
            {
                readGroup.Add(new PrincipalRights
                {
                    Principal = groupStudent,
                    FileSystemRights = FileSystemRights.Read
                });
            }

            // Sets the exchange folders for projects
            var exchangeFolder = string.Format("{0}{1}\\{2}", rootFolder, ExchangeFolder,"_Projekte");
            // This "_Projekte" folder sits directly under the exchange root, not under a school.
            // An existing one gets the same read rights through the else branch.
            if (!CreateFolder(exchangeFolder, readGroup, false))
            {
                AdjustRightsForFolder(exchangeFolder, readGroup, false);
            }
            ProtectFolder(exchangeFolder);

            // G_Projekte_ProjectName_Leiter
            var groupPilot = "G_Projekte_" + RemoveSpecialCharacters(projectName) + "_Leiter";
            // G_Projekte_ProjectName_Mitglieder
            var groupMember = "G_Projekte_" + RemoveSpecialCharacters(projectName) + "_Mitglieder";
            // Example: projectName "Bio AG" gives "G_Projekte_Bio-AG_Leiter" and
            // "G_Projekte_Bio-AG_Mitglieder".
            var groupPilots = GroupPrincipal.FindByIdentity(ctx, groupPilot) ?? CreateGroup(ctx, groupPilot);
            var groupMembers = GroupPrincipal.FindByIdentity(ctx, groupMember) ?? CreateGroup(ctx, groupMember);

            // Pilots will get Modify permissions
            if (groupPilots != null)
            {
                // Leaders and members get the same Modify rights; CreateFolder widens both with
                // ReadAndExecute and ReadData.
                listNetworkdrive.Add(new PrincipalRights
                {
                    Principal = groupPilots,
                    FileSystemRights = FileSystemRights.Modify
                });
            }

            // Members will get Modify permissions
            if (groupMembers != null)
            {
                listNetworkdrive.Add(new PrincipalRights
                {
                    Principal = groupMembers,
                    FileSystemRights = FileSystemRights.Modify
                });
            }

            // Creates the project folder
            return PerformProjectFolderOperation(RemoveSpecialCharacters(schoolType), RemoveSpecialCharacters(projectName),
                                                 false, listNetworkdrive);
        }

        /// <summary>
        /// Cleans the school name; PerformSchoolFolderOperation cleans it again, which changes
        /// nothing, because a cleaned name has no characters left to replace.
        /// </summary>
        public static bool AddSchoolFolder(string schoolType)
        {
            // Create the school folders perform school folder operation
            return PerformSchoolFolderOperation(RemoveSpecialCharacters(schoolType), false);
        }

        /// <summary>
        /// Gives the student and the school's teacher group Modify on the student's own folder.
        /// PerformStudentFolderOperation puts the current school year in front of the class name
        /// and first creates the class folders when they are missing. A user name that cannot be
        /// found only drops the student's own entry; the folder is still created.
        /// </summary>
        public static bool AddStudentFolder(string schoolType, string className, string userName)
        {
            // Declarations           
            var listNetworkdrive = new List<PrincipalRights>();
            var ctx = new PrincipalContext(ContextType.Domain);
            var user = UserPrincipal.FindByIdentity(ctx, userName);

            // G_Lehrer_SchoolType
            var userGroup = "G_Lehrer_" + RemoveSpecialCharacters(schoolType);
            var groupTeacher = GroupPrincipal.FindByIdentity(ctx, userGroup) ??
                               CreateGroup(ctx, userGroup);

            //Adds permission for student
            if (user != null)
            {
                listNetworkdrive.Add(new PrincipalRights
                {
                    Principal = user,
                    FileSystemRights = FileSystemRights.Modify
                });
            }

            //Sets Permissions for the teacher group of the school
            if (groupTeacher != null)
            {
                listNetworkdrive.Add(new PrincipalRights
                {
                    Principal = groupTeacher,
                    FileSystemRights = FileSystemRights.Modify
                });
            }

            // Creates the user folder perform student folder operation
            return PerformStudentFolderOperation(RemoveSpecialCharacters(schoolType), RemoveSpecialCharacters(className),
                                                 userName, false, listNetworkdrive);
        }

        /// <summary>
        /// Moves a student's folder with robocopy, then removes the old school's teacher group from
        /// the destination and grants the student and the new school's teacher group inherited
        /// rights there. The ACL steps sit in the finally block, so they run even when the copy
        /// fails or the source is missing, on an empty destination created there if needed. The new
        /// teacher group entry sets no FileSystemRights, so AdjustRightsForFolder gives it only
        /// ReadAndExecute and ReadData, while the student also gets Modify.
        /// </summary>
        public static void MoveStudentFolder(string sourceDir, string destinationDir, string userName, string oldSchool, string newSchool)
        {
            var modifyGroup = new List<PrincipalRights>();
            var listNetworkdrive = new List<PrincipalRights>();
            var ctx = new PrincipalContext(ContextType.Domain);
            var user = UserPrincipal.FindByIdentity(ctx, userName);

            // G_Lehrer_SchoolType
            var newUserGroup = "G_Lehrer_" + RemoveSpecialCharacters(newSchool);
            var groupTeacherNew = GroupPrincipal.FindByIdentity(ctx, newUserGroup) ??
                               CreateGroup(ctx, newUserGroup);

            // G_Lehrer_SchoolType
            var oldUserGroup = "G_Lehrer_" + RemoveSpecialCharacters(oldSchool);
            var groupTeacherOld = GroupPrincipal.FindByIdentity(ctx, oldUserGroup) ??
                               CreateGroup(ctx, oldUserGroup);

            //Adds permission for student
            if (user != null)
            {
                modifyGroup.Add(new PrincipalRights
                {
                    Principal = user,
                    FileSystemRights = FileSystemRights.Modify
                });
            }
            //Sets Permissions for the teacher group of the new school
            if (groupTeacherNew != null)
            {
                modifyGroup.Add(new PrincipalRights
                {
                    Principal = groupTeacherNew
                    
                });
            }
            if (groupTeacherOld != null)
            {
                // Only the account matters for this entry: RemoveRightsFromFolder always removes
                // its own fixed right set and ignores the FileSystemRights value.
                listNetworkdrive.Add(new PrincipalRights
                {
                    Principal = groupTeacherOld
                });
            }

            //Moves user folder and data to new school
            try
            {
                // A missing source is only logged; the finally block still creates the destination
                // and sets its rights.
                if(Directory.Exists(sourceDir))
                {
                    try
                    {
                        // CreateDirectory also creates any missing parent folders and does nothing
                        // when the folder already exists.
                        System.IO.Directory.CreateDirectory(destinationDir);
                        var process = new ProcessStartInfo();
                        // The paths are quoted so that spaces survive. /copy:DATSOU carries data,
                        // attributes, timestamps, security, owner and auditing information; /MIR
                        // mirrors the tree; /MOVE deletes the source files and folders after
                        // copying; /R:3 /W:5 retries a failed file three times, five seconds
                        // apart.
                        process.Arguments = "\"" + sourceDir + "\" \"" + destinationDir + "\" /copy:DATSOU /MIR /MOVE /R:3 /W:5";
                        process.WindowStyle = ProcessWindowStyle.Hidden;
                        process.CreateNoWindow = true;
                        process.FileName = "robocopy.exe";
                        // Waits for robocopy to finish, so the finally block below sets rights on
                        // the destination only after all files are moved. Exit codes of 8 and
                        // above mean that copying failed.
                        using (var robocopy = Process.Start(process))
                        {
                            robocopy.WaitForExit();
                            if (robocopy.ExitCode >= 8)
                            {
                                obvoTix.DirectoryService.Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Fehler beim Verschieben von Dateien! Robocopy-Rückgabewert: " + robocopy.ExitCode, LogLevels.Error, LogTypes.Filesystem);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        obvoTix.DirectoryService.Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Fehler beim Verschieben von Dateien: " + e.Message, LogLevels.Error, LogTypes.Filesystem);
                    }
                }
                else
                {
                    obvoTix.DirectoryService.Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Quellverzeichnis " + sourceDir + " exisitiert nicht!", LogLevels.Warning, LogTypes.Filesystem);
                }
            }
            catch (Exception e)
            {
                obvoTix.DirectoryService.Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Verschieben von Dateien fehlgeschladen! " + e.Message, LogLevels.Error, LogTypes.Filesystem);
            }
            finally
            {
                // Covers an exception thrown before the directory was created; robocopy has
                // already finished here.
                if (!System.IO.Directory.Exists(destinationDir))
                {
                    obvoTix.DirectoryService.Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Erstelle leeres Zielverzeichnis " + destinationDir + ", da Dateien nicht erfolgreich kopiert werden konnten!", LogLevels.Warning, LogTypes.Filesystem);
                    System.IO.Directory.CreateDirectory(destinationDir);
                }
                obvoTix.DirectoryService.Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Entferne Berechtigungen vom Zielverzeichnis...", LogLevels.Debug, LogTypes.Filesystem);
                // Removal runs before the grant. Both helpers call Directory.CreateDirectory,
                // which does nothing here because the folder exists by now.
                RemoveRightsFromFolder(destinationDir, listNetworkdrive);
                obvoTix.DirectoryService.Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Berechtige neue Benutzer im Zielverzeichnis...", LogLevels.Debug, LogTypes.Filesystem);
                // With true the grants are inherited by everything robocopy moved in. Example: the
                // student ends with Modify|ReadAndExecute|ReadData on the whole tree.
                AdjustRightsForFolder(destinationDir, modifyGroup, true);
            }            
        }

        // Directory empty function
        static void Empty(DirectoryInfo directory)
        {
            // Clears a directory in two explicit levels: first the files directly inside it, then
            // for each subfolder its files, its own subfolders and finally the subfolder itself.
            // Each file is set to Normal first so that read-only files can be deleted. Every
            // failure is logged as a warning and the loop goes on, so one locked file does not
            // stop the rest. The directory itself is kept.
            foreach (FileInfo file in directory.GetFiles())
            {
                try
                {
                    file.Attributes = FileAttributes.Normal;
                    file.Delete();
                }
                catch (Exception e)
                {
                    obvoTix.DirectoryService.Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Datei " + file.FullName + " konnte nicht gelöscht werden! " + e.Message, LogLevels.Warning, LogTypes.Filesystem);
                }
            }
            foreach (DirectoryInfo subdirectory in directory.GetDirectories())
            {
                foreach (FileInfo file in subdirectory.GetFiles())
                {
                    try
                    {
                        file.Attributes = FileAttributes.Normal;
                        file.Delete();
                    }
                    catch (Exception e)
                    {
                        obvoTix.DirectoryService.Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Datei " + file.FullName + " konnte nicht gelöscht werden! " + e.Message, LogLevels.Warning, LogTypes.Filesystem);
                    }
                }
                foreach (DirectoryInfo subsubdirectory in subdirectory.GetDirectories())
                {
                    try
                    {
                        // DeleteDirectory runs "rd /S /Q", which removes the whole nested tree, so
                        // no deeper levels are walked here.
                        DeleteDirectory(subsubdirectory.FullName);
                    }
                    catch (Exception e)
                    {
                        obvoTix.DirectoryService.Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Ordner " + subsubdirectory.FullName + " konnte nicht gelöscht werden! " + e.Message, LogLevels.Warning, LogTypes.Filesystem);
                    }
                }
                try
                {
                    DeleteDirectory(subdirectory.FullName);
                }
                catch (Exception e)
                {
                    obvoTix.DirectoryService.Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Ordner " + subdirectory.FullName + " konnte nicht gelöscht werden! " + e.Message, LogLevels.Warning, LogTypes.Filesystem);
                }
            }
        }

        /// <summary>
        /// Copies a directory's files, and with copySubDirs its whole tree by recursion,
        /// overwriting files of the same name. Each copy is given the owner of its source file. An
        /// owner that cannot be set is logged as an error and the copy is kept. A missing source
        /// ends in DirectoryNotFoundException.
        /// </summary>
        static void DirectoryCopy( string sourceDirName, string destDirName, bool copySubDirs)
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

             // Get the file contents of the directory to copy.
             FileInfo[] files = dir.GetFiles();
             foreach (FileInfo file in files)
             {
                 // Create the path to the new copy of the file.
                 var owner = System.IO.File.GetAccessControl(file.FullName).GetOwner(typeof(System.Security.Principal.NTAccount)).ToString();
                 string temppath = Path.Combine(destDirName, file.Name);

                 // Copy the file.
                 file.CopyTo(temppath, true);

                 try
                 {
                     System.Security.AccessControl.FileSecurity fSecurity = System.IO.File.GetAccessControl(temppath);
                     System.Security.Principal.NTAccount objUser = new System.Security.Principal.NTAccount(owner.Remove(owner.IndexOf(@"\")), owner.Replace(owner.Remove(owner.IndexOf(@"\")), "").Replace(@"\", ""));
                     fSecurity.SetOwner(objUser);
                     System.IO.File.SetAccessControl(temppath, fSecurity);
                 }
                 catch (Exception ex)
                 {
                     var x = owner.Remove(owner.IndexOf(@"\"));
                     var y = owner.Replace(owner.Remove(owner.IndexOf(@"\")), "").Replace(@"\", "");
                     obvoTix.DirectoryService.Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Besitzer-Eigenschaften können für die Datei " + temppath + " nicht aktualisiert werden! (Besitzer: " + x + " - " + y + ") " + ex.Message, LogLevels.Error, LogTypes.Filesystem);
                 }
                 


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
		/// Creates the student's folder under the class's exam folder with inherited rights: Modify
		/// for the student, FullControl for the "spsqlaccess" account, and an entry for the class
		/// group, "G_" plus the cleaned class name. The class group entry sets no FileSystemRights,
		/// so AdjustRightsForFolder gives it ReadAndExecute and ReadData. Accounts that cannot be
		/// found are left out of the list.
		/// </summary>
		public static bool AddStudentExamFolder(string userName, string ClassName, string schoolType)
        {
            // Declarations
            var modifyGroup = new List<PrincipalRights>();
            var ctx = new PrincipalContext(ContextType.Domain);
            var user = UserPrincipal.FindByIdentity(ctx, userName);
            var spsql = UserPrincipal.FindByIdentity(ctx, "spsqlaccess");

            // G_Klasse
            var classGroup = "G_" + RemoveSpecialCharacters(ClassName);
            var userGroup = GroupPrincipal.FindByIdentity(ctx, classGroup) ??
                               CreateGroup(ctx, classGroup, null);

            //Modify permissions for the user
            if (user != null)
            {
                modifyGroup.Add(new PrincipalRights
                                    {
                                        Principal = user,
										FileSystemRights = FileSystemRights.Modify
									});
            }
            //Full control for the service account
            if (spsql != null)
            {
                modifyGroup.Add(new PrincipalRights
                                    {
                                        Principal = spsql,
                                        FileSystemRights = FileSystemRights.FullControl
                                    });
            }
            if (userGroup != null)
            {
                modifyGroup.Add(new PrincipalRights
                {
                    Principal = userGroup
                });  
            }

            // Creates the user folder perform student exam folder operation
            return PerformStudentExamFolderOperation(userName, ClassName, false, modifyGroup);            
        }

        /// <summary>
        /// Creates the teacher's folder under the school's teacher tree with inherited Modify for
        /// the teacher. The user name enters the path uncleaned, and PerformTeacherFolderOperation
        /// refuses it when it would resolve outside the school folder. Because the path contains
        /// the teacher segment, CreateFolder also denies G_Schueler Modify on the new folder.
        /// </summary>
        public static bool AddTeacherFolder(string schoolType, string userName)
        {
            // Declarations
            var modifyGroup = new List<PrincipalRights>();
            var ctx = new PrincipalContext(ContextType.Domain);
            var user = UserPrincipal.FindByIdentity(ctx, userName);

            //Modify group for user to have Modifu permissions
            if (user != null)
            {
                modifyGroup.Add(new PrincipalRights
                {
                    Principal = user,
                    FileSystemRights = FileSystemRights.Modify
                });
            }

            // Creates the user folder perform teacher folder operation
            return PerformTeacherFolderOperation(RemoveSpecialCharacters(schoolType), userName, false, modifyGroup);
        }

        #endregion

        #region Remove functions

        /// <summary>
        /// Deletes both the class user folder and the class exchange folder named "year_class". A
        /// null groups list works because PerformClassFolderOperation reads groups only when it is
        /// non-null.
        /// </summary>
        public static bool RemoveClassFolder(string schoolType, string className, string year)
        {
            return PerformClassFolderOperation(RemoveSpecialCharacters(schoolType), RemoveSpecialCharacters(className),
                                               year, true, null);
        }

        /// <summary>
        /// Deletes the project folder under the school's "_Projekte" folder; the project's groups
        /// stay in the directory.
        /// </summary>
        public static bool RemoveProjectFolder(string schoolType, string projectName)
        {
            return PerformProjectFolderOperation(RemoveSpecialCharacters(schoolType), RemoveSpecialCharacters(projectName),
                                                 true, null);
        }

        /// <summary>
        /// Deletes the six school folders that PerformSchoolFolderOperation builds; the result is
        /// true only if all six existed.
        /// </summary>
        public static bool RemoveSchoolFolder(string schoolType)
        {
            return PerformSchoolFolderOperation(RemoveSpecialCharacters(schoolType), true);
        }

        /// <summary>
        /// In remove mode the current school year is put in front only when className carries no
        /// year, so passing a name such as "2018_5a" removes a folder from that year.
        /// </summary>
        public static bool RemoveStudentFolder(string schoolType, string className, string userName)
        {
            return PerformStudentFolderOperation(RemoveSpecialCharacters(schoolType), RemoveSpecialCharacters(className),
                                                 userName, true, null);
        }

        /// <summary>
        /// ClassName and userName are not cleaned here, the same as on the add path; the
        /// IsWithinFolder checks in PerformStudentExamFolderOperation still apply.
        /// </summary>
        public static bool RemoveStudentExamFolder(string userName, string ClassName)
        {
            return PerformStudentExamFolderOperation(userName,ClassName, true, null);
        }

        /// <summary>
        /// The user name is used as given; PerformTeacherFolderOperation refuses one that resolves
        /// outside the school's teacher folder.
        /// </summary>
        public static bool RemoveTeacherFolder(string schoolType, string userName)
        {
            return PerformTeacherFolderOperation(RemoveSpecialCharacters(schoolType), userName, true, null);
        }

        #endregion

        #region Special functions

        /// <summary>
        /// Returns the M:, T: and K: drives for the cached student record. The list is empty when
        /// the user is not a cached student. The name comparison ignores case.
        /// </summary>
        private static List<string> AddStudentSharepointDrives(string userName)
        {
            var networkDrives = new List<string>();
            try
            {
                var folderMappingServer = ConfigurationManager.AppSettings["FolderMappingServer"];
                var localProgramm = ConfigurationManager.AppSettings["LocalProgramPath"];
                var shareProgramPath = ConfigurationManager.AppSettings["ShareProgramPath"];
                var tauschFolder = ConfigurationManager.AppSettings["TauschFolder"];

                //paed~Login~Tabelle nach Student holen
                Student student =
                        new StudentRepository().CacheStudents.Where(p => p.Username.ToLowerInvariant().Equals(userName.ToLowerInvariant())).
                            FirstOrDefault();

                // if the student is null - there is nothing to do at all 
                if (student == null) return networkDrives;

                //strNetworkdrive aus Student auslesen

                //Stringaufbau für die einzelnen Laufwerke
                // M:[server]/obvoTixData/Schüler/[Schuljahr]_Klasse/[Userfolder]
                // T:[server]/obvoTixTausch, Tausch-Laufwerk Klasse und Schule
                // K:[server]/obvoTixApplication/CDN/Common, Programmordner

                GetRootFolder();
                // GetRootFolder and GetAppsRootFolder are called only for their checks. A missing
                // RootFolder or AppsRootFolder setting throws, the catch logs it, and the list
                // comes back still empty because nothing has been added yet. GetNetworkDrives then
                // moves on to the teacher lookup.
                GetAppsRootFolder();
                var drive = String.Empty;
                // M: goes into the list only when NetworkDrive is set; T: and K: are always
                // added.
                if (!String.IsNullOrEmpty(student.NetworkDrive))
                {
                    // Example: NetworkDrive value N gives "M: N"; every entry has the form letter,
                    // colon, space, target.
                    drive = String.Format("{0}: {1}", "M", student.NetworkDrive);
                    networkDrives.Add(drive);
                }
                // A missing TauschFolder key gives null, which String.Format writes as empty text,
                // so the entry becomes "T: ".
                drive = String.Format("T: {0}", tauschFolder);
                networkDrives.Add(drive);
                drive = String.Format("K: {0}", shareProgramPath);
                networkDrives.Add(drive);
                return networkDrives;
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.ProjectAdministrator);
                return networkDrives;
            }
        }

        /// <summary>
        /// Follows the same steps as the student variant, but against the teacher cache, and adds
        /// an S: entry that points teachers at the student user tree. A missing root setting again
        /// ends in a logged exception and an empty list.
        /// </summary>
        private static List<string> AddTeacherSharepointDrives(string userName)
        {
            var networkDrives = new List<string>();
            try
            {
                var folderMappingServer = ConfigurationManager.AppSettings["FolderMappingServer"];
                var localProgramm = ConfigurationManager.AppSettings["LocalProgramPath"];
                var shareProgramPath = ConfigurationManager.AppSettings["ShareProgramPath"];
                var tauschFolder = ConfigurationManager.AppSettings["TauschFolder"];

                //paed~Login~Tabelle nach Teacher holen
                Teacher teacher =
                        new TeacherRepository().CacheTeacher.Where(p => p.Username.ToLowerInvariant().Equals(userName.ToLowerInvariant())).
                            FirstOrDefault();
                // if the teacher is null - there is nothing to do at all 
                if (teacher == null) return networkDrives;
                //strNetworkdrive aus Teacher auslesen

                //Stringaufbau für die einzelnen Laufwerke
                // M:[server]/obvoTixData/Lehrer/[Userfolder]
                // T:[server]/obvoTixTausch, Tausch-Laufwerk Klasse und Schule
                // K:[server]/obvoTixApplication/CDN/Common, Programmordner

                GetRootFolder();
                GetAppsRootFolder();
                var drive = String.Empty;
                if (!String.IsNullOrEmpty(teacher.NetworkDrive))
                {
                    drive = String.Format("{0}: {1}", "M", teacher.NetworkDrive);
                    networkDrives.Add(drive);
                }
                drive = String.Format("T: {0}", tauschFolder);
                networkDrives.Add(drive);
                drive = String.Format("K: {0}", shareProgramPath);
                networkDrives.Add(drive);
                var extFolder = "d:\\MLData\\Benutzer\\Schueler";
                // The Replace is case-sensitive and matches only the lowercase "d:". Example: a
                // FolderMappingServer value V gives "S: V\MLData\Benutzer\Schueler".
                drive = String.Format("S: {0}", extFolder.Replace("d:", folderMappingServer));
                networkDrives.Add(drive);
                return networkDrives;
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.ProjectAdministrator);
                return networkDrives;
            }
        }
    

        /// <summary>
        /// Fallback mapping with only K:. When RootFolder or AppsRootFolder is missing, the
        /// exception is logged and the empty list is returned before K: is added.
        /// </summary>
        public static List<string> AddDefaultNetworkDrives()
        {
            var networkdrives = new List<string>();
            try
            {
                var folderMappingServer = ConfigurationManager.AppSettings["FolderMappingServer"];
                var localProgramm = ConfigurationManager.AppSettings["LocalProgramPath"];
                var drive = String.Empty;
                var shareProgramPath = ConfigurationManager.AppSettings["ShareProgramPath"];

                GetRootFolder();
                GetAppsRootFolder();

                drive = String.Format("K: {0}", shareProgramPath);

                networkdrives.Add(drive);
                return networkdrives;
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.ProjectAdministrator);
                return networkdrives;
            }
        }

        #endregion

        #region Utility functions

        /// <summary>
        /// Wraps a single entry in a list so that callers granting one principal can use the list
        /// overload.
        /// </summary>
        private static void ManageAccessForFolderAndSubfolder(string folder, PrincipalRights group,
                                                              AccessControlType accessControl)
        {
            // Declarations
            var groups = new List<PrincipalRights>();
            groups.Add(group);

            //Creates or modifies access rights a folder
            ManageAccessForFolderAndSubfolder(folder, groups, accessControl);
        }


      

        /// <summary>
        /// Applies entries of the given type that are inherited by containers and objects, creating
        /// the folder first if it is missing. For each principal it strips the listed rights from
        /// that account's existing entries of the same type and flags, then adds the principal's
        /// own rights. A repeated call therefore replaces its grants instead of stacking them. All
        /// changes are written in one SetAccessControl call at the end.
        /// </summary>
        private static void ManageAccessForFolderAndSubfolder(string folder,
                                                              IEnumerable<PrincipalRights> groups,
                                                              AccessControlType accessControl)
        {
            // Declarations
            var dInfo = Directory.CreateDirectory(folder);
            var dSecurity = dInfo.GetAccessControl();

            foreach (var group in groups)
            {
                // Remove Access Control to keep inherited permisions below
                dSecurity.RemoveAccessRule(new FileSystemAccessRule(group.Principal.SamAccountName,
                                                                    FileSystemRights.ReadData | // Read file
                                                                    FileSystemRights.WriteData | // Write file
                                                                    FileSystemRights.AppendData | // Write folder
                                                                    FileSystemRights.ReadExtendedAttributes | // Read extended attributes
                                                                    FileSystemRights.WriteExtendedAttributes | // Write extended attributes
                                                                    FileSystemRights.ExecuteFile | // Execute file
                                                                    FileSystemRights.DeleteSubdirectoriesAndFiles | // Delete folder and file
                                                                    FileSystemRights.ReadAttributes | // Read attributes
                                                                    FileSystemRights.WriteAttributes | // Write attributes
                                                                    FileSystemRights.Delete | // Delete folder and files
                                                                    FileSystemRights.ReadPermissions | // Read permissions
                                                                    FileSystemRights.ChangePermissions | // Change permissions
                                                                    FileSystemRights.TakeOwnership, // Take ownership
                                                                    InheritanceFlags.ContainerInherit |
                                                                    InheritanceFlags.ObjectInherit,
                                                                    PropagationFlags.None,
                                                                    accessControl));

                // Adjust permissions
                dSecurity.AddAccessRule(new FileSystemAccessRule(group.Principal.SamAccountName,
                                                                 group.FileSystemRights,
                                                                 InheritanceFlags.ContainerInherit |
                                                                 InheritanceFlags.ObjectInherit,
                                                                 PropagationFlags.None,
                                                                 accessControl));
            }

            // Adding all changes to folder
            dInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// Single-entry wrapper for the folder-only overload below.
        /// </summary>
        private static void ManageAccessForFolder(string folder, PrincipalRights group,
                                                      AccessControlType accessControl)
        {
            // Declarations
            var groups = new List<PrincipalRights>();
            groups.Add(group);

            //Creates or modifies access rights a folder
            ManageAccessForFolder(folder, groups, accessControl);
        }

        /// <summary>
        /// Works like ManageAccessForFolderAndSubfolder, but uses InheritanceFlags.None, so the
        /// entries govern only the folder object and not the files and subfolders inside it. The
        /// folder is created first if it is missing; accounts are named by their SamAccountName.
        /// </summary>
        private static void ManageAccessForFolder(string folder, IEnumerable<PrincipalRights> groups,
                                                      AccessControlType accessControl)
        {
            // Declarations
            var dInfo = Directory.CreateDirectory(folder);
            var dSecurity = dInfo.GetAccessControl();

            // Loop groups and sets them
            foreach (var group in groups)
            {
                // Remove Access Control to keep inherited permisions below
                dSecurity.RemoveAccessRule(new FileSystemAccessRule(group.Principal.SamAccountName,
                                                                    FileSystemRights.ReadData | // Read file
                                                                    FileSystemRights.WriteData | // Write file
                                                                    FileSystemRights.AppendData | // Write folder
                                                                    FileSystemRights.ReadExtendedAttributes | // Read extended attributes
                                                                    FileSystemRights.ExecuteFile | // Execute file
                                                                    FileSystemRights.DeleteSubdirectoriesAndFiles | // Delete folder and file
                                                                    FileSystemRights.ReadAttributes | // Read attributes
                                                                    FileSystemRights.Delete | // Delete folder and files
                                                                    FileSystemRights.ReadPermissions,
																	InheritanceFlags.None,
                                                                    PropagationFlags.None,
                                                                    accessControl));

                // Adjust permissions
                dSecurity.AddAccessRule(new FileSystemAccessRule(group.Principal.SamAccountName,
                                                                 group.FileSystemRights,
                                                                 InheritanceFlags.None,
                                                                 PropagationFlags.None,
                                                                 accessControl));
            }

            // Adding all changes to folder
            dInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// Strips a fixed set of read, write and delete rights from each principal's inherited
        /// Allow entries on the folder, whatever FileSystemRights the PrincipalRights carries.
        /// Rights outside that set, and entries with other inheritance flags, do not match and
        /// stay. The folder is created first if it is missing.
        /// </summary>
        private static void RemoveRightsFromFolder(string folder,
                                                              IEnumerable<PrincipalRights> groups)
        {
            // Declarations
            var dInfo = Directory.CreateDirectory(folder);
            var dSecurity = dInfo.GetAccessControl();

            foreach (var group in groups)
            {
                // Remove Access Control to keep inherited permisions below
                dSecurity.RemoveAccessRule(new FileSystemAccessRule(group.Principal.SamAccountName,
                                                                    FileSystemRights.ReadData | // Read file
                                                                    FileSystemRights.WriteData | // Write file
                                                                    FileSystemRights.ReadExtendedAttributes | // Read extended attributes
                                                                    FileSystemRights.ExecuteFile | // Execute file                                                                    
                                                                    FileSystemRights.ReadAttributes | // Read attributes                                                                    
                                                                    FileSystemRights.Delete | // Delete folder and files
                                                                    FileSystemRights.ReadPermissions,                                                                     
                                                                    InheritanceFlags.ContainerInherit |
                                                                    InheritanceFlags.ObjectInherit,
                                                                    PropagationFlags.None,
                                                                    AccessControlType.Allow));

            }

            // Adding all changes to folder
            dInfo.SetAccessControl(dSecurity);
        }

		/// <summary>
		/// Grants each principal its own rights plus ReadAndExecute and ReadData as Allow entries.
		/// With InheritPermissions true they flow to all subfolders and files; with false they
		/// cover only the folder itself. Before each add, the listed rights are stripped from that
		/// account's Allow entries with the same flags, so a second call does not pile entries up.
		/// Example: an entry with Read yields Read|ReadAndExecute|ReadData, and an entry that sets
		/// no rights still gets ReadAndExecute|ReadData.
		/// </summary>
		private static void AdjustRightsForFolder(string folder, IEnumerable<PrincipalRights> groups, bool InheritPermissions)
        {
			// Declarations
			var dInfo = Directory.CreateDirectory(folder);
			var dSecurity = dInfo.GetAccessControl();

			foreach (var group in groups)
			{
				if (InheritPermissions)
				{
					// remove the explicit access to let the folder parent ACL gets inherited
					dSecurity.RemoveAccessRule(new FileSystemAccessRule(group.Principal.SamAccountName,
					                                                     FileSystemRights.ReadData | // Read file
					                                                     FileSystemRights.WriteData | // Write file
					                                                     FileSystemRights.AppendData | // Write folder
					                                                     FileSystemRights.ReadExtendedAttributes | // Read extended attributes
					                                                     FileSystemRights.WriteExtendedAttributes | // Write extended attributes
					                                                     FileSystemRights.ExecuteFile | // Execute file
					                                                     FileSystemRights.ReadAttributes | // Read attributes
					                                                     FileSystemRights.WriteAttributes | // Write attributes
					                                                     FileSystemRights.ReadPermissions, // Read permissions
					                                                     InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
					                                                     PropagationFlags.None,
					                                                     AccessControlType.Allow));

					// Adds the required access to the specified goup
					dSecurity.AddAccessRule(new FileSystemAccessRule(group.Principal.SamAccountName,
																	 group.FileSystemRights | FileSystemRights.ReadAndExecute | FileSystemRights.ReadData, // Allow to use the file explorer in the dilg window (Bugfix)
					                                                 InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
					                                                 PropagationFlags.None,
					                                                 AccessControlType.Allow));
				}
				else
				{
					// deny any inheritance of ACLs from the parent folder
					dSecurity.RemoveAccessRule(new FileSystemAccessRule(group.Principal.SamAccountName,
																	 FileSystemRights.ReadData | // Read file
																	 FileSystemRights.WriteData | // Write file
																	 FileSystemRights.AppendData | // Write folder
																	 FileSystemRights.ReadExtendedAttributes | // Read extended attributes
																	 FileSystemRights.WriteExtendedAttributes | // Write extended attributes
																	 FileSystemRights.ExecuteFile | // Execute file
																	 FileSystemRights.ReadAttributes | // Read attributes
																	 FileSystemRights.WriteAttributes | // Write attributes
																	 FileSystemRights.ReadPermissions, // Read permissions
					                                                 InheritanceFlags.None,
					                                                 PropagationFlags.None,
					                                                 AccessControlType.Allow));

					// Adds the required access to the specified goup
					dSecurity.AddAccessRule(new FileSystemAccessRule(group.Principal.SamAccountName,
																	 group.FileSystemRights | FileSystemRights.ReadAndExecute | FileSystemRights.ReadData, // Allow to use the file explorer in the dilg window (Bugfix)
					                                                 InheritanceFlags.None,
					                                                 PropagationFlags.None,
					                                                 AccessControlType.Allow));
				}
			}

			// Adding all changes to folder
			dInfo.SetAccessControl(dSecurity);
		}

        /// <summary>
        /// Returns false and changes nothing when the folder already exists, which is how callers
        /// tell new folders from existing ones. Otherwise AdjustRightsForFolder creates the folder,
        /// sets the grants, and true is returned. A null or empty path throws before the disk is
        /// touched.
        /// </summary>
        private static bool CreateFolder(string folder,
                                                IEnumerable<PrincipalRights> groups, bool InheritPermissionsToSub)
        {
            // Handling errors
            if (folder == null) throw new ArgumentNullException("folder");
            if (folder.Length == 0) throw new ArgumentException("Ungültiger Pfad");
            if (Directory.Exists(folder))
            {
                return false;
            }

            //Create and set rights
            // Info
            // must not necessarily be the whole access right, as it can be possible, that two rights are already given and only
            // need to be added a third.  the method checks if a right is already granted  and, isf so, skips over.
            AdjustRightsForFolder(folder, groups, InheritPermissionsToSub);
            // Substring test on the whole path: any path containing "Lehrer" anywhere, such as a
            // teacher user folder or a school's teacher exchange folder, also gets an inherited
            // Deny of Modify for the global G_Schueler group. Because Modify includes reading,
            // students lose both read and write access there, whatever their other grants.
            if (folder.Contains(TeacherFolder))
            {
                var ctx = new PrincipalContext(ContextType.Domain);
                var modifyGroup = new List<PrincipalRights>();
                var groupStudent = GroupPrincipal.FindByIdentity(ctx, "G_Schueler") ?? CreateGroup(ctx, "G_Schueler");
                //Sets permission for students to teacherfolder
                if (groupStudent != null)
                {
                    modifyGroup.Add(new PrincipalRights
                    {
                        Principal = groupStudent,
                        FileSystemRights = FileSystemRights.Modify
                    });
                }
                ManageAccessForFolderAndSubfolder(folder, modifyGroup, AccessControlType.Deny);
            }

            return true;
        }

        /// <summary>
        /// Deletes a folder tree by running "rd /S /Q" in a hidden cmd process: /S includes all
        /// subfolders and files, and /Q suppresses the confirmation prompt. Process.Start returns
        /// once the process is launched, without waiting for it, and the exit code is not read.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            // A quote would end the quoted path on the command line
            if (path != null && path.Contains("\"")) return;

            // Use cmd line for massive directories which are not deletable in explorer to get around filelimit.
            var process = new ProcessStartInfo();
            process.Arguments = "/C rd /S /Q \"" + path + "\"";
            process.WindowStyle = ProcessWindowStyle.Hidden;
            process.CreateNoWindow = true;
            process.FileName = "cmd.exe";
            
            Process.Start(process);
            
        }

        /// <summary>
        /// Empties a folder but keeps it. Each subfolder tree is handed to DeleteDirectory, and
        /// each top-level file is deleted directly; a read-only file makes File.Delete throw and
        /// ends the loop.
        /// </summary>
        public static void CleanDirectory(string path)
        {

            foreach (var dir in Directory.EnumerateDirectories(path))
                DeleteDirectory(dir);
            foreach (var file in Directory.EnumerateFiles(path))
                File.Delete(file);
        }

        /// <summary>
        /// Creates the group through GroupDirectoryService as a team group, then looks it up again.
        /// The result is null when that lookup does not find the group, which callers guard
        /// against.
        /// </summary>
        private static GroupPrincipal CreateGroup(PrincipalContext ctx, string groupName)
        {
            GroupDirectoryService groupDirectoryService = new GroupDirectoryService();
            groupDirectoryService.addGroup(groupName, groupType.team);
            
            return GroupPrincipal.FindByIdentity(ctx, groupName);
        }

        /// <summary>
        /// Same as the two-argument form, and also adds userName as a member when it is not null.
        /// </summary>
        private static GroupPrincipal CreateGroup(PrincipalContext ctx, string groupName, string userName)
        {

            GroupDirectoryService groupDirectoryService = new GroupDirectoryService();
            groupDirectoryService.addGroup(groupName, groupType.team);
            if (userName != null)
            {
                groupDirectoryService.addUserToGroup(groupName, userName);
            }           
            return GroupPrincipal.FindByIdentity(ctx, groupName);
        }

        /// <summary>
        /// Appends "&lt;letter&gt;: &lt;value&gt;" from the list item's "Netzlaufwerk" field; a
        /// null or empty field adds nothing.
        /// </summary>
        private static void GetMySiteNetworkDrive(List<string> networkDrives, SPListItem item, string driveLetter)
        {
            if (item["Netzlaufwerk"] != null && !string.IsNullOrEmpty(item["Netzlaufwerk"].ToString()))
            {
                var drive = String.Format("{0}: {1}", driveLetter, item["Netzlaufwerk"].ToString());
                networkDrives.Add(drive);
            }
        }

        /// <summary>
        /// Reads the RootFolder setting and guarantees a trailing backslash, so callers can append
        /// segments directly. Example: "R:\Data" becomes "R:\Data\", and a value that already ends
        /// in a backslash is left as is. A missing or empty setting throws.
        /// </summary>
        public static string GetRootFolder()
        {
            var rootFolder = ConfigurationManager.AppSettings["RootFolder"];
            if (string.IsNullOrEmpty(rootFolder))
            {
                throw new Exception("AppSetting 'RootFolder' not found in web.config");
            }
            //Adding trailing backslash
            if (!rootFolder.EndsWith(@"\"))
            {
                rootFolder += @"\";
            }

            return rootFolder;
        }

		/// <summary>
		/// Same rules as GetRootFolder, applied to the AppsRootFolder setting.
		/// </summary>
		public static string GetAppsRootFolder()
		{
			var rootFolder = ConfigurationManager.AppSettings["AppsRootFolder"];
            if (string.IsNullOrEmpty(rootFolder))
            {
                throw new Exception("AppSetting 'AppsRootFolder' not found in web.config");
            }
            //Adding trailing backslash
            if (!rootFolder.EndsWith(@"\"))
            {
                rootFolder += @"\";
            }

            return rootFolder;
		}

        private static bool IsWithinFolder(string folder, string baseFolder)
        {
            // The paths are written with '\'; where the system separator is '/' (Mono) they are read with it.
            var basePath = Path.GetFullPath(baseFolder.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(folder.Replace('\\', Path.DirectorySeparatorChar)).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Root plus the student user tree, ending in a backslash.
        /// </summary>
        public static string GetClassUserRootFolder()
        {
            return GetRootFolder() + @"Benutzer\Schueler\";
        }

        /// <summary>
        /// Root plus the exchange tree, ending in a backslash.
        /// </summary>
        public static string GetShareRootFolder()
        {
            return GetRootFolder() + @"Tausch\";
        }

        /// <summary>
        /// Drops the characters Windows forbids in file names (\ / : * ? " &lt; &gt; |), turns
        /// spaces into hyphens and writes out German umlauts and ß. Example: "Kunst Ä/B" loses the
        /// slash, gets a hyphen and becomes "Kunst-AeB". Dots and underscores are kept, so ".."
        /// passes through; the IsWithinFolder checks deal with that.
        /// </summary>
        public static string RemoveSpecialCharacters(string FolderName)
        {
            return System.Text.RegularExpressions.Regex
                .Replace(FolderName, "[\\\\/:*?\"<>|]", "")
                .Replace(" ", "-")
                .Replace("ä", "ae")
                .Replace("ö", "oe")
                .Replace("ü", "ue")
                .Replace("ß", "ss")
                .Replace("Ä", "Ae")
                .Replace("Ö", "Oe")
                .Replace("Ü", "Ue");
        }

        #endregion

        #region Perform folder operations

        /// <summary>
        /// Creates or deletes the class user folder and the class exchange folder, both named
        /// "year_class". Example: school "X", class "5a" and year "2019" give root +
        /// "Benutzer\Schueler\X\2019_5a" and root + "Tausch\X\Klassen\2019_5a"; format index 5, the
        /// year, comes first. The user folder gets the groups on itself only, and the exchange
        /// folder gets them inherited. The result is true only when both folders were new (add) or
        /// both existed (remove).
        /// </summary>
        private static bool PerformClassFolderOperation(string schoolType, string className, string year, bool remove,
                                                        IList<PrincipalRights> groups)
        {
            // Declarations
            var rootFolder = GetRootFolder();
            var userFolder = string.Format("{0}{1}\\{2}\\{3}\\{5}_{4}", rootFolder, UserFolder, StudentFolder, RemoveSpecialCharacters(schoolType),
                                           RemoveSpecialCharacters(className), year);

            // Only create the folder if it is not on the remove mode
            var result = remove ? RemoveFolder(userFolder) : CreateFolder(userFolder, groups, false); //false for inheriting the parent folder permissions is crucial, because otherwise no acls can be set for specific users/groups

            //Sets the permissions
            if (result)
            {
                // Runs only when result is true, so an existing user folder is not protected again
                // here.
                ProtectFolder(userFolder);
            }


            // The operation below is evaluated before "&& result", so the exchange folder is still
            // handled when the user folder step returned false.
            var exchangeFolder = string.Format("{0}{1}\\{2}\\{3}\\{5}_{4}", rootFolder, ExchangeFolder,
                                               RemoveSpecialCharacters(schoolType), ClassesFolder,
                                               RemoveSpecialCharacters(className), year);

            // Only create the exchange folder if it is not on the remove mode
            result = (remove ? RemoveFolder(exchangeFolder) : CreateFolder(exchangeFolder, groups, true)) && result;

            // groups[0] is the teacher group in AddClassFolder's list. It gets inherited Modify on
            // every add, even when the exchange folder already existed and CreateFolder changed
            // nothing. In remove mode groups is null and this step is skipped.
            if (groups != null && groups.Count > 0)
            {
                ManageAccessForFolderAndSubfolder(exchangeFolder, new PrincipalRights { Principal = groups[0].Principal, FileSystemRights = FileSystemRights.Modify }, AccessControlType.Allow);
            }
			

            if (result)
            {
                // Reached only when both steps returned true, since result was combined above.
                ProtectFolder(exchangeFolder);
            }

            return result;
        }

        /// <summary>
        /// Adds Deny entries for G_Lehrer and G_Schueler, each created if missing, through
        /// ManageAccessForFolder. They cover attribute writes, Delete, ChangePermissions and
        /// TakeOwnership on the folder object only. Because the entries carry no inheritance flags,
        /// rights on the folder's contents still come from the inherited grants. The folder is
        /// created first if it is missing.
        /// </summary>
        private static void ProtectFolder(string folder)
        {
            var ctx = new PrincipalContext(ContextType.Domain);
            var writeGroup = new List<PrincipalRights>();
            var groupTeacher = GroupPrincipal.FindByIdentity(ctx, "G_Lehrer") ?? CreateGroup(ctx, "G_Lehrer");
            var groupStudent = GroupPrincipal.FindByIdentity(ctx, "G_Schueler") ?? CreateGroup(ctx, "G_Schueler");
            // Sets writing permissions for teacher and students groups for the user folder
            writeGroup.Add(new PrincipalRights
            {
                Principal = groupTeacher,
                FileSystemRights =
                    FileSystemRights.WriteExtendedAttributes | // Write extended attributes
                    FileSystemRights.WriteAttributes | // Write attributes
                    FileSystemRights.Delete | // Delete folder and files
                    FileSystemRights.ChangePermissions | // Change permissions
                    FileSystemRights.TakeOwnership // Take ownership
            });
            writeGroup.Add(new PrincipalRights
            {
                Principal = groupStudent,
                FileSystemRights =
                    FileSystemRights.WriteExtendedAttributes | // Write extended attributes
                    FileSystemRights.WriteAttributes | // Write attributes
                    FileSystemRights.Delete | // Delete folder and files
                    FileSystemRights.ChangePermissions | // Change permissions
                    FileSystemRights.TakeOwnership // Take ownership
            });

            ManageAccessForFolder(folder, writeGroup, AccessControlType.Deny);
        }

        /// <summary>
        /// Builds root + "Tausch\&lt;school&gt;\_Projekte\&lt;project&gt;" and returns false for
        /// names that would resolve outside the exchange root or the school's "_Projekte" folder.
        /// Otherwise it creates the folder with inherited grants or deletes it. Example:
        /// projectName ".." survives cleaning, resolves to the school folder and is refused. In add
        /// mode ProtectFolder runs even when the folder already existed.
        /// </summary>
        private static bool PerformProjectFolderOperation(string schoolType, string projectName, bool remove,
                                                          IEnumerable<PrincipalRights> groups)
        {
            // Declarations
            var rootFolder = GetRootFolder();
            var exchangeFolder = string.Format("{0}{1}\\{2}\\{3}\\{4}", rootFolder, ExchangeFolder,
                                               RemoveSpecialCharacters(schoolType), "_Projekte", RemoveSpecialCharacters(projectName));
            var exchangeRoot = string.Format("{0}{1}", rootFolder, ExchangeFolder);
            var schoolFolder = string.Format("{0}\\{1}", exchangeRoot, RemoveSpecialCharacters(schoolType));
            var projectsFolder = string.Format("{0}\\{1}", schoolFolder, "_Projekte");
            if (!IsWithinFolder(schoolFolder, exchangeRoot) || !IsWithinFolder(exchangeFolder, projectsFolder))
            {
                return false;
            }

            // Only create the folder if it is not on the remove mode
            var result = remove ? RemoveFolder(exchangeFolder) : CreateFolder(exchangeFolder, groups, true);

            if (!remove)
            {
                ProtectFolder(exchangeFolder);
            }

            return result;
        }

		/// <summary>
		/// Builds root + "Klassenarbeiten\&lt;class&gt;\&lt;user&gt;" from the uncleaned names. It
		/// refuses them unless the class folder lies inside the exam root and the user folder
		/// inside the class folder. Example: ClassName "5a\..\.." resolves above the exam root, so
		/// false is returned before anything is created. In add mode ProtectFolder runs whether or
		/// not the folder was new.
		/// </summary>
		private static bool PerformStudentExamFolderOperation(string userName, string ClassName, bool remove,
															  IEnumerable<PrincipalRights> groups)
		{
			// Declarations
			var rootFolder = GetRootFolder();
			var examRoot = string.Format("{0}{1}", rootFolder, ExamFolder);
			var classFolder = string.Format("{0}{1}\\{2}", rootFolder, ExamFolder, ClassName);
			var userFolder = string.Format("{0}{1}\\{2}\\{3}", rootFolder, ExamFolder, ClassName, userName);
			if (!IsWithinFolder(classFolder, examRoot) || !IsWithinFolder(userFolder, classFolder))
			{
				return false;
			}

			// Only create the folder if it is not on the remove mode
			var result = remove ? RemoveFolder(userFolder) : CreateFolder(userFolder, groups, true);

			if (!remove)
			{
				ProtectFolder(userFolder);
			}

			return result;
		}

        /// <summary>
        /// Builds the six folders of a school: the student user folder, the teacher user folder,
        /// the school's exchange folder, its class folder, a school-wide folder and a teacher
        /// exchange folder. The read lists are applied to the folder only; the teacher group gets
        /// inherited Modify on the school-wide and teacher exchange folders, and the school's
        /// students get inherited ReadAndExecute on the school-wide folder. Each step runs before
        /// "&amp;&amp; result", so all six are processed. The result is true only when every folder
        /// was new (add) or present (remove).
        /// </summary>
        private static bool PerformSchoolFolderOperation(string schoolType, bool remove)
        {
            // Declarations
            var rootFolder = GetRootFolder();
            var listModify = new List<PrincipalRights>();
            var listRead = new List<PrincipalRights>();
            var listReadOnly = new List<PrincipalRights>();
            var ctx = new PrincipalContext(ContextType.Domain);
            schoolType = RemoveSpecialCharacters(schoolType);

            // Modify for teacher and read for student group                                 
            // G_Lehrer_SchoolType
            var userGroup = "G_Lehrer_" + schoolType;
            var groupTeacher = GroupPrincipal.FindByIdentity(ctx, userGroup) ??
                               CreateGroup(ctx, userGroup);


            // G_Schueler_SchoolType
            userGroup = "G_Schueler_" + schoolType;
            var groupStudent = GroupPrincipal.FindByIdentity(ctx, userGroup) ??
                               CreateGroup(ctx, userGroup);

            // Teacher and read for student
            listModify.Add(new PrincipalRights
            {
                Principal = groupTeacher,
                FileSystemRights = FileSystemRights.Modify
            });

            // Teacher and student folder gets only read and Execute in general
            listRead.Add(new PrincipalRights
            {
                Principal = groupTeacher,
                FileSystemRights = FileSystemRights.ReadAndExecute
            });


            // Student folder will get only read access
            listReadOnly.Add(new PrincipalRights
            {
                Principal = groupTeacher,
                FileSystemRights = FileSystemRights.ReadAndExecute
            });

            listReadOnly.Add(new PrincipalRights
            {
                Principal = groupStudent,
                FileSystemRights = FileSystemRights.ReadAndExecute
            });


            // Creates schooltype user folder ( Read for Student, Write for Teacher)
            var userFolder = string.Format("{0}{1}\\{2}\\{3}", rootFolder, UserFolder, StudentFolder, schoolType);
            // listReadOnly lets both school groups list the school's student folder itself; each
            // class folder below gets its own entries from PerformClassFolderOperation.
            var result = remove ? RemoveFolder(userFolder) : CreateFolder(userFolder, listReadOnly, false);
            ProtectFolder(userFolder);

            // Creates schooltype teacher folder ( Read for Teacher)
            userFolder = string.Format("{0}{1}\\{2}\\{3}", rootFolder, UserFolder, TeacherFolder, schoolType);
            // The path contains the teacher segment, so CreateFolder's teacher-path rule also
            // denies G_Schueler Modify on this folder when it is created.
            result = (remove ? RemoveFolder(userFolder) : CreateFolder(userFolder, listRead, false)) && result;
            ProtectFolder(userFolder);


            // Creates school exchange folder ( Read for Student, Write for Teacher)
            var classExchangeFolder = string.Format("{0}{1}\\{2}", rootFolder, ExchangeFolder, schoolType);
            result = (remove ? RemoveFolder(classExchangeFolder) : CreateFolder(classExchangeFolder, listReadOnly, false)) && result;
            ProtectFolder(classExchangeFolder);

            // Creates school class folder
            classExchangeFolder = string.Format("{0}{1}\\{2}\\{3}", rootFolder, ExchangeFolder, schoolType, ClassesFolder);
            result = (remove ? RemoveFolder(classExchangeFolder) : CreateFolder(classExchangeFolder, listReadOnly, false)) && result;
            ProtectFolder(classExchangeFolder);

            // Creates school-wide exchange folder
            classExchangeFolder = string.Format("{0}{1}\\{2}\\{3}", rootFolder, ExchangeFolder, schoolType, "Schulweit");
            // The teacher group's Modify here is inherited (true), unlike the folder-only grants
            // above.
            result = (remove ? RemoveFolder(classExchangeFolder) : CreateFolder(classExchangeFolder, listModify, true)) && result;
            ProtectFolder(classExchangeFolder);
            // Added after CreateFolder, so it also applies to a school-wide folder that already
            // existed; it is inherited, unlike the folder-only grants from listReadOnly.
            ManageAccessForFolderAndSubfolder(classExchangeFolder, new PrincipalRights { Principal = groupStudent, FileSystemRights = FileSystemRights.ReadAndExecute }, AccessControlType.Allow);

            // Creates teacher exchange folder
            classExchangeFolder = string.Format("{0}{1}\\{2}\\{3}", rootFolder, ExchangeFolder, schoolType, TeacherFolder);
            // The teacher-path rule in CreateFolder applies here as well and adds the inherited
            // Deny of Modify for G_Schueler.
            result = (remove ? RemoveFolder(classExchangeFolder) : CreateFolder(classExchangeFolder, listModify, true)) && result;
            ProtectFolder(classExchangeFolder);        
            return result;
        }

        /// <summary>
        /// Creates or deletes root +
        /// "Benutzer\Schueler\&lt;school&gt;\&lt;year_class&gt;\&lt;user&gt;". A user name that
        /// would resolve outside the class folder is refused with false. Otherwise the method
        /// returns CreateFolder's or RemoveFolder's result.
        /// </summary>
        private static bool PerformStudentFolderOperation(string schoolType, string className, string userName, bool remove,
                                                          IEnumerable<PrincipalRights> groups)
        {
            // Declarations
            var ctx = new PrincipalContext(ContextType.Domain);
            if (!remove || GetSchoolYearFromString(className) == string.Empty)
            {
                // In add mode the current year is always put in front; in remove mode only when
                // className carries none. Example: class "5a" with the SchoolYear setting "2019"
                // becomes "2019_5a".
                className = getSchuljahr() + "_" + className;
            }
            var rootFolder = GetRootFolder();
            var classFolder = string.Format("{0}{1}\\{2}\\{3}\\{4}", rootFolder, UserFolder, StudentFolder, RemoveSpecialCharacters(schoolType),
                                             RemoveSpecialCharacters(className));

            var userFolder = string.Format("{0}{1}\\{2}\\{3}\\{4}\\{5}", rootFolder, UserFolder, StudentFolder, RemoveSpecialCharacters(schoolType),
                                           RemoveSpecialCharacters(className), userName);
            if (!IsWithinFolder(userFolder, classFolder))
            {
                return false;
            }

            // Only create the folder if it is not on the remove mode and if the parent does not already exist
            if (!remove && !Directory.Exists(classFolder))
            {
                // Create/add the class folder if not already present (new school class)
                AddClassFolder(schoolType, className, getSchuljahr());

            }

            // Inherited grants are written only for a new folder; an existing folder keeps its
            // ACL, although the Deny and ProtectFolder below still run.
            var result = remove ? RemoveFolder(userFolder) : CreateFolder(userFolder, groups, true);

            //HotFix: Sets only permission for user to accesse only root folder               
            if (!remove)
            {
                var userPrincipal = UserPrincipal.FindByIdentity(ctx, userName);
                if (userPrincipal != null)
                {
                    // Adds an inherited Deny of ChangePermissions and TakeOwnership for the
                    // student across the whole folder; this happens on every add call, also for a
                    // folder that already existed.
                    ManageAccessForFolderAndSubfolder(userFolder, new PrincipalRights
                        {
                            Principal = userPrincipal,
                            FileSystemRights = FileSystemRights.ChangePermissions | // Change permissions
                                               FileSystemRights.TakeOwnership // Take ownership
                        },
                        AccessControlType.Deny);
                }
                ProtectFolder(userFolder);
            }

            return result;
        }

        /// <summary>
        /// Builds root + "Benutzer\Lehrer\&lt;school&gt;\&lt;user&gt;" and refuses user names that
        /// resolve outside the school's teacher folder. Otherwise it creates the folder with
        /// inherited grants or deletes it. In add mode ProtectFolder runs whether or not the folder
        /// was new.
        /// </summary>
        private static bool PerformTeacherFolderOperation(string schoolType, string username, bool remove,
                                                          IEnumerable<PrincipalRights> groups)
        {
            // Declarations
            var rootFolder = GetRootFolder();
            var schoolFolder = string.Format("{0}{1}\\{2}\\{3}", rootFolder, UserFolder, TeacherFolder, RemoveSpecialCharacters(schoolType));
            var userFolder = string.Format("{0}{1}\\{2}\\{3}\\{4}", rootFolder, UserFolder, TeacherFolder, RemoveSpecialCharacters(schoolType),
                                           username);
            if (!IsWithinFolder(userFolder, schoolFolder))
            {
                return false;
            }

            // Only create the folder if it is not on the remove mode
            var result = remove ? RemoveFolder(userFolder) : CreateFolder(userFolder, groups, true);

            if (!remove)
            {
                ProtectFolder(userFolder);
            }

            return result;
        }

        /// <summary>
        /// Returns false when the folder is absent. Otherwise it starts DeleteDirectory and returns
        /// true once the delete process has been launched. A null or empty path throws.
        /// </summary>
        private static bool RemoveFolder(string folder)
        {
            if (folder == null) throw new ArgumentNullException("folder");
            if (folder.Length == 0) throw new ArgumentException("Ungültiger Pfad");
            if (!Directory.Exists(folder))
            {
                return false;
            }
            DeleteDirectory(folder);
            return true;
        }

        /// <summary>
        /// True only when the item's "Benutzername" field equals userName after both are trimmed
        /// and lowercased; a missing field gives false.
        /// </summary>
        private static bool ValidateUserItem(SPItem item, string userName)
        {
            if (item["Benutzername"] == null) { return false; }
            if (item["Benutzername"].ToString().Trim().ToLower() != userName.Trim().ToLower()) { return false; }

            return true;
        }

        #endregion

        #region Get functions

        /// <summary>
        /// Tries the student cache, then the teacher cache, then the default K: mapping. A found
        /// student always yields at least T: and K:, so an empty list means the user is not a
        /// cached student, or a setting was missing, and the next source is tried.
        /// </summary>
        internal List<string> GetNetworkDrives(string userName)
        {
            List<string> networkDrives = new List<string>();

            try
            {                
                //Studenten:
                    // M:[server]/obvoTixData/Schüler/[Schuljahr]_Klasse/[Userfolder]
                    // T:[server]/obvoTixTausch
                    // S:[server]/obvoTixData
                    // K:[server]/obvoTixApplication/CDN/Common
                networkDrives = AddStudentSharepointDrives(userName);
                if (networkDrives.Count > 0) { return networkDrives; };

                //Lehrer:
                    // M:[server]/obvoTixData/Lehrer/[Userfolder]
                    // T:[server]/obvoTixTausch
                    // S:[server]/obvoTixData
                    // K:[server]/obvoTixApplication/CDN/Common             
                networkDrives = AddTeacherSharepointDrives(userName);
                if (networkDrives.Count >0) { return networkDrives; };
                
               
                //Default Laufwerke wenn kein Mapping exisitiert
                    // T:[server]/obvoTixTausch
                    // S:[server]/obvoTixData
                    // K:[server]/obvoTixApplication/CDN/Common
                networkDrives = AddDefaultNetworkDrives();
                return networkDrives;
            }
            catch (Exception e)
            {
                errorLogHandling.ProcessError(e, ErrorAuthorType.ProjectAdministrator);
                return networkDrives;
            }
        }

        /// <summary>
        /// Folders for former schoolyears may be created with errors (without schoolyear) therefore it is aways better to collect the schoolyear from the ldap

        /// </summary>
        /// <param name="Username"></param>
        /// <returns></returns>
        private static string getStudentSchoolYear(string Username)
        {
            // Reads the user's department attribute over LDAP and extracts its year prefix with
            // GetSchoolYearFromString; for example, "2019_5a" gives "2019".
            var ctx = new PrincipalContext(ContextType.Domain);
            var user = UserPrincipal.FindByIdentity(ctx, Username);
            DirectoryEntry EltaNoUseradsEntry = new DirectoryEntry("LDAP://" + user.DistinguishedName);
            return GetSchoolYearFromString(EltaNoUseradsEntry.Properties["department"].Value.ToString());
        }
        /// <summary>
        /// Returns the SchoolYear setting from CommonService as text; PerformStudentFolderOperation
        /// uses it as the year prefix of class folder names.
        /// </summary>
        private static string getSchuljahr()
        {
            var cs = new obvoTix.DirectoryService.Services.CommonService();
            return cs.GetSettingItem("SchoolYear").ToString();            
        }

        /// <summary>
        /// Returns the digits after the final underscore when the name ends in "_digits". Example:
        /// "G_Schueler_X_5a_2019" gives "2019", while "G_Schueler_X_5a" gives "" because it ends in
        /// a letter.
        /// </summary>
        public static string GetSchoolYearFromGroup(string Group)
        {
            System.Text.RegularExpressions.Regex RegExp = new System.Text.RegularExpressions.Regex(@"_\d*$");
            System.Text.RegularExpressions.Match match = RegExp.Match(Group);
            if (match.Success)
            {
                return match.Value.Replace("_", "");
            }
            return "";
        }


        /// <summary>
        /// Finds the first "digits_" at the start of the text or right after a backslash or slash
        /// and returns the digits. Example: "2019_5a" gives "2019", and a path ending in
        /// "\X\2019_5a" gives "2019" when no earlier segment starts with digits and an underscore.
        /// With no match, an error entry is logged and "" is returned. Because the digits are
        /// optional, a segment that starts with "_", such as "\_Projekte", also matches and yields
        /// "" without a log entry.
        /// </summary>
        public static string GetSchoolYearFromString(string Text)
        {
            System.Text.RegularExpressions.Regex RegExp = new System.Text.RegularExpressions.Regex(@"(^\d*_|\\\d*_|\/\d*_)");
            System.Text.RegularExpressions.Match match = RegExp.Match(Text);
            
            if (match.Success)
            {
                return match.Value.Replace("_", "").Replace(@"\", "").Replace("/", "");
            }
            obvoTix.DirectoryService.Common.Log.WriteLog("Fehler", "JAHREZAHL", "Jahreszahl konnte im Text " + Text + " nicht erkannt werden! (obvoTix.DirectoryService.Classes.FolderManager - GetSchoolYearFromString())", LogLevels.Error, LogTypes.Filesystem);
            return "";            
        }


        #endregion

        #region Upgrade class

        /// <summary>
        /// Moves a student to another class in several steps. It works out the old class's year,
        /// creates the new class folders, moves the student's user folder, removes the student from
        /// the old class group and re-permissions the old class exchange folder. The old year comes
        /// from currentClass, otherwise from the user's department attribute, otherwise from the
        /// path of a folder named after the user under the old school. Exceptions in the main block
        /// are logged and give false; the year lookups are outside that try.
        /// </summary>
        public static bool UpgradeClass(string currentSchoolType, string currentClass, string newSchoolType,
                                        string newClass, string userName)
        {
            Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Initiiere Versetzen im Dateisystem...", LogLevels.Debug, LogTypes.Filesystem);
            var listNetworkdrive = new List<PrincipalRights>();
            var ctx = new PrincipalContext(ContextType.Domain);
            var user = UserPrincipal.FindByIdentity(ctx, userName);
            // Example: "2018_5a" gives "2018"; a bare "5a" gives "", and the lookups below run.
            string oldSchuljahr = GetSchoolYearFromString(currentClass);
            string newSchuljahr = GetSchoolYearFromString(newClass);

            if (oldSchuljahr == "")
            {
                Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Jahreszahl der Klasse von " + userName + " konnte nicht festgestellt werden. Versuche Jahreszahl anhand des Active Directorys zu laden..", LogLevels.Warning, LogTypes.Filesystem);                
                //Read schoolyear from user(old)
                DirectoryEntry EltaNoUseradsEntry = new DirectoryEntry("LDAP://" + user.DistinguishedName);
                // The department value is parsed like a class name; "2018_5a" gives "2018", which
                // is then put in front of currentClass.
                oldSchuljahr = GetSchoolYearFromString(EltaNoUseradsEntry.Properties["department"].Value.ToString());
                if (oldSchuljahr != "")
                {
                    currentClass = oldSchuljahr + "_" + currentClass;
                }
                Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Jahreszahl " + oldSchuljahr + " wurde aus dem Active Directory geladen! Alter Klassenordner: " + currentClass, LogLevels.Debug, LogTypes.Filesystem);
            }
            if (oldSchuljahr == "")
            {
                Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Jahreszahl der Klasse von " + userName + " konnte nicht festgestellt werden. Versuche Jahreszahl anhand der Dateistruktur zu laden..", LogLevels.Warning, LogTypes.Filesystem);
                //Get some schoolyear from the folder structure
                var classFolder = System.IO.Directory.EnumerateDirectories(@"D:\MLData\Benutzer\Schueler\" + currentSchoolType, userName, System.IO.SearchOption.AllDirectories );
                if (classFolder == null)
                {
                    Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Jahreszahl für die aktuelle Klasse von " + userName + " konnte nicht festgestellt werden...", LogLevels.Error, LogTypes.Filesystem);
                    return false;
                }
                foreach (var folder in classFolder)
                {
                    if (folder.Contains(currentClass))
                    {
                        oldSchuljahr = GetSchoolYearFromString(folder);
                    }
                }
                currentClass = oldSchuljahr + "_" + currentClass;
                Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Jahreszahl " + oldSchuljahr + " wurde aus dem Dateisystem geladen! Alter Klassenordner: " + currentClass, LogLevels.Debug, LogTypes.Filesystem);
            }


            try
            {
                //school folder
                var rootFolder = GetRootFolder();
                var userFolder = string.Format("{0}{1}\\{2}\\{3}\\{4}\\{5}", rootFolder, UserFolder, StudentFolder, RemoveSpecialCharacters(currentSchoolType),
                                               currentClass, userName);
                //create new school folder(it is wished by users to see the new schoolfolder right away)
                var userFolderNew = string.Format("{0}{1}\\{2}\\{3}\\{4}\\{5}", rootFolder, UserFolder, StudentFolder, RemoveSpecialCharacters(newSchoolType),
                                               newClass, userName);
                var oldSchoolFolder = string.Format("{0}{1}\\{2}\\{3}", rootFolder, UserFolder, StudentFolder, RemoveSpecialCharacters(currentSchoolType));
                var newSchoolFolder = string.Format("{0}{1}\\{2}\\{3}", rootFolder, UserFolder, StudentFolder, RemoveSpecialCharacters(newSchoolType));
                var oldClassFolder = string.Format("{0}\\{1}", oldSchoolFolder, currentClass);
                var newClassFolder = string.Format("{0}\\{1}", newSchoolFolder, newClass);
                var exchangeRoot = string.Format("{0}{1}", rootFolder, ExchangeFolder);
                var exchangeClassFolder = string.Format("{0}{1}\\{2}\\{3}\\{4}", rootFolder, ExchangeFolder, RemoveSpecialCharacters(currentSchoolType), ClassesFolder, currentClass);
                // Every built path must stay under its parent, so names containing ".." cannot
                // move or re-permission folders outside the school trees. A failed check returns
                // false before anything on disk changes.
                if (!IsWithinFolder(oldClassFolder, oldSchoolFolder) || !IsWithinFolder(userFolder, oldClassFolder) ||
                    !IsWithinFolder(newClassFolder, newSchoolFolder) || !IsWithinFolder(userFolderNew, newClassFolder) ||
                    !IsWithinFolder(exchangeClassFolder, exchangeRoot))
                {
                    return false;
                }
                Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Erstelle neues Tauschlaufwerk für Klasse " + newClass + "...", LogLevels.Debug, LogTypes.Filesystem);
                // newClass arrives with its year prefix, which is removed from the class name and
                // passed separately. Example: "2019_6a" with newSchuljahr "2019" calls
                // AddClassFolder(newSchoolType, "6a", "2019").
                AddClassFolder(newSchoolType, newClass.Replace(newSchuljahr + "_", ""), newSchuljahr);
                Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Verschiebe Ordner " + userFolder + " nach " + userFolderNew + "...", LogLevels.Debug, LogTypes.Filesystem);
                // This waits for robocopy to finish before the steps below continue.
                MoveStudentFolder(userFolder, userFolderNew, userName, currentSchoolType, newSchoolType);

                // Exchange folder
                var exchangeFolder = string.Format("{0}{1}\\{2}\\{3}\\{4}", rootFolder, ExchangeFolder, RemoveSpecialCharacters(currentSchoolType), ClassesFolder, currentClass);

                // G_Lehrer_SchoolType
                var ctxPrincipal = ctx;
                var userGroup = "G_Lehrer_" + RemoveSpecialCharacters(currentSchoolType);
                var groupTeacher = GroupPrincipal.FindByIdentity(ctxPrincipal, userGroup) ??
                                   CreateGroup(ctxPrincipal, userGroup);

                // G_Schueler_SchoolType_Class_Year
                userGroup = "G_Schueler_" + RemoveSpecialCharacters(currentSchoolType) + "_" + RemoveSpecialCharacters(currentClass.Replace(oldSchuljahr + "_", "")) + "_" + oldSchuljahr;
                // Rebuilds the old class group name the way AddClassFolder builds it. Example:
                // currentClass "2018_5a" in school X gives "G_Schueler_X_5a_2018".
                var groupStudent = GroupPrincipal.FindByIdentity(ctxPrincipal, userGroup) ??
                                   CreateGroup(ctxPrincipal, userGroup);
                if (user != null & groupStudent != null)
                {
                    // Removing the membership takes away the student's access through the old
                    // class group; Save writes the change to the directory.
                    groupStudent.Members.Remove(user);
                    groupStudent.Save();
                }
               
                //ACL therefore are needed 
                if (groupTeacher != null)
                {
                    listNetworkdrive.Add(new PrincipalRights
                    {
                        Principal = groupTeacher,
                        FileSystemRights = FileSystemRights.Read
                    });
                }
                if (groupStudent != null)
                {
                    listNetworkdrive.Add(new PrincipalRights
                    {
                        Principal = groupStudent,
                        FileSystemRights = FileSystemRights.Modify
                    });
                }
                // Only when the year changes does the student get an individual Read entry on the
                // old class exchange folder, keeping read access there after the group membership
                // is gone.
                if (oldSchuljahr != newSchuljahr && user != null)
                {
                    listNetworkdrive.Add(new PrincipalRights
                    {
                        Principal = user,
                        FileSystemRights = FileSystemRights.Read
                    });
                }

                Common.Log.WriteLog("Versetzen", "DATEISYSTEM", "Berechtigungen von Tauschlaufwerk " + exchangeFolder + " werden angepasst...", LogLevels.Debug, LogTypes.Filesystem);
                // Applied inherited: the teacher group gets Read, the old class group Modify and,
                // where added, the student Read, each widened by ReadAndExecute and ReadData.
                AdjustRightsForFolder(exchangeFolder, listNetworkdrive, true);
            }
            catch (Exception ex)
            {
                errorLogHandling.ProcessError(ex, ErrorAuthorType.ProjectAdministrator);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves a teacher's user folder from one school's teacher tree to another's after checking
        /// that both paths stay under their school folders. A failed check or any exception gives
        /// false.
        /// </summary>
        internal static bool MoveTeacherFolder(string currentSchoolType, string newSchoolType, string userName)
        {
            try
            {
                //school folder
                var rootFolder = GetRootFolder();
                var userFolder = rootFolder + @"Benutzer\Lehrer\" + RemoveSpecialCharacters(currentSchoolType) + @"\" + userName;

                //create new school folder(it is wished by users to see the new schoolfolder right away)
                var userFolderNew = rootFolder + @"Benutzer\Lehrer\" + RemoveSpecialCharacters(newSchoolType) + @"\" + userName;
                if (!IsWithinFolder(userFolder, rootFolder + @"Benutzer\Lehrer\" + RemoveSpecialCharacters(currentSchoolType)) ||
                    !IsWithinFolder(userFolderNew, rootFolder + @"Benutzer\Lehrer\" + RemoveSpecialCharacters(newSchoolType)))
                {
                    return false;
                }

                //Moves the folder and adjusts the permissions
                MoveTeacherFolderAndPermission(userFolder, userFolderNew, userName, currentSchoolType, newSchoolType);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// When the source exists, CreateDirectory followed by Delete() makes sure the
        /// destination's parent exists while leaving nothing at the destination itself, because
        /// Directory.Move fails when the destination exists. A destination that already holds
        /// content makes the non-recursive Delete() throw, and MoveTeacherFolder then returns
        /// false. After the move the teacher gets inherited Modify|ReadAndExecute|ReadData. Without
        /// a source folder, AddTeacherFolder creates a new one under the new school instead.
        /// </summary>
        private static void MoveTeacherFolderAndPermission(string sourceDir, string destinationDir, string userName, string oldSchool, string newSchool)
        {
            List<PrincipalRights> modifyGroup = new List<PrincipalRights>();
            List<PrincipalRights> listNetworkdrive = new List<PrincipalRights>();

            var user = UserPrincipal.FindByIdentity(new PrincipalContext(ContextType.Domain), userName);

            //Modify permissions for the user
            if(user!= null)
            {
                modifyGroup.Add(new PrincipalRights
				{
					Principal = user,
					FileSystemRights = FileSystemRights.Modify
				});
            }

            if (Directory.Exists(sourceDir))
            {
                var destDir = Directory.CreateDirectory(destinationDir);
                var destinationParentDir = destDir.Parent;
                destDir.Delete();
                //Move directory
                System.IO.Directory.Move(sourceDir, destinationDir);

                //New school permission
                AdjustRightsForFolder(destinationDir, modifyGroup, true);

                //remove old permission 
                RemoveRightsFromFolder(destinationDir, listNetworkdrive);
            }
            else
            {
                //Creates a empty folder (without any file rights from another school)
                AddTeacherFolder(newSchool, userName);
            }
        }

        #endregion
    }
}
