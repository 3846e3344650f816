/*
 * Models a school class backed by an item in the SharePoint list "Klassen". It loads either by
 * list item id or by class title plus school short title; the second way also adds the school and
 * class items when they are missing. Both constructors derive the security group, firewall group,
 * firewall description, firewall categories, workspace URL and class fileshare from the item and
 * its school, then optionally run ValidateAndRepair. ValidateAndRepair and Delete create or remove
 * directory groups at once and queue slower work as an MLJob posted to JobsController, which
 * carries a JSON snapshot of this object. Update pushes the current state to folder permissions,
 * the firewall group, internet-lock group membership and the class item.
 */
using FileshareTypes = obvoTix.Shared.Enums.FileshareTypes;
using System;
using System.IO;
using Newtonsoft.Json;

namespace obvoTix.Service.Models
{

    /*
     * Objekt-Klasse für Schulklassen
     */
    using Helper;
    using System.Linq;
    using System.Collections.Generic;
    using Microsoft.SharePoint;
    using Controllers.SharePoint;
    using System.Data.Common;
    using Repositories;
    using Controllers.Directory;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Controllers;
    using System.Diagnostics;
    using System.DirectoryServices.AccountManagement;

    [JsonObject(Title = "classes", Description = "Liste der Klassen.")]
    public class SchoolClass
    {
        /// <summary>
        /// Creates an empty instance without touching SharePoint; the only member it sets is
        /// FirewallCategories, which starts as an empty list.
        /// </summary>
        public SchoolClass()
        {
            FirewallCategories = new List<string>();
        }

        /// <summary>
        /// Loads the class from its item id in "Klassen", and an empty SchoolClassYear means the
        /// current school year. Id 0, or an id that GetItemById cannot find, returns early with
        /// every property at its default. That includes a null FirewallCategories, because this
        /// constructor does not chain to the parameterless one.
        /// </summary>
        public SchoolClass(int ListItemId, string SchoolClassYear = "", bool EnableRepair = true)
        {
            if (ListItemId == 0)
                return;

            if (SchoolClassYear == string.Empty)
                SchoolClassYear = Common.CurrentSchoolYear;

            using (SharePointController spController = new SharePointController())
            {
                SPWeb spWeb = spController.Web;
                SPList klassenList = spWeb.Lists["Klassen"];
                SPList schulartenList = spWeb.Lists["Schularten"];
                SPListItem klasse = null;

                try
                {
                    klasse = klassenList.GetItemById(ListItemId);
                }
                catch
                {
                    return;
                }

                ID = klasse.ID;

                // Item titles may carry a prefix before an underscore, and only the second segment
                // is kept: "2019_12a" gives "12a", and "a_b_c" gives "b".
                if (klasse.Title.Contains('_'))
                {
                    var title = klasse.Title.Split('_');
                    Title = title[1];
                }
                else
                {
                    Title = klasse.Title;
                }

                // The school item comes from the Schularten list, found by the id part of the
                // SchulartenLookup value on the class item.
                var clsSchule = spController.Web.Lists["Schularten"].GetItemById(new SPFieldLookupValue(klasse["SchulartenLookup"].ToString()).LookupId);

                if (clsSchule == null)
                    return;

                // The upper-cased Kuerzel becomes School, which feeds every derived name below
                // together with Title.
                School = clsSchule["Kuerzel"].ToString().ToUpper();
                SchoolID = clsSchule.ID;
                SchoolLong = clsSchule.Title;
                SchoolYear = SchoolClassYear;
                // The security group name has the school year and the firewall group name does
                // not. The same class title in another year therefore maps to the same firewall
                // group. Example, for School "S1", Title "12a", year "2019" and no special
                // characters: G_Schueler_S1_12a_2019, and FirewallPrefix followed by S1_12a.
                SecurityGroup = $"G_Schueler_{Common.RemoveSpecialCharacters(School)}_{Common.RemoveSpecialCharacters(Title)}_{SchoolYear}";
                FirewallGroup = $"{Common.FirewallPrefix}{Common.RemoveSpecialCharacters(School)}_{Common.RemoveSpecialCharacters(Title)}";
                // The categories come from the class item, or from the Basiseinstellungen list
                // if the class item has none.
                FirewallDescription = GetFirewallDescription(klasse, FirewallGroup, "200");
                // Convert.ToBoolean turns a null field into false, so a missing value means
                // internet is not locked.
                IsInternetLocked = Convert.ToBoolean(klasse[FieldNames.InternetAccessLock]);

                // When the field is empty, FileshareSecurity stays null, and the permission
                // mapping in Update and ValidateAndRepair then falls to its default, Write.
                if (klasse[FieldNames.RechteLaufwerk] != null)
                {
                    FileshareSecurity = klasse[FieldNames.RechteLaufwerk].ToString();
                }

                // A null or empty field falls back to the defaults in Basiseinstellungen item 1.
                if (string.IsNullOrEmpty(klasse[FieldNames.FirewallCategories]?.ToString()))
                {
                    var cls = spWeb.Lists["Basiseinstellungen"].Items.GetItemById(1);
                    // Each ';'-separated segment of the stored string becomes one list element.
                    FirewallCategories = cls[FieldNames.FirewallCategories].ToString().Split(';').ToList();
                }
                else
                {
                    FirewallCategories = klasse[FieldNames.FirewallCategories].ToString().Split(';').ToList();
                }

                // A stored Netzlaufwerk URL wins. Otherwise the URL is built as
                // WorkspaceUrl/klassen/{year}_{school}_{title}, for example
                // .../klassen/2019_S1_12a.
                if (klasse["Netzlaufwerk"] != null)
                    MySite = klasse["Netzlaufwerk"].ToString();
                else
                    MySite = Common.WorkspaceUrl + "/klassen/" + SchoolClassYear + "_" + Common.RemoveSpecialCharacters(School) + "_" + Common.RemoveSpecialCharacters(Title);

                // Fileshare manuell hinzufügen
                var fileshare = new Fileshare()
                {
                    FileshareType = FileshareTypes.Share,
                    Parent = this
                };
                // Parent points to this object while the share path is resolved from the types. It
                // is cleared afterwards, so the graph has no cycle back to this class when it is
                // serialized into a job.
                fileshare.FullPath = FileshareRepository.GetPathFromTypes(fileshare);
                fileshare.Name = FileshareRepository.GetLastFolderNameFromPath(fileshare.FullPath);
                // HasContents records whether the resolved path had contents at load time.
                fileshare.HasContents = FileshareRepository.CheckContentsInPath(fileshare.FullPath);
                fileshare.Parent = null;
                Fileshare = fileshare;

                // Repair missing parts of the class
                if (EnableRepair)
                {
                    // Repair can create directory groups, change workspace groups and permissions,
                    // and post a job. Constructing with EnableRepair true therefore has side
                    // effects; pass false for a plain load.
                    ValidateAndRepair();
                }
            }
        }

