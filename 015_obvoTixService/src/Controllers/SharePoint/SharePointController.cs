/*
 * Maintains student and teacher records in SharePoint lists and creates the personal and class
 * site collections that belong to them. An instance opens one site and web at the school URL with
 * the system account token, plus a client context, and reads the student and teacher list names
 * from settings; it must be disposed to release them, and the static helpers each open and release
 * their own controller or SPSite. The add methods write a list item once per username. AddMySite
 * creates a site collection through the admin web service, then sets navigation and group
 * permissions under an administrator token, and deletes the new site if that setup throws. The
 * update methods map model properties to list fields through property names looked up in settings,
 * and the site existence checks read cached lists of site collection URLs.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Web.Services.Protocols;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;


using obvoTix.Service.Repositories;
using obvoTix.Service.Helper;
using obvoTix.Service.Models;
using obvoTix.Service.Controllers.Directory;

using System.Text.RegularExpressions;

using System.Reflection;

using User = obvoTix.Service.Models.User;

namespace obvoTix.Service.Controllers.SharePoint {
    /// <summary>
    /// Each instance holds open SharePoint objects, so create it in a using block; the static
    /// members share the cached site URL list across all instances.
    /// </summary>
    public class SharePointController : IDisposable {
        /// <summary>
        /// Supplies the list names in the constructor, the domain name for account lookups and the
        /// navigation and logo URLs used by AddMySite.
        /// </summary>
        private SettingsRepository _Settings;
        /// <summary>
        /// Opened with the system account token, so every read and write through _site and _web
        /// runs with full rights regardless of the caller.
        /// </summary>
        private SPSite _site;
        private SPWeb _web;
        private ClientContext _ctx;
        /// <summary>
        /// Key under which CacheManager keeps the student items; being static, one cache entry
        /// serves every controller instance.
        /// </summary>
        private static string StudentsCacheKey = "obvoTixSharePointStudentsCacheKey";
        /// <summary>
        /// Key under which CacheManager keeps the list of site collection URLs read by both
        /// IsExistingMySite overloads.
        /// </summary>
        private static string MySiteCacheKey = "obvoTixSharePointMySiteCacheKey";
        /// <summary>
        /// Only written by GetStudents; it holds the last value returned from the cache.
        /// </summary>
        private IEnumerable<SPListItem> _cacheStudents;
        /// <summary>
        /// Static and reassigned by each IsExistingMySite call, so all instances and threads share
        /// whatever value was stored last.
        /// </summary>
        private static List<string> _cacheMySites;
        /// <summary>
        /// Both list names are read once per instance; a changed setting only takes effect for
        /// controllers created afterwards.
        /// </summary>
        private string studentListName;
        private string teacherListName;

        /// <summary>
        /// SharePointController constructor. Defines default variables wich are needed for all types of controllers.
        /// </summary>
        public SharePointController() {
            // The settings repository must exist first, because the list names below are read from
            // it.
            _Settings = new SettingsRepository();

            // This client-side context is only queried by GetClientStudents; the server-side
            // objects below serve every other method.
            _ctx = new ClientContext(Common.SchoolUrl);
            _site = new SPSite(Common.SchoolUrl, SPUserToken.SystemAccount);
            _web = _site.OpenWeb();
            // Lets the add and update methods write through _web without a form digest; Dispose
            // turns the flag off again.
            _web.AllowUnsafeUpdates = true;

            // If a setting key is missing, the constructor fails here and no instance is returned,
            // so Dispose is never reached for the objects opened above.
            studentListName = _Settings.Find("StudentListName").Value;
            teacherListName = _Settings.Find("TeacherListName").Value;
        }

        /// <summary>
        /// Gets the SPSite Object
        /// </summary>
        public SPSite Site {
            get {
                // The same object the instance disposes; callers must not dispose it themselves or
                // use it after Dispose.
                return _site;
            }
        }

        /// <summary>
        /// Gets the SPWeb Object
        /// </summary>
        public SPWeb Web {
            get {
                // Static helpers reach lists through this property on a short-lived controller, so
                // the web closes when that controller is disposed.
                return _web;
            }
        }

        /// <summary>
        /// Searches a Student by Username in SharePoint
        /// </summary>
        /// <param name="Username">AD-Username of the user</param>
        /// <returns></returns>
        public SPListItem GetStudentByName(string Username) {
            // Searches the cached student items from GetStudents, not the live list, comparing
            // lower-cased usernames; rows without a Benutzername value are skipped, and a null
            // Username throws as soon as a row with a value is compared.
            var user = GetStudents().Where(s => s["Benutzername"] != null && s["Benutzername"].ToString().ToLower() == Username.ToLower());
            // Count and FirstOrDefault each enumerate the filtered items; the first match is
            // returned, or null when none matches.
            if (user.Count() > 0) {
                return user.FirstOrDefault();
            } else {
                return null;
            }
        }

        /// <summary>
        /// Searches a Teacher by Username in SharePoint
        /// </summary>
        /// <param name="Username">AD-Username of the user</param>
        /// <returns></returns>
        public SPListItem GetTeacherByName(string Username) {
            // Teachers are read from the live list on every call, with no cache; the first item
            // whose Benutzername matches case-insensitively is returned, otherwise null.
            return (from s in GetTeachers() where s["Benutzername"] != null && s["Benutzername"].ToString().ToLower() == Username.ToLower() select s).FirstOrDefault();
        }

        /// <summary>
        /// Adds or inserts a Student to SharePoint
        /// </summary>
        /// <param name="student">The student with the metadata based on obvoTix.Service.Models.Student</param>
        /// <returns></returns>
        public MLTaskStatus AddStudent(Student student) {
            try {
                // The EventFiring scope covers the duplicate check and the save, and is disposed
                // before the status is returned.
                using (EventFiring eventFiring = new EventFiring()) {
                    SPList list = _web.Lists[studentListName];
                    // The duplicate check scans every item of the live list, not the student
                    // cache; for example an existing Benutzername "ABC" blocks a new student whose
                    // Username is "abc".
                    int existingAccounts = list.Items.OfType<SPListItem>().Where(s => s["Benutzername"] != null && s["Benutzername"].ToString().ToLower() == student.Username?.ToLower()).Count();

                    // An existing account is reported as Completed, so callers cannot tell a
                    // skipped student from a newly added one.
                    if(existingAccounts > 0){
                        return MLTaskStatus.Completed;
                    }

                    // The new item lives only in memory until Update at the end, so a validation
                    // throw below leaves nothing saved in the list.
                    SPListItem item = list.Items.Add();
                    item["Familienname"] = student.Lastname;
                    item["Vorname"] = student.Firstname;
                    item["EMail"] = student.eMail;
                    // KennwortAenderbar receives the PasswordNeverExpires value, the same value
                    // written to the PasswordNeverExpires field further down.
                    item["Kennwortzuruecksetzen"] = student.ExpirePasswordNow;
                    item["KennwortAenderbar"] = student.PasswordNeverExpires;

                    // School and class are both required, because the class lookup item below is
                    // found or created per school; an empty value throws and the catch turns it
                    // into Error.
                    if (String.IsNullOrEmpty(student.School)) {
                        throw new Exception("Dem Schüler " + student.Username + " wurde keine Schule zugeordnet! Vorgang wird abgebrochen!");
                    }

                    if (String.IsNullOrEmpty(student.SchoolClass)) {
                        throw new Exception("Dem Schüler " + student.Username + " wurde keine Schulklasse zugeordnet! Vorgang wird abgebrochen!");
                    }

                    // The school comes first here and the class second; the fallback call below
                    // takes the two values in the opposite order.
                    SPListItem klass = SharePointMisc.GetOrCreateSchoolClass(_web, student.School, student.SchoolClass);
                    if (klass == null) {
                        klass = SharePointMisc.AddClassIfNotExists(_web, student.SchoolClass, student.School);
                    }

                    // A lookup field needs both the ID and the title of the class item to build
                    // its SPFieldLookupValue.
                    item["KlassenLookup"] = new SPFieldLookupValue(klass.ID, klass.Title);
                    item["Passwort"] = "***";
                    item["Benutzername"] = student.Username;
                    item["PasswordNeverExpires"] = student.PasswordNeverExpires;
                    // The model ID is kept in the StudentID field so that the item can later be
                    // matched to its record.
                    item["StudentID"] = student.ID;
                    item["Internetsperre"] = student.IsInternetLocked;

                    // Only this call writes the item to the list; every field set above is saved
                    // together.
                    item.Update();

                    return MLTaskStatus.Completed;
                }
            } catch (Exception ex) {
                // Every failure, including the validation throws above and list errors, is logged
                // and turned into Error rather than rethrown.
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Adds or inserts a Teacher to SharePoint
        /// </summary>
        /// <param name="teacher">The teacher with the metadata based on obvoTix.Service.Models.Teacher</param>
        /// <returns></returns>
        public MLTaskStatus AddTeacher(Teacher teacher) {
            try {
                using (EventFiring eventFiring = new EventFiring()) {
                    // Mirrors AddStudent with the teacher list, but links the item to a school
                    // instead of a class.
                    SPList list = _web.Lists[teacherListName];
                    // Live-list duplicate check by lower-cased username; a match returns Completed
                    // without writing anything.
                    int existingAccounts = list.Items.OfType<SPListItem>().Where(s => s["Benutzername"] != null && s["Benutzername"].ToString().ToLower() == teacher.Username?.ToLower()).Count();

                    if(existingAccounts > 0) {
                        return MLTaskStatus.Completed;
                    }

                    SPListItem item = list.Items.Add();
                    item["Familienname"] = teacher.Lastname;
                    item["Vorname"] = teacher.Firstname;
                    item["EMail"] = teacher.eMail;
                    item["Kennwortzuruecksetzen"] = teacher.ExpirePasswordNow;
                    item["KennwortAenderbar"] = teacher.PasswordNeverExpires;

                    // A teacher only needs a school; no class is checked or created.
                    if (String.IsNullOrEmpty(teacher.School)) {
                        throw new Exception("Dem Lehrer " + teacher.Username + " wurde keine Schule zugeordnet! Vorgang wird abgebrochen!");
                    }

                    // The school is looked up by its short name; when absent it is created with
                    // both the short and long name so the lookup field below always has an item to
                    // point to.
                    SPListItem school = SharePointMisc.GetSchool(_web, teacher.School);
                    if (school == null) {
                        school = SharePointMisc.AddSchool(_web, teacher.School, teacher.SchoolLong);
                    }

                    // Stores the school ID and title as a lookup value on the teacher item.
                    item["SchulartenLookup"] = new SPFieldLookupValue(school.ID, school.Title);
                    item["Passwort"] = "***";
                    item["Benutzername"] = teacher.Username;
                    item["PasswordNeverExpires"] = teacher.PasswordNeverExpires;
                    // Teachers also keep their model ID in the StudentID field, the same field
                    // name the student list uses.
                    item["StudentID"] = teacher.ID;
                    item["Kuerzel"] = teacher.Initials;
                    // The item and all its fields are saved only here; a throw earlier leaves the
                    // list unchanged.
                    item.Update();

                    return MLTaskStatus.Completed;
                }
            } catch (Exception ex) {
                // Failures are logged and reported as Error, never rethrown.
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Creates a unqiue Site Collection for users and schoolclasses
        /// </summary>
        /// <param name="mlObject"></param>
        /// <returns>Status of the operation</returns>
        public MLTaskStatus AddMySite(object mlObject) {
            try {
                // Dispatch uses exact runtime types, so only Student, Teacher and SchoolClass
                // instances pick a branch; for any other type Url stays empty and opening the site
                // below throws into the outer catch.
                Type mlObjectType = mlObject.GetType();

                string Url = string.Empty;
                string siteUrl = string.Empty;
                string Title = string.Empty;
                string Description = string.Empty;
                string template = string.Empty;

                if (mlObjectType == typeof(User) && string.IsNullOrEmpty(((User)mlObject).Username)) {
                    throw new NullReferenceException("Der Benutzername muss zur Erstellung einer MySite vorhanden sein!");
                }

                if (mlObjectType == typeof(Student)) {
                    // The caller's object is replaced by a Student rebuilt from the username, and
                    // every later read of names, mail, Enabled and School uses this new instance;
                    // the caller's own object is never changed.
                    mlObject = new Student(((User)mlObject).Username);
                    Url = Common.MySiteUrl;
                    template = "obvoTix.Templates.MySite.Student#0";
                    // For username "abc" this gives Common.MySiteUrl + "/schueler/abc", the same
                    // URL IsExistingMySite(Username, UserType.Student) builds for its lookup.
                    siteUrl = $@"schueler/{((User)mlObject).Username}";
                    Title = "MySite - " + ((User)mlObject).Firstname + " " + ((User)mlObject).Lastname;
                    Description = "Persönliche Seite von " + ((User)mlObject).Firstname + " " + ((User)mlObject).Lastname;
                } else if (mlObjectType == typeof(Teacher)) {
                    // Teachers are rebuilt from the username the same way, and their sites go
                    // under the "lehrer/" path.
                    mlObject = new Teacher(((User)mlObject).Username);
                    Url = Common.MySiteUrl;
                    template = "obvoTix.Templates.MySite.Teacher#0";
                    siteUrl = $@"lehrer/{((User)mlObject).Username}";
                    Title = "MySite - " + ((User)mlObject).Firstname + " " + ((User)mlObject).Lastname;
                    Description = "Persönliche Seite von " + ((User)mlObject).Firstname + " " + ((User)mlObject).Lastname;
                } else if (mlObjectType == typeof(SchoolClass)) {
                    Url = Common.WorkspaceUrl;
                    template = "obvoTix.Templates.SchoolClass#0";
                    // For example, year value Y, school "ABC" and class title "5a" give
                    // Common.WorkspaceUrl + "/klassen/Y_ABC_5a"; only the title passes through
                    // RemoveSpecialCharacters, the school goes in unchanged.
                    siteUrl = $@"klassen/{Common.CurrentSchoolYear}_{((SchoolClass)mlObject).School}_{Common.RemoveSpecialCharacters(((SchoolClass)mlObject).Title)}";
                    Title = $@"Klasse - {((SchoolClass)mlObject).Title} ({((SchoolClass)mlObject).SchoolLong})";
                    Description = $@"Klassenarbeitsbereich für Klasse {((SchoolClass)mlObject).Title} ({((SchoolClass)mlObject).SchoolLong})";
                }

                SPFieldUserValue smusrOwner = new SPFieldUserValue();
                SPFieldUserValueCollection users = new SPFieldUserValueCollection();
                string ownerAdAccount = string.Empty;
                string ownerDisplayName = string.Empty;
                string ownerEmail = string.Empty;

                // These flags pick which permission block runs after the site is created: isUser
                // for Student and Teacher, isWorkSpace for SchoolClass.
                bool isUser = false;
                bool isWorkSpace = false;

                // The root site is opened with the system account token so that EnsureUser below
                // can register the administrator even if that account has never signed in there.
                using (SPSite globalSite = new SPSite(Url, SPUserToken.SystemAccount))
                using (SPWeb globalWeb = globalSite.OpenWeb()) {
                    globalWeb.AllowUnsafeUpdates = true;
                    // The domain administrator is passed as owner of every site created below,
                    // whatever the object type; personal ownership is added later through groups.
                    SPUser admin = globalWeb.EnsureUser(_Settings.Find("Domain").Value + @"\Administrator");
                    if (mlObjectType == typeof(Student) || mlObjectType == typeof(Teacher)) {
                        // For users the owner account is the bare username; the domain prefix is
                        // added where the account is resolved further down.
                        ownerAdAccount = ((User)mlObject).Username;
                        ownerDisplayName = ((User)mlObject).Lastname + ", " + ((User)mlObject).Firstname;
                        if (((User)mlObject).eMail != string.Empty) {
                            ownerEmail = ((User)mlObject).eMail;
                        }
                        isUser = true;
                    } else if (mlObjectType == typeof(SchoolClass)) {
                        // Hier Zugriff für die SchoolAdmin Gruppe, die es im Schulkonsolen-Gesamtordner gibt
                        ownerAdAccount = _Settings.Find("Domain").Value + @"\Administrator";
                        isWorkSpace = true;
                    }

                    // The site is created through the admin web service proxy, whose calls run
                    // under the process's default credentials instead of the system token used
                    // elsewhere.
                    AdminService.Admin svc = new AdminService.Admin();
                    svc.Credentials = CredentialCache.DefaultCredentials;
                    svc.PreAuthenticate = true;

                    try {
                        // 1031 is the German LCID. A SoapException is treated as "site already
                        // exists" only when a site is found at the URL.
                        svc.CreateSite(Url + "/" + siteUrl, Title, Description, 1031, template, admin.LoginName, admin.Name, admin.Email, "", "");
                    } catch (SoapException) when (SPSite.Exists(new Uri(Url + "/" + siteUrl))) {
                        // MySite existiert bereits

                        if (mlObjectType == typeof(Student) || mlObjectType == typeof(Teacher)) {
                            // When the site already exists, the user only gets the existing URL
                            // assigned; no groups or permissions are changed for users in this
                            // branch.
                            LogService.WriteWarning("Die MySite " + Url + "/" + siteUrl + " ist bereits vorhanden. Die MySite wird dem aktuellen Benutzer zugewiesen.");

                            // Wenn bereits vorhanden dann kanns sein dass der User im AD schon aktiv ist.
                            var isUserEnabled = false;
                            // A disabled account is saved as enabled and given one second before
                            // the record is written again with Enabled set back to false and the
                            // MySite URL, so that final save carries both values.
                            if (((User)mlObject).Enabled == false) {
                                isUserEnabled = true;
                                ((User)mlObject).Enabled = true;
                                ((User)mlObject).Update(false);
                                Thread.Sleep(1000);
                            }

                            //MySite Assing using original user object
                            if (isUserEnabled == true) {
                                ((User)mlObject).Enabled = false;
                            }
                            ((User)mlObject).MySite = Url + "/" + siteUrl;
                            ((User)mlObject).Update(false);
                        } else if (mlObjectType == typeof(SchoolClass)) {
                            // For classes, an existing site has its groups and permissions granted
                            // again, repeating the work the fresh-site path does further down.
                            LogService.WriteWarning("Die Klassen-MySite " + Url + "/" + siteUrl + " ist bereits vorhanden. Die MySite wird der Klasse neu zugewiesen und berechtigt.");

                            using (SPSite globalSiteLocal = new SPSite(Url + "/" + siteUrl, SPUserToken.SystemAccount)) {
                                using (SPWeb globalWebLocal = globalSiteLocal.OpenWeb()) {
                                    globalWebLocal.AllowUnsafeUpdates = true;
                                    globalSiteLocal.AllowUnsafeUpdates = true;
                                    SPGroup userGroup = null;
                                    SPGroup teacherGroup = null;

                                    try {
                                        // The SiteGroups indexer throws when the group is missing,
                                        // so the catch adds the group with the current user as
                                        // owner and reads it back.
                                        userGroup = globalWebLocal.SiteGroups["Benutzer"];
                                    } catch {
                                        globalWebLocal.SiteGroups.Add("Benutzer", globalWebLocal.CurrentUser, globalWebLocal.CurrentUser, string.Empty);
                                        userGroup = globalWebLocal.SiteGroups["Benutzer"];
                                    }
                                    try {
                                        teacherGroup = globalWebLocal.SiteGroups["Lehrer"];
                                    } catch {
                                        globalWebLocal.SiteGroups.Add("Lehrer", globalWebLocal.CurrentUser, globalWebLocal.CurrentUser, string.Empty);
                                        teacherGroup = globalWebLocal.SiteGroups["Lehrer"];
                                    }

                                    // Both the "Benutzer" and "Lehrer" groups receive the
                                    // Contributor role on the class site.
                                    SPRoleDefinition roleDefintion = globalWebLocal.RoleDefinitions.GetByType(SPRoleType.Contributor);

                                    SPRoleAssignment roleAssignmentUsers = new SPRoleAssignment(userGroup);
                                    roleAssignmentUsers.RoleDefinitionBindings.Add(roleDefintion);
                                    globalWebLocal.RoleAssignments.Add(roleAssignmentUsers);
                                    globalWebLocal.Update();

                                    SPRoleAssignment roleAssignmentTeachers = new SPRoleAssignment(teacherGroup);
                                    roleAssignmentTeachers.RoleDefinitionBindings.Add(roleDefintion);
                                    globalWebLocal.RoleAssignments.Add(roleAssignmentTeachers);
                                    globalWebLocal.Update();

                                    ConnectionController cc = new ConnectionController();
                                    // The school teacher group name is built from the raw School
                                    // value, for example "G_Lehrer_ABC" for school "ABC", and
                                    // created in the directory when it is absent.
                                    string teacherGroupName = "G_Lehrer_" + ((SchoolClass)mlObject).School;

                                    // Schuleigene Gruppe g_lehrer_* existiert
                                    if (!cc.GroupExists(teacherGroupName)) {
                                        cc.AddGroup(teacherGroupName, null, GroupType.ActiveDirectory);
                                    }

                                    // The group is resolved with the domain from settings; the
                                    // class security group below uses Common.Domain instead.
                                    SPUser teacherSchoolGroup = globalWebLocal.EnsureUser(_Settings.Find("Domain").Value + @"\" + teacherGroupName);
                                    if (teacherSchoolGroup != null) {
                                        teacherGroup.AddUser(teacherSchoolGroup);
                                        teacherGroup.Update();
                                    } else {
                                        // Schuleigene Gruppe g_lehrer_* existiert nicht
                                        SPUser evLehrer = globalWebLocal.EnsureUser(_Settings.Find("Domain").Value + @"\G_Lehrer");

                                        teacherGroup.AddUser(evLehrer);
                                        teacherGroup.Update();
                                    }

                                    // The class security group is created in the directory if
                                    // needed and then placed in "Benutzer", so class members get
                                    // Contributor access through it.
                                    if (!cc.GroupExists(((SchoolClass)mlObject).SecurityGroup)) {
                                        cc.AddGroup(((SchoolClass)mlObject).SecurityGroup, null, GroupType.ActiveDirectory);
                                    }

                                    SPUser securityGroup = globalWebLocal.EnsureUser(Common.Domain + @"\" + ((SchoolClass)mlObject).SecurityGroup);
                                    userGroup.AddUser(securityGroup);

                                    globalWebLocal.Update();

                                    // Both flags are switched off before the site is left,
                                    // mirroring the order in which they were switched on.
                                    globalWebLocal.AllowUnsafeUpdates = false;
                                    globalSiteLocal.AllowUnsafeUpdates = false;
                                }
                            }

                            ((SchoolClass)mlObject).ID = SharePointMisc.GetOrCreateSchoolClass(Web, ((SchoolClass)mlObject).School, ((SchoolClass)mlObject).Title).ID;
                            ((SchoolClass)mlObject).MySite = Url + "/" + siteUrl;
                            ((SchoolClass)mlObject).Update(true);
                        }

                        // Returning here skips the navigation and permission setup below, so that
                        // part runs only for newly created sites.
                        return MLTaskStatus.Completed;
                    } finally {
                        // Runs on every exit from the creation attempt, whether the site was new,
                        // already existed or the call threw.
                        globalWeb.AllowUnsafeUpdates = false;
                    }

                }

                // Reached only after CreateSite succeeded; every step from here on works on the
                // newly created site.
                SPUtility.ValidateFormDigest();

                // The administrator is resolved on the new site as system account to get a user
                // token; reopening the site with that token makes the administrator the current
                // user, who then owns the groups added below.
                SPUserToken userToken;
                using (SPSite siteAsSystemAccount = new SPSite(Url + "/" + siteUrl, SPUserToken.SystemAccount))
                using (SPWeb webAsSystemAccount = siteAsSystemAccount.OpenWeb()) {
                    siteAsSystemAccount.AllowUnsafeUpdates = true;
                    siteAsSystemAccount.RootWeb.AllowUnsafeUpdates = true;
                    webAsSystemAccount.AllowUnsafeUpdates = true;
                    SPUser EnsuredAdmin = webAsSystemAccount.EnsureUser(_Settings.Find("Domain").Value + @"\Administrator");
                    userToken = EnsuredAdmin.UserToken;
                    siteAsSystemAccount.AllowUnsafeUpdates = false;
                    siteAsSystemAccount.RootWeb.AllowUnsafeUpdates = false;
                    webAsSystemAccount.AllowUnsafeUpdates = false;
                }

                // Any exception inside this block is caught below and deletes the new site, so a
                // half-configured site does not remain.
                using (SPSite site = new SPSite(Url + "/" + siteUrl, userToken))
                using (SPWeb web = site.OpenWeb()) {
                    try {
                        // Records that the account was enabled only for provisioning, so its
                        // disabled state can be restored before the final save.
                        bool isDeactivatedByScript = false;
                        site.AllowUnsafeUpdates = true;
                        site.RootWeb.AllowUnsafeUpdates = true;
                        web.AllowUnsafeUpdates = true;

                        // Drops the "MySite - " prefix so the first navigation entry shows only
                        // the name; for example "MySite - First Last" becomes "First Last", while
                        // class titles keep their "Klasse - " text.
                        if (Title.Contains("MySite - ")) {
                            Title = Title.Replace("MySite - ", "");
                        }

                        // The site's own entry goes first, and the school console and exam links
                        // from settings are appended after it.
                        site.RootWeb.Navigation.TopNavigationBar.AddAsFirst(new Microsoft.SharePoint.Navigation.SPNavigationNode(Title, web.Url));
                        site.RootWeb.Navigation.TopNavigationBar.AddAsLast(new Microsoft.SharePoint.Navigation.SPNavigationNode("obvoTix Schulkonsole", _Settings.Find("SchoolUrl").Value));
                        site.RootWeb.Navigation.TopNavigationBar.AddAsLast(new Microsoft.SharePoint.Navigation.SPNavigationNode("obvoTix Klassenarbeiten", _Settings.Find("ExamUrl").Value));
                        // The logo is served from the layouts folder of the school site URL stored
                        // in settings.
                        site.RootWeb.SiteLogoUrl = _Settings.Find("SchoolUrl").Value + @"/_layouts/15/Images/obvoTix.School.Console/WELLANO-klein.png";
                        site.RootWeb.Update();

                        if (isUser) {
                            // Adding a group that already exists throws, which on a new site would
                            // send execution to the rollback catch below.
                            web.SiteGroups.Add("Schueler", web.CurrentUser, web.CurrentUser, string.Empty);
                            web.SiteGroups.Add("Lehrer", web.CurrentUser, web.CurrentUser, string.Empty);

                            SPGroup userGroup = web.SiteGroups["Schueler"];
                            SPGroup teacherGroup = web.SiteGroups["Lehrer"];

                            // Both personal-site groups are bound to the Contributor role at web
                            // level.
                            SPRoleDefinition roles = web.RoleDefinitions.GetByType(SPRoleType.Contributor);

                            SPRoleAssignment roleAssignmentUser = new SPRoleAssignment(userGroup);
                            SPRoleAssignment roleAssignmentTeacher = new SPRoleAssignment(teacherGroup);

                            roleAssignmentUser.RoleDefinitionBindings.Add(roles);
                            web.RoleAssignments.Add(roleAssignmentUser);

                            roleAssignmentTeacher.RoleDefinitionBindings.Add(roles);
                            web.RoleAssignments.Add(roleAssignmentTeacher);

                            if (mlObjectType == typeof(Student) || mlObjectType == typeof(Teacher)) {
                                // The account must be enabled before EnsureUser can resolve it;
                                // the one-second pause follows the save of that change.
                                if (((User)mlObject).Enabled == false) {
                                    isDeactivatedByScript = true;
                                    ((User)mlObject).Enabled = true;
                                    ((User)mlObject).Update(false);
                                    Thread.Sleep(1000);
                                }

                                // The role is compared as an integer with UserType.Student;
                                // students go into "Schueler", and their school's teacher group
                                // into "Lehrer".
                                if ((int)((User)mlObject).Role == (int)UserType.Student) {
                                    SPUser student = web.EnsureUser(_Settings.Find("Domain").Value + @"\" + ownerAdAccount);
                                    userGroup.AddUser(student);

                                    // Unlike the class branches, the school name here passes
                                    // through RemoveSpecialCharacters before it becomes part of
                                    // the group name.
                                    string schoolTeacherGroup = "G_Lehrer_" + Common.RemoveSpecialCharacters(((User)mlObject).School);

                                    ConnectionController directoryController = new ConnectionController();
                                    if (!directoryController.GroupExists(schoolTeacherGroup)) {
                                        directoryController.AddGroup(schoolTeacherGroup, null, GroupType.ActiveDirectory);
                                    }

                                    SPUser schoolTeacherGroupUser = web.EnsureUser(_Settings.Find("Domain").Value + @"\" + schoolTeacherGroup);
                                    teacherGroup.AddUser(schoolTeacherGroupUser);
                                } else if (((User)mlObject).Role == UserType.Teacher) {
                                    // A teacher's own account goes into "Lehrer", which carries
                                    // the Contributor role on the site.
                                    SPUser teacher = web.EnsureUser(_Settings.Find("Domain").Value + @"\" + ownerAdAccount);
                                    teacherGroup.AddUser(teacher);
                                }
                            } else if (mlObjectType == typeof(SchoolClass)) {
                                ((SchoolClass)mlObject).ID = SharePointMisc.GetOrCreateSchoolClass(Web, ((SchoolClass)mlObject).School, ((SchoolClass)mlObject).Title).ID;

                                foreach (SPFieldUserValue userLpVal in users) {
                                    userGroup.AddUser(userLpVal.User.LoginName, userLpVal.User.Email, userLpVal.User.Name, userLpVal.User.Notes);
                                }
                            }

                            web.Update();
                        }

                        if (isWorkSpace) {
                            // Class workspaces get a "Benutzer" group with Contributor rights,
                            // followed by a "Lehrer" group further down.
                            web.SiteGroups.Add("Benutzer", web.CurrentUser, web.CurrentUser, string.Empty);

                            SPGroup userGroup = web.SiteGroups["Benutzer"];

                            SPRoleDefinition roles = web.RoleDefinitions.GetByType(SPRoleType.Contributor);

                            SPRoleAssignment roleAssignmentUser = new SPRoleAssignment(userGroup);

                            roleAssignmentUser.RoleDefinitionBindings.Add(roles);
                            web.RoleAssignments.Add(roleAssignmentUser);

                            web.Update();

                            if (mlObjectType == typeof(SchoolClass)) {
                                web.SiteGroups.Add("Lehrer", web.CurrentUser, web.CurrentUser, string.Empty);

                                SPGroup teacherGroup = web.SiteGroups["Lehrer"];
                                // The variable named owner refers to the "Benutzer" group just
                                // created; the class security group is added to it below.
                                SPGroup owner = web.SiteGroups["Benutzer"];

                                SPRoleAssignment roleAssignmentTeacher = new SPRoleAssignment(teacherGroup);

                                roleAssignmentTeacher.RoleDefinitionBindings.Add(roles);
                                web.RoleAssignments.Add(roleAssignmentTeacher);

                                web.Update();

                                ConnectionController cc = new ConnectionController();
                                // Same school teacher group handling as the existing-site branch:
                                // the group name uses the raw School value and is created in the
                                // directory when missing.
                                string teacherGroupName = "G_Lehrer_" + ((SchoolClass)mlObject).School;

                                // Schuleigene Gruppe g_lehrer_* existiert
                                if (!cc.GroupExists(teacherGroupName)) {
                                    cc.AddGroup(teacherGroupName, null, GroupType.ActiveDirectory);
                                }

                                SPUser teacherSchoolGroup = web.EnsureUser(_Settings.Find("Domain").Value + @"\" + teacherGroupName);
                                if (teacherSchoolGroup != null) {
                                    teacherGroup.AddUser(teacherSchoolGroup);
                                    teacherGroup.Update();
                                } else {
                                    // Schuleigene Gruppe g_lehrer_* existiert nicht
                                    SPUser evLehrer = web.EnsureUser(_Settings.Find("Domain").Value + @"\G_Lehrer");

                                    teacherGroup.AddUser(evLehrer);
                                    teacherGroup.Update();
                                }

                                // The class security group is created in the directory if absent
                                // and resolved with Common.Domain before it joins "Benutzer".
                                if (!cc.GroupExists(((SchoolClass)mlObject).SecurityGroup)) {
                                    cc.AddGroup(((SchoolClass)mlObject).SecurityGroup, null, GroupType.ActiveDirectory);
                                }

                                SPUser securityGroup = web.EnsureUser(Common.Domain + @"\" + ((SchoolClass)mlObject).SecurityGroup);
                                owner.AddUser(securityGroup);

                                web.Update();
                            }
                        }

                        // The flags are cleared before the final record saves, which write through
                        // the model classes rather than this site.
                        site.AllowUnsafeUpdates = false;
                        site.RootWeb.AllowUnsafeUpdates = false;
                        web.AllowUnsafeUpdates = false;

                        if (mlObjectType == typeof(Student) || mlObjectType == typeof(Teacher)) {
                            // Only teacher sites receive a GET request under default credentials,
                            // with a 60-second timeout, before the URL is stored; a failed request
                            // is only logged and does not stop the save.
                            if (mlObjectType == typeof(Teacher)) {
                                //Force MySite Provisioning

                                WebRequest wrGETData = WebRequest.Create(site.Url);
                                wrGETData.UseDefaultCredentials = true;
                                wrGETData.Timeout = 60000;
                                try {
                                    LogService.WriteInformation("MySite " + site.Url + " wird im Voraus geladen...");
                                    HttpWebResponse close = (HttpWebResponse)wrGETData.GetResponse();
                                } catch (Exception websrvFail) {
                                    LogService.WriteWarning("Fehler beim Aufruf der MySite " + site.Url + ": " + websrvFail.Message);
                                }
                            }

                            // A temporarily enabled account is set back to disabled in memory so
                            // the same save stores both the state and the site URL.
                            if (isDeactivatedByScript == true) {
                                ((User)mlObject).Enabled = false;
                            }

                            ((User)mlObject).MySite = site.Url;
                            ((User)mlObject).Update(false);
                        } else if (mlObjectType == typeof(SchoolClass)) {
                            ((SchoolClass)mlObject).MySite = site.Url;
                            ((SchoolClass)mlObject).Update(true);
                        }

                        return MLTaskStatus.Completed;
                    } catch (Exception ex) {
                        // Logs the error with its stack trace and deletes the site by its URL, so
                        // the record is left without a MySite value.
                        LogService.WriteError(new Exception("Aufgrund eines Fehlers konnte die MySite " + site.Url + " nicht bereitgestellt werden. Rollback wird durchgeführt!\n\nFehler: " + ex.Message + ex.StackTrace));
                        DeleteMySite(site.Url);
                        return MLTaskStatus.Error;
                    } finally {
                        // The web is disposed here as well as by its using statement.
                        if (web != null) { web.Dispose(); }
                    }
                }
            } catch (Exception ex) {
                // Reached by failures before the admin-token block, such as CreateSite errors
                // whose site does not exist, and by anything DeleteMySite throws.
                LogService.WriteError(new Exception("Fehler beim Rollback: Die MySite konnte nicht gelöscht werden! Bitte löschen Sie die MySite manuell!\n\nFehler: " + ex.Message + ex.StackTrace));
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Adds an additional Security Group with the given permission level to the MySite.
        /// </summary>
        /// <param name="SecurityGroupName">AD-Group Name</param>
        /// <param name="MySiteUrl">URL of the MySite</param>
        /// <param name="PermissionLevel">Reader/Contributor/Administrator</param>
        public static MLTaskStatus AddMySiteSecurityGroup(string SecurityGroupName, string MySiteUrl, SPRoleType PermissionLevel) {
            // Grants a directory group the given role on the web of an existing site, creating the
            // group in the directory first when it is missing.
            try {
                using (SPSite siteAsSystemAccount = new SPSite(MySiteUrl, SPUserToken.SystemAccount))
                using (SPWeb webAsSystemAccount = siteAsSystemAccount.OpenWeb()) {
                    webAsSystemAccount.AllowUnsafeUpdates = true;

                    ConnectionController directoryController = new ConnectionController();
                    if (!directoryController.GroupExists(SecurityGroupName)) {
                        directoryController.AddGroup(SecurityGroupName, null, GroupType.ActiveDirectory);
                    }

                    // The group is resolved as a SharePoint principal with Common.Domain so it can
                    // hold a role assignment directly, without a SharePoint group.
                    SPUser securityGroup = webAsSystemAccount.EnsureUser(Common.Domain + @"\" + SecurityGroupName);
                    // PermissionLevel is used as the role type, so any SPRoleType value the site
                    // defines can be granted.
                    SPRoleDefinition roles = webAsSystemAccount.RoleDefinitions.GetByType(PermissionLevel);
                    SPRoleAssignment roleAssignment = new SPRoleAssignment(securityGroup);
                    roleAssignment.RoleDefinitionBindings.Add(roles);
                    webAsSystemAccount.RoleAssignments.Add(roleAssignment);
                    webAsSystemAccount.Update();

                    webAsSystemAccount.AllowUnsafeUpdates = false;

                    return MLTaskStatus.Completed;
                }
            } catch (Exception ex) {
                // Any failure, including a missing site or an unknown role type, is logged and
                // reported as Error.
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Deletes each URL in turn through DeleteMySite and discards its per-site status, so
        /// Completed is returned even if a deletion logged an error; a null list throws inside the
        /// try and yields Error.
        /// </summary>
        public MLTaskStatus DeleteMySites(List<string> MySites) {
            try {
                foreach (string MySite in MySites) {
                    DeleteMySite(MySite);
                }

                return MLTaskStatus.Completed;
            } catch (Exception ex) {
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Resolves the site URL from the object type: a string is the URL itself, a class uses its
        /// MySite value, an exam builds a URL under the exam sites path from its ID.
        /// </summary>
        public MLTaskStatus DeleteMySite(object DtoObject) {
            string mySiteUrl = string.Empty;
            if (DtoObject.GetType() == typeof(string)) {
                mySiteUrl = (string)DtoObject;
            } else if (DtoObject.GetType() == typeof(SchoolClass)) {
                mySiteUrl = ((SchoolClass)DtoObject).MySite;
            } else if (DtoObject.GetType() == typeof(Exam)) {
                mySiteUrl = Common.ExamUrl + "sites/" + ((Exam)DtoObject).ID.ToString("N");
            } else {
                // An unsupported type or a null argument throws before the try, so that exception
                // reaches the caller instead of being logged.
                throw new NotImplementedException("Die MySite kann beim Typ " + DtoObject.GetType() + " nicht festgestellt werden!");
            }

            try {
                // Wenn keine MySite oder Klassen-MySite gefunden wird, dann Vorgang zurückgeben
                if (DtoObject.GetType() == typeof(SchoolClass)) {
                    if (IsExistingWorkspace(mySiteUrl) == null) {
                        return MLTaskStatus.Completed;
                    }
                } else {
                    if (IsExistingMySite(mySiteUrl) == null) {
                        return MLTaskStatus.Completed;
                    }
                }

                // The site is opened again with the system account token so the deletion does not
                // depend on the caller's permissions.
                using (SPSite MySite = new SPSite(mySiteUrl, SPUserToken.SystemAccount)) {
                    MySite.AllowUnsafeUpdates = true;
                    MySite.Delete();
                }

                return MLTaskStatus.Completed;
            } catch (Exception ex) {
                LogService.WriteError(ex);
                return MLTaskStatus.Error;
            }
        }

        /// <summary>
        /// Gets the list items of all students from SharePoint
        /// </summary>
        /// <returns></returns>
        public List<ListItem> GetClientStudents() {
            // Uses the client context with the list title "Schüler" fixed in code rather than the
            // configured student list name, and loads all items in one query.
            ListItemCollection collListItem = _ctx.Web.Lists.GetByTitle("Schüler").GetItems(CamlQuery.CreateAllItemsQuery());
            _ctx.Load(collListItem);
            // The items are only populated after ExecuteQuery, so ToList must follow it.
            _ctx.ExecuteQuery();
            return collListItem.ToList();
        }

        /// <summary>
        /// Loader passed to CacheManager by GetStudents; it builds its own controller and reads the
        /// student list named in settings.
        /// </summary>
        internal static IEnumerable<SPListItem> GetStudentsFromSharePoint() {
            SettingsRepository settingsRepository = new SettingsRepository();
            using (SharePointController SPController = new SharePointController()) {
                return SPController.Web.Lists[settingsRepository.Find("StudentListName").Value].Items.OfType<SPListItem>();
            }
        }

        /// <summary>
        /// Returns the first student whose Benutzername matches case-insensitively, or null; any
        /// exception during the search, such as a null Username, also yields null.
        /// </summary>
        internal static SPListItem GetStudentByUsernameFromSharePoint(string Username) {
            SettingsRepository settingsRepository = new SettingsRepository();
            using (SharePointController SPController = new SharePointController()) {
                IEnumerable<SPListItem> SPStudents = SPController.Web.Lists[settingsRepository.Find("StudentListName").Value].Items.OfType<SPListItem>();

                try {
                    var results = from s in SPStudents where s["Benutzername"] != null && s["Benutzername"].ToString().ToLower() == Username.ToLower() select s;
                    if (results.Count() > 0) {
                        return results.FirstOrDefault();
                    } else {
                        return null;
                    }
                } catch {
                    return null;
                }
            }
        }

        /// <summary>
        /// Scans the live teacher list and returns the first case-insensitive username match, or
        /// null when the loop finds none.
        /// </summary>
        internal static SPListItem GetTeacherByUsernameFromSharePoint(string Username) {
            SettingsRepository settingsRepository = new SettingsRepository();
            using (SharePointController SPController = new SharePointController()) {
                IEnumerable<SPListItem> teachers = SPController.Web.Lists[settingsRepository.Find("TeacherListName").Value].Items.OfType<SPListItem>();
                foreach (SPListItem teacher in teachers) {
                    if (teacher["Benutzername"] != null && teacher["Benutzername"].ToString().ToLower() == Username.ToLower()) {
                        return teacher;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Looks the student item up by list item ID; GetItemById throws when no item has that ID.
        /// </summary>
        internal static SPListItem GetStudentsByIdFromSharePoint(int StudentId) {
            SettingsRepository settingsRepository = new SettingsRepository();
            using (SharePointController SPController = new SharePointController()) {
                return SPController.Web.Lists[settingsRepository.Find("StudentListName").Value].GetItemById(StudentId);
            }
        }

        /// <summary>
        /// Opens the item in a site of its own, which the caller disposes through SPUser.Web.Site.
        /// </summary>
        private static SPListItem OpenListItem(string listName, int itemId) {
            // The site is left open on success because the returned item depends on it; on failure
            // it is disposed before the exception is rethrown.
            SPSite site = new SPSite(Common.SchoolUrl, SPUserToken.SystemAccount);
            try {
                return site.OpenWeb().Lists[listName].GetItemById(itemId);
            } catch {
                site.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Fetches by list item ID from the teacher list; the parameter keeps the name StudentId.
        /// </summary>
        internal static SPListItem GetTeachersByIdFromSharePoint(int StudentId) {
            SettingsRepository settingsRepository = new SettingsRepository();
            using (SharePointController SPController = new SharePointController()) {
                return SPController.Web.Lists[settingsRepository.Find("TeacherListName").Value].GetItemById(StudentId);
            }
        }

        public IEnumerable<SPListItem> GetStudents() {
            // Returns what CacheManager holds under the shared student key, with
            // GetStudentsFromSharePoint as loader and an expiry two hours ahead.
            _cacheStudents = CacheManager<IEnumerable<SPListItem>>.Get(StudentsCacheKey, GetStudentsFromSharePoint, DateTime.UtcNow.AddMinutes(120));
            return _cacheStudents;
        }

        public IEnumerable<SPListItem> GetTeachers() {
            // Reads the live teacher list on each call; unlike students, teachers are not cached.
            return _web.Lists[teacherListName].Items.OfType<SPListItem>();
        }

        /// <summary>
        /// Checks if a personal site collection (MySite) already exists
        /// </summary>
        /// <param name="Username">username of the personal site</param>
        /// <param name="userType">UserType</param>
        /// <returns></returns>
        public static SPSite IsExistingMySite(string Username, UserType userType) {
            // Checks a generated personal-site URL against the cached URL list; any exception
            // returns null.
            try {
                SettingsRepository settingsRepository = new SettingsRepository();
                string mySiteUrl = Common.MySiteUrl;

                // Student and Teacher add their path segment; any other UserType appends the
                // username directly after Common.MySiteUrl with no separator.
                switch (userType) {
                    case UserType.Student:
                        mySiteUrl = mySiteUrl + "/schueler/";
                        break;
                    case UserType.Teacher:
                        mySiteUrl = mySiteUrl + "/lehrer/";
                        break;
                    default:
                        break;
                }
                mySiteUrl = mySiteUrl + Username;

                // The cached list is filled by GetSiteCollectionUrls for the MySite web
                // application with a two-hour expiry.
                _cacheMySites = CacheManager<List<string>>.Get(MySiteCacheKey, GetSiteCollectionUrls, DateTime.UtcNow.AddMinutes(120));
                foreach (string site in _cacheMySites) {
                    // The comparison is exact and case-sensitive, so "abc" does not match a stored
                    // URL ending in "ABC".
                    if (mySiteUrl == site) {
                        // A match returns a newly opened SPSite that the caller must dispose.
                        return new SPSite(site, SPUserToken.SystemAccount);
                    }
                }
            } catch {
                return null;
            }

            return null;
        }

        public static List<string> GetSiteCollectionUrls() {
            // Default used as the cache loader; it lists the site collections of the MySite web
            // application.
            return GetSiteCollectionUrls("mysites");
        }

        public static List<string> GetSiteCollectionUrls(string Type) {
            List<string> SiteCollectionUrls = new List<string>();
            string objUrl = "";

            // Type is matched case-insensitively against "workspaces" and "mysites"; any other
            // value throws KeyNotFoundException.
            if (Type.ToLower() == "workspaces") {
                objUrl = Common.WorkspaceUrl;
            } else if (Type.ToLower() == "mysites") {
                objUrl = Common.MySiteUrl;
            } else {
                throw new KeyNotFoundException("Site Collection Type not registered");
            }

            using (SPSite site = new SPSite(objUrl, SPUserToken.SystemAccount)) {
                // Every site collection in the web application hosting objUrl is listed, not only
                // those below that path, and each is disposed once its URL is read.
                foreach (SPSite site_ in site.WebApplication.Sites) {
                    SiteCollectionUrls.Add(site_.Url);
                    site_.Dispose();
                }
            }

            return SiteCollectionUrls;
        }

        public static SPSite IsExistingWorkspace(string FullUrl) {


            // Unlike the other lookups, this site is opened without the system account token, so
            // the scan runs with the current user's rights.
            using (SPSite site = new SPSite(Common.WorkspaceUrl)) {
                foreach (SPSite site_ in site.WebApplication.Sites) {
                    // The matching site is returned undisposed for the caller to dispose, while
                    // every non-matching one is disposed during the scan.
                    if (FullUrl == site_.Url) {
                        return site_;
                    } else {
                        site_.Dispose();
                    }
                }
            }

            return null;
        }

        public static bool IsExistingExamSite(string FullUrl) {


            // Same scan as IsExistingWorkspace, over the exam web application, returning only
            // whether the exact URL was found.
            using (SPSite site = new SPSite(Common.ExamUrl)) {
                foreach (SPSite site_ in site.WebApplication.Sites) {
                    if (FullUrl == site_.Url) {
                        return true;
                    } else {
                        site_.Dispose();
                    }
                }
            }

            return false;
        }

        public static SPSite IsExistingMySite(string FullUrl) {


            using (SPSite globalSite = new SPSite(Common.MySiteUrl)) {
                // This overload asks the cache with a ten-minute expiry under the same key the
                // username overload uses with two hours.
                _cacheMySites = CacheManager<List<string>>.Get(MySiteCacheKey, GetSiteCollectionUrls, DateTime.UtcNow.AddMinutes(10));

                foreach (string site in _cacheMySites) {
                    // Exact string match against the full URL; a match opens a new SPSite with the
                    // system token that the caller must dispose.
                    if (FullUrl == site) {
                        return new SPSite(site, SPUserToken.SystemAccount);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Writes every mapped property of a Student or Teacher to its list item by username,
        /// through the single-field overload, then saves the item. Null values are skipped.
        /// </summary>
        public void UpdateUser(User user) {
            using (EventFiring eventFiring = new EventFiring()) {
                SPListItem SPUser = null;
                SettingsRepository settingsRepository = new SettingsRepository();

                // Users without a username are left untouched and the method returns before any
                // lookup.
                if (string.IsNullOrEmpty(user.Username)) { return; }

                if (user.GetType() == typeof(Student)) {
                    // Students come from the cached student items, teachers from the live teacher
                    // list; other types leave SPUser null.
                    SPUser = GetStudentByName(user.Username);
                }

                if (user.GetType() == typeof(Teacher)) {
                    SPUser = GetTeacherByName(user.Username);
                }

                // GetRuntimeProperties also returns inherited properties, so base-class properties
                // can be visited both here and in the base-type loop below with different name
                // mappings.
                foreach (PropertyInfo property in user.GetType().GetRuntimeProperties()) {
                    try {
                        string sharePointProperty = string.Empty;

                        if (user.GetType() == typeof(Student)) {
                            // The property name is mapped to a list field name per model type; an
                            // empty result means the property has no list field and is skipped.
                            sharePointProperty = settingsRepository.GetSharePointPropertyName<Student>(property.Name);
                        } else if (user.GetType() == typeof(Teacher)) {
                            sharePointProperty = settingsRepository.GetSharePointPropertyName<Teacher>(property.Name);
                        }

                        if (string.IsNullOrEmpty(sharePointProperty)) {
                            continue;
                        }

                        string propertyName = sharePointProperty.ToLower();

                        if (property.GetValue(user) != null) {
                            // Each non-null value goes through the single-field overload, which
                            // handles lookups and the inverted "istdeaktiviert" field; a failed
                            // property is logged and the loop continues.
                            UpdateUser(user, SPUser, sharePointProperty, property.GetValue(user));
                        }
                    } catch (Exception ex) {
                        LogService.WriteError(ex);
                    }
                }

                if (user.GetType() == typeof(Student) || user.GetType() == typeof(Teacher)) {
                    // Properties declared on the base class are mapped through the untyped lookup;
                    // errors in this loop are swallowed without logging.
                    foreach (PropertyInfo property in user.GetType().BaseType.GetRuntimeProperties()) {
                        try {
                            string sharePointProperty = settingsRepository.GetSharePointPropertyName(property.Name);

                            if (string.IsNullOrEmpty(sharePointProperty)) {
                                continue;
                            }

                            string propertyName = sharePointProperty.ToLower();

                            if (property.GetValue(user) != null) {
                                UpdateUser(user, SPUser, sharePointProperty, property.GetValue(user));
                            }
                        } catch (Exception) {

                        }
                    }
                }

                // All fields are saved in one call; if no item was found for the username, SPUser
                // is still null and this line throws out of the method.
                SPUser.Update();
            }
        }

        public void UpdateUser(int SPStudentId, User user) {
            SettingsRepository settingsRepository = new SettingsRepository();

            // The item is always opened from the student list by ID, in a site of its own that
            // this method disposes on every exit.
            SPListItem SPUser = OpenListItem(studentListName, SPStudentId);
            SPUser.Web.Site.AllowUnsafeUpdates = true;
            SPUser.Web.AllowUnsafeUpdates = true;

            // An empty username disposes the opened site and returns before any field is written.
            if (string.IsNullOrEmpty(user.Username)) { SPUser.Web.Site.Dispose(); return; }

            foreach (PropertyInfo property in user.GetType().GetProperties()) {
                try {
                    string sharePointProperty = string.Empty;
                    if (user.GetType() == typeof(Student)) {
                        sharePointProperty = settingsRepository.GetSharePointPropertyName<Student>(property.Name);
                    } else if (user.GetType() == typeof(Teacher)) {
                        sharePointProperty = settingsRepository.GetSharePointPropertyName<Teacher>(property.Name);
                    }

                    if (string.IsNullOrEmpty(sharePointProperty)) {
                        continue;
                    }

                    // Students skip the school lookup field because their school is reached
                    // through the class lookup.
                    if (user.GetType() == typeof(Student) && sharePointProperty.ToLower() == "schulartenlookup") {
                        continue;
                    }

                    string propertyName = sharePointProperty.ToLower();

                    // The list field holds the inverse of the model value: Enabled true is written
                    // as false to "istdeaktiviert".
                    if (propertyName == "istdeaktiviert") {
                        SPUser[sharePointProperty] = !(bool)property.GetValue(user);
                    } else {
                        // All other values are written as strings, so a null property value
                        // throws, is logged and leaves that field unchanged.
                        SPUser[sharePointProperty] = property.GetValue(user).ToString();
                    }
                } catch (Exception ex) {
                    // The log message reads the property value again, so the failing value appears
                    // in the text.
                    LogService.WriteError(new Exception("Das SharePoint-Feld " + property.Name + " konnte nicht mit dem Wert " + property.GetValue(user) + " aktualisiert werden!\n\n" + ex.Message + ex.StackTrace));
                }
            }

            if (user.GetType() == typeof(Student) || user.GetType() == typeof(Teacher)) {
                // Base-class properties follow the same rules through the untyped name lookup, and
                // their errors are logged too.
                foreach (PropertyInfo property in user.GetType().BaseType.GetProperties()) {
                    try {
                        string sharePointProperty = settingsRepository.GetSharePointPropertyName(property.Name);

                        if (string.IsNullOrEmpty(sharePointProperty)) {
                            continue;
                        }

                        if (user.GetType() == typeof(Student) && sharePointProperty.ToLower() == "schulartenlookup") {
                            continue;
                        }

                        string propertyName = sharePointProperty.ToLower();

                        if (propertyName == "istdeaktiviert") {
                            SPUser[sharePointProperty] = !(bool)property.GetValue(user);
                        } else {
                            SPUser[sharePointProperty] = property.GetValue(user).ToString();
                        }
                    } catch (Exception ex) {
                        LogService.WriteError(new Exception("Das SharePoint-Feld " + property.Name + " konnte nicht mit dem Wert " + property.GetValue(user) + " aktualisiert werden!\n\n" + ex.Message + ex.StackTrace));
                    }
                }
            }

            try {
                using (EventFiring eventFiring = new EventFiring()) {
                    // The item is saved inside the EventFiring scope and the method then waits two
                    // seconds before the scope ends.
                    SPUser.Update();
                    Thread.Sleep(2000);
                }
            } catch (Exception ex) {
                LogService.WriteError(ex);
            } finally {
                // Runs after both success and failure, so the opened site is always disposed here.
                SPUser.Web.AllowUnsafeUpdates = false;
                SPUser.Web.Site.AllowUnsafeUpdates = false;
                SPUser.Web.Site.Dispose();
            }
        }

        public SPListItem UpdateUser(User user, SPListItem SPUser, string Property, object Value) {
            try {
                // An empty field name is logged as an error and the method returns null instead of
                // throwing.
                if (string.IsNullOrEmpty(Property)) {
                    throw new Exception("Property konnte in SharePoint nicht gefunden werden");
                }

                switch (Property.ToLower()) {
                    // The school lookup only applies to teachers, with the value taken as the
                    // school's short name; for other types the field is left unchanged.
                    case "schulartenlookup":
                        if (!string.IsNullOrEmpty(Value.ToString())) {
                            if (user.GetType() == typeof(Teacher)) {
                                SPListItem school = SharePointMisc.GetSchool(_web, Value.ToString());
                                SPUser[Property] = new SPFieldLookupValue(school.ID, school.Title);
                            }
                        }
                        break;
                    // The class lookup only applies to students; the class item is found or
                    // created under the user's School, so a new class name creates its list item.
                    case "klassenlookup":
                        if (!string.IsNullOrEmpty(Value.ToString()) && user.GetType() == typeof(Student)) {
                            SPListItem klass = SharePointMisc.GetOrCreateSchoolClass(_web, user.School, Value.ToString());
                            SPUser[Property] = new SPFieldLookupValue(klass.ID, klass.Title);
                        }
                        break;
                    case "istdeaktiviert":
                        // The value must be a bool and is stored inverted, so true becomes false;
                        // another type throws InvalidCastException, which is logged and yields
                        // null.
                        SPUser[Property] = !(bool)Value;
                        break;
                    default:
                        // Any other field receives the value unchanged, without conversion.
                        SPUser[Property] = Value;
                        break;
                }

                // The item is only changed in memory; the caller must call Update to save it.
                return SPUser;
            } catch (Exception ex) {
                LogService.WriteError(ex);
                return null;
            }
        }

        public bool UpdateUser(string Username, string Property, object Value) {
            try {
                SPListItem SPUser = null;
                if (string.IsNullOrEmpty(Property)) {
                    throw new Exception("Property konnte in SharePoint nicht gefunden werden");
                }

                // Students are searched first in the cache, then teachers in the live list; a
                // found item is reopened by ID so the write goes through a newly opened site.
                SPUser = GetStudentByName(Username);
                if (SPUser != null) {
                    SPUser = OpenListItem(studentListName, SPUser.ID);
                }

                // Wenn der Benutzer kein Schüler ist, dann gibts noch den Fall dass er ein Lehrer ist.
                // Also den Vorgang noch einmal für die Benutzer versuchen.
                if (SPUser == null) {
                    SPUser = GetTeacherByName(Username);
                    if (SPUser != null) {
                        SPUser = OpenListItem(teacherListName, SPUser.ID);
                    }
                }

                // immer noch nicht gefunden, dann return false
                if (SPUser == null) {
                    // An unknown username returns false without writing anything.
                    return false;
                }

                SPUser.Web.AllowUnsafeUpdates = true;
                SPUser.Web.Site.AllowUnsafeUpdates = true;

                switch (Property.ToLower()) {
                    case "istdeaktiviert":
                        // Same inversion as the other overloads: a bool true is stored as false,
                        // and a non-bool value throws into the catch, which returns false.
                        SPUser[Property] = !(bool)Value;
                        break;
                    default:
                        SPUser[Property] = Value;
                        break;
                }


                using (EventFiring eventFiring = new EventFiring()) {
                    // The single field is saved at once inside the EventFiring scope, unlike the
                    // single-field overload, which leaves saving to its caller.
                    SPUser.Update();
                }

                SPUser.Web.AllowUnsafeUpdates = false;
                SPUser.Web.Site.AllowUnsafeUpdates = false;
                // The site opened by OpenListItem is disposed only on this successful path.
                SPUser.Web.Site.Dispose();

                return true;
            } catch (Exception ex) {
                LogService.WriteError(ex);
                return false;
            }
        }

        public void Dispose() {
            // The update flag set in the constructor is cleared before the web, site and client
            // context are released in that order.
            _web.AllowUnsafeUpdates = false;
            _web.Dispose();
            _site.Dispose();
            _ctx.Dispose();
        }
    }
}
