/*
 * Removes leftovers of users, schools and classes that are no longer in the current lists. Most of
 * this work is not done here. The code compares the given user or school names with personal
 * shares, MySite URLs, share folders and directory OUs, and packs the deletions into MLJob objects
 * posted through JobsController. Each task names a class and method as strings with JSON
 * parameters. A few removals happen at once instead: duplicate school-type list items, orphaned
 * per-school groups and duplicate class items. The list deletes each run inside an EventFiring
 * scope. The generic parameter T only selects the student or teacher variant.
 */
using FileshareTypes = obvoTix.Shared.Enums.FileshareTypes;
using Microsoft.SharePoint;
using Newtonsoft.Json;
using obvoTix.Service.Controllers;
using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Controllers.SharePoint;
using obvoTix.Service.Models;
using obvoTix.Service.Repositories;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Web;
using Directory = System.IO.Directory;

namespace obvoTix.Service.Helper
{
    public class Cleanup
    {
        /// <summary>
        /// Queues two jobs: one for personal shares and one for MySite URLs whose owners are not in
        /// Users. T = Student or Teacher sets the user type and a German label. Any other T leaves
        /// UserType.System and an empty label.
        /// </summary>
        public static void ProcessUserCleanup<T>(List<User> Users)
        {
            JobsController jobsController = new JobsController();

            Type type = typeof(T);
            UserType userType = UserType.System;
            string userTypeDefinition = string.Empty;

            if(type == typeof(Student))
            {
                userType = UserType.Student;
                userTypeDefinition = "Schüler";
            }
            else if(type == typeof(Teacher))
            {
                userType = UserType.Teacher;
                userTypeDefinition = "Lehrer";
            }

            // Only personal shares of the chosen user type are candidates. With another T the
            // filter matches UserType.System shares.
            IEnumerable<Fileshare> existingShares = new FileshareRepository().GetByType(FileshareTypes.Personal).Where(f => f.UserType == userType);
            List<Fileshare> fileSharesToRemove = new List<Fileshare>();

            foreach (Models.Fileshare share in existingShares)
            {
                // A share counts as orphaned when no user's Username equals its Name, ignoring
                // case. A share "MMuster" is kept while a user "mmuster" is in the list.
                if (Users.Where(s => s.Username.ToLower() == share.Name.ToLower()).Count() == 0)
                {
                    fileSharesToRemove.Add(share);
                }
            }

            //-------------------------
            // Fileshare Cleanup
            //-------------------------

            Models.MLJob job = new Models.MLJob()
            {
                ID = Guid.NewGuid(),
                Item = JsonConvert.SerializeObject(fileSharesToRemove, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All }),
                JobType = JobTypes.Delete,
                ModelType = UserType.System,
                TimeStamp = DateTime.Now.ToUniversalTime(),
                Title = "Bereinigung Dateisystem der Schulkonsole",
                Tasks =
                {
                    new Models.MLTask()
                    {
                        // The task title carries the count and the label. For example, 3 orphaned
                        // student shares give "Löschen von 3 Schülerverzeichnissen".
                        ID = Guid.NewGuid(),
                        Priority = 1,
                        RunCount = 0,
                        LastRunTime = DateTime.Now.ToUniversalTime(),
                        Status = MLTaskStatus.Pending,
                        Title = "Löschen von "+fileSharesToRemove.Count+" "+userTypeDefinition+"verzeichnissen",
                        Methods = new List<Models.DtoMethods>()
                        {
                            new Models.DtoMethods()
                            {
                                // The share list travels only in the job's Item, serialized with
                                // TypeNameHandling.All so each entry carries its type name. The
                                // task's Params stay empty.
                                ID = Guid.NewGuid(),
                                ClassName = "obvoTix.Service.Repositories.FileshareRepository",
                                Method = "RemoveItems",
                                Params = string.Empty
                            }
                        }
                    }
                }
            };

            if(job.Tasks.Count > 0)
            {
                jobsController.PostMLJob(job);
            }

            //-------------------------
            // MySites Cleanup
            //-------------------------

