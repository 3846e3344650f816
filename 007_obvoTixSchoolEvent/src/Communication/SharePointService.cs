/*
 * Creates, configures and deletes SharePoint site collections from list item event receivers, and
 * keeps a project site's groups and the matching directory groups in step with edits to the item.
 * addSiteCollection and addClassSiteCollection pick a web application, template and relative URL
 * from the item's values. They create the site through self-service creation under elevated
 * privileges, then add navigation links, a logo, site groups with Contributor rights and their
 * members. updateProjectSite removes the old project leader and members from the site groups and
 * from directory groups through the user directory service, then adds the new ones. Helpers
 * resolve a class's school type through lookup lists, turn names into URL segments, and read
 * firewall settings from the "Basiseinstellungen" list, where the last item read wins.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using obvoTix.School.Event.Configuration;
using obvoTix.School.Event.Helper;
using obvoTix.ServiceReferences;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using Microsoft.SharePoint.Administration.Claims;

namespace obvoTix.School.Event.Communication
{
    /// <summary>
    /// Keeps no state between calls apart from the service client field; every method works only
    /// from the event properties or arguments passed in.
    /// </summary>
    class SharePointService
    {
        /// <summary>
        /// Service client that supplies the domain, the school URL and setting items; these are
        /// used to build account names, navigation links and the school year. Each instance takes
        /// it from WebServicesConfiguration.
        /// </summary>
        private ServiceReferences.CommonService.CommonServiceClient CommonService = WebServicesConfiguration.CommonService;
        /// <summary>
        /// Shared by all instances. It is used only by getSchoolType and getSchoolTypeShort, to
        /// read the id of the list that raised the event.
        /// </summary>
        private static SPValueHelper spValueHelper = new SPValueHelper();

        /// <summary>
        /// Creates a site collection of the requested kind and returns its URL. Any failure while
        /// creating or configuring the site is thrown to the caller. The AfterProperties keys read
        /// for the chosen kind must be present, because each value is converted with ToString.
        /// </summary>
        internal string addSiteCollection(SPItemEventProperties properties, CollectionType CollectionType)
        {
            // Captured by the elevated delegate and assigned at its end. RunWithElevatedPrivileges
            // runs the delegate synchronously, so the return statement sees the value.
            string newUrl = string.Empty;

            string webAppUrl = "";
            string siteUrl = "";
            string siteTitle = "";
            string siteDescription = "";
            string siteTemplate = "";

            // The kind decides the web application, template and relative URL. For MyStudent with
            // Benutzername "abc", the URL is "schueler/abc" and the title is "MySite - " followed
            // by first and last name.
            switch(CollectionType)
            {
                case CollectionType.MyStudent:
                    webAppUrl = "https://mysites/";
                    siteTemplate = "obvoTix.Templates.MySite.Student#0";
                    siteUrl = "schueler/" + properties.AfterProperties["Benutzername"].ToString();
                    siteTitle = "MySite - " + properties.AfterProperties[Enums.FieldNames.FirstName].ToString() + " " + properties.AfterProperties[Enums.FieldNames.LastName].ToString();
                    siteDescription = "Persönliche Seite von " + properties.AfterProperties[Enums.FieldNames.FirstName].ToString() + " " + properties.AfterProperties[Enums.FieldNames.LastName].ToString();
                    break;
                case CollectionType.MyTeacher:
                    webAppUrl = "https://mysites/";
                    siteTemplate = "obvoTix.Templates.MySite.Teacher#0";
                    siteUrl = "lehrer/" + properties.AfterProperties["Benutzername"].ToString();
                    siteTitle = "MySite - " + properties.AfterProperties[Enums.FieldNames.FirstName].ToString() + " " + properties.AfterProperties[Enums.FieldNames.LastName].ToString();
                    siteDescription = "Persönliche Seite von " + properties.AfterProperties[Enums.FieldNames.FirstName].ToString() + " " + properties.AfterProperties[Enums.FieldNames.LastName].ToString();
                    break;
                case CollectionType.SchoolClass:
                    // The class URL starts with the school year taken from the directory service.
                    // With year "S" and title "5 a", the URL becomes "klassen/S_5-a".
                    DirectoryService dirServ = new DirectoryService();
                    string schoolYear = dirServ.getSchuljahr();
                    webAppUrl = "https://arbeitsbereiche/";
                    siteTemplate = "obvoTix.Templates.SchoolClass#0";
                    siteUrl = "klassen/" + schoolYear + "_" + RemoveSpecialCharacters(properties.AfterProperties[Enums.FieldNames.Title].ToString());
                    siteTitle = "Klasse - " + properties.AfterProperties[Enums.FieldNames.Title].ToString();
                    siteDescription = "Klassenarbeitsbereich für Klasse " + properties.AfterProperties[Enums.FieldNames.Title].ToString();
                    break;
                case CollectionType.Project:
                    webAppUrl = "https://arbeitsbereiche/";
                    siteTemplate = "obvoTix.Templates.Project#0";
                    // For projects the URL comes from GetProjectSiteUrl, which makes it unique
                    // within the event site's web application.
                    siteUrl = GetProjectSiteUrl(properties.AfterProperties[Enums.FieldNames.Title].ToString(), properties);
                    siteTitle = "Projekt - " + properties.AfterProperties[Enums.FieldNames.Title].ToString();
                    siteDescription = "Projektarbeitsbereich für Projekt " + properties.AfterProperties[Enums.FieldNames.Title].ToString();
                    break;
            }

            // Runs as the application pool identity. Only SPSite objects opened inside the
            // delegate carry the elevated rights; properties.Web keeps the context of the user who
            // raised the event.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                SPSite newSite = null;
                SPFieldUserValue projectLeaderUser = new SPFieldUserValue();
                SPFieldUserValueCollection projectMemberUser = new SPFieldUserValueCollection();

                SPUser adminUser;

                string username = string.Empty;
                string fullName = string.Empty;
                string teacher_email = string.Empty;

                bool setGroups = false;
                bool setAdminGroups = false;

                // The source site is opened on the root of the target web application so that its
                // WebApplication, and the first site collection in it, can be used for creation.
                using (SPSite sourseSite = new SPSite(webAppUrl))
                {
                    using (SPWeb sourseWeb = sourseSite.OpenWeb())
                    {
                        // Makes an access-denied error throw as an exception instead of
                        // redirecting the request to the access-denied page.
                        SPSecurity.CatchAccessDeniedException = false;
                        SPWebApplication CurrentWebApplication = sourseSite.WebApplication;

                        // When the event was raised by the system account, the application pool's
                        // managed account is ensured and becomes owner. Otherwise the editing user
                        // does. The same account is passed as both primary and secondary owner.
                        if (properties.Web.CurrentUser.LoginName.ToLower() == "sharepoint\\system")
                        {
                            adminUser = sourseWeb.EnsureUser(CurrentWebApplication.ApplicationPool.ManagedAccount.Username);
                        }
                        else
                        {
                            adminUser = properties.Web.CurrentUser;
                        }

                        // Only setGroups and setAdminGroups decide which permission block runs
                        // after creation. They are true for the personal and project kinds and for
                        // the class kind, respectively.
                        if (CollectionType == CollectionType.MyStudent || CollectionType == CollectionType.MyTeacher)
                        {
                            username = properties.AfterProperties["Benutzername"].ToString();
                            fullName = properties.AfterProperties[Enums.FieldNames.LastName].ToString() + ", " + properties.AfterProperties[Enums.FieldNames.FirstName].ToString();
                            if (properties.AfterProperties[Enums.FieldNames.eMail] != null)
                                teacher_email = properties.AfterProperties[Enums.FieldNames.eMail].ToString();
                            setGroups = true;
                        }
                        else if (CollectionType == CollectionType.SchoolClass)
                        {
                            username = CommonService.GetDomain() + "\\Administrator";
                            fullName = "Administrator";
                            setAdminGroups = true;
                        }
                        else if (CollectionType == CollectionType.Project)
                        {
                            // The leader and member field values are parsed in the "id;#text" form
                            // against the source web. The leader is ensured there so that the
                            // login name and email can be read.
                            projectLeaderUser = new SPFieldUserValue(sourseWeb, properties.AfterProperties[Enums.FieldNames.ProjectLeader].ToString());
                            projectMemberUser = new SPFieldUserValueCollection(sourseWeb, properties.AfterProperties[Enums.FieldNames.ProjectMember].ToString());
                            SPUser user = sourseWeb.EnsureUser(projectLeaderUser.LookupValue);

                            username = user.LoginName;
                            fullName = user.Name;
                            teacher_email = user.Email;
                            setGroups = true;
                        }
                        else
                        {
                            username = CurrentWebApplication.ApplicationPool.ManagedAccount.Username;
                            fullName = CurrentWebApplication.ApplicationPool.ManagedAccount.DisplayName;
                        }

                        // Creation needs self-service site creation to be enabled on the web
                        // application. Otherwise an exception asks for it to be enabled and
                        // nothing is created.
                        if (CurrentWebApplication.SelfServiceSiteCreationEnabled)
                        {
                            // Allows changes to the source web without a form digest. The finally
                            // block turns it off again whether or not creation succeeds.
                            sourseWeb.AllowUnsafeUpdates = true;

                            SPSiteCollection sc = CurrentWebApplication.Sites;

                            try
                            {
                                // SelfServiceCreateSite on the first site collection creates a new
                                // collection at siteUrl within the same web application, using the
                                // template name, locale identifier 1031 and the owner details.
                                newSite = sc[0].SelfServiceCreateSite(siteUrl, siteTitle, siteDescription, 1031, siteTemplate, adminUser.LoginName, adminUser.Name, adminUser.Email, adminUser.LoginName, adminUser.Name, adminUser.Email);
                            }
                            catch (Exception ex)
                            {
                                // The failure is written to the trace log and then thrown again.
                                // For classes, the message always reports that the class already
                                // exists, whatever the cause. For other kinds, the original
                                // message is appended.
                                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                                if (CollectionType == CollectionType.SchoolClass)
                                    throw new Exception("Die Klasse ist bereits vorhanden! Bitte geben Sie einen anderen Namen für die Klasse ein.");

                                throw new Exception("MySite konnte nicht erstellt werden: " + ex.Message);
                            }

                            finally
                            {
                                sourseWeb.AllowUnsafeUpdates = false;
                            }
                        }
                        else
                        {
                            throw new Exception("Bitte aktivieren Sie die Self Service Site Creation in der Webanwendung!");
                        }
                    }
                }


                // newSite is set here, because every path where creation fails has already thrown
                // inside the using blocks above.
                SPWeb web = newSite.OpenWeb();

                // Only personal site titles carry the prefix, so "MySite - A B" becomes "A B" for
                // the navigation node. Class and project titles are left unchanged.
                if (siteTitle.Contains("MySite - ")) siteTitle = siteTitle.Replace("MySite - ", "");
                // The link to the site itself is placed first. The two links to the school console
                // URL and the ExamUrl setting are appended after any nodes the template already
                // adds.
                newSite.RootWeb.Navigation.TopNavigationBar.AddAsFirst(new SPNavigationNode(siteTitle, web.Url));

                newSite.RootWeb.Navigation.TopNavigationBar.AddAsLast(new SPNavigationNode("obvoTix Schulkonsole", CommonService.GetSchoolUrl()));
                newSite.RootWeb.Navigation.TopNavigationBar.AddAsLast(new SPNavigationNode("obvoTix Klassenarbeiten", CommonService.GetSettingItem("ExamUrl").ToString()));

                // The logo is referenced from the site collection that raised the event, not
                // copied into the new site.
                newSite.RootWeb.SiteLogoUrl = properties.Site.Url + "/_layouts/15/Images/obvoTix.School.Console/WELLANO-klein.png";

                // Persists the navigation and logo changes on the root web before the groups are
                // created.
                newSite.RootWeb.Update();


                // Runs for the personal and project kinds. Two groups are created, owned by the
                // elevated current user, and each is bound to the Contributor role on the new root
                // web.
                if (setGroups)
                {
                    web.SiteGroups.Add("Schueler", web.CurrentUser, web.CurrentUser, "");
                    web.SiteGroups.Add("Lehrer", web.CurrentUser, web.CurrentUser, "");

                    // The groups are read back by name after being added, because SiteGroups.Add
                    // returns nothing.
                    SPGroup studentGroup = web.SiteGroups["Schueler"];
                    SPGroup teacherGroup = web.SiteGroups["Lehrer"];
                    SPRoleDefinition deleg = web.RoleDefinitions.GetByType(SPRoleType.Contributor);

                    // The web is the root web of a new site collection, so it holds its own role
                    // assignments and the bindings can be added directly.
                    SPRoleAssignment roleStudent = new SPRoleAssignment(studentGroup);
                    SPRoleAssignment roleTeacher = new SPRoleAssignment(teacherGroup);

                    roleStudent.RoleDefinitionBindings.Add(deleg);
                    web.RoleAssignments.Add(roleStudent);

                    roleTeacher.RoleDefinitionBindings.Add(deleg);
                    web.RoleAssignments.Add(roleTeacher);

                    // For projects, every member from the item goes into the "Schueler" group and
                    // the leader goes into the "Lehrer" group.
                    if (CollectionType == CollectionType.Project)
                    {
                        foreach (SPFieldUserValue user in projectMemberUser)
                        {
                            SPUser spUser = web.EnsureUser(user.LookupValue);

                            studentGroup.AddUser(spUser);
                        }

                        SPUser teacher = web.EnsureUser(projectLeaderUser.LookupValue);
                        teacherGroup.AddUser(teacher);
                    }
                    else if (CollectionType == CollectionType.MyStudent)
                    {
                        // The student is added by login name. The teacher group then receives the
                        // directory group named "G_Lehrer_" plus the sanitized short code of the
                        // student's school type; short code "GS" gives DOMAIN\G_Lehrer_GS.
                        SPUser user = web.EnsureUser(username);
                        studentGroup.AddUser(user);

                        string gruppen = getSchoolTypeFromClassShort(properties); ;
                        SPUser teacher = web.EnsureUser(CommonService.GetDomain() + "\\" + "G_Lehrer_" + RemoveSpecialCharacters(gruppen));
                        teacherGroup.AddUser(teacher);
                    }
                    else if (CollectionType == CollectionType.MyTeacher)
                    {
                        // A teacher's personal site only gets the teacher in the "Lehrer" group;
                        // the "Schueler" group stays empty.
                        SPUser teacher = web.EnsureUser(username);
                        teacherGroup.AddUser(teacher);
                    }
                    else
                    {
                        foreach (SPFieldUserValue user in projectMemberUser)
                        {
                            studentGroup.AddUser(user.User.LoginName, user.User.Email, user.User.Name, user.User.Notes);
                        }
                    }

                    // Persists the role assignments after the group memberships are set.
                    web.Update();
                }

                //ADMIN RIGHTS
                if (setAdminGroups)
                {
                    // Runs only for the class kind. A "Benutzer" group with Contributor rights is
                    // created first, then a "Lehrer" group that is filled below.
                    web.SiteGroups.Add("Benutzer", web.CurrentUser, web.CurrentUser, "");

                    SPGroup userGroup = web.SiteGroups["Benutzer"];
                    SPRoleDefinition deleg = web.RoleDefinitions.GetByType(SPRoleType.Contributor);

                    SPRoleAssignment roleUser = new SPRoleAssignment(userGroup);

                    roleUser.RoleDefinitionBindings.Add(deleg);
                    web.RoleAssignments.Add(roleUser);

                    web.Update();

                    if (CollectionType == CollectionType.SchoolClass)
                    {
                        // getSchoolTypeShort returns an empty string on any failure. In that case
                        // the account name ends in "G_Lehrer_", and the fallback below applies if
                        // that account cannot be resolved.
                        string gruppen = getSchoolTypeShort(properties);
                        web.SiteGroups.Add("Lehrer", web.CurrentUser, web.CurrentUser, "");
                        SPGroup teacherGroup = web.SiteGroups["Lehrer"];

                        SPRoleAssignment roleTeacher = new SPRoleAssignment(teacherGroup);

                        roleTeacher.RoleDefinitionBindings.Add(deleg);
                        web.RoleAssignments.Add(roleTeacher);

                        web.Update();

                        SPUser teacher = null;
                        // EnsureUser throws SPException when the account cannot be resolved. The
                        // exception is swallowed here so that teacher stays null and the fallback
                        // runs.
                        try
                        {
                            teacher = web.EnsureUser(CommonService.GetDomain() + "\\" + "G_Lehrer_" + RemoveSpecialCharacters(gruppen));
                        }
                        catch (SPException)
                        {
                        }

                        if (teacher != null)
                        {
                            teacherGroup.AddUser(teacher);
                            teacherGroup.Update();
                        }
                        else
                        {
                            // Falls back to the general "G_Lehrer" account. If this account cannot
                            // be resolved either, the exception propagates and the method fails
                            // after the site has been created.
                            SPUser allTeachers = web.EnsureUser(CommonService.GetDomain() + "\\" + "G_Lehrer");
                            teacherGroup.AddUser(allTeachers);
                            teacherGroup.Update();
                        }

                        web.Update();
                    }
                }

                // The URL is read before the web and site are disposed.
                newUrl = newSite.Url;
                web.Dispose();
                newSite.Dispose();
            });
            return newUrl;
        }

        /// <summary>
        /// Returns a class workspace URL for moving students into the class with the given title
        /// and id. The old URL is returned when the configured school year equals currentSchoolYear
        /// or when the site already exists. The intended URL is returned when creation fails.
        /// Otherwise the new site's URL is returned after configuration.
        /// </summary>
        internal string addClassSiteCollection(SPItemEventProperties properties, string classTitle, int classID, string oldNetworkDrive, int targetClassID, string currentSchoolYear)
        {
            bool MySiteCreationError = false;
            string newUrl = string.Empty;

            // The year comes from the "SchoolYear" setting of the common service, unlike
            // addSiteCollection, which asks DirectoryService for it.
            string schoolYear = CommonService.GetSettingItem("SchoolYear").ToString();
            string webAppUrl = "https://arbeitsbereiche/";
            string siteTemplate = "obvoTix.Templates.SchoolClass#0";
            string siteUrl = "klassen/" + schoolYear + "_" + RemoveSpecialCharacters(classTitle);
            string siteTitle = "Klasse - " + classTitle;
            string siteDescription = "Klassenarbeitsbereich für Klasse " + classTitle;

            // This is an exact string comparison. In this case no site is created and the caller
            // keeps its existing workspace URL.
            if (schoolYear == currentSchoolYear)
            {
                DirectoryService.WriteLog("Versetzen", "MYSITE", "Das Schuljahr der neuen Klasse ist mit dem neuen Schuljahr der Basiseinstellungen identisch. Schüler werden in die vorhandene Klassen-MySite versetzt. Eine Erstellung der Site Collection ist nicht erforderlich.", LogLevels.Information, LogTypes.Filesystem);
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, "Das Schuljahr der aktuellen Klasse ist mit dem neuen Schuljahr identisch. Schüler werden in die Klasse versetzt. Eine Erstellung der Site Collection ist nicht erforderlich.", null);

                return oldNetworkDrive;
            }
            else if(IsExistingSite(siteUrl, new SPSite(webAppUrl)))
            {
                DirectoryService.WriteLog("Versetzen", "MYSITE", "Die Klassen-MySite ist bereits vorhanden. Schüler werden in bestehende Klassen-MySite versetzt.", LogLevels.Warning, LogTypes.Filesystem);
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, "Die Site Collection ist bereits vorhanden. Schüler werden in bestehende Site Collection versetzt.", null);

                return oldNetworkDrive;
            }
            else
            {
                // The first elevated block only creates the site. MySiteCreationError is set
                // inside the delegate and read after it returns, which works because the delegate
                // runs synchronously.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    SPSite newSite = null;

                    SPUser adminUser;
                    string username = string.Empty;
                    string fullName = string.Empty;
                    string teacher_email = string.Empty;

                    bool setAdminGroups = false;

                    using (SPSite sourseSite = new SPSite(webAppUrl))
                    {
                        using (SPWeb sourseWeb = sourseSite.OpenWeb())
                        {
                            DirectoryService.WriteLog("Versetzen", "MYSITE", "Site Collection wird erstellt...", LogLevels.Information, LogTypes.Filesystem);

                            // Both the source site and the source web allow unsafe updates during
                            // creation; the finally block resets both.
                            sourseSite.AllowUnsafeUpdates = true;
                            sourseWeb.AllowUnsafeUpdates = true;

                            SPSecurity.CatchAccessDeniedException = false;

                            SPWebApplication CurrentWebApplication = sourseSite.WebApplication;

                            if (properties.Web.CurrentUser.LoginName.ToLower() == "sharepoint\\system")
                            {
                                adminUser = sourseWeb.EnsureUser(CurrentWebApplication.ApplicationPool.ManagedAccount.Username);
                            }
                            else
                            {
                                adminUser = properties.Web.CurrentUser;
                            }

                            username = CommonService.GetDomain() + "\\Administrator";
                            fullName = "Administrator";

                            setAdminGroups = true;

                            if (CurrentWebApplication.SelfServiceSiteCreationEnabled)
                            {
                                sourseWeb.AllowUnsafeUpdates = true;

                                SPSiteCollection sc = CurrentWebApplication.Sites;

                                try
                                {
                                    newSite = sc[0].SelfServiceCreateSite(siteUrl, siteTitle, siteDescription, 1031, siteTemplate, adminUser.LoginName, adminUser.Name, adminUser.Email, adminUser.LoginName, adminUser.Name, adminUser.Email);
                                }
                                catch (Exception)
                                {
                                    DirectoryService.WriteLog("Versetzen", "MYSITE", "Die Klasse-MySite (" + siteUrl + ") ist bereits vorhanden! Schüler wird in Klassen-MySite versetzt! Bitte prüfen Sie, ob die richtige Klassen-MySite verwendet wurde!", LogLevels.Warning, LogTypes.Filesystem);
                                    MySiteCreationError = true;
                                }

                                finally
                                {
                                    sourseWeb.AllowUnsafeUpdates = false;
                                    sourseSite.AllowUnsafeUpdates = false;
                                }
                            }
                            else
                            {
                                DirectoryService.WriteLog("Versetzen", "MYSITE", "Bitte aktivieren Sie die Self Service Site Creation in der Webanwendung!", LogLevels.Error, LogTypes.Filesystem);
                                // Disabled self-service creation is both logged and thrown, so the
                                // caller gets no URL.
                                throw new Exception("Bitte aktivieren Sie die Self Service Site Creation in der Webanwendung!");
                            }
                        }
                    }
                });


                if (MySiteCreationError)
                {
                    // The web application root and the relative URL together give the address the
                    // failed creation aimed at.
                    return "https://arbeitsbereiche/" + siteUrl; //MySite bereits vorhanden, daher einfach die bestehende Site zurückgeben!
                }
                else
                {
                    // The second elevated block opens the new site again by URL, because the
                    // SPSite from the first block was local to that delegate.
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        SPSite newSite = new SPSite("https://arbeitsbereiche/" + siteUrl); //definiere hier den Ort der MySite
                        SPWeb web = newSite.OpenWeb();

                        newSite.AllowUnsafeUpdates = true;
                        web.AllowUnsafeUpdates = true;

                        DirectoryService.WriteLog("Versetzen", "MYSITE", "Site Collection wurde erfolgreich erstellt!", LogLevels.Information, LogTypes.Filesystem);

                        DirectoryService.WriteLog("Versetzen", "MYSITE", "Site Collection wird konfiguriert...", LogLevels.Information, LogTypes.Filesystem);

                        // Class titles start with "Klasse - ", so this replacement never changes
                        // them; it mirrors the personal-site handling in addSiteCollection.
                        if (siteTitle.Contains("MySite - ")) siteTitle = siteTitle.Replace("MySite - ", "");
                        newSite.RootWeb.Navigation.TopNavigationBar.AddAsFirst(new SPNavigationNode(siteTitle, web.Url));
                        newSite.RootWeb.Navigation.TopNavigationBar.AddAsLast(new SPNavigationNode("obvoTix Schulkonsole", CommonService.GetSchoolUrl()));
                        newSite.RootWeb.Navigation.TopNavigationBar.AddAsLast(new SPNavigationNode("obvoTix Klassenarbeiten", CommonService.GetSettingItem("ExamUrl").ToString()));

                        // The logo is referenced under the school URL from the common service,
                        // whereas addSiteCollection uses the URL of the event's site.
                        newSite.RootWeb.SiteLogoUrl = CommonService.GetSchoolUrl() + "/_layouts/15/Images/obvoTix.School.Console/WELLANO-klein.png";

                        newSite.RootWeb.Update();


                        //ADMIN RIGHTS
                        web.SiteGroups.Add("Benutzer", web.CurrentUser, web.CurrentUser, "");
                        // Both groups are created before either one is read back by name. Each is
                        // then bound to the Contributor role, with an Update after each binding.
                        web.SiteGroups.Add("Lehrer", web.CurrentUser, web.CurrentUser, "");

                        DirectoryService.WriteLog("Versetzen", "MYSITE", "Benutzergruppen werden erzeugt...", LogLevels.Information, LogTypes.Filesystem);

                        SPGroup userGroup = web.SiteGroups["Benutzer"];
                        SPRoleDefinition deleg = web.RoleDefinitions.GetByType(SPRoleType.Contributor);
                        SPRoleAssignment roleUser = new SPRoleAssignment(userGroup);
                        roleUser.RoleDefinitionBindings.Add(deleg);
                        web.RoleAssignments.Add(roleUser);
                        web.Update();

                        SPGroup teacherGroup = web.SiteGroups["Lehrer"];
                        SPRoleAssignment roleTeacher = new SPRoleAssignment(teacherGroup);
                        roleTeacher.RoleDefinitionBindings.Add(deleg);
                        web.RoleAssignments.Add(roleTeacher);
                        web.Update();



                        //Mit Klassenzuordnung
                        string gruppen = this.getSchoolTypeFromClassShort(properties.Web, classTitle, classID);
                        // The short code comes from the "Klassen" item with id classID and its
                        // lookup into "Schularten". The teacher account falls back to "G_Lehrer"
                        // as in addSiteCollection when the code-specific account cannot be
                        // resolved.
                        SPUser allTeachers = null;
                        try
                        {
                            allTeachers = web.EnsureUser(CommonService.GetDomain() + "\\" + "G_Lehrer_" + RemoveSpecialCharacters(gruppen));
                        }
                        catch (SPException)
                        {
                        }

                        if (allTeachers != null)
                        {
                            teacherGroup.AddUser(allTeachers);
                            teacherGroup.Update();
                        }
                        else
                        {
                            SPUser schoolTeachersTeachers = web.EnsureUser(CommonService.GetDomain() + "\\" + "G_Lehrer");
                            teacherGroup.AddUser(schoolTeachersTeachers);
                            teacherGroup.Update();
                        }

                        web.Update();
                        // The URL is captured before unsafe updates are turned off and the objects
                        // are disposed.
                        newUrl = newSite.Url;
                        newSite.AllowUnsafeUpdates = false;
                        web.AllowUnsafeUpdates = false;
                        web.Dispose();
                        newSite.Dispose();
                    });

                    return newUrl;
                }
            }
        }

        /// <summary>
        /// Returns the leading digits before an underscore, so "123_abc" gives "123". A value such
        /// as "klassen/123_abc" gives an empty string, because the pattern is anchored at the
        /// start. "_abc" also gives an empty string, since zero digits match.
        /// </summary>
        public static string GetSchoolYearFromUrl(string Url)
        {

            if (string.IsNullOrEmpty(Url)) return "";

            Regex createUrl = new Regex(@"^\d*_");
            Match match = createUrl.Match(Url);

            if (match.Success)
            {
                return match.Value.Replace("_", "");
            }

            return "";
        }

        /// <summary>
        /// Reports whether any site collection in the web application of parentSite has the same
        /// server-relative URL, ignoring leading slashes. The comparison is case-sensitive, so
        /// "klassen/x_5a" matches "/klassen/x_5a" but not "/Klassen/x_5a".
        /// </summary>
        private bool IsExistingSite(string URL, SPSite parentSite)
        {

            bool isExisting = false;

            SPWebApplication webApp = parentSite.WebApplication;

            SPSiteCollection sc = webApp.Sites;

            // The loop does not stop at a match, so every enumerated site is disposed; enumerating
            // SPSiteCollection creates a new SPSite object for each entry.
            foreach (SPSite site in sc)
            {
                if (URL.TrimStart('/') == site.ServerRelativeUrl.TrimStart('/'))
                    isExisting = true;

                site.Dispose();
            }

            return isExisting;
        }

        /// <summary>
        /// Applies the title, leader and member changes of a project item to its site, which is
        /// opened from the item's current NetworkDrive value. Directory group names are built from
        /// the stored title, so a title change in the same update still addresses the existing
        /// groups.
        /// </summary>
        internal void updateProjectSite(SPItemEventProperties properties)
        {

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(properties.ListItem[Enums.FieldNames.NetworkDrive].ToString()))
                {
                    using (SPWeb web = site.OpenWeb())
                    {

                        // Only the title of the web is changed. The site collection URL and the
                        // navigation node added at creation keep the old name.
                        if (properties.AfterProperties[Enums.FieldNames.Title] != null)
                            web.Title = properties.AfterProperties[Enums.FieldNames.Title].ToString();

                        if (properties.AfterProperties["Projektleiter"] != null)
                        {
                            SPGroup teacherGroup = web.SiteGroups["Lehrer"];

                            var claimProviderManager = SPClaimProviderManager.Local;

                            // The old leader is removed only if the stored item has one. The new
                            // leader is then always added from AfterProperties.
                            if (properties.ListItem["Projektleiter"] != null)
                            {
                                SPUser oldTeacher = null;
                                // The value is parsed in the "id;#text" form. When its User cannot
                                // be resolved, the lookup text is passed to EnsureUser instead of
                                // a login name.
                                SPFieldUserValue oldTeacherValue = new SPFieldUserValue(properties.Web, properties.ListItem["Projektleiter"].ToString());
                                if (oldTeacherValue.User == null)
                                    oldTeacher = web.EnsureUser(oldTeacherValue.LookupValue);
                                else
                                    oldTeacher = web.EnsureUser(oldTeacherValue.User.LoginName);

                                var oldTeacherName = claimProviderManager.DecodeClaim(oldTeacher.LoginName).Value;
                                oldTeacherName = Regex.Replace(oldTeacherName, @".*\\(.*)", "$1");

                                teacherGroup.RemoveUser(oldTeacher);
                                // The leader directory group is named "G_Projekte_" plus the
                                // sanitized stored title plus "_Leiter".
                                WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(oldTeacherName, "G_Projekte_" + DirectoryService.RemoveSpecialCharacters(properties.ListItem[Enums.FieldNames.Title].ToString()) + "_Leiter");
                            }

                            SPUser newTeacher = null;
                            SPFieldUserValue newTeacherValue = new SPFieldUserValue(properties.Web, properties.AfterProperties["Projektleiter"].ToString());
                            if (newTeacherValue.User == null)
                                newTeacher = web.EnsureUser(newTeacherValue.LookupValue);
                            else
                                newTeacher = web.EnsureUser(newTeacherValue.User.LoginName);

                            var newTeacherName = claimProviderManager.DecodeClaim(newTeacher.LoginName).Value;
                            newTeacherName = Regex.Replace(newTeacherName, @".*\\(.*)", "$1");

                            teacherGroup.AddUser(newTeacher);
                            WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(newTeacherName, "G_Projekte_" + DirectoryService.RemoveSpecialCharacters(properties.ListItem[Enums.FieldNames.Title].ToString()) + "_Leiter");
                        }

                        if (properties.AfterProperties["Projektteilnehmer"] != null)
                        {

                            SPGroup studentGroup = web.SiteGroups["Schueler"];

                            var claimProviderManager = SPClaimProviderManager.Local;



                            // Every stored member is removed from the "Schueler" group and the
                            // members directory group before the new list is applied. Members who
                            // stay on the project are therefore removed and added again.
                            if (properties.ListItem["Projektteilnehmer"] != null)
                            {
                                SPFieldUserValueCollection oldUserValueCollection = new SPFieldUserValueCollection(properties.Web, properties.ListItem["Projektteilnehmer"].ToString());

                                foreach (SPFieldUserValue userValue in oldUserValueCollection)
                                {
                                    SPUser user = null;

                                    if (userValue.User == null)
                                        user = web.EnsureUser(userValue.LookupValue);
                                    else
                                        user = web.EnsureUser(userValue.User.LoginName);

                                    var userName = claimProviderManager.DecodeClaim(user.LoginName).Value;
                                    userName = Regex.Replace(userName, @".*\\(.*)", "$1");

                                    studentGroup.RemoveUser(user);
                                    WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(userName, "G_Projekte_" + DirectoryService.RemoveSpecialCharacters(properties.ListItem[Enums.FieldNames.Title].ToString()) + "_Mitglieder");

                                    // With the firewall setting on, each removed member also
                                    // leaves the fixed no-internet group, the project internet
                                    // group and the group named by the firewall prefix plus the
                                    // sanitized title.
                                    if (IsFirewallActivated(properties))
                                    {
                                        WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(userName, "OCTO_projekte_no_internet");
                                        WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(userName, Enums.FieldNames.ProjectInternetGroup);
                                        WebServicesConfiguration.UserDirectoryServiceClient.removeFromGroup(userName, getFirewallPrefix(properties) + DirectoryService.RemoveSpecialCharacters(properties.ListItem[Enums.FieldNames.Title].ToString()));
                                    }
                                }

                                studentGroup.Update();
                            }


                            // Contributor is bound to the student group again on every member
                            // update, after the removals and before the new members are added.
                            SPRoleDefinition deleg = web.RoleDefinitions.GetByType(SPRoleType.Contributor);
                            SPRoleAssignment roleStudent = new SPRoleAssignment(studentGroup);
                            roleStudent.RoleDefinitionBindings.Add(deleg);
                            web.RoleAssignments.Add(roleStudent);

                            SPFieldUserValueCollection newUserValueCollection = new SPFieldUserValueCollection(properties.Web, properties.AfterProperties["Projektteilnehmer"].ToString());

                            foreach (SPFieldUserValue userValue in newUserValueCollection)
                            {
                                SPUser user = null;

                                if (userValue.User == null)
                                    user = web.EnsureUser(userValue.LookupValue);
                                else
                                    user = web.EnsureUser(userValue.User.LoginName);

                                var userName = claimProviderManager.DecodeClaim(user.LoginName).Value;
                                userName = Regex.Replace(userName, @".*\\(.*)", "$1");

                                studentGroup.AddUser(user);
                                WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(userName, "G_Projekte_" + DirectoryService.RemoveSpecialCharacters(properties.ListItem[Enums.FieldNames.Title].ToString()) + "_Mitglieder");


                                // IsFirewallActivated and getFirewallPrefix read the settings list
                                // again for each member. The fixed no-internet group is added only
                                // when InternetAccessLock in AfterProperties converts to true; a
                                // missing value converts to false.
                                if (IsFirewallActivated(properties))
                                {

                                    WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(userName, Enums.FieldNames.ProjectInternetGroup);
                                    WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(userName, getFirewallPrefix(properties) + DirectoryService.RemoveSpecialCharacters(properties.ListItem[Enums.FieldNames.Title].ToString()));

                                    if (Convert.ToBoolean(properties.AfterProperties[Enums.FieldNames.InternetAccessLock]))
                                    {
                                        WebServicesConfiguration.UserDirectoryServiceClient.addtoGroup(userName, "OCTO_projekte_no_internet");
                                    }
                                }
                            }

                            studentGroup.Update();
                        }

                        web.Update();
                    }
                }
            });
        }

        /// <summary>
        /// Returns the "FirewallPrefix" value of the last item in the "Basiseinstellungen" list of
        /// the event's web, or an empty string when the list has no items. The list must exist, and
        /// each item needs a value in that field.
        /// </summary>
        private string getFirewallPrefix(SPItemEventProperties properties)
        {
            String FirewallPrefix = "";

            SPSecurity.RunWithElevatedPrivileges(
                delegate
                {
                    SPList foundList = properties.Web.Lists.TryGetList("Basiseinstellungen");
                    SPListItemCollection foundItems = foundList.GetItems();

                    foreach (SPListItem foundItem in foundItems)
                    {
                        FirewallPrefix = foundItem["FirewallPrefix"].ToString();
                    }
                });

            return FirewallPrefix;
        }

        /// <summary>
        /// Returns the school type title for the event. When the event comes from the school types
        /// list itself, the title is read from AfterProperties. Otherwise the "SchulartenLookup" id
        /// is resolved into the "Schularten" list. Any exception is written to the trace log and an
        /// empty string is returned.
        /// </summary>
        internal string getSchoolType(SPItemEventProperties properties)
        {
            try
            {
                Guid listId = new Guid(Enums.ListItemId.GetListByUrl(properties.Web, Enums.FieldNames.SchoolTypes).ToString().ToUpper());
                SPList list = properties.Web.Lists.GetList(listId, true);

                // Both ids are compared as strings, and the GUID returned by GetListByUrl is
                // uppercased before the comparison.
                if (spValueHelper.GetListId(properties) == Enums.ListItemId.GetListByUrl(properties.Web, Enums.FieldNames.SchoolTypes).ToString().ToUpper())
                {
                    return properties.AfterProperties[Enums.FieldNames.Title].ToString();
                }

                if (properties.AfterProperties.GetEnumerator() != null)
                {
                    return GetSchooltypeLookUpValue(properties);
                }

                if (properties.ListItem != null)
                    return GetLookUpValue(properties.ListItem, Enums.FieldNames.SchoolType);

                return string.Empty;
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                return string.Empty;
            }
        }

        /// <summary>
        /// Works like getSchoolType but returns the short code field. The list item branch returns
        /// the lookup text instead of a short code.
        /// </summary>
        internal string getSchoolTypeShort(SPItemEventProperties properties)
        {
            try
            {
                Guid listId = new Guid(Enums.ListItemId.GetListByUrl(properties.Web, Enums.FieldNames.SchoolTypes).ToString().ToUpper());
                SPList list = properties.Web.Lists.GetList(listId, true);

                if (spValueHelper.GetListId(properties) == Enums.ListItemId.GetListByUrl(properties.Web, Enums.FieldNames.SchoolTypes).ToString().ToUpper())
                {
                    return properties.AfterProperties[Enums.FieldNames.Kuerzel].ToString();
                }

                if (properties.AfterProperties.GetEnumerator() != null)
                {
                    return GetSchooltypeLookUpValueShort(properties);
                }

                if (properties.ListItem != null)
                    return GetLookUpValue(properties.ListItem, Enums.FieldNames.SchoolType);

                return string.Empty;
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                return string.Empty;
            }
        }

        /// <summary>
        /// Expects AfterProperties["SchulartenLookup"] to be a plain integer item id, so "3"
        /// returns the Title of item 3. A missing key or text that is not a number throws;
        /// getSchoolType catches this and returns an empty string.
        /// </summary>
        internal string GetSchooltypeLookUpValue(SPItemEventProperties listItem)
        {
            SPList list = listItem.Web.Lists.TryGetList("Schularten");
            int id = Convert.ToInt32(listItem.AfterProperties["SchulartenLookup"].ToString());
            SPListItem newListItem = list.GetItemById(id);

            return newListItem.Title;
        }

        /// <summary>
        /// Same lookup as GetSchooltypeLookUpValue, but returns the item's short code field instead
        /// of its title.
        /// </summary>
        internal string GetSchooltypeLookUpValueShort(SPItemEventProperties listItem)
        {
            SPList list = listItem.Web.Lists.TryGetList("Schularten");
            int id = Convert.ToInt32(listItem.AfterProperties["SchulartenLookup"].ToString());
            SPListItem newListItem = list.GetItemById(id);

            return newListItem[Enums.FieldNames.Kuerzel].ToString();
        }

        /// <summary>
        /// The field value is cast to a string and parsed in the "id;#text" form, so "4;#Name"
        /// returns "Name".
        /// </summary>
        internal string GetLookUpValue(SPListItem listItem, string fieldName)
        {
            SPFieldLookupValue LookupValue = new SPFieldLookupValue(listItem[fieldName] as string);
            return LookupValue.LookupValue;
        }

        /// <summary>
        /// Deletes the site collection named by the item's NetworkDrive value. Nothing happens when
        /// the value is empty or no site exists there, and any exception, including a malformed
        /// URL, is only written to the trace log.
        /// </summary>
        internal void deleteSiteCollection(SPItemEventProperties properties)
        {
            try
            {
                string NetworkDrive = properties.ListItem.GetFormattedValue(Enums.FieldNames.NetworkDrive);

                if (string.IsNullOrEmpty(NetworkDrive)) return;

                // Exists is checked before elevation, using the caller's rights.
                if (!Microsoft.SharePoint.SPSite.Exists(new Uri(NetworkDrive), true)) return;

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    SPSite site = new SPSite(NetworkDrive);
                    site.Delete();
                });
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }

        }

        /// <summary>
        /// Returns the URL of the site collection named by the item's NetworkDrive value, or an
        /// empty string when no site exists there. An empty or malformed value throws from the Uri
        /// constructor, and that exception is not caught.
        /// </summary>
        internal string renameSiteCollection(SPItemEventProperties properties)
        {
            string url = properties.ListItem.GetFormattedValue(Enums.FieldNames.NetworkDrive);
            string webUrl = "";

            if (!Microsoft.SharePoint.SPSite.Exists(new Uri(url), true)) return string.Empty;

            SPSite oSite = new SPSite(url);

            var newSiteUrlArray = properties.AfterProperties["Benutzername"].ToString();
            var newSiteUrl = "http://schule/my/" + newSiteUrlArray;

            webUrl = oSite.Url.ToString();

            oSite.Dispose();

            return webUrl;
        }

        /// <summary>
        /// Builds "projekte/" plus the project name with the characters \ / : * ? " &lt; &gt; |
        /// removed, lowercased, spaces as hyphens and umlauts spelled out, so "Chor AG" gives
        /// "projekte/chor-ag". Lowercasing happens first, so capital umlauts are covered by the
        /// lowercase replacements.
        /// </summary>
        private string GetProjectSiteUrl(string ProjectName, SPItemEventProperties properties)
        {
            string NewSiteUrl = Regex.Replace(ProjectName, @"[\\/:*?""<>|]", string.Empty);

            NewSiteUrl = NewSiteUrl.ToLower();
            NewSiteUrl = NewSiteUrl.Replace(" ", "-");
            NewSiteUrl = NewSiteUrl.Replace("ä", "ae");
            NewSiteUrl = NewSiteUrl.Replace("ö", "oe");
            NewSiteUrl = NewSiteUrl.Replace("ü", "ue");
            NewSiteUrl = NewSiteUrl.Replace("ß", "ss");
            NewSiteUrl = "projekte/" + NewSiteUrl.ToLower();

            int i = 1;

            // The counter is appended to the previous result, not to the base, so the candidates
            // run "…chor-ag1", "…chor-ag12", "…chor-ag123" until one is free in the event site's
            // web application.
            while (IsExistingSite(NewSiteUrl, properties))
            {
                NewSiteUrl = NewSiteUrl + i;
                i++;
            }

            return NewSiteUrl;
        }

        /// <summary>
        /// Removes \ / : * ? " &lt; &gt; |, turns spaces into hyphens and spells out umlauts and ß
        /// while keeping case, so "Klasse 5ä" gives "Klasse-5ae". Other characters, such as # or %,
        /// pass through unchanged.
        /// </summary>
        public static string RemoveSpecialCharacters(string FolderName)
        {
            string FolderNameCleared = Regex.Replace(FolderName, @"[\\/:*?""<>|]", string.Empty);
            FolderNameCleared = FolderNameCleared.Replace(" ", "-");
            FolderNameCleared = FolderNameCleared.Replace("ä", "ae");
            FolderNameCleared = FolderNameCleared.Replace("ö", "oe");
            FolderNameCleared = FolderNameCleared.Replace("ü", "ue");
            FolderNameCleared = FolderNameCleared.Replace("ß", "ss");
            FolderNameCleared = FolderNameCleared.Replace("Ä", "Ae");
            FolderNameCleared = FolderNameCleared.Replace("Ö", "Oe");
            FolderNameCleared = FolderNameCleared.Replace("Ü", "Ue");
            return FolderNameCleared;
        }

        /// <summary>
        /// Same check as the overload taking an SPSite, but scans the web application of the
        /// event's site collection.
        /// </summary>
        private bool IsExistingSite(string URL, SPItemEventProperties properties)
        {

            bool isExisting = false;

            SPSite site = properties.Web.Site;
            SPWebApplication webApp = site.WebApplication;

            SPSiteCollection sc = webApp.Sites;

            foreach (SPSite iSite in sc)
            {
                if (URL.TrimStart('/') == iSite.ServerRelativeUrl.TrimStart('/'))
                    isExisting = true;

                iSite.Dispose();
            }

            return isExisting;
        }

        #region KlassenUndSchultypen

        /// <summary>
        /// Reads the class item named by the event's ClassLookup id and returns the text of its
        /// school type lookup.
        /// </summary>
        internal string getSchoolTypeFromClass(SPItemEventProperties properties)
        {
            SPListItem listItem = _getClassListItem(properties);
            SPFieldLookupValue SchoolType = new SPFieldLookupValue(listItem[Enums.FieldNames.SchoolType].ToString());
            return SchoolType.LookupValue;
        }

        /// <summary>
        /// Follows the class item's school type LookupId into the "Schularten" list and returns
        /// that item's short code. This is the code used to build the "G_Lehrer_" account name for
        /// students.
        /// </summary>
        internal string getSchoolTypeFromClassShort(SPItemEventProperties properties)
        {
            SPListItem listItem = _getClassListItem(properties);
            SPFieldLookupValue SchoolType = new SPFieldLookupValue(listItem[Enums.FieldNames.SchoolType].ToString());
            SPListItem schuleArtItem = properties.Web.Lists["Schularten"].Items.GetItemById(SchoolType.LookupId);
            return schuleArtItem[Enums.FieldNames.Kuerzel].ToString();
        }

        /// <summary>
        /// Overload for callers that have a class id instead of event values. Field names are given
        /// as literal strings here, and classTitle is not read.
        /// </summary>
        internal string getSchoolTypeFromClassShort(SPWeb currentWeb, string classTitle, int classID)
        {
            SPListItem listItem = _getClassListItem(currentWeb, classID);
            SPFieldLookupValue SchoolType = new SPFieldLookupValue(listItem["Schulart"].ToString());
            SPListItem schuleArtItem = currentWeb.Lists["Schularten"].Items.GetItemById(SchoolType.LookupId);
            return schuleArtItem["Kuerzel"].ToString();
        }

        /// <summary>
        /// Looks up the "Klassen" list by title; GetItemById throws when no item has the given id.
        /// </summary>
        private SPListItem _getClassListItem(SPWeb currentWeb, int classID)
        {
            SPList classList = currentWeb.Lists["Klassen"];
            SPListItem listItem = classList.GetItemById(classID);

            return listItem;
        }

        /// <summary>
        /// Finds the class list by its URL through the Enums helper and expects the ClassLookup
        /// value in AfterProperties to be a plain integer id.
        /// </summary>
        private SPListItem _getClassListItem(SPItemEventProperties properties)
        {
            Guid classListId = new Guid(Enums.ListItemId.GetListByUrl(properties.Web, Enums.FieldNames.Class).ToString().ToUpper());
            SPList classList = properties.Web.Lists.GetList(classListId, true);
            int class_id = Convert.ToInt32(properties.AfterProperties[Enums.FieldNames.ClassLookup].ToString());
            SPListItem listItem = classList.GetItemById(class_id);

            return listItem;
        }

        #endregion

        /// <summary>
        /// Returns the "Firewallaktivieren" value of the last item in the "Basiseinstellungen"
        /// list. The result is false when the list has no items or when the value is empty, since
        /// Convert.ToBoolean of null gives false.
        /// </summary>
        private bool IsFirewallActivated(SPItemEventProperties properties)
        {
            Boolean FirewallActivated = false;

            SPSecurity.RunWithElevatedPrivileges(
                delegate
                {
                    SPList foundList = properties.Web.Lists.TryGetList("Basiseinstellungen");
                    SPListItemCollection foundItems = foundList.GetItems();

                    foreach (SPListItem foundItem in foundItems)
                    {
                        FirewallActivated = Convert.ToBoolean(foundItem["Firewallaktivieren"]);
                    }
                });

            return FirewallActivated;
        }
    }
}