        /// <summary>
        /// Looks up the class by its title and the school short title, and returns early with
        /// defaults if either is empty. A school that GetSchool cannot find is added, and the class
        /// item is got or created. This constructor can therefore write to SharePoint even before
        /// repair runs.
        /// </summary>
        public SchoolClass(string SchoolClassTitle, string ShortSchoolTitle, string SchoolClassYear = "", bool EnableRepair = true)
        {
            if (string.IsNullOrEmpty(SchoolClassTitle) || string.IsNullOrEmpty(ShortSchoolTitle))
                return;

            if (SchoolClassYear == string.Empty)
                SchoolClassYear = Common.CurrentSchoolYear;

            // Upper-casing happens before the school lookup and creation, so the school is
            // searched for and added under the upper-case form.
            ShortSchoolTitle = ShortSchoolTitle.ToUpper();
            SchoolYear = SchoolClassYear;

            using (SharePointController spController = new SharePointController())
            {
                SPWeb spWeb = spController.Web;
                SPList klassenList = spWeb.Lists["Klassen"];
                SPList schulartenList = spWeb.Lists["Schularten"];
                SPListItem school = SharePointMisc.GetSchool(spWeb, ShortSchoolTitle);
                SPListItem klasse = null;

                // Make sure school exists
                if (school == null)
                {
                    school = SharePointMisc.AddSchool(spWeb, string.Empty, ShortSchoolTitle);
                }

                // The prefix before '_' is dropped only after the school lookup. The remainder is
                // what GetOrCreateSchoolClass receives, for example "X_S1" becomes "S1".
                if (ShortSchoolTitle.Contains('_'))
                {
                    ShortSchoolTitle = ShortSchoolTitle.Split('_')[1];
                }
                //Get class or create if it does not yet exist.
                //Ensures data integrity in case the sync rules of the AD have not yet been run
                klasse = SharePointMisc.GetOrCreateSchoolClass(spWeb, ShortSchoolTitle, SchoolClassTitle);

                if (klasse == null)
                {
                    // Reaching this line means the class could neither be found nor created, so
                    // the constructor throws instead of returning a half-filled object.
                    throw new NullReferenceException($"Die Klasse {SchoolClassTitle} konnte in der Schule {ShortSchoolTitle} nicht gefunden und nicht erstellt werden. Vorgang wird abgebrochen!");
                }

                ID = klasse.ID;

                if (klasse.Title.Contains('_'))
                {
                    var title = klasse.Title.Split('_');
                    Title = title[1];
                }
                else
                {
                    Title = klasse.Title;
                }

                // Unlike the id constructor, the school data comes from the looked-up or newly
                // added school item, not from the class item's lookup field.
                School = school["Kuerzel"].ToString().ToUpper();
                SchoolID = school.ID;
                SchoolLong = school.Title;
                // Same naming rules as the id constructor; SchoolYear was already set above from
                // SchoolClassYear.
                SecurityGroup = $"G_Schueler_{Common.RemoveSpecialCharacters(School)}_{Common.RemoveSpecialCharacters(Title)}_{SchoolClassYear}";
                FirewallGroup = $"{Common.FirewallPrefix}{Common.RemoveSpecialCharacters(School)}_{Common.RemoveSpecialCharacters(Title)}";
                FirewallDescription = GetFirewallDescription(klasse, FirewallGroup, "200");
                IsInternetLocked = Convert.ToBoolean(klasse[FieldNames.InternetAccessLock]);

                if (klasse[FieldNames.RechteLaufwerk] != null)
                {
                    FileshareSecurity = klasse[FieldNames.RechteLaufwerk].ToString();
                }

                if (string.IsNullOrEmpty(klasse[FieldNames.FirewallCategories]?.ToString()))
                {
                    var cls = spWeb.Lists["Basiseinstellungen"].Items.GetItemById(1);
                    FirewallCategories = cls[FieldNames.FirewallCategories].ToString().Split(';').ToList();
                }
                else
                {
                    FirewallCategories = klasse[FieldNames.FirewallCategories].ToString().Split(';').ToList();
                }

                // This constructor ignores any stored Netzlaufwerk value and builds the URL from
                // workspace, year, school and title.
                MySite =
                    Common.WorkspaceUrl + "/klassen/" + SchoolClassYear + "_" + Common.RemoveSpecialCharacters(School) + "_" +
                    Common.RemoveSpecialCharacters(Title);

                // Fileshare manuell hinzufügen
                var fileshare = new Fileshare()
                {
                    FileshareType = FileshareTypes.Share,
                    Parent = this
                };
                // As in the id constructor, Parent is set only while the path is resolved and is
                // cleared before the share is stored.
                fileshare.FullPath = FileshareRepository.GetPathFromTypes(fileshare);
                fileshare.Name = FileshareRepository.GetLastFolderNameFromPath(fileshare.FullPath);
                fileshare.HasContents = FileshareRepository.CheckContentsInPath(fileshare.FullPath);
                fileshare.Parent = null;
                Fileshare = fileshare;

                // Repair missing parts of the class
                if (EnableRepair)
                {
                    ValidateAndRepair();
                }
             }
        }

