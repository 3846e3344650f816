/*
 * Drives the SharePoint side of an exam from list item events. CreateExamSite provisions a
 * self-service site collection with a teacher group, a status list, one document library per
 * participant, two features and a status web part, and updateExamSite rebuilds the participant
 * libraries of an existing site. handleExam reads the item's URL and Aktiv value and routes to
 * disableSite or enableSite. Both of those turn the Anmeldekonten field into users through
 * ParseExamUsers, collect participants into an ExamInfo built by InitExamInfo and hand it to
 * ClientService. Most SharePoint work runs inside RunWithElevatedPrivileges, with SPSite objects
 * opened inside the delegate by ID or URL, and _newSiteUrl carries the created URL out of that
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using obvoTix.ServiceReferences;
using System.ServiceModel;
using System.Xml.Serialization;
using obvoTix.School.Exam.Classes;
using obvoTix.School.Exam.Shared;
using Microsoft.SharePoint.Administration.Claims;
using System.Security.Principal;
using obvoTix.School.Exam.LogDefinition.UIParts.ParticipantsStatusWebPart;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls.WebParts;
using obvoTix.School.Exam.Enums;
using System.Text.RegularExpressions;

namespace obvoTix.School.Exam.Communication
{
    /// <summary>
    /// Service for the inner workings of SharePoint such as Site Creation, etc.
    /// </summary>
    class SharePointService
    {
        public SharePointService()
        {
        }
        /// <summary>
        /// Client taken from the configuration class; ParseExamUsers calls its GetDomain to qualify
        /// each account name.
        /// </summary>
        obvoTix.ServiceReferences.CommonService.CommonServiceClient CommonService = obvoTix.School.Exam.Configuration.WebServicesConfiguration.CommonService;

        /// <summary>
        /// Together with managedPath this forms the prefix that GetSiteNumberFromUrl strips, and it
        /// is also the base passed when CreateExamSite generates the target URL.
        /// </summary>
        internal static string webAppUrl = "https://exam-portal.example/";
        internal static string managedPath = "sites";

        /// <summary>
        /// Written inside the elevated delegate of CreateExamSite and returned after it. When a
        /// call creates no site, the value is whatever an earlier call on this instance left, or
        /// the empty string on a new instance.
        /// </summary>
        string _newSiteUrl = "";

        /// <summary>
        /// Determines the URL fragment for a given site name
        /// </summary>
        /// <param name="SiteUrl">Full URL on the server</param>
        /// <returns>The URLs number for use with AddSite or SelfServiceCreateSite</returns>
        internal static string GetSiteNumberFromUrl(string SiteUrl)
        {
            //Chop off everything to just get the site number for passing to UpdateSite as the
            //ServerRelativeUrl property is "relative" to the Self-Service site collection and 
            //doesn't include the inclusion paths provided by SSC.
            return SiteUrl.Replace(webAppUrl + managedPath + "/", string.Empty);
        }

        /// <summary>
        /// Rebuilds the participant libraries of an existing exam site. It first removes every user
        /// document library, then creates one library per entry in NewParticipants with the same
        /// settings and permissions CreateExamSite uses. The deletes and permission changes run
        /// under the elevated context rather than the caller's rights.
        /// </summary>
        internal void updateExamSite(string classSiteUrl, List<SPUser> NewParticipants)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite classExamSite = new SPSite(classSiteUrl))
                {
                    using (SPWeb RootWeb = classExamSite.RootWeb)
                    {
                        // Walks the collection backwards because Delete removes the entry and
                        // shifts the later indexes; counting upward would skip the list that
                        // follows each deleted one.
                        for (int index = RootWeb.Lists.Count - 1; index > -1; index--)
                        {
                            SPList CurrentList = RootWeb.Lists[index];
                            // Only ordinary document libraries are deleted; application lists and
                            // the Site Assets library are kept.
                            if (CurrentList.BaseTemplate == SPListTemplateType.DocumentLibrary)
                                if (CurrentList.IsApplicationList == false && CurrentList.IsSiteAssetsLibrary == false)
                                    RootWeb.Lists.Delete(CurrentList.ID);
                        }

                        foreach (SPUser student in NewParticipants)
                        {
                            // The first argument becomes both the URL and the initial title, so
                            // the library address is the login without its domain part (see
                            // RemoveDomain). The title is replaced by the display name right
                            // after.
                            Guid studentListGUID = RootWeb.Lists.Add(RemoveDomain(student.LoginName), "Klassenarbeitsbereich von " + student.Name, SPListTemplateType.DocumentLibrary);

                            SPDocumentLibrary studentList = (SPDocumentLibrary)RootWeb.Lists[studentListGUID];
                            studentList.Title = student.Name;
                            studentList.OnQuickLaunch = true;
                            // Keeps major versions only, and NoCrawl keeps the library out of
                            // search.
                            studentList.EnableVersioning = true;
                            studentList.EnableMinorVersions = false;
                            studentList.NoCrawl = true;
                            studentList.Update();

                            // Passing true copies the web's existing assignments, so those keep
                            // their access and the participant additionally gets Contributor on
                            // this library alone.
                            studentList.BreakRoleInheritance(true);
                            SPRoleDefinition roleDefinition;

                            roleDefinition = RootWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);
                            // EnsureUser adds the account to the site if it is not yet known, so
                            // the role assignment can reference it.
                            SPUser Participant = RootWeb.EnsureUser(student.LoginName);
                            SPRoleAssignment RoleAssignment1 = new SPRoleAssignment(Participant);
                            SPRoleDefinition roleDefinition1 = RootWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);
                            RoleAssignment1.RoleDefinitionBindings.Add(roleDefinition1);
                            studentList.RoleAssignments.Add(RoleAssignment1);
                            studentList.Update();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Creates the site passed in the args
        /// </summary>
        /// <param name="Exam">To create</param>
        /// <returns>The URL and additional information</returns>
        internal string CreateExamSite(SchoolExam Exam, SPUser SubstituteTeacher, List<SPUser> Participants, SPItemEventProperties properties)
        {
            // All provisioning runs elevated, and every site object is opened inside the delegate
            // by ID so it carries the elevated identity instead of the event's user context.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                SPSite newSite = null;
                SPUser Teacher;

                // Generated address for the new site collection; it is passed as the URL argument
                // of SelfServiceCreateSite below.
                string targetSite = SiteCollectionUrlManager.GetUrlForSiteCollection(
                        webAppUrl,
                        webAppUrl,
                        managedPath);

                string SiteNumber = GetSiteNumberFromUrl(targetSite);
                string TeamTitle = Exam.Title;
                string TeamDescription = Exam.Description;
                string TeamTemplateID = "STS#1";
                string siteLogo = "";

                using (SPSite site = new SPSite(properties.Site.ID))
                {
                    using (SPWeb web = site.OpenWeb(properties.Web.ID))
                    {
                        site.CatchAccessDeniedException = false;
                        SPWebApplication webApp = site.WebApplication;
                        // The logo path is built on the event's site URL, not on the new site, and
                        // is applied to the new web later.
                        siteLogo = site.Url + @"/_layouts/15/Images/obvoTix.School.Exam/WELLANO-klein.png";

                        // When the event was raised by the system account, the application pool's
                        // managed account is ensured and used as the teacher, so the owner fields
                        // below receive a user account instead of the system account.
                        if (properties.Web.CurrentUser.LoginName.ToLower() == @"sharepoint\system")
                        {
                            Teacher = web.EnsureUser(webApp.ApplicationPool.ManagedAccount.Username);
                        }
                        else
                        {
                            Teacher = properties.Web.CurrentUser;
                        }

                        // When self-service creation is disabled, nothing is created, newSite
                        // stays null and the whole post-processing block below is skipped.
                        if (webApp.SelfServiceSiteCreationEnabled)
                        {
                            //Create new site collection in the web app.  
                            if (SubstituteTeacher != null)
                            {
                                web.AllowUnsafeUpdates = true;
                                SPSiteCollection collSites = webApp.Sites;

                                try
                                {
                                    // Creates through the first site collection of the web
                                    // application, with the substitute teacher as secondary
                                    // contact. 1031 is passed as the language and TeamTemplateID
                                    // as the template.
                                    newSite = collSites[0].SelfServiceCreateSite(
                                               targetSite,
                                               TeamTitle,
                                               TeamDescription,
                                               1031,
                                               TeamTemplateID,
                                               Teacher.LoginName,
                                               Teacher.Name,
                                               Teacher.Email,
                                               SubstituteTeacher.LoginName,
                                               SubstituteTeacher.Name,
                                               SubstituteTeacher.Email
                                               );
                                }
                                catch (Exception ex)
                                {
                                    // Failure is rethrown as a plain Exception carrying the German
                                    // message plus the inner message, so callers do not get the
                                    // original exception type.
                                    throw new Exception("Klassenarbeit konnte nicht angelegt werden: " + ex.Message);
                                }
                                web.AllowUnsafeUpdates = false;
                            }
                            else
                            {
                                web.AllowUnsafeUpdates = true;
                                SPSiteCollection collSites = webApp.Sites;

                                try
                                {
                                    // Without a substitute, the teacher is given as both owner and
                                    // secondary contact.
                                    newSite = collSites[0].SelfServiceCreateSite(
                                               targetSite,
                                               TeamTitle,
                                               TeamDescription,
                                               1031,
                                               TeamTemplateID,
                                               Teacher.LoginName,
                                               Teacher.Name,
                                               Teacher.Email,
                                               Teacher.LoginName,
                                               Teacher.Name,
                                               Teacher.Email
                                               );
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception("Klassenarbeit konnte nicht angelegt werden: " + ex.Message);
                                }
                                web.AllowUnsafeUpdates = false;
                            }
                        }
                    }
                }

                if (newSite != null)
                {
                    _newSiteUrl = newSite.Url;
                    // Reopens the new collection by ID inside the elevated delegate before
                    // changing it.
                    using (SPSite site = new SPSite(newSite.ID))
                    {
                        using (SPWeb newWeb = site.OpenWeb())
                        {
                            // Creates the site group Lehrer with the web's current user as owner
                            // and default member; the group has no permissions until the
                            // assignment below.
                            newWeb.SiteGroups.Add("Lehrer", (SPMember)newWeb.CurrentUser, newWeb.CurrentUser, string.Empty);
                            newWeb.SiteLogoUrl = siteLogo;
                            newWeb.Title = TeamTitle;
                            newWeb.AllowUnsafeUpdates = true;
                            newWeb.Update();

                            // The group is read back from SiteGroups because Add returns nothing
                            // to hold on to.
                            SPGroup TeacherGroup = newWeb.SiteGroups["Lehrer"];
                            SPRoleDefinition roleDefinition;
                            // Contributor on the whole web for the teacher group; the teacher and
                            // the substitute gain it through membership.
                            roleDefinition = newWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);
                            SPRoleAssignment TeacherAssignment = new SPRoleAssignment(TeacherGroup);
                            TeacherAssignment.RoleDefinitionBindings.Add(roleDefinition);
                            newWeb.RoleAssignments.Add(TeacherAssignment);

                            TeacherGroup.AddUser(Teacher);
                            if (SubstituteTeacher != null)
                            {
                                TeacherGroup.AddUser(SubstituteTeacher);
                            }
                            newWeb.Update();

                            #region Create Document Libraries

                            #region StatusList
                            //Add participants status list
                            using (SPSite kazentralSite = new SPSite(@"https://exam-portal.example"))
                            {
                                using (SPWeb kazentralWeb = kazentralSite.OpenWeb())
                                {
                                    // Declare some variables.
                                    SPListTemplateCollection templates = kazentralWeb.ListTemplates;
                                    SPListTemplate template = null;
                                    Guid statusListGUID = Guid.Empty;

                                    // Determine the template ID.
                                    for (int i = 0; i < templates.Count; i++)
                                    {
                                        // Matches the exact template name and stops at the first
                                        // hit; if none matches, template stays null and no status
                                        // list is created.
                                        if (templates[i].Name == "ParticipantsStatusList")
                                        {
                                            template = templates[i];
                                            break;
                                        }
                                    }

                                    if (template != null)
                                    {
                                        // Create the custom list.
                                        try
                                        {
                                            statusListGUID = newWeb.Lists.Add("Teilnehmerstatus", "Status der Examensteilnehmer", template);
                                            SPList statusList = newWeb.Lists[statusListGUID];
                                            statusList.OnQuickLaunch = true;
                                            statusList.EnableVersioning = true;
                                            statusList.EnableMinorVersions = false;
                                            statusList.NoCrawl = true;
                                            // Copies inherited assignments first, then grants
                                            // Contributor to the teacher group on this list.
                                            statusList.BreakRoleInheritance(true);
                                            SPRoleDefinition roleDefinition1;
                                            roleDefinition1 = kazentralWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);
                                            SPRoleAssignment RoleAssignment1 = new SPRoleAssignment(TeacherGroup);
                                            RoleAssignment1.RoleDefinitionBindings.Add(roleDefinition1);
                                            statusList.RoleAssignments.Add(RoleAssignment1);
                                            statusList.Update();
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any failure while creating or securing the status
                                            // list is only written to the console, and
                                            // provisioning continues without the list.
                                            System.Console.WriteLine(ex.Message);
                                        }
                                    }
                                }
                            }

                            #endregion


                            // One library per participant, set up as in updateExamSite: URL from
                            // the login without its domain, title from the display name,
                            // versioning on, no crawling, and its own permissions with Contributor
                            // for that participant.
                            foreach (SPUser student in Participants)
                            {
                                Guid StudentListGUID = newWeb.Lists.Add(RemoveDomain(student.LoginName), "Klassenarbeitsbereich von " + student.Name, SPListTemplateType.DocumentLibrary);

                                SPDocumentLibrary studentList = (SPDocumentLibrary)newWeb.Lists[StudentListGUID];
                                studentList.Title = student.Name;
                                studentList.OnQuickLaunch = true;
                                studentList.EnableVersioning = true;
                                studentList.EnableMinorVersions = false;
                                studentList.NoCrawl = true;
                                studentList.Update();

                                studentList.BreakRoleInheritance(true);
                                SPRoleDefinition studentRoleDefinition;

                                studentRoleDefinition = newWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);
                                SPUser Participant = newWeb.EnsureUser(student.LoginName);
                                SPRoleAssignment RoleAssignment1 = new SPRoleAssignment(Participant);
                                SPRoleDefinition roleDefinition1 = newWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);
                                RoleAssignment1.RoleDefinitionBindings.Add(roleDefinition1);
                                studentList.RoleAssignments.Add(RoleAssignment1);
                                studentList.Update();
                            }

                            #endregion

                            try
                            {
                                //add features to site to display general information
                                if (!newWeb.AllowUnsafeUpdates)
                                {
                                    newWeb.AllowUnsafeUpdates = true;
                                }

                                // Feature "Report Library available"                                
                                Guid instantiatedargetFeature1 = new Guid("925731d2-b8c1-457a-a6a3-0b3b41e78db7");
                                // Each feature is activated only if it is not active yet, so
                                // activation is not attempted twice.
                                if (newWeb.Features[instantiatedargetFeature1] == null)
                                {
                                    newWeb.Features.Add(instantiatedargetFeature1);
                                }
                                // Feature "Exam Web Part available"
                                Guid instantiatedargetFeature4 = new Guid("0cd52759-ca62-4a6b-aaed-40cdede854bf");
                                if (newWeb.Features[instantiatedargetFeature4] == null)
                                {
                                    newWeb.Features.Add(instantiatedargetFeature4);
                                }

                                if (newWeb.AllowUnsafeUpdates)
                                {
                                    newWeb.AllowUnsafeUpdates = false;
                                }
                                newWeb.Update();
                            }
                            catch (Exception ex)
                            {
                                // Feature activation errors are traced to the diagnostics log with
                                // Unexpected severity and swallowed, so the site URL is still
                                // returned.
                                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix Create Klassenarbeit",
                                                                                             TraceSeverity.Unexpected,
                                                                                             EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                            }

                            newWeb.AllowUnsafeUpdates = false;
                            newWeb.Update();


                            //Publish Activity List
                            newWeb.AllowUnsafeUpdates = true;

                            // Shared scope places the web part on the new site's home page for all
                            // users, not as a personal view.
                            SPLimitedWebPartManager manager = newWeb.GetLimitedWebPartManager(newSite.Url + "/default.aspx", PersonalizationScope.Shared);
                            ParticipantsStatusWebPart PSWP = new ParticipantsStatusWebPart();
                            PSWP.Title = "Teilnehmerstatus";
                            // A new web part is checked for an empty filter, which receives the
                            // Lehrer entry; an existing value gets ",Lehrer" appended.
                            if (PSWP.AuthorizationFilter == "")
                            {
                                PSWP.AuthorizationFilter = ";;;;Lehrer";
                            }
                            else
                            {
                                PSWP.AuthorizationFilter = PSWP.AuthorizationFilter + ",Lehrer";
                            }
                            // Placed first in the zone "Left"; SaveChanges then persists the web
                            // part's property values.
                            manager.AddWebPart(PSWP, "Left", 0);
                            manager.SaveChanges(PSWP);


                        }
                    }
                }
            }
            );
            // Reached only after the delegate has finished, so _newSiteUrl holds the new URL when
            // creation succeeded.
            return _newSiteUrl;
        }

        /// <summary>
        /// Returns the siteurl which should be validated later to generate the passed sitename based on the users firstname and lastname
        /// </summary>
        /// <param name="ProjectName">of the project for url generation</param>
        /// <param name="properties">to validate existing sitenames against new names</param>
        /// <returns></returns>
        private string GetSiteUrl(string ProjectName, SPItemEventProperties properties)
        {
            // Drops the characters \ / : * ? " < > | and truncates the result to 20 characters.
            string SiteName = Regex.Replace(ProjectName, @"[\\/:*?""<>|]", string.Empty);
            int AdditionalCredentialsIndex = 1;

            if (SiteName.Length >= 20)
                SiteName = SiteName.Remove(20);

            // Appends a counter while a site collection with that name exists. Example: if "Mathe"
            // is taken the next try is "Mathe1", and if that is taken too, "Mathe12", because the
            // counter is appended to the already extended name.
            while (this.IsExistingSiteCollection(SiteName, properties))
            {
                SiteName = SiteName + AdditionalCredentialsIndex;
                AdditionalCredentialsIndex += 1;
            }
            // Lowercased only at the end; the existence check itself compares without regard to
            // case.
            return SiteName.ToLower();
        }

        private string RemoveDomain(string AccountName)
        {
            try
            {
                // Keeps everything after the first backslash, so DOMAIN\anna gives anna. Without a
                // backslash IndexOf is -1, and Substring(0, Length) returns the whole name
                // unchanged.
                AccountName = AccountName.Substring((AccountName.IndexOf('\\') + 1), (AccountName.Length - (AccountName.IndexOf('\\'))) - 1);
                return AccountName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool IsExistingSiteCollection(string SiteName, SPItemEventProperties properties)
        {
            bool Exists = false;

            // The prefix matches the managed path, so the name is compared with each collection's
            // server-relative URL, such as /sites/mathe.
            SiteName = "/sites/" + SiteName;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(properties.Site.ID))
                {
                    SPWebApplication webApp = site.WebApplication;
                    SPSiteCollection siteCollection = webApp.Sites;
                    // Visits every site collection in the web application and compares in lower
                    // case; there is no early exit, so the cost grows with the number of
                    // collections.
                    foreach (SPSite tmpSite in (SPBaseCollection)siteCollection)
                    {
                        if (SiteName.ToLower() == tmpSite.ServerRelativeUrl.ToLower()) Exists = true;
                    }
                }
            });
            return Exists;

        }

        public void deleteSiteCollection(SPItemEventProperties properties)
        {
            SPFieldUrlValue SiteURL;

            // The URL comes from AfterProperties when the event carries it, otherwise from the
            // stored list item.
            if (properties.AfterProperties["URL"] != null)
            {
                SiteURL = new SPFieldUrlValue(properties.AfterProperties["URL"].ToString());
            }
            else if (((SPItem)properties.ListItem)["URL"].ToString() != null)
            {
                SiteURL = new SPFieldUrlValue(((SPItem)properties.ListItem)["URL"].ToString());
            }
            else
            {
                throw new Exception("Adresse der Klassenarbeit wurde nicht gefunden");
            }

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                try
                {
                    // SPFieldUrlValue.Url is the address part of the stored field value, and the
                    // whole collection at that address is deleted elevated. Any failure is
                    // replaced by a fixed message without its cause.
                    SPSite site = new SPSite(SiteURL.Url);
                    site.Delete();
                }
                catch
                {
                    throw new Exception("Klassenarbeit konnte nicht gelöscht werden!");
                }
            }
            );
        }

        public bool IsActiveExam(SPItemEventProperties properties)
        {
            // Convert.ToBoolean returns false for a missing (null) Aktiv value, so an absent value
            // counts as inactive.
            return Convert.ToBoolean(properties.AfterProperties["Aktiv"]);
        }

        public bool IsFinishedExam(SPItemEventProperties properties)
        {
            // Always the opposite of IsActiveExam, so handleExam runs exactly one of disableSite
            // and enableSite.
            if (!Convert.ToBoolean(properties.AfterProperties["Aktiv"])) return true;
            else return false;
        }

        /// <summary>
        /// Copies only the login and display name; enableSite fills in first and last names itself.
        /// </summary>
        private obvoTix.Shared.Classes.UserInfo ConvertUserInfo(SPUser user)
        {
            obvoTix.Shared.Classes.UserInfo tmpuser = new obvoTix.Shared.Classes.UserInfo();
            tmpuser.UserName = user.LoginName;
            tmpuser.Name = user.Name;
            return tmpuser;
        }

        /// <summary>
        /// Builds the ExamInfo sent to ClientService. Title and URL come from AfterProperties with
        /// the list item as fallback, the event's user becomes the lead, the action type is
        /// EXAM_PREPARE, and the participant list starts empty for disableSite and enableSite to
        /// fill.
        /// </summary>
        private obvoTix.Shared.Classes.ExamInfo InitExamInfo(SPItemEventProperties properties)
        {
            obvoTix.Shared.Classes.ExamInfo ExamInfo = new obvoTix.Shared.Classes.ExamInfo();

            if (properties.AfterProperties["Title"] != null)
                ExamInfo.ExamName = properties.AfterProperties["Title"].ToString();
            else
            {
                if (((SPItem)properties.ListItem)["Title"] != null)
                    ExamInfo.ExamName = ((SPItem)properties.ListItem)["Title"].ToString();
            }
            ExamInfo.ExamActionType = obvoTix.Shared.Enums.ExamActionType.EXAM_PREPARE;
            ExamInfo.ExamLead = new obvoTix.Shared.Classes.UserInfo();
            ExamInfo.ExamLead.Name = properties.UserDisplayName;
            ExamInfo.ExamLead.UserName = properties.UserLoginName;
            ExamInfo.ExamParticipants = new List<obvoTix.Shared.Classes.UserInfo>();
            try
            {
                // When AfterProperties has no URL, ToString on null throws and the catch reads the
                // stored list item instead.
                ExamInfo.ExamUrl = new SPFieldUrlValue(properties.AfterProperties["URL"].ToString()).Url;
            }
            catch
            {
                SPFieldUrlValue url = new SPFieldUrlValue(((SPItem)properties.ListItem)["URL"].ToString());
                ExamInfo.ExamUrl = url.Url;
            }

            return ExamInfo;
        }

        internal void disableSite(string URL, SPItemEventProperties properties)
        {
            // Participant accounts are read from the stored item's Anmeldekonten field and
            // qualified by ParseExamUsers.
            SPFieldMultiLineText multiLineField = ((SPItem)properties.ListItem).Fields.GetField("Anmeldekonten") as SPFieldMultiLineText;
            string currentUsers = multiLineField.GetFieldValueAsText(((SPItem)properties.ListItem)["Anmeldekonten"]);

            List<SPUser> Participants = ParseExamUsers(properties, currentUsers);

            try
            {
                obvoTix.Shared.Classes.ExamInfo examInfo = InitExamInfo(properties);

                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite ExamSite = new SPSite(URL))
                    {
                        using (SPWeb ExamWeb = ExamSite.OpenWeb())
                        {
                            //disable SharePoint-Users for new created Claims Account
                            foreach (SPList LibraryToClose in ExamWeb.Lists)
                            {
                                foreach (SPUser Participant in Participants)
                                {
                                    if (LibraryToClose.BaseTemplate == SPListTemplateType.DocumentLibrary)
                                    {
                                        if (LibraryToClose.IsApplicationList == false && LibraryToClose.IsSiteAssetsLibrary == false)
                                        {
                                            //only change permissions if this is a student folder and the account exists (non admin)
                                            if (LibraryToClose.HasUniqueRoleAssignments == true)
                                            {
                                                // Exists keeps each login once, even though the two
                                                // loops visit every library for every participant. A
                                                // participant is added as soon as one document
                                                // library with unique permissions exists that is not
                                                // an application list or the Site Assets library.
                                                if (examInfo.ExamParticipants.Exists(t => t.UserName == Participant.LoginName) == false)
                                                {
                                                    //Create user info struct
                                                    SPClaimProviderManager claimsmanager = SPClaimProviderManager.Local;
                                                    obvoTix.Shared.Classes.UserInfo user = ConvertUserInfo(Participant);
                                                    examInfo.ExamParticipants.Add(user);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // ClientService is called whether or not participants were collected, while
                    // zipping happens only when at least one was collected.
                    ClientService client = new ClientService();
                    client.PrepareComputerForExam(examInfo);
                    if (examInfo.ExamParticipants.Count > 0)
                    {
                        Classes.ZipFileManager Files = new Classes.ZipFileManager(properties.ListItem, properties.Site);
                        Files.ZipExam(examInfo);
                    }
                });
            }
            catch (Exception ex)
            {
                // All failures, including those from ClientService and zipping, surface as one
                // exception with the German prefix and the inner message.
                throw new Exception("Klassenarbeit konnte nicht deaktiviert werden: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads one account per line and skips empty lines; lines holding only spaces are not
        /// empty and are passed on. Each remaining line is prefixed with CommonService.GetDomain()
        /// and a backslash before EnsureUser, which may add the account to the web. Example: the
        /// lines anna, an empty line and max give two users, &lt;domain&gt;\anna and
        /// &lt;domain&gt;\max.
        /// </summary>
        internal List<SPUser> ParseExamUsers(SPItemEventProperties properties, string originalUsersField)
        {
            List<SPUser> OriginalUsers = new List<SPUser>();

            using (StringReader reader = new StringReader(originalUsersField))
            {
                string user;
                while ((user = reader.ReadLine()) != null)
                {
                    if (user != string.Empty)
                    {
                        SPUser participant = properties.Web.EnsureUser(CommonService.GetDomain() + "\\" + user);
                        OriginalUsers.Add(participant);
                    }
                }
            }
            return OriginalUsers;
        }

        internal void enableSite(string URL, SPItemEventProperties properties)
        {
            SPFieldUserValueCollection OriginalUsers;
            string currentUsers;

            try
            {
                // AfterProperties is tried first so the value being saved wins; if it is missing,
                // ToString throws and the stored item's field is used.
                currentUsers = properties.AfterProperties["Anmeldekonten"].ToString();
            }
            catch
            {
                SPFieldMultiLineText multiLineField = ((SPItem)properties.ListItem).Fields.GetField("Anmeldekonten") as SPFieldMultiLineText;
                currentUsers = multiLineField.GetFieldValueAsText(((SPItem)properties.ListItem)["Anmeldekonten"]);
            }

            List<SPUser> Participants = ParseExamUsers(properties, currentUsers);

            // Teilnehmer is a user field. Without it in either place, the method throws before any
            // site is accessed.
            if (properties.AfterProperties["Teilnehmer"] != null)
                OriginalUsers = new SPFieldUserValueCollection(properties.Web, properties.AfterProperties["Teilnehmer"].ToString());
            else
            {
                if (properties.ListItem != null && ((SPItem)properties.ListItem)["Teilnehmer"] != null)
                    OriginalUsers =
                    new SPFieldUserValueCollection(properties.Web, ((SPItem)properties.ListItem)["Teilnehmer"].ToString());
                else throw new Exception("Keine Teilnehmer vorhanden!");
            }

            try
            {
                //Create examInfo for netlogon script
                obvoTix.Shared.Classes.ExamInfo examInfo = InitExamInfo(properties);

                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite ExamSite = new SPSite(URL))
                    {
                        using (SPWeb ExamWeb = ExamSite.OpenWeb())
                        {
                            //Activate SharePoint-Users for new created Claims Account
                            foreach (SPList LibraryToOpen in ExamWeb.Lists)
                            {
                                foreach (SPUser Participant in Participants)
                                {
                                    if (LibraryToOpen.BaseTemplate == SPListTemplateType.DocumentLibrary)
                                    {
                                        if (LibraryToOpen.IsApplicationList == false && LibraryToOpen.IsSiteAssetsLibrary == false)
                                        {
                                            //only change permissions if this is a student folder and the account exists (non admin)
                                            if (LibraryToOpen.HasUniqueRoleAssignments == true)
                                            {
                                                if (examInfo.ExamParticipants.Exists(t => t.UserName == Participant.LoginName) == false)
                                                {
                                                    obvoTix.Shared.Classes.UserInfo user = ConvertUserInfo(Participant);
                                                    // Splits on single spaces, so "Anna Maria Schmidt"
                                                    // gives FirstName Anna and LastName Maria, while a
                                                    // one-word name gives an empty LastName.
                                                    user.FirstName = Participant.Name.Split(' ')[0].ToString();
                                                    user.LastName = Participant.Name.Split(' ').Length > 1 ? Participant.Name.Split(' ')[1].ToString() : string.Empty;
                                                    examInfo.ExamParticipants.Add(user);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Users from Teilnehmer are taken as stored, without the first and
                                // last name split.
                                foreach (SPFieldUserValue Participant in OriginalUsers)
                                {
                                    //Create user info struct
                                    obvoTix.Shared.Classes.UserInfo user = ConvertUserInfo(Participant.User);
                                    examInfo.ExamParticipants.Add(user);
                                }
                            }
                        }
                    }
                });
                // Unlike in disableSite, ClientService is skipped when no participants were
                // collected.
                if (examInfo.ExamParticipants.Count > 0)
                {
                    ClientService client = new ClientService();
                    client.PrepareComputerForExam(examInfo);
                }
            }
            catch (Exception)
            {
                // The cause is discarded, so callers only see a fixed message.
                throw new Exception("Klassenarbeit konnte nicht aktiviert werden!");
            }
        }

        internal void handleExam(SPItemEventProperties properties)
        {
            SPFieldUrlValue SiteURL;

            // Same URL lookup as deleteSiteCollection: AfterProperties first, then the stored list
            // item.
            if (properties.AfterProperties["URL"] != null)
            {
                SiteURL = new SPFieldUrlValue(properties.AfterProperties["URL"].ToString());
            }
            else if (((SPItem)properties.ListItem)["URL"].ToString() != null)
            {
                SiteURL = new SPFieldUrlValue(((SPItem)properties.ListItem)["URL"].ToString());
            }
            else
            {
                throw new Exception("Adresse der Klassenarbeit wurde nicht gefunden");
            }

            if (IsFinishedExam(properties))
            {
                this.disableSite(SiteURL.Url, properties);
            }
            if (this.IsActiveExam(properties))
            {
                this.enableSite(SiteURL.Url, properties);
            }
        }
    }
}
