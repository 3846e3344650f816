/*
 * Manages the folders on the file share: personal folders for students and teachers, class
 * exchange folders and exam folders. GetPathFromTypes turns a user or class object into a path
 * below the RootFolder setting. AddFileshare checks that path before asking FolderManager to
 * create the folder, and Remove falls back to it when a Fileshare carries no path. GetByAccount
 * and GetByType walk fixed folder depths below the student and teacher roots reported by
 * FolderManager and describe each folder as a Fileshare. Deletion runs through external processes:
 * Remove launches cmd rd, while DeleteDirectory retries with Directory.Delete, Robocopy and rd
 * through UseAnyExe.
 */
using FileshareTypes = obvoTix.Shared.Enums.FileshareTypes;
using obvoTix.Service.Interfaces;
using obvoTix.Service.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.SharePoint;
using obvoTix.Service.Helper;
using Newtonsoft.Json;
using System.Diagnostics;

namespace obvoTix.Service.Repositories
{
    /// <summary>
    /// Repo für die Fileshares
    /// </summary>
    public class FileshareRepository : IFileshareRepository
    {
        #region Fields

        /// <summary>
        /// Loaded once per repository by the constructor and read by LoadInitialDirectories; the
        /// static methods build their own SettingsRepository on each call instead.
        /// </summary>
        private SettingsRepository _Settings;

        #endregion Fields

        #region Constructors

        public FileshareRepository()
        {
            // Building SettingsRepository reads appSettings and, when SchoolUrl is set, a
            // SharePoint list item, so constructing this repository throws if that loading throws.
            _Settings = new SettingsRepository();
        }
        