        /// <summary>
        /// SharePoint ID on the list "Klassen"
        /// </summary>

        public int ID { get; set; }
        /// <summary>
        /// Getter-only, so it is assigned only in the constructors, from the school item's list id.
        /// </summary>
        public int SchoolID { get; }

        /// <summary>
        /// The name of the schoolclass as displayed on the selection page
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Short letter identifying the school
        /// </summary>
        public string School { get; set; }
        /// <summary>
        /// Title of the school item, as opposed to its Kuerzel, which is stored in School.
        /// </summary>
        public string SchoolLong { get; set; }

        /// <summary>
        /// Name of the AD-security group
        /// </summary>
        public string SecurityGroup { get; set; }
        /// <summary>
        /// Firewall group name: FirewallPrefix plus school and title, without the school year.
        /// </summary>
        public string FirewallGroup { get; set; }
        /// <summary>
        /// Set from GetFirewallDescription when the object is loaded. Update computes its own value
        /// from the list item into a local variable and does not write it back here.
        /// </summary>
        public string FirewallDescription { get; set; }
        /// <summary>
        /// Category strings from the class item, or from Basiseinstellungen item 1 when the class
        /// item has none, split on ';'.
        /// </summary>
        public List<string> FirewallCategories { get; set; }

        /// <summary>
        /// Fileshare-Class to this SchoolClass
        /// </summary>
        public Fileshare Fileshare { get; set; }

        /// <summary>
        /// Choice text from RechteLaufwerk, mapped by Update and ValidateAndRepair to Write, Read
        /// or Nothing; null or unknown text maps to Write.
        /// </summary>
        public string FileshareSecurity { get; set; }

        /// <summary>
        /// When true, Update adds each student to the group OCTO_klassen_no_internet; when false,
        /// it removes each one.
        /// </summary>
        public bool IsInternetLocked { get; set; }

        /// <summary>
        /// Homepage of this class
        /// </summary>
        public string MySite { get; set; }

        /// <summary>
        /// Excluded from JSON, so a deserialized copy has no school year until Update derives one
        /// through GetSchoolYear.
        /// </summary>
        [JsonIgnore]
        public string SchoolYear { get; internal set; }