            List<string> MySites = SharePointController.GetSiteCollectionUrls("mysites");
            // Collects MySite URLs that no user in the list owns.
            List<string> esUntervorhanden = new List<string>();

            foreach (string MySite in MySites)
            {
                // Compares each user's MySite with the URL, ignoring case.
                bool exists = Users.Exists(s => s.MySite.ToLower() == MySite.ToLower());

                if(userType == UserType.Student)
                {
                    if (MySite.ToLower() != "https://mysites" && !MySite.ToLower().Contains("https://mysites/lehrer/") && !exists)
                    {
                        esUntervorhanden.Add(MySite);
                    }
                }
                else if(userType == UserType.Teacher)
                {
                    // Mirror of the student rule: the root and every URL containing the student
                    // path stay out of a teacher run.
                    if (MySite.ToLower() != "https://mysites" && !MySite.ToLower().Contains("https://mysites/schueler/") && !exists)
                    {
                        esUntervorhanden.Add(MySite);
                    }
                }
            }

            // The URL list goes into Item for SharePointController.DeleteMySites. The title uses
            // the enum name rather than the German label, e.g. "Löschen von 2 Student-MySites".
            job = new Models.MLJob()
            {
                ID = Guid.NewGuid(),
                Item = JsonConvert.SerializeObject(esUntervorhanden, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All }),
                JobType = JobTypes.Delete,
                ModelType = UserType.System,
                TimeStamp = DateTime.Now.ToUniversalTime(),
                Title = "Bereinigung MySites der Schulkonsole",
                Tasks =
                {
                    new Models.MLTask()
                    {
                        ID = Guid.NewGuid(),
                        Priority = 1,
                        RunCount = 0,
                        LastRunTime = DateTime.Now.ToUniversalTime(),
                        Status = MLTaskStatus.Pending,
                        Title = "Löschen von "+esUntervorhanden.Count+" "+userType+"-MySites",
                        Methods = new List<Models.DtoMethods>()
                        {
                            new Models.DtoMethods()
                            {
                                ID = Guid.NewGuid(),
                                ClassName = "obvoTix.Service.Controllers.SharePoint.SharePointController",
                                Method = "DeleteMySites",
                                Params = string.Empty
                            }
                        }
                    }
                }
            };