        /// <summary>
        /// Lädt alle Ordner vom Fileshare
        /// </summary>
        private void LoadInitialDirectories()
        {
            // Recursive enumeration of every folder below RootFolder. If the RootFolder setting is
            // missing, Find returns null and reading Value throws before any folder is visited.
            var allFolders= Directory.EnumerateDirectories(_Settings.Find("RootFolder").Value, "*.*", SearchOption.AllDirectories);

            foreach (string FullPath in allFolders)
            {
                Fileshare fileshare = new Fileshare();
                fileshare.FullPath = FullPath;
                fileshare.Name = GetLastFolderNameFromPath(FullPath);

                string FolderRole = string.Empty;
                string ClassOrSubject = string.Empty;
                string SchoolYear = string.Empty;
                string User = string.Empty;
                string FolderSchool = string.Empty;

                // Classification is a case-insensitive substring test against the root plus a
                // fixed first-level name. With RootFolder D:\Share, a path containing
                // d:\share\tausch is a share, d:\share\benutzer is personal and
                // d:\share\klassenarbeiten is an exam folder; any other folder is skipped.
                if (FullPath.ToLower().Contains(_Settings.Find("RootFolder").Value.ToLower() + "\\tausch"))
                {
                    fileshare.FileshareType = FileshareTypes.Share;
                }
                else if (FullPath.ToLower().Contains(_Settings.Find("RootFolder").Value.ToLower() + "\\benutzer"))
                {
                    fileshare.FileshareType = FileshareTypes.Personal;
                }
                else if (FullPath.ToLower().Contains(_Settings.Find("RootFolder").Value.ToLower() + "\\klassenarbeiten"))
                {
                    fileshare.FileshareType = FileshareTypes.Exam;
                }
                else
                {
                    continue;
                }

                // Parts are split on backslash only, so indices count from the drive and the ones
                // below assume a two-segment root. For D:\Share\Benutzer\Schueler\S\Y\C, Parts[2]
                // is Benutzer, Parts[3] the role folder Schueler, Parts[4] S, Parts[5] Y and
                // Parts[6] C.
                string[] Parts = GetFolderParts(FullPath);
                // Only Personal and Share folders are parsed further; Exam folders keep only
                // FullPath, Name and type and get no HasContents check.
                if (fileshare.FileshareType == FileshareTypes.Personal)
                {
                    // An index past the end throws IndexOutOfRangeException, and each catch that
                    // ends in continue skips the folder, so folders too shallow to reach the role,
                    // school, year or class level are dropped.
                    try
                    {
                        FolderRole = Parts[3];
                        // Role names are compared case-insensitively; any other folder name leaves
                        // UserType at its default, so none of the student or teacher branches
                        // below run for it.
                        if (FolderRole.ToLower() == "schueler")
                        {
                            fileshare.UserType = UserType.Student;
                        }
                        else if (FolderRole.ToLower() == "lehrer")
                        {
                            fileshare.UserType = UserType.Teacher;
                        }
                        
                    }
                    catch 
                    { 
                        continue; 
                    }
                    try
                    {
                        FolderSchool = Parts[4];
                    }
                    catch
                    {
                        continue;
                    }

                    try
                    {
                        // Only students have a school-year level; teachers go straight from school
                        // to the next level, which is why the teacher indices below are one lower.
                        if (fileshare.UserType == UserType.Student)
                        {
                            SchoolYear = Parts[5];
                        }
                    }
                    catch
                    {
                        continue;
                    }
                    try
                    {
                        if (fileshare.UserType == UserType.Student)
                        {
                            ClassOrSubject = Parts[6];
                        }
                        else if (fileshare.UserType == UserType.Teacher)
                        {
                            ClassOrSubject = Parts[5];
                        }
                    }
                    catch
                    {
                        continue;
                    }
                    // Keeps only folders that end at the class level. A non-empty segment after it
                    // (Parts[7] for students, Parts[6] for teachers) skips the folder, while a
                    // missing segment throws and the empty catch lets processing go on. Example:
                    // ...\Schueler\S\Y\C is kept, ...\Schueler\S\Y\C\X is skipped.
                    try
                    {
                        if (fileshare.UserType == UserType.Student)
                        {
                            User = Parts[7];
                        }
                        else if (fileshare.UserType == UserType.Teacher)
                        {
                            User = Parts[6];
                        }
                        if(User != string.Empty)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        
                    }
                    // User comes from the folder name, which at the depth kept here is the same
                    // segment already read as ClassOrSubject.
                    if (fileshare.UserType == UserType.Student)
                    {
                        User = fileshare.Name;
                    }
                    else if (fileshare.UserType == UserType.Teacher)
                    {
                        User = fileshare.Name;
                    }

                    fileshare.HasContents = CheckContentsInPath(FullPath);
                }

                if (fileshare.FileshareType == FileshareTypes.Share)
                {
                    try
                    {
                        // A path that stops right at ...\Tausch has no Parts[3] and is skipped.
                        ClassOrSubject = Parts[3];
                    }
                    catch 
                    { 
                        continue; 
                    }

                    // Two share layouts are recognised. Under _projects the school is Parts[4] and
                    // a folder is kept only when it ends there. Otherwise Parts[4] must be
                    // klassen, ignoring case, and the folder must end at Parts[5]. Example:
                    // D:\Share\Tausch\X\Klassen\K is kept, while ...\Klassen\K\Sub and
                    // ...\X\Other\K are skipped.
                    if (ClassOrSubject.ToLower() == "_projects")
                    {
                        try
                        {
                            FolderSchool = Parts[4];
                        }
                        catch
                        {
                            continue;
                        }
                        try
                        {
                            User = Parts[5];
                            if (User != string.Empty)
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            
                        }
                    }
                    else
                    {
                        try
                        {
                            if (Parts[4].ToLower() == "klassen")
                            {
                                if (Parts[5] != null)
                                {
                                    FolderSchool = Parts[5];
                                }

                                try
                                {
                                    User = Parts[6];
                                    if (User != string.Empty)
                                    {
                                        continue;
                                    }
                                }
                                catch
                                {

                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            // This catch also covers a missing Parts[4] or Parts[5], skipping the
                            // folder.
                            continue;
                        }
                    }

                    fileshare.HasContents = CheckContentsInPath(FullPath);
                }
            }
        }


        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns true if the Directory exists & contains files, false if not
        /// </summary>
        /// <param name="FullPath">Full qulified path to folder</param>
        /// <returns>True / False</returns>
        public static bool CheckContentsInPath(string FullPath)
        {
            try
            {
                // Any file or subfolder counts as content. Every exception, such as a missing
                // folder or denied access, gives false, so false does not tell an empty folder
                // from an unreadable one.
                if(Directory.GetFileSystemEntries(FullPath).Count() > 0)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Breaks down a full qulified path to single path parts
        /// </summary>
        /// <param name="FullPath">Full qualified path to break down</param>
        /// <returns>String[]</returns>
        public static string[] GetFolderParts(string FullPath)
        {
            // Null or empty input throws NullReferenceException rather than giving an empty array.
            // Example: C:\A\B gives C:, A, B. A trailing backslash adds an empty last element, and
            // forward slashes are not split.
            if(String.IsNullOrEmpty(FullPath))
            {
                throw new NullReferenceException("FullPath cannot be null or empty");
            }
            return FullPath.Split('\\');
        }

        /// <summary>
        /// Gets the next lower folder from a path, e.g C:\Folder\SubFolder returns SubFolder
        /// </summary>
        /// <param name="FullPath">Path to check</param>
        /// <returns>String</returns>
        public static string GetLastFolderNameFromPath(string FullPath)
        {
            // For "C:\Folder\SubFolder" this is "SubFolder". A trailing separator gives an empty
            // string, and a path without one gives the whole string. Mono lists children with "/".
            return FullPath.Substring(FullPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// Holt den Pfad von einem Objekt ab
        /// </summary>
        /// <param name="item">Item (User/Student/Teacher)</param>
        /// <returns>String</returns>
        public static string GetPathFromTypes(object item)
        {
            // Wraps the object in a Fileshare so the Fileshare overload can build the path; Parent
            // keeps the original object, which that overload inspects.
            Fileshare f = new Fileshare();
            f.Parent = item;
            // Type tests use exact GetType() equality, so an instance of a derived type matches
            // neither branch and FileshareType and UserType stay as a new Fileshare has them. A
            // null item throws NullReferenceException here.
            if(item.GetType() == typeof(User))
            {
                f.FileshareType = FileshareTypes.Personal;
                f.UserType = ((User)item).Role;
            }
            else if(item.GetType() == typeof(SchoolClass))
            {
                f.FileshareType = FileshareTypes.Share;
                f.UserType = UserType.SchoolClass;
            }
            // The argument is typed Fileshare, so this calls the other overload rather than
            // recursing.
            return GetPathFromTypes(f);
        }

        /// <summary>
        /// Gets a qualified path from basic types/options
        /// </summary>
        /// <param name="item">Parameters (e.g UserType, FileshareType)</param>
        /// <returns>String</returns>
        public static string GetPathFromTypes(Fileshare item)
        {
            // A fresh SettingsRepository per call reloads the configuration, including the
            // SharePoint settings item when SchoolUrl is set.
            SettingsRepository sr = new SettingsRepository();
            string RootFolder = sr.Find("RootFolder").Value;
            
            // FileshareType picks the first-level folder and Parent supplies the rest. Example
            // with RootFolder R, school S, year Y, class part C and user U: a Student gives
            // R\Benutzer\Schueler\S\Y_S_C\U and a Teacher gives R\Benutzer\Lehrer\S\U. A type
            // matching no case returns R unchanged.
            switch (item.FileshareType)
            {
                case FileshareTypes.Personal:
                    {
                        RootFolder += "\\Benutzer";
                        // For Personal and Share, a null Parent throws NullReferenceException at
                        // GetType(). A Parent of any other type leaves the path at R\Benutzer or
                        // R\Tausch.
                        if(item.Parent.GetType() == typeof(Student))
                        {
                            RootFolder += "\\Schueler";
                            Student s = (Student)item.Parent;
                            RootFolder = string.Format("{0}\\{1}\\{2}_{3}_{4}\\{5}", RootFolder, s.School, s.SchoolYear, s.School, Common.RemoveSpecialCharacters(s.SchoolClass), s.Username);
                        }
                        else if(item.Parent.GetType() == typeof(Teacher))
                        {
                            RootFolder += "\\Lehrer";
                            Teacher t = (Teacher)item.Parent;
                            RootFolder = string.Format("{0}\\{1}\\{2}", RootFolder, t.School, t.Username);
                        }
                        break;
                    }
                case FileshareTypes.Share:
                    {
                        RootFolder += "\\Tausch";
                        if (item.Parent.GetType() == typeof(SchoolClass))
                        {
                            SchoolClass sc = (SchoolClass)item.Parent;
                            // A class without SchoolYear falls back to Common.CurrentSchoolYear,
                            // so either way the result has the form R\Tausch\S\Klassen\Y_S_C. The
                            // title passes through Common.RemoveSpecialCharacters, as the
                            // student's class does.
                            if (string.IsNullOrEmpty(sc.SchoolYear))
                            {
                                RootFolder = string.Format("{0}\\{1}\\Klassen\\{2}_{3}_{4}", RootFolder, sc.School, Common.CurrentSchoolYear, sc.School, Common.RemoveSpecialCharacters(sc.Title));
                            }
                            else
                            {
                                RootFolder = string.Format("{0}\\{1}\\Klassen\\{2}_{3}_{4}", RootFolder, sc.School, sc.SchoolYear, sc.School, Common.RemoveSpecialCharacters(sc.Title));
                            }
                        }
                        break;
                    }
                case FileshareTypes.Exam:
                    {
                        // Exam gives just R\Klassenarbeiten, with no school or class levels.
                        RootFolder += "\\Klassenarbeiten";
                        break;
                    }
            }
            return RootFolder;
        }


        #region Interface Methods

        /// <summary>
        /// Fügt einen Fileshare-Ordner hinzu
        /// </summary>
        /// <param name="mlObject">MlObject (Student/Teacher/SchoolClass)</param>
        /// <returns></returns>
        public MLTaskStatus AddFileshare(object mlObject)
        {
            // Every failure, including those from GetPathFromTypes and FolderManager, is logged
            // and returned as Error instead of being thrown.
            try
            {
                // mlObject is typed object, so the object overload of GetPathFromTypes is used
                // here.
                string Path = GetPathFromTypes(mlObject);
                // An existing folder counts as success and no FolderManager call is made, so
                // repeated calls for the same object create nothing.
                if (Directory.Exists(Path))
                {
                    return MLTaskStatus.Completed;
                }
                
                Fileshare f = new Fileshare();
                f.Parent = mlObject;
                f.FullPath = Path;
                // Only exact Student, Teacher and SchoolClass types create a folder; any other
                // object falls through and still returns Completed.
                if (mlObject.GetType() == typeof(Student))
                {
                    FolderManager.AddStudentFolder(((Student)mlObject).School, ((Student)mlObject).SchoolClass, ((Student)mlObject).Username);
                    f.FileshareType = FileshareTypes.Personal;
                    f.UserType = ((Student)mlObject).Role;
                    f.Name = ((Student)mlObject).Username;
                }
                else if (mlObject.GetType() == typeof(Teacher))
                {
                    FolderManager.AddTeacherFolder(((Teacher)mlObject).School, ((Teacher)mlObject).Username);
                    f.FileshareType = FileshareTypes.Personal;
                    f.UserType = ((Teacher)mlObject).Role;
                    f.Name = ((Teacher)mlObject).Username;
                }
                else if (mlObject.GetType() == typeof(SchoolClass))
                {
                    // The class folder is created in the class's own SchoolYear, or in the current
                    // school year when none is set, matching the path tested above.
                    FolderManager.AddClassFolder(((SchoolClass)mlObject).School, ((SchoolClass)mlObject).Title, string.IsNullOrEmpty(((SchoolClass)mlObject).SchoolYear) ? Common.CurrentSchoolYear : ((SchoolClass)mlObject).SchoolYear);
                    f.FileshareType = FileshareTypes.Share;
                    f.UserType = UserType.SchoolClass;
                    f.Name = GetLastFolderNameFromPath(Path);
                }
                
                
                return MLTaskStatus.Completed;
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Gibt alle Elemente zurück (Nicht verwendbar!)
        /// </summary>
        /// <returns>IEnumerable/Fileshare</returns>
        public IEnumerable<Fileshare> GetAll()
        {
            // Always an empty list; fileshares are only listed through GetByAccount and GetByType.
            return new List<Fileshare>();
        }

        /// <summary>
        /// Gibt alle Fileshares zurück, die von einem User verwendet werden
        /// </summary>
        /// <typeparam name="T">User/Student/Teacher</typeparam>
        /// <param name="userAccount">Account/Username</param>
        /// <returns>IEnumerable/Fileshare</returns>
        public IEnumerable<Fileshare> GetByAccount<T>(string userAccount)
        {
            // T only selects the tree searched: Student walks three folder levels below the
            // student root, Teacher two below the teacher root, and any other T gives an empty
            // list. Nothing catches enumeration errors, so a missing root throws to the caller.
            var fileshares = new List<Fileshare>();
            if (typeof(T) == typeof(Student))
            {
                foreach (string StudentPath in Directory.EnumerateDirectories(FolderManager.GetStudentShareRootFolder(), "*.*", SearchOption.TopDirectoryOnly))
                {
                    foreach (string StudentSubPath in Directory.EnumerateDirectories(StudentPath, "*.*", SearchOption.TopDirectoryOnly))
                    {
                        foreach (string StudentSubSubPath in Directory.EnumerateDirectories(StudentSubPath, "*.*", SearchOption.TopDirectoryOnly))
                        {
                            Fileshare f = new Fileshare();
                            string LastFolder = GetLastFolderNameFromPath(StudentSubSubPath);
                            // Only the last folder name is compared, ignoring case, so an account
                            // found under several school or class folders gives one entry per
                            // folder. A null userAccount throws once the first folder is reached.
                            if (userAccount.ToLower() == LastFolder.ToLower())
                            {
                                f.FileshareType = FileshareTypes.Personal;
                                f.FullPath = StudentSubSubPath;
                                f.HasContents = CheckContentsInPath(StudentSubSubPath);
                                f.Name = LastFolder;
                                f.UserType = UserType.Student;
                                fileshares.Add(f);
                            }
                        }
                    }
                }
            }
            if (typeof(T) == typeof(Teacher))
            {
                foreach (string TeacherPath in Directory.EnumerateDirectories(FolderManager.GetTeacherShareRootFolder(), "*.*", SearchOption.TopDirectoryOnly))
                {
                    foreach (string TeacherSubPath in Directory.EnumerateDirectories(TeacherPath, "*.*", SearchOption.TopDirectoryOnly))
                    {
                        Fileshare f = new Fileshare();
                        string LastFolder = GetLastFolderNameFromPath(TeacherSubPath);
                        // Same case-insensitive match on the last folder name, taken at the second
                        // level below the teacher root.
                        if (userAccount.ToLower() == LastFolder.ToLower())
                        {
                            f.FileshareType = FileshareTypes.Personal;
                            f.FullPath = TeacherSubPath;
                            f.HasContents = CheckContentsInPath(TeacherSubPath);
                            f.Name = LastFolder;
                            f.UserType = UserType.Teacher;
                            fileshares.Add(f);
                        }
                    }
                }
            }

            return fileshares;
        }

        /// <summary>
        /// Gibt alle Fileshares nach Typ zurück
        /// </summary>
        /// <param name="fileshareType">FileshareType</param>
        /// <returns>IEnumerable/Fileshare</returns>
        public IEnumerable<Fileshare> GetByType(FileshareTypes fileshareType)
        {
            // Only Personal produces entries: every third-level folder under the student root,
            // then every second-level folder under the teacher root. Share and Exam return an
            // empty list.
            var fileshares = new List<Fileshare>();
            if (fileshareType == FileshareTypes.Personal)
            {
                foreach (string StudentPath in Directory.EnumerateDirectories(FolderManager.GetStudentShareRootFolder(), "*.*", SearchOption.TopDirectoryOnly))
                {
                    foreach (string StudentSubPath in Directory.EnumerateDirectories(StudentPath, "*.*", SearchOption.TopDirectoryOnly))
                    {
                        foreach (string StudentSubSubPath in Directory.EnumerateDirectories(StudentSubPath, "*.*", SearchOption.TopDirectoryOnly))
                        {
                            Fileshare f = new Fileshare();
                            string LastFolder = GetLastFolderNameFromPath(StudentSubSubPath);
                            f.FileshareType = FileshareTypes.Personal;
                            f.FullPath = StudentSubSubPath;
                            f.HasContents = CheckContentsInPath(StudentSubSubPath);
                            f.Name = LastFolder;
                            f.UserType = UserType.Student;
                            fileshares.Add(f);
                        }
                    }
                }

                foreach (string TeacherPath in Directory.EnumerateDirectories(FolderManager.GetTeacherShareRootFolder(), "*.*", SearchOption.TopDirectoryOnly))
                {
                    foreach (string TeacherSubPath in Directory.EnumerateDirectories(TeacherPath, "*.*", SearchOption.TopDirectoryOnly))
                    {
                        Fileshare f = new Fileshare();
                        string LastFolder = GetLastFolderNameFromPath(TeacherSubPath);
                        f.FileshareType = FileshareTypes.Personal;
                        f.FullPath = TeacherSubPath;
                        f.HasContents = CheckContentsInPath(TeacherSubPath);
                        f.Name = LastFolder;
                        f.UserType = UserType.Teacher;
                        fileshares.Add(f);
                    }
                }
            }

            return fileshares;
        }

        /// <summary>
        /// Entfernt einen Fileshare
        /// </summary>
        /// <param name="items">IEnumerable/Fileshare</param>
        /// <returns>MLTaskStatus</returns>
        public MLTaskStatus RemoveItems(IEnumerable<Fileshare> items)
        {
            // Remove catches its own exceptions and returns a status that is not checked here. The
            // loop therefore goes on past failed items and the method reports Completed. This
            // catch only sees exceptions raised outside Remove, such as a null items sequence.
            try
            {
                foreach (Fileshare fileshare in items)
                {
                    Remove(fileshare);
                }
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }

            return MLTaskStatus.Completed;
        }

        /// <summary>
        /// Entfernt einen Fileshare nach einfach Pfad
        /// </summary>
        /// <param name="Path">Pfad zum Ordner</param>
        /// <returns>MLTaskStatus</returns>
        public MLTaskStatus RemoveFolder(string Path)
        {
            // Only FullPath is set; Remove uses it directly unless it is null or empty.
            return Remove(new Fileshare { FullPath = Path });
        }

        /// <summary>
        /// Entfernt einen Fileshare
        /// </summary>
        /// <param name="item">Fileshare</param>
        /// <returns>MLTaskStatus</returns>
        public MLTaskStatus Remove(Fileshare item)
        {
            try
            {
                // The exceptions thrown in this block land in the catch below, so a null item or a
                // refused path is logged and returned as Error.
                if(item == null)
                {
                    throw new NullReferenceException("Fileshare cannot be null");
                }
                string Path = item.FullPath;
                if (string.IsNullOrEmpty(Path))
                {
                    // Without a FullPath, the path is rebuilt from FileshareType and Parent by
                    // GetPathFromTypes.
                    Path = GetPathFromTypes(item);
                }
                // The path goes inside double quotes on a cmd command line. A quote could end that
                // argument, % could expand a variable and a line break could end the command, so
                // such paths are refused.
                if (Path != null && Path.IndexOfAny(new char[] { '"', '%', '\r', '\n' }) >= 0)
                {
                    throw new ArgumentException("Path contains invalid characters");
                }
                ProcessStartInfo cmdsi = new ProcessStartInfo();
                // rd /S /Q removes the folder and everything in it without asking for
                // confirmation.
                cmdsi.Arguments = "/C rd /S /Q \"" + Path + "\"";
                cmdsi.WindowStyle = ProcessWindowStyle.Hidden;
                cmdsi.CreateNoWindow = true;
                cmdsi.FileName = "cmd.exe";
                // Process.Start does not wait, so Completed only means cmd was launched. The
                // folder may still exist on return, and rd's outcome is never seen.
                Process.Start(cmdsi);
                return MLTaskStatus.Completed;
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Deletes the directory.
        /// </summary>
        /// <param name="_directoryToDeleteFullPath">The _directory to delete full path.</param>
        /// <returns><c>true</c> if [is directory deleted] [the specified _directory to delete full path]; otherwise, <c>false</c>.</returns>
        public static bool DeleteDirectory(string _directoryToDeleteFullPath)
        {
            // resultOK ends as the outcome of the last step run: true after the Directory.Delete
            // attempt, replaced by UseAnyExe's result whenever a fallback tool runs. A path that
            // does not exist skips the loop and returns false.
            bool resultOK = false;
            int tryCounter = 0;
            int maxTryCounter = 8;
            // At most 8 attempts, ending early once the folder is gone. Each attempt tries up to
            // three methods in turn, each only while the folder still exists.
            while (Directory.Exists(_directoryToDeleteFullPath) && tryCounter < maxTryCounter)
            {
                tryCounter++;

                try
                {
                    // Recursive delete. A failure, such as a file in use, is logged as a warning
                    // and left to the fallbacks below.
                    Directory.Delete(_directoryToDeleteFullPath, true);
                    LogService.WriteLog("Bereinigung", "DeleteDirectory", "Das Verzeichnis " + _directoryToDeleteFullPath + " wurde geloescht.", Shared.Enums.LogLevels.Information, LogTypes.Filesystem);
                    resultOK = true;
                }
                catch (Exception ex)
                {
                    LogService.WriteLog("Bereinigung", "DeleteDirectory", "Das Verzeichnis " + _directoryToDeleteFullPath + " konnte nicht geloescht werden: " + ex.ToString(), Shared.Enums.LogLevels.Warning, LogTypes.Filesystem);
                    resultOK = true; 
                }


                if (Directory.Exists(_directoryToDeleteFullPath))
                {
                    string exeFileName = "RoboCopy.exe";
                    // With /purge, Robocopy removes from the target every file and folder missing
                    // from the source, here DoNotDeleteThisFolder under the FolderManager root, so
                    // the target ends up matching that folder. /COPY:DAT copies data, attributes
                    // and timestamps, and /R:5 /W:10 retries a failed copy five times, ten seconds
                    // apart.
                    string exeArguments = "\"" + FolderManager.GetRootFolder() + "\\DoNotDeleteThisFolder\" \"" + _directoryToDeleteFullPath + "\" /purge /purge /COPY:DAT /R:5 /W:10";
                    string logInfo = "UseRobocpyPurgeToDeleteFolder";
                    string logMessage = "Robocopy hat fuer DeleteDirectory folgenden Befehl ausgefuehrt: ";
                    resultOK = UseAnyExe(exeFileName, exeArguments, logInfo, logMessage); 
                }

                if (Directory.Exists(_directoryToDeleteFullPath))
                {
                    string exeFileName = "rd.exe";
                    // Last fallback in each attempt, reached only if Robocopy also left the folder
                    // in place.
                    string exeArguments = _directoryToDeleteFullPath + " /S /Q";
                    string logInfo = "UseRDToDeleteFolder";
                    string logMessage = "rd.exe hat fuer DeleteDirectory folgenden Befehl ausgefuehrt: ";
                    resultOK = UseAnyExe(exeFileName, exeArguments, logInfo, logMessage);
                }
            }
            return resultOK;
        }

        /// <summary>
        /// Uses the any exe.
        /// </summary>
        /// <param name="_exeFileName">Name of the exe file.</param>
        /// <param name="_exeArguments">The exe arguments.</param>
        /// <param name="_logInfo">The log info.</param>
        /// <param name="_logMessage">The log message.</param>
        /// <returns></returns>
        public static bool UseAnyExe(string _exeFileName, string _exeArguments, string _logInfo, string _logMessage)
        {
            // Returns true when the process started and the wait finished, whether it exited, was
            // killed after the timeout or ended with an error code; the exit code is not read. A
            // failed start, for example a file that cannot be found, is logged and gives false.
            bool exeStartedOk = false;
            System.Diagnostics.Process anyProcess = new System.Diagnostics.Process();
            anyProcess.StartInfo.FileName = _exeFileName;
            // UseShellExecute must be false for the output redirection below; the program is
            // started directly, not through the shell.
            anyProcess.StartInfo.UseShellExecute = false;
            anyProcess.StartInfo.CreateNoWindow = true;
            anyProcess.StartInfo.RedirectStandardOutput = true;
            anyProcess.StartInfo.RedirectStandardError = true;
            anyProcess.StartInfo.Arguments = _exeArguments;

            try
            {
                // Start returning false is turned into an exception so that both failure paths
                // reach the same warning log.
                if (!anyProcess.Start())
                {
                    throw new Exception();
                }
                // Redirected output is read and discarded in the background so the process does
                // not block on a full pipe. Waits up to 30 seconds, then kills the process.
                anyProcess.BeginOutputReadLine();
                anyProcess.BeginErrorReadLine();
                anyProcess.WaitForExit(30000);
                if (!anyProcess.HasExited)
                {
                    anyProcess.Kill();
                }
                LogService.WriteLog("Bereinigung", _logInfo, _logMessage + anyProcess.StartInfo.FileName + " " + anyProcess.StartInfo.Arguments, Shared.Enums.LogLevels.Information, LogTypes.Filesystem);
                exeStartedOk = true;
            }
            catch(Exception ex)
            {
                LogService.WriteLog("Bereinigung", _logInfo, _logMessage + anyProcess.StartInfo.FileName + " " + anyProcess.StartInfo.Arguments + " " + ex.ToString(), Shared.Enums.LogLevels.Warning, LogTypes.Filesystem);
                exeStartedOk = false;
            }
            return exeStartedOk;
        }
        #endregion Interface Methods
        #endregion Methods
    }
}