        /// <summary>
        /// Each read calls StudentsController.Get and filters the full result, so every access
        /// queries again; Update and Delete read it once each.
        /// </summary>
        public List<Student> Students
        {
            get
            {
                var students = new List<Student>();
                Controllers.StudentsController sc = new StudentsController();

                // Both sides are lower-cased before comparing, so "12A" and "12a" match.
                return sc.Get().Where(s => s.School.ToLower() == this.School.ToLower() && s.SchoolClass.ToLower() == Title.ToLower()).ToList();

            }
        }

        /// <summary>
        /// Pushes the current property values outward in this order: folder permissions when the
        /// share folder exists, then the firewall group description, then internet-lock membership
        /// in the background. Last, when UpdateSharePoint is true, it writes the Netzlaufwerk field
        /// of the class item.
        /// </summary>
        public void Update(bool UpdateSharePoint = true)
        {
            ConnectionController ctx = new ConnectionController();
            // A missing school year, as after deserialization, is derived before any folder name
            // is built from it.
            if (string.IsNullOrEmpty(SchoolYear))
                SchoolYear = GetSchoolYear();

            if (Fileshare != null)
            {
                // Permissions change only when the share folder exists. The folder name passed is
                // {year}_{School}_{title}, with only Title run through RemoveSpecialCharacters,
                // while ValidateAndRepair passes Fileshare.Name instead.
                if (Fileshare.FullPath != null && Directory.Exists(Fileshare.FullPath))
                {
                    //Neuer Ordner z.B. /daten/2019/2019_S1_12a1                
                    switch (FileshareSecurity)
                    {
                        // Exact, case-sensitive match on the choice text; null or any other text
                        // falls to default and gets Write, the same as full access.
                        case "Schüler Vollzugriff":
                        case "Schüler lesend und schreibend":
                            FolderManager.UpdateFolderPermissions(SchoolYear+"_"+School+"_"+ Common.RemoveSpecialCharacters(Title), "Class", School, SecurityGroup, "Write");
                            break;
                        case "Schüler nur lesend":
                            FolderManager.UpdateFolderPermissions(SchoolYear + "_" + School + "_" + Common.RemoveSpecialCharacters(Title), "Class", School, SecurityGroup, "Read");
                            break;
                        case "Schüler Zugriff verweigern":
                            FolderManager.UpdateFolderPermissions(SchoolYear + "_" + School + "_" + Common.RemoveSpecialCharacters(Title), "Class", School, SecurityGroup, "Nothing");
                            break;
                        default:
                            FolderManager.UpdateFolderPermissions(SchoolYear + "_" + School + "_" + Common.RemoveSpecialCharacters(Title), "Class", School, SecurityGroup, "Write");
                            break;
                    }
                }
            }

            //Update Security Group:            
            using (SharePointController spController = new SharePointController())
            {
                // The description is rebuilt from the current class item; if that item is null it
                // stays empty and is passed to UpdateGroup or AddGroup as it is.
                var FirewallDescription = string.Empty;
                SPList klassenList = spController.Web.Lists["Klassen"];
                SPListItem klasse = null;
                klasse = klassenList.GetItemById(ID);

                if (klasse != null)
                {
                    FirewallDescription = GetFirewallDescription(klasse, FirewallGroup, "200");
                }

                //Firewall Gruppe updaten

                if (!string.IsNullOrEmpty(FirewallGroup) && ctx.GroupExists(FirewallGroup))
                {
                    // An existing group only gets its description replaced; any other case,
                    // including an empty FirewallGroup, goes to AddGroup with type Firewall.
                    ctx.UpdateGroup(FirewallGroup, FirewallDescription);
                }
                else
                {
                    ctx.AddGroup(FirewallGroup, FirewallDescription, GroupType.Firewall);
                }
            }

            // Schüler hinzufügen/entfernen falls Internet gesperrt

            Task.Run(() =>
            {
                // Runs on a task that Update does not await, so membership may still be changing
                // after Update returns, and exceptions here do not reach the caller.
                var students = this.Students;

                if (IsInternetLocked)
                {
                    foreach (Student stu in students)
                    {
                        // Membership changes one call per student username.
                        ctx.AddUserToGroup(stu.Username, "OCTO_klassen_no_internet");
                    }
                }
                else
                {
                    foreach (Student stu in students)
                    {
                        ctx.RemoveUserFromGroup(stu.Username, "OCTO_klassen_no_internet");
                    }
                }
            });

            if (UpdateSharePoint)
            {
                using (SharePointController spController = new SharePointController())
                {
                    using (new EventFiring())
                    {
                        SPWeb spWeb = spController.Web;
                        SPList klassenList = spWeb.Lists["Klassen"];
                        SPList schulartenList = spWeb.Lists["Schularten"];
                        //Get class or create if it does not yet exist.
                        //Ensures data integrity in case the sync rules of the AD have not yet been run
                        SPListItem klasse = SharePointMisc.GetOrCreateSchoolClass(spWeb, School, Title);

                        if (klasse == null)
                        {
                            throw new NullReferenceException($"Die Klasse {Title} konnte in der Schule {School} nicht gefunden und nicht erstellt werden. Vorgang wird abgebrochen!");
                        }

                        // Only Netzlaufwerk is written back, inside an EventFiring scope, on the
                        // item got or created by School and Title.
                        klasse["Netzlaufwerk"] = MySite;
                        klasse.Update();
                    }
                }
            }
        }