            if(job.Tasks.Count > 0)
            {
                jobsController.PostMLJob(job);
            }
        }

        /// <summary>
        /// Runs three passes in order. First it deletes duplicate school-type items in SharePoint
        /// directly. Then it queues removal of share folders of schools missing from
        /// ExistingSchools. Last it queues removal of the matching directory OUs. Schools are
        /// compared case-insensitively, and null or empty entries in ExistingSchools never match.
        /// </summary>
        public static void ProcessSchoolCleanup<T>(List<string> ExistingSchools)
        {
            using (SharePointController _spc = new SharePointController())
            {
                // Grouping by Kuerzel keeps the first item of each group in list order and
                // collects the rest. Items with codes GS, RS, GS, GS yield the second and third GS
                // items for deletion.
                List<SPListItem> DublicatedSchoolTypes = _spc.Web.Lists[FieldNames.SchoolTypes].Items.OfType<SPListItem>()
                    .ToList().GroupBy(s => s[FieldNames.Kuerzel].ToString()).SelectMany(grp => grp.Skip(1)).ToList();

                for(int i = 0; i < DublicatedSchoolTypes.Count(); i++)
                {
                    // Item event firing is switched off around each delete, so SharePoint item
                    // event receivers are not triggered by this cleanup.
                    using (new EventFiring())
                    {
                        DublicatedSchoolTypes[i].Delete();
                    }
                }
            }

            JobsController jobsController = new JobsController();
            SettingsRepository sRepo = new SettingsRepository();

            // Share is the root folder with one subfolder per school. GroupPrefix plus the
            // upper-cased folder name gives the group name, e.g. "G_Schueler_GS" for folder "gs"
            // with T = Student.
            string UserTypeLabel = string.Empty, Share = string.Empty, GroupPrefix = string.Empty;

            if (typeof(T) == typeof(Student))
            {
                UserTypeLabel = "Schüler";
                Share = FolderManager.GetStudentShareRootFolder();
                GroupPrefix = "G_Schueler_";
            }
            else if (typeof(T) == typeof(Teacher))
            {
                UserTypeLabel = "Lehrer";
                Share = FolderManager.GetTeacherShareRootFolder();
                GroupPrefix = "G_Lehrer_";
            }
            else
            {
                // Reached only after the duplicate school types above have already been deleted.
                throw new NotImplementedException("Die Bereinigung von Schularten kann nur im Kontext von Schülern und Lehrern stattfinden!");
            }

            //-------------------------
            // Fileshare Cleanup
            //-------------------------

            MLJob job = new MLJob()
            {
                ID = Guid.NewGuid(),
                Item = string.Empty,
                JobType = JobTypes.Delete,
                ModelType = UserType.System,
                TimeStamp = DateTime.Now.ToUniversalTime(),
                Title = "Bereinigung verwaister Schularten in den "+UserTypeLabel+"verzeichnissen"
            };

            // Each subfolder name is upper-cased before lookup, so folder "gs" matches an entry
            // "Gs" in ExistingSchools.
            foreach (string folder in Directory.EnumerateDirectories(Share))
            {
                string School = FileshareRepository.GetLastFolderNameFromPath(folder).ToUpper();

                if (!ExistingSchools.Exists(s => !string.IsNullOrEmpty(s) && s.ToUpper() == School))
                {
                    // One task per orphaned folder. The folder's full path, serialized to JSON, is
                    // the Params for FileshareRepository.RemoveFolder.
                    job.Tasks.Add(new MLTask()
                    {
                        ID = Guid.NewGuid(),
                        Priority = 1,
                        RunCount = 0,
                        LastRunTime = DateTime.Now.ToUniversalTime(),
                        Status = MLTaskStatus.Pending,
                        Title = "Löschen von Schule " + School,
                        Methods = new List<DtoMethods>()
                        {
                            new DtoMethods()
                            {
                                ID = Guid.NewGuid(),
                                ClassName = "obvoTix.Service.Repositories.FileshareRepository",
                                Method = "RemoveFolder",
                                Params = JsonConvert.SerializeObject(folder, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All })
                            }
                        }
                    });

                    // Unlike the folder, the school's security group is removed immediately rather
                    // than queued. GroupExists lets a missing group be skipped without an attempt
                    // to remove it.
                    ConnectionController cgc = new ConnectionController();

                    //Delete group
                    if (cgc.GroupExists(GroupPrefix + School))
                    {
                        cgc.RemoveGroup(GroupPrefix + School);
                    }
                }
            }

            // The folder job is posted only if at least one folder was orphaned.
            if (job.Tasks.Count > 0)
            {
                jobsController.PostMLJob(job);
            }

            //-------------------------
            // Directory Cleanup
            //-------------------------

            job = new MLJob()
            {
                ID = Guid.NewGuid(),
                Item = string.Empty,
                JobType = JobTypes.Delete,
                ModelType = UserType.System,
                TimeStamp = DateTime.Now.ToUniversalTime(),
                Title = "Bereinigung verwaister " + UserTypeLabel + "-Schularten im Active Directory"
            };

            string OuFQDNPath = string.Empty;

            if (typeof(T) == typeof(Student))
            {
                OuFQDNPath = sRepo.Find("StudentOU").Value + "," + sRepo.Find("UserOU").Value + "," + sRepo.Find("LDAPFQDN").Value;
            }
            else if (typeof(T) == typeof(Teacher))
            {
                OuFQDNPath = sRepo.Find("TeacherOU").Value + "," + sRepo.Find("UserOU").Value + "," + sRepo.Find("LDAPFQDN").Value;
            }

            DirectoryEntry userOrganizationalUnit = new DirectoryEntry("LDAP://" + OuFQDNPath);

            foreach (DirectoryEntry entry in userOrganizationalUnit.Children)
            {
                // An OU child named "OU=gs" becomes "GS". Container children such as "CN=…" keep
                // their prefix and are skipped below. So are names containing KLASSENARBEITEN or
                // EXAM anywhere, and any school still listed.
                string ouSchoolName = entry.Name.ToUpper().Replace("OU=", "");

                //Do not include containers and exam units in this deletion
                if(!ouSchoolName.Contains("CN=") &&
                    !ouSchoolName.ToUpper().Contains("KLASSENARBEITEN") &&
                    !ouSchoolName.ToUpper().Contains("EXAM") &&
                    !ExistingSchools.Exists(s => !string.IsNullOrEmpty(s) && s.ToUpper() == ouSchoolName))
                {
                    string JobName = string.Empty;

                    if (typeof(T) == typeof(Student))
                    {
                        JobName = "RemoveStudentSchoolOrganizationalUnit";
                    }
                    else if (typeof(T) == typeof(Teacher))
                    {
                        JobName = "RemoveTeacherSchoolOrganizationalUnit";
                    }

                    // The task receives only the bare school name, not the full directory path, as
                    // its JSON Params.
                    job.Tasks.Add(new MLTask()
                    {
                        ID = Guid.NewGuid(),
                        Priority = 1,
                        RunCount = 0,
                        LastRunTime = DateTime.Now.ToUniversalTime(),
                        Status = MLTaskStatus.Pending,
                        Title = "Löschen von Schule " + ouSchoolName,
                        Methods = new List<DtoMethods>()
                        {
                            new DtoMethods()
                            {
                                ID = Guid.NewGuid(),
                                ClassName = "obvoTix.Service.Controllers.Directory.ConnectionController",
                                Method = JobName,
                                Params = JsonConvert.SerializeObject(ouSchoolName, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All })
                            }
                        }
                    });
                }
            }

            // As with folders, the job is posted only when some OU was orphaned.
            if (job.Tasks.Count > 0)
            {
                jobsController.PostMLJob(job);
            }
        }

        /// <summary>
        /// Deletes class items that have no network drive when another item with the same Title has
        /// one. Of two "5a" items, the one without a drive is deleted. A lone "6b" without a drive
        /// stays. Deletions happen at once, not through jobs.
        /// </summary>
        public static void ProcessSchoolClassCleanup()
        {
            List<SPListItem> SchoolClassesWithoutMySites = new List<SPListItem>();

            using (SharePointController _spc = new SharePointController())
            {
                IEnumerable<SPListItem> SchoolClassList = _spc.Web.Lists[FieldNames.Class].Items.OfType<SPListItem>();

                //Schulklassen ohne Netzlaufwerk ermitteln
                foreach (SPListItem ClassWithNetworkDrive in SchoolClassList)
                {
                    // A missing value and an empty string both count as no network drive.
                    if ((ClassWithNetworkDrive[FieldNames.NetworkDrive] == null || ClassWithNetworkDrive[FieldNames.NetworkDrive].ToString() == string.Empty))
                    {
                        SchoolClassesWithoutMySites.Add(ClassWithNetworkDrive);
                    }
                }

                // For each drive-less item, the whole class list is searched again for a
                // same-titled item that has a non-empty drive.
                for (int i = 0; i < SchoolClassesWithoutMySites.Count(); i++)
                {
                    //Prüfen, ob Schulklasse mit dem gleichen Namen in der Liste vorhanden, die ein Netzlaufwerk besitzt
                    //und ggf. löschen
                    if (SchoolClassList.Where(s => s.Title == SchoolClassesWithoutMySites[i].Title && s[FieldNames.NetworkDrive] != null && s[FieldNames.NetworkDrive].ToString() != string.Empty).Count() > 0)
                    {
                        using (new EventFiring())
                        {
                            // Deleted with item events suppressed, like the school-type
                            // duplicates.
                            SchoolClassesWithoutMySites[i].Delete();
                        }
                    }
                }
            }
        }
    }
}
