/*
 * Builds lists of folders on the file shares that a cleanup may remove, one list per cleanup
 * method, and returns them over HTTP. Each entry is a FolderCleanup holding the folder path plus
 * school, class and user labels for display. The single GET action switches on the method name
 * from the route. The student and teacher branches walk the share roots from FolderManager and
 * compare each folder name with users loaded from the repositories. The exam, class and project
 * branches walk fixed roots. Errors are mostly logged through LogService, and the list gathered so
 * far is returned instead of an exception.
 */
using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Helper;
using obvoTix.Service.Models;
using obvoTix.Service.Repositories;
using obvoTix.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace obvoTix.Service.Controllers
{
    /// <summary>
    /// Web API controller without state; the repositories are created anew inside the action on
    /// each request.
    /// </summary>
    public class CleanupController : ApiController
    {

        /// <summary>
        /// Nothing is deleted here; the action only reports candidate folders. CleanupMethod is
        /// compared case-sensitively with fixed names, so a different casing falls through to the
        /// default branch.
        /// </summary>
        [HttpGet]
        [Route("Cleanup/Folders/{CleanupMethod}")]
        public List<FolderCleanup> GetCleanupFolderPaths(string CleanupMethod)
        {
            var studentRepo = new StudentRepository();
            var teacherRepo = new TeacherRepository();

            var cleanupDirectories = new List<FolderCleanup>();
            // Empty defaults keep the variables assigned before the switch; each branch that needs
            // users replaces them with the repository result.
            IEnumerable<Student> students = new List<Student>();
            IEnumerable<Teacher> teachers = new List<Teacher>();

            switch (CleanupMethod)
            {
                case "AllStudents":

                    students = studentRepo.GetStudents();
                    try
                    {
                        // Three levels are expected under the student share root: school-type
                        // folder, year folder and student folder. Forward slashes are turned into
                        // backslashes so that the LastIndexOf cuts below always find the last path
                        // segment.
                        foreach (var tauschfolder in System.IO.Directory.EnumerateDirectories(FolderManager.GetStudentShareRootFolder()).Select(d => d.Replace('/', '\\')))
                        {
                            // Takes the text after the last backslash: for R\S\Gym the last
                            // backslash is at index 3, so Substring(4, 7 - 3 - 1) gives Gym.
                            var currentTauschfolder = tauschfolder.Substring(tauschfolder.LastIndexOf("\\") + 1, tauschfolder.Length - tauschfolder.LastIndexOf("\\") - 1);

                            foreach (var schoolYear in System.IO.Directory.EnumerateDirectories(tauschfolder).Select(d => d.Replace('/', '\\')))
                            {
                                var currentSchoolYear = schoolYear.Substring(schoolYear.LastIndexOf("\\") + 1, schoolYear.Length - schoolYear.LastIndexOf("\\") - 1);

                                foreach (var studentDir in System.IO.Directory.EnumerateDirectories(schoolYear).Select(d => d.Replace('/', '\\')))
                                {

                                    var currentStudent = studentDir.Substring(studentDir.LastIndexOf("\\") + 1, studentDir.Length - studentDir.LastIndexOf("\\") - 1).ToLower();

                                    // The folder name is lowercased and compared with each
                                    // lowercased username; a match relabels the folder with the
                                    // username in the repository's casing, no match labels it
                                    // Verwaist!. Every student folder is listed either way, so
                                    // this branch reports all folders with the orphaned ones
                                    // marked. The lookup scans all students once per folder.
                                    var lookupStudent = students.Where(s => s.Username.ToLower() == currentStudent.ToLower()).FirstOrDefault();

                                    if (lookupStudent != null)
                                    {
                                        currentStudent = lookupStudent.Username;
                                    }
                                    else
                                    {
                                        currentStudent = "Verwaist!";
                                    }

                                    FolderCleanup cudir = new FolderCleanup();

                                    cudir.Path = studentDir;
                                    cudir.School = currentTauschfolder;
                                    cudir.SchoolClass = currentSchoolYear;
                                    cudir.User = currentStudent;

                                    cleanupDirectories.Add(cudir);

                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any failure, such as a missing root or an unreadable folder, ends the
                        // whole walk; the folders collected before it are still returned.
                        LogService.WriteError(ex);
                       
                    }
                    return cleanupDirectories;

                case "OrphanedStudents":

                    LogService.WriteLog("Bereinigung", "SERVICE", "Lade verwaiste Verzeichnisse von Schülern...", Shared.Enums.LogLevels.Information, LogTypes.Filesystem);
                    students = studentRepo.GetStudents();
                    try
                    {
                        foreach (var tauschfolder in System.IO.Directory.EnumerateDirectories(FolderManager.GetStudentShareRootFolder()).Select(d => d.Replace('/', '\\')))
                        {
                            var currentTauschfolder = tauschfolder.Substring(tauschfolder.LastIndexOf("\\") + 1, tauschfolder.Length - tauschfolder.LastIndexOf("\\") - 1);

                            // Here the second level is a class folder whose name carries three
                            // underscore-separated parts: year, school and class.
                            foreach (var classDir in System.IO.Directory.EnumerateDirectories(tauschfolder).Select(d => d.Replace('/', '\\')))
                            {
                               


                                var currentClass = classDir.Substring(classDir.LastIndexOf("\\") + 1, classDir.Length - classDir.LastIndexOf("\\") - 1);
                              
                                // For a folder named 2425_RS_7b the parts are 2425, RS and 7b;
                                // school is uppercased and class lowercased to match the
                                // normalised student fields in the filter below. A name with fewer
                                // than two underscores makes array[1] or array[2] throw
                                // IndexOutOfRangeException, which ends the walk through the catch
                                // below.
                                var array = currentClass.Split('_');
                                var schoolYear = array[0];
                                var school = array[1].ToUpper();
                                var schoolClass = array[2].ToLower();

                                foreach (var studentDir in System.IO.Directory.EnumerateDirectories(classDir).Select(d => d.Replace('/', '\\')))
                                {
                                    var currentStudent = studentDir.Substring(studentDir.LastIndexOf("\\") + 1, studentDir.Length - studentDir.LastIndexOf("\\") - 1).ToLower();


                                    // A folder counts as orphaned unless a student matches name,
                                    // year, school and class, with special characters removed from
                                    // the class name. The username comparison is case-insensitive,
                                    // as in "AllStudents".
                                    if (students.Where(s => s.Username.ToLower() == currentStudent && s.SchoolYear == schoolYear && s.School.ToUpper() == school && Common.RemoveSpecialCharacters(s.SchoolClass.ToLower()) == schoolClass).Count() == 0)
                                    {
                                        LogService.WriteLog("Bereinigung", "SERVICE", $"   Verwaistes Verzeichnis erkannt! (Pfad: {studentDir}, Schulart: {currentTauschfolder}, Klasse: {schoolClass}, Schüler: {currentStudent} ", Shared.Enums.LogLevels.Information, LogTypes.Filesystem);

                                        //Verwaistes Verzeichnis in der Kollektion ablegen

                                        FolderCleanup cudir = new FolderCleanup();

                                        cudir.Path = studentDir;
                                        cudir.School = currentTauschfolder;
                                        // SchoolClass receives the full folder name with year and
                                        // school, not the parsed class part used in the log line
                                        // above.
                                        cudir.SchoolClass = currentClass;
                                        cudir.User = currentStudent;

                                        cleanupDirectories.Add(cudir);


                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        LogService.WriteError(ex);
                       
                    }
                    return cleanupDirectories;

                case "AllTeachers":

                    // The teacher share has two levels: a school folder and, inside it, one folder
                    // per teacher.
                    teachers = teacherRepo.GetTeachers();
                    try
                    {

                        foreach (var tauschfolder in System.IO.Directory.EnumerateDirectories(FolderManager.GetTeacherShareRootFolder()).Select(d => d.Replace('/', '\\')))

                        {
                            // The school name is lowercased only for the label; this branch
                            // matches teachers by username alone, so a teacher's folder counts as
                            // found in any school folder.
                            var currentSchool = tauschfolder.Substring(tauschfolder.LastIndexOf("\\") + 1, tauschfolder.Length - tauschfolder.LastIndexOf("\\") - 1).ToLower();

                            foreach (var teacherDir in System.IO.Directory.EnumerateDirectories(tauschfolder).Select(d => d.Replace('/', '\\')))
                            {

                                var currentTeacher = teacherDir.Substring(teacherDir.LastIndexOf("\\") + 1, teacherDir.Length - teacherDir.LastIndexOf("\\") - 1);

                                var lookupTeacher = teachers.Where(s => s.Username.ToLower() == currentTeacher.ToLower()).FirstOrDefault();

                                if (lookupTeacher != null)
                                {
                                    currentTeacher = lookupTeacher.Username;
                                }
                                else
                                {
                                    currentTeacher = "Verwaist!";
                                }

                                FolderCleanup cudir = new FolderCleanup();

                                cudir.Path = teacherDir;
                                cudir.School = currentSchool;
                                // Teacher folders have no class level, so SchoolClass stays empty.
                                cudir.SchoolClass = "";
                                cudir.User = currentTeacher;

                                cleanupDirectories.Add(cudir);

                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        LogService.WriteError(ex);
                       
                    }
                    return cleanupDirectories;

                case "DeleteTeacher":

                    teachers = teacherRepo.GetTeachers();
                    try
                    {

                        foreach (var tauschfolder in System.IO.Directory.EnumerateDirectories(FolderManager.GetTeacherShareRootFolder()).Select(d => d.Replace('/', '\\')))
                        {
                            // Uppercased because it is compared with s.School.ToUpper() in the
                            // filter below; the same uppercased text becomes the School label.
                            var currentSchool = tauschfolder.Substring(tauschfolder.LastIndexOf("\\") + 1, tauschfolder.Length - tauschfolder.LastIndexOf("\\") - 1).ToUpper();

                            foreach (var teacherDir in System.IO.Directory.EnumerateDirectories(tauschfolder).Select(d => d.Replace('/', '\\')))
                            {

                                var currentTeacher = teacherDir.Substring(teacherDir.LastIndexOf("\\") + 1, teacherDir.Length - teacherDir.LastIndexOf("\\") - 1).ToLower();
                                // A teacher folder is listed only if no teacher of that name
                                // belongs to that school, so a teacher who changed school shows up
                                // as orphaned. The username comparison is case-insensitive.
                                if (teachers.Where(s => s.Username.ToLower() == currentTeacher && s.School.ToUpper() == currentSchool).Count() == 0)
                                {
                                    FolderCleanup cudir = new FolderCleanup();

                                    cudir.Path = teacherDir;
                                    cudir.School = currentSchool;
                                    cudir.SchoolClass = "";
                                    cudir.User = currentTeacher;

                                    cleanupDirectories.Add(cudir);
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        LogService.WriteError(ex);
                    }
                    return cleanupDirectories;

                case "DeleteExams":

                    try
                    {

                        // Exam folders sit directly under a fixed exams root, one per exam; the
                        // code expects each name to be ka_ followed by the exam ID.
                        var directories = System.IO.Directory.EnumerateDirectories(@"D:\MLData\Klassenarbeiten").Select(d => d.Replace('/', '\\'));

                        ExamsController examsController = new ExamsController();

                        // ToList gathers the exams once, so each per-folder lookup searches the
                        // same in-memory list.
                        var exams = examsController.GetExams().ToList();

                        foreach (var examDir in directories)
                        {
                        
                                FolderCleanup cudir = new FolderCleanup();

                                cudir.Path = examDir;
                                // User first holds the lowercased folder name only to derive the
                                // exam ID and is then overwritten with the exam title or
                                // Verwaist!.
                                cudir.User = examDir.Substring(examDir.LastIndexOf('\\') + 1, examDir.Length - examDir.LastIndexOf('\\') - 1).ToLower();

                            // Replace removes every ka_ occurrence, and ParseExact with format N
                            // needs exactly 32 hex digits without hyphens; any other folder name
                            // throws FormatException, ending the loop through the catch below, so
                            // later folders are missing from the result.
                            var examId = Guid.ParseExact(cudir.User.Replace("ka_", ""), "N");

                            var currentExam = exams.Where(e => e.ID == examId).FirstOrDefault();

                            if (currentExam != null) {

                                cudir.User = currentExam.Title;
                            } else
                            {
                                cudir.User = "Verwaist!";

                            }

                            // Exam folders have no school or class, so both labels carry a fixed
                            // marker text.
                            cudir.SchoolClass = "Klassenarbeit";
                                cudir.School = "Klassenarbeit";

                                cleanupDirectories.Add(cudir);

                           
                        }

                    }
                    catch (Exception ex)
                    {
                        LogService.WriteError(ex);
                       
                    }
                    return cleanupDirectories;
                case "DeleteClasses":

                    // The class branch walks a fixed root whose subfolders are school folders,
                    // each holding a Klassen subfolder. This enumeration runs outside any try, so
                    // a missing root raises the exception to the caller.
                    var tauschDirectories = System.IO.Directory.EnumerateDirectories(@"D:\MLData\Tausch").Select(d => d.Replace('/', '\\'));

                    foreach (var tauschDir in tauschDirectories)
                    {
                        // Contains tests the whole lowercased path, so any folder whose path
                        // includes _projekte is skipped; those folders are reported by
                        // DeleteProjects.
                        if (!tauschDir.ToLower().Contains("_projekte"))
                        {
                            // The try sits inside the loop, so a school folder without a Klassen
                            // subfolder is logged and the remaining schools are still walked.
                            try
                            {

                                var directories = System.IO.Directory.EnumerateDirectories(tauschDir + "\\Klassen").Select(d => d.Replace('/', '\\'));

                                foreach (var schoolClassPath in directories)
                                {
                                    FolderCleanup cudir = new FolderCleanup();

                                    cudir.Path = schoolClassPath;
                                    // The class name keeps its casing in SchoolClass and is
                                    // lowercased in User; School is the last segment of the school
                                    // folder path.
                                    cudir.SchoolClass = schoolClassPath.Substring(schoolClassPath.LastIndexOf('\\') + 1, schoolClassPath.Length - schoolClassPath.LastIndexOf('\\') - 1);
                                    cudir.User = schoolClassPath.Substring(schoolClassPath.LastIndexOf('\\') + 1, schoolClassPath.Length - schoolClassPath.LastIndexOf('\\') - 1).ToLower();
                                    cudir.School = tauschDir.Substring(tauschDir.LastIndexOf('\\') + 1, tauschDir.Length - tauschDir.LastIndexOf('\\') - 1);

                                    cleanupDirectories.Add(cudir);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogService.WriteError(ex);
                            }
                        }
                    }

                        
                    return cleanupDirectories;



                case "DeleteProjects":

                    try
                    {

                        // Each subfolder of the _Projekte folder is one project; User gets its
                        // lowercased name and both other labels a fixed marker.
                        var directories = System.IO.Directory.EnumerateDirectories(@"D:\MLData\Tausch\_Projekte").Select(d => d.Replace('/', '\\'));

                        foreach (var projDir in directories)
                        {
                            FolderCleanup cudir = new FolderCleanup();

                            cudir.Path = projDir;
                            cudir.User = projDir.Substring(projDir.LastIndexOf('\\') + 1, projDir.Length - projDir.LastIndexOf('\\') - 1).ToLower();
                         
                            cudir.SchoolClass = "Projekt";
                            cudir.School = "Projekt";

                            cleanupDirectories.Add(cudir);

                        }

                    }
                    catch (Exception ex)
                    {
                        LogService.WriteError(ex);
                       
                    }
                    return cleanupDirectories;
                // Unknown method names end here and get an empty list rather than an error.
                default:
                    return new List<FolderCleanup>();
            }
        }
    }
}