        /// <summary>
        /// If the schoolyear is not set this can be called to assume it from the current fileshare/website URL
        /// </summary>
        private string GetSchoolYear()
        {
            // Returns the first non-empty year from the MySite URL, then from the folder found for
            // Title, then the current school year. An exception while reading the URL counts as
            // empty.
            var year = string.Empty;

            try
            {
                year = Common.GetSchoolYearFromUrl(this.MySite);
            }
            catch { }

            if (year == "")
            {
                year = FolderManager.GetClassYearFromFolder(this.Title);
            }
            if (year == "")
            {
                year = Common.CurrentSchoolYear;
            }

            return year;
        }

        /// <summary>
        /// Checks if all parts of a school exist and tries to fix it, if not
        /// </summary>
        private void ValidateAndRepair()
        {
            // Groups are created immediately. Workspace and share creation are queued as tasks on
            // this job, which is posted only if at least one task was added.
            var ctx = new ConnectionController();
            var jc = new JobsController();
            // The job's Item is a JSON snapshot of this object taken before any repair.
            // TypeNameHandling.All embeds type names so the snapshot can be read back into the
            // concrete types.
            var job = new MLJob
            {
                ID = Guid.NewGuid(),
                Item = JsonConvert.SerializeObject(this, Formatting.None,
                            new JsonSerializerSettings
                            {
                                // Activate type info for Tasks Classe
                                TypeNameHandling = TypeNameHandling.All
                            }),

                JobType = JobTypes.Add,
                ModelType = UserType.SchoolClass,
                TimeStamp = DateTime.Now.ToUniversalTime(),
                Title = $"Vervollständigung Schulklasse {Title} ({School})",
            };
                       
            // 1) Security group exists?
            if (!ctx.GroupExists(SecurityGroup))
            {
                // Here the security group is created with type Fileshare; the workspace branch
                // below creates it with type ActiveDirectory if it is still missing then.
                ctx.AddGroup(SecurityGroup, null, GroupType.Fileshare);
            }

            // 1b) Firewall group exists?
            if (!ctx.GroupExists(FirewallGroup))
            {
                // Uses the description computed in the constructor.
                ctx.AddGroup(FirewallGroup, FirewallDescription, GroupType.Firewall);
            }

            // 1) No MySite? create MySite
            if (SharePointController.IsExistingWorkspace(MySite) == null)
            {
                // IsExistingWorkspace returning null means there is no workspace, so its creation
                // is queued with priority 2; the share task uses priority 1.
                job.Tasks.Add(new MLTask
                {
                    ID = Guid.NewGuid(),
                    Priority = 2,
                    RunCount = 0,
                    LastRunTime = DateTime.Now.ToUniversalTime(),
                    Status = MLTaskStatus.Pending,
                    Title = $"Erstellung Klassen-MySite",
                    Methods = new TaskActionRepository().GetByAction(TaskActions.AddMySite)
                });
            }
            else
            {
                // Opens the workspace with the system account token, and unsafe updates stay
                // switched on until the changes below finish.
                using (var elevatedSite = new SPSite(MySite, SPUserToken.SystemAccount))
                {
                    using (var myWeb = elevatedSite.OpenWeb())
                    {
                        elevatedSite.AllowUnsafeUpdates = true;
                        myWeb.AllowUnsafeUpdates = true;

                        var classUsers = default(SPGroup);
                        var classOwners = default(SPGroup);

                        // Create users group if missing
                        try
                        {
                            // The SiteGroups indexer throws when the group is missing. The catch
                            // then creates the group with the current user as owner and default
                            // user, and reads it again.
                            classUsers = myWeb.SiteGroups["Benutzer"];
                        }
                        catch
                        {
                            myWeb.SiteGroups.Add("Benutzer", myWeb.CurrentUser, myWeb.CurrentUser, string.Empty);
                            classUsers = myWeb.SiteGroups["Benutzer"];
                        }

                        // Create owners group if missing
                        try
                        {
                            // Same create-on-missing pattern for the Lehrer group.
                            classOwners = myWeb.SiteGroups["Lehrer"];
                        }
                        catch
                        {
                            myWeb.SiteGroups.Add("Lehrer", myWeb.CurrentUser, myWeb.CurrentUser, string.Empty);
                            classOwners = myWeb.SiteGroups["Lehrer"];
                        }

                        // Ensure Users group still has contribute rights
                        SPRoleDefinition ownerRights = myWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);
                        SPRoleAssignment owners = new SPRoleAssignment(classUsers);
                        owners.RoleDefinitionBindings.Add(ownerRights);
                        myWeb.RoleAssignments.Add(owners);
                        myWeb.Update();

                        // Ensure Owners group still has contribute rights
                        SPRoleAssignment users = new SPRoleAssignment(classOwners);
                        users.RoleDefinitionBindings.Add(ownerRights);
                        myWeb.RoleAssignments.Add(users);
                        myWeb.Update();

                        // Ensure Teacher Group has access to the website
                        var teacherGroup = "G_Lehrer_" + this.School;
                        if (!ctx.GroupExists(teacherGroup))
                        {
                            ctx.AddGroup(teacherGroup, null, GroupType.ActiveDirectory);
                        }
                        SPUser teacherUser = myWeb.EnsureUser($"{Common.Domain}\\{teacherGroup}");

                        // If EnsureUser returns null, the shared teacher group named by
                        // FieldNames.TeacherSecurityGroup is added to Lehrer instead.
                        if (teacherUser != null)
                        {
                            classOwners.AddUser(teacherUser);
                            classOwners.Update();
                        }
                        else
                        {
                            // Add local teacher group if SchoolAd group is missing
                            SPUser teacherGroupLocal = myWeb.EnsureUser($"{Common.Domain}\\{FieldNames.TeacherSecurityGroup}");
                            classOwners.AddUser(teacherGroupLocal);
                            classOwners.Update();
                        }

                        // Add fileshare rights group
                        if (!ctx.GroupExists(SecurityGroup))
                        {
                            ctx.AddGroup(SecurityGroup, null, GroupType.ActiveDirectory);
                        }
                        // The class security group is resolved as a domain principal and added to
                        // Benutzer, which holds Contributor rights.
                        SPUser classGroupUser = myWeb.EnsureUser($"{Common.Domain}\\{SecurityGroup}");
                        classUsers.AddUser(classGroupUser);
                        myWeb.Update();

                        // Unsafe updates are switched off again once all group and role changes
                        // are saved.
                        elevatedSite.AllowUnsafeUpdates = false;
                        myWeb.AllowUnsafeUpdates = false;
                    }
                }
            }

            // 2) No Share? Create new share
            if (!Directory.Exists(Fileshare.FullPath))
            {
                // A missing share folder queues its creation with priority 1; an existing folder
                // gets its permissions reapplied instead.
                job.Tasks.Add(new MLTask
                {
                    ID = Guid.NewGuid(),
                    Priority = 1,
                    RunCount = 0,
                    LastRunTime = DateTime.Now.ToUniversalTime(),
                    Status = MLTaskStatus.Pending,
                    Title = $"Erstellung Tauschlaufwerk",
                    Methods = new TaskActionRepository().GetByAction(TaskActions.AddFileshare)
                });
            }
            else
            {
                // Make sure that fileshare is up to date  
                string sp;
                // Null is treated as empty and the text is lower-cased, so matching here ignores
                // case, unlike Update; unmatched values give Write.
                switch ((FileshareSecurity ?? string.Empty).ToLower())
                {
                    case "schüler vollzugriff":
                    case "schüler lesend und schreibend":
                        sp = "Write";
                        break;
                    case "schüler nur lesend":
                        sp = "Read";
                        break;
                    case "schüler zugriff verweigern":
                        sp = "Nothing";
                        break;
                    default:
                        sp = "Write";
                        break;
                }

                // Fileshare.Name, the last folder of the resolved path, identifies the folder
                // here.
                FolderManager.UpdateFolderPermissions(Fileshare.Name, "Class", School, SecurityGroup, sp);
            }

            // No tasks means the workspace and share both existed, so no job is posted.
            if (job.Tasks.Count > 0)
            {
                jc.PostMLJob(job);
            }
        }

        /// <summary>
        /// When updating the firewall rules for a class the description will be overwritten!
        /// The description must be built from correctly from the categories selected and/or 3 overwriting categories
        /// </summary>
        private string GetFirewallDescription(SPListItem SchoolClass, string GroupTitle, string minPrio)
        {
            //Grundbasis
            string output = "";
            // Builds "cat1,cat2,...,octo-prio:P" and then adjusts allow-all and whitelist-only.
            // Example: lookup "1;#Social;#2;#Games" with priority 5 gives
            // "Social,Games,octo-prio:5". If no part matches a title in Firewall Kategorien,
            // ",allow-all" is appended. If the group's current description has whitelist-only,
            // that becomes ",whitelist-only".
            string baseCategories = string.Empty;

            //Stufe 1: Check if local categories are defined:
            if (!string.IsNullOrEmpty(SchoolClass[FieldNames.FirewallCategories]?.ToString()))
            {
                //Set local Firewall Categories, defined on each SchoolClass
                baseCategories = SchoolClass[FieldNames.FirewallCategories].ToString();
            }
            else
            {
                baseCategories = "";
            }

            //Stufe 2: If still no categories defined on empty, use the default list
            if (string.IsNullOrEmpty(baseCategories))
            {
                // A failure while reading the defaults is logged and swallowed, and baseCategories
                // then stays empty.
                try
                {
                    using (SharePointController spController = new SharePointController())
                    {
                        var lstBase = spController.Web.Lists["Basiseinstellungen"];
                        var s = lstBase.Items.GetItemById(1);
                        baseCategories = s[FieldNames.FirewallCategories].ToString();
                    }
                }
                catch (Exception ex)
                {
                    LogService.WriteError(new Exception(
                        $"Fehler beim Zuweisen der Firewall-Kategorien: {ex.Message}{ex.StackTrace}"));
                }
            }

            //Source Lookup
            var categories = new SPFieldLookupValueCollection(baseCategories);

            // SPFieldLookupValueCollection parses SharePoint's "id;#value" pairs. An empty string
            // yields no entries, so the description then starts with "allow-all,".
            if (categories != null && categories.Count > 0)
            {
                foreach (var cat in categories)
                {
                    // Each value is followed by a comma, so the priority appended below ends the
                    // list without a trailing comma.
                    output = output + cat.LookupValue + ",";
                }
            }
            else
            {
                output = output + "allow-all,";
            }

            //Source: Choice            
            string prio = "";
            try
            {
                // If reading the priority field throws, for example ToString on a null value, the
                // catch uses minPrio instead, giving "octo-prio:200" for the value the
                // constructors and Update pass.
                prio = $"octo-prio:{SchoolClass[FieldNames.FirewallPriorities].ToString()}";
            }
            catch
            {
                prio = $"octo-prio:{minPrio}";
            }

            output = output + prio;

            //Now also consider whether there is an existing description that sets the categories
            ConnectionController ctx = new ConnectionController();
            // The group's current description is read so that a whitelist-only setting made on the
            // group itself survives the rebuild; with no group, it stays empty.
            var g = ctx.GetGroup(GroupTitle);
            string currentGroupDesc = string.Empty;

            if (g != null)
            {
                //Get current description; if there is something like whitelist-only, then the fixed description prevails
                currentGroupDesc = g.Description;
            }

            //Dealing with access categories
            if (AreFirewallCategoriesActivated(output))
            {
                // When a category is activated and the group is whitelist-only, allow-all is
                // swapped for whitelist-only, or whitelist-only is appended when neither is
                // present. For example, "Social,octo-prio:5" becomes
                // "Social,octo-prio:5,whitelist-only".
                if (currentGroupDesc.Contains("whitelist-only"))
                {
                    //Special case; for some reason whitelist wins over an allow from a lookup 
                    if (output.Contains("allow-all"))
                    {
                        output = output.Replace("allow-all", "whitelist-only");
                    }

                    //Add; if it was named in Settings and found in lookup its already there
                    if (!output.Contains("allow-all") && !output.Contains("whitelist-only"))
                    {
                        output = $"{output},whitelist-only";
                    }
                }
            }
            else
            {
                // With no activated category, allow-all is ensured and, for a whitelist-only
                // group, replaced by whitelist-only.
                if (!output.Contains("allow-all"))
                {
                    //Always add allow-all because it is not in the lookup list...
                    output = $"{output},allow-all";
                }

                //In case the group is fixed to whitelist; ONLY whitelist sites shall be active
                if (currentGroupDesc.Contains("whitelist-only"))
                {
                    output = output.Replace("allow-all", "whitelist-only");
                }
            }

            return output;
        }

        /// <summary>
        /// Returns true as soon as any comma-separated part contains, ignoring case, the title of
        /// any item in Firewall Kategorien. This is a substring test, so a part "octo-prio:5" would
        /// match a title "prio". An empty description returns false without opening SharePoint.
        /// </summary>
        private bool AreFirewallCategoriesActivated(string GroupDescription)
        {
            if (string.IsNullOrEmpty(GroupDescription))
                return false;

            var firewallCategories = GroupDescription.Split(',');

            using (SharePointController spController = new SharePointController())
            {
                var choices = spController.Web.Lists["Firewall Kategorien"];

                foreach (var group in firewallCategories)
                {
                    foreach (SPListItem item in choices.Items)
                    {
                        if (group.ToLower().Contains(item.Title.ToLower()))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removes this school class
        /// </summary>
        internal void Delete(bool DeleteFromSharePoint = false)
        {
            // Groups are removed at once. Workspace, share and student removals are queued on one
            // job, posted only if it has tasks. The SharePoint item is deleted last, and only when
            // DeleteFromSharePoint is true.
            var ctx = new ConnectionController();
            var jc = new JobsController();
            // The snapshot in Item is taken before any group is removed.
            var job = new MLJob
            {
                ID = Guid.NewGuid(),
                Item = JsonConvert.SerializeObject(this, Formatting.None,
                            new JsonSerializerSettings
                            {
                                // Activate type info for Tasks Classe
                                TypeNameHandling = TypeNameHandling.All
                            }),

                JobType = JobTypes.Delete,
                ModelType = UserType.SchoolClass,
                TimeStamp = DateTime.Now.ToUniversalTime(),
                Title = $"Löschen der Schulklasse {Title} ({School})",
            };
              
            // 1) Delete Groups
            if (ctx.GroupExists(SecurityGroup))
            {
                ctx.RemoveGroup(SecurityGroup);
            }

           
            // 2) Firewall group exists?
            if (ctx.GroupExists(FirewallGroup))
            {
                ctx.RemoveGroup(FirewallGroup);
            }

            // 3) Delete MySite if exists
            if (SharePointController.IsExistingWorkspace(MySite) != null)
            {
                // The workspace removal is queued with priority 2, while the share and student
                // removals use priority 1.
                job.Tasks.Add(new MLTask
                {
                    ID = Guid.NewGuid(),
                    Priority = 2,
                    RunCount = 0,
                    LastRunTime = DateTime.Now.ToUniversalTime(),
                    Status = MLTaskStatus.Pending,
                    Title = $"Lösche Klassen-MySite",
                    Methods = new TaskActionRepository().GetByAction(TaskActions.DeleteMySite)
                });
            }

            // 4) Delete Share if exists
            if (Directory.Exists(Fileshare.FullPath))
            {
                // Add Parameter to delete action
                var m = new TaskActionRepository().GetByAction(TaskActions.DeleteFileshare);
                // Only the first method of the DeleteFileshare action receives the serialized
                // Fileshare as its parameters; with no methods, the task is still added with an
                // empty list.
                if (m.Count > 0)
                {
                    m[0].Params = JsonConvert.SerializeObject(Fileshare, Formatting.None,
                        new JsonSerializerSettings
                        {
                            // Activate type info for Tasks Classe
                            TypeNameHandling = TypeNameHandling.All
                        });
                }

                job.Tasks.Add(new MLTask
                {
                    ID = Guid.NewGuid(),
                    Priority = 1,
                    RunCount = 0,
                    LastRunTime = DateTime.Now.ToUniversalTime(),
                    Status = MLTaskStatus.Pending,
                    Title = $"Lösche Tauschlaufwerk",
                    Methods = m
                });
            }

            // 5) Delete Students
            foreach (var student in Students)
            {                
                // One task per student, each naming StudentRepository.Remove by string, with the
                // student serialized with type names as the parameter.
                job.Tasks.Add(new MLTask
                {
                    ID = Guid.NewGuid(),
                    Priority = 1,
                    RunCount = 0,
                    LastRunTime = DateTime.Now.ToUniversalTime(),
                    Status = MLTaskStatus.Pending,
                    Title = $"Lösche Schüler {student.Username}",
                    Methods = new List<DtoMethods>
                    {
                        new DtoMethods
                        {
                            ID = Guid.NewGuid(),
                            ClassName = "obvoTix.Service.Repositories.StudentRepository",
                            Method = "Remove",
                            Params = JsonConvert.SerializeObject(student, Formatting.None,
                                new JsonSerializerSettings
                                {
                                    TypeNameHandling = TypeNameHandling.All // Activate type info for Tasks Classe
                                }), 
                        }
                    }
                });
            }


            if (job.Tasks.Count > 0)
            {
                jc.PostMLJob(job);
            }

            if (DeleteFromSharePoint)
            {
                using (var spController = new SharePointController())
                {
                    var spWeb = spController.Web;
                    var klassenList = spWeb.Lists["Klassen"];
                    var schulartenList = spWeb.Lists["Schularten"];
                    // The item is deleted by this.ID after the job is posted, whatever the job's
                    // later outcome, inside an EventFiring scope.
                    var klasse = klassenList.GetItemById(this.ID);

                    using (new EventFiring())
                    {
                        klasse.Delete();
                    }
                }
            }
        }
    }

}
