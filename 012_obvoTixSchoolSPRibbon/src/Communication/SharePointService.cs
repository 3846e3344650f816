/*
 * Creates or reuses a SharePoint class workspace when students are moved to another class.
 * addClassSiteCollection compares the school year at the start of the old network drive value with
 * the current school year from the common web service. If they match, or if a site collection for
 * the new class URL already exists, it returns the old value unchanged. Otherwise it creates a
 * site collection with elevated privileges, sets its navigation and logo, adds the groups Benutzer
 * and Lehrer with Contributor rights and fills Lehrer with the AD teacher group for the class's
 * school type. Every step is logged to one remote log file per move, and the new site collection
 * URL is returned.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using obvoTix.ServiceReferences;
using obvoTix.School.SPRibbon.Configuration;

namespace obvoTix.School.SPRibbon.Communication
{
    internal class SharePointService
    {
        #region local variables

        /// <summary>
        /// Proxy for the common web service. It supplies the SchoolYear and ExamUrl settings, the
        /// school console URL and the domain name used for teacher accounts.
        /// </summary>
        private obvoTix.ServiceReferences.CommonService.CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

        #endregion local variables

        #region local methods

        /// <summary>
        /// Returns either oldNetworkDrive, when no new site is needed, or the URL of the newly
        /// created site collection. targetClassID and LogTime only build the log file name
        /// "Versetzen-&lt;id&gt;-&lt;time&gt;", so all messages of one move land in the same file.
        /// classID is used to look up the school type.
        /// </summary>
        internal string addClassSiteCollection(string classTitle, int classID, string oldNetworkDrive, int targetClassID, string LogTime)
        {
            // Captured by the elevated delegate below, which assigns the new site collection URL.
            // The method reads it only after that delegate has run.
            string NewUrl = string.Empty;

            // Ermittlung des aktuellen Schuljahres
            var currentYear = CommonService.GetSettingItem("SchoolYear").ToString();

            // Erstellung der Site Collection und Site

            string webAppUrl = "https://workspaces.example/";
            string siteTemplate = "obvoTix.Templates.SchoolClass#0";
            // Example: school year 2023 and class "5a Ä/B" give "klassen/2023_5a-AeB".
            string siteUrl = $"klassen/{currentYear}_{RemoveSpecialCharacters(classTitle)}";
            string siteTitle = $"Klasse - {classTitle}";
            string siteDescription = $"Klassenarbeitsbereich für Klasse {classTitle}";
            // Holds "2023_" for an old value of "2023_5a". It is compared below against
            // currentYear plus an underscore.
            string oldClassYear = GetSchoolYearFromUrl(oldNetworkDrive);

            DirectoryService.WriteLog("Versetzen-" + targetClassID.ToString() + "-" + LogTime, "SITE", "Schuljahr alter Klasse: " + oldClassYear + ", Schuljahr neue Klasse (aus Basiseinstellungen): " + currentYear, obvoTix.Shared.Enums.LogLevels.Info, Communication.LogTypes.Filesystem);

            // Wenn die neue Klasse im gleichen Schuljahr wie die alte ist muss keine neue Klasse erstellt werden
            if (currentYear + "_" == oldClassYear)
            {
                DirectoryService.WriteLog("Versetzen-" + targetClassID.ToString() + "-" + LogTime, "SITE", "Das Schuljahr der aktuellen Klasse ist mit dem neuen Schuljahr identisch. Schüler werden in die Klasse versetzt. Eine Erstellung der Site Collection ist nicht erforderlich.", obvoTix.Shared.Enums.LogLevels.Verbose, Communication.LogTypes.Filesystem);
                // Besides the remote log, the decision is written to the local SharePoint trace
                // log under the category obvoTix.
                SPDiagnosticsService diagSvc = SPDiagnosticsService.Local;
                SPDiagnosticsCategory diagCat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                diagSvc.WriteTrace(0, diagCat, TraceSeverity.Unexpected, "Das Schuljahr der aktuellen Klasse ist mit dem neuen Schuljahr identisch. Schüler werden in die Klasse versetzt. Eine Erstellung der Site Collection ist nicht erforderlich.");
                // Same school year: the students stay in the existing workspace, so its address is
                // handed back unchanged.
                return oldNetworkDrive;
            }

            // Wenn die Klasse bereits vorhanden ist, muss auch keine neue Klasse erstellt werden.
            else if (IsExistingSite(siteUrl, SPContext.Current.Site))
            {
                // siteUrl matched a site collection of the current web application. As in the
                // previous branch, oldNetworkDrive is returned.
                DirectoryService.WriteLog("Versetzen-" + targetClassID.ToString() + "-" + LogTime, "SITE", "Die Site Collection ist bereits vorhanden. Schüler werden in bestehende Site Collection versetzt.", obvoTix.Shared.Enums.LogLevels.Info, Communication.LogTypes.Filesystem);
                SPDiagnosticsService diagSvc = SPDiagnosticsService.Local;
                SPDiagnosticsCategory diagCat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                diagSvc.WriteTrace(0, diagCat, TraceSeverity.Unexpected, "Die Site Collection ist bereits vorhanden. Schüler werden in bestehende Site Collection versetzt.");
                return oldNetworkDrive;
            }

            // Wenn die Bedingungen alle erfüllt sind, dann wird eine neue Klasse erstellt
            else
            {
                // Privilegien erhöhen
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    // Set by SelfServiceCreateSite below. Both other paths through the using block
                    // throw, so the configuration after the block runs only after a creation call
                    // has returned.
                    SPSite newSiteCollection = null;

                    // The SPSite is opened inside the elevated delegate so that it works under the
                    // application pool identity. It and parentWeb are disposed when the using
                    // block ends.
                    using (SPSite currentWebApplicationSite = new SPSite(webAppUrl))
                    using (SPWeb parentWeb = currentWebApplicationSite.OpenWeb())
                    {
                        DirectoryService.WriteLog("Versetzen-" + targetClassID.ToString() + "-" + LogTime, "SITE", "Site Collection wird erstellt...", obvoTix.Shared.Enums.LogLevels.Verbose, Communication.LogTypes.Filesystem);
                        // Unsafe updates are switched on for site creation and reset again in the
                        // finally block below.
                        currentWebApplicationSite.AllowUnsafeUpdates = true;
                        parentWeb.AllowUnsafeUpdates = true;
                        // Makes access-denied failures surface as exceptions instead of being
                        // turned into a redirect to the access-denied page.
                        SPSecurity.CatchAccessDeniedException = false;
                        // The web application supplies the application pool account, which becomes
                        // the owner when the current user is the system account
                        // "sharepoint\system". It also supplies the self-service setting checked
                        // below.
                        SPWebApplication currentWebApplication = currentWebApplicationSite.WebApplication;

                        // Owner der neuen Site Collection ist der Site Collection Administrator
                        var siteAdmin = SPContext.Current.Web.CurrentUser.LoginName.ToLower() == "sharepoint\\system" ? parentWeb.EnsureUser(currentWebApplication.ApplicationPool.ManagedAccount.Username) : SPContext.Current.Web.CurrentUser;

                        // Site Collection wird nur erstellt, wenn die Self Service Site Creation aktiviert wurde
                        if (currentWebApplication.SelfServiceSiteCreationEnabled)
                        {
                            parentWeb.AllowUnsafeUpdates = true;
                            var siteCollections = currentWebApplication.Sites;
                            try
                            {
                                // Creation is called through the first site collection of the web
                                // application, with language 1031 and the SchoolClass template.
                                // siteAdmin is used as both owner and secondary contact.
                                newSiteCollection = siteCollections[0].SelfServiceCreateSite(siteUrl, siteTitle, siteDescription, 1031, siteTemplate, siteAdmin.LoginName, siteAdmin.Name, siteAdmin.Email, siteAdmin.LoginName, siteAdmin.Name, siteAdmin.Email);
                            }
                            catch (Exception ex)
                            {
                                // Any failure of the creation call is handled here, whatever its
                                // cause. It is logged with this text and traced with the original
                                // message and stack trace. It is then rethrown as a new exception
                                // carrying only the text.
                                DirectoryService.WriteLog("Versetzen-" + targetClassID.ToString() + "-" + LogTime, "SITE", "Die Klasse ist bereits vorhanden! Bitte geben Sie einen anderen Namen für die Klasse ein.", obvoTix.Shared.Enums.LogLevels.Error, Communication.LogTypes.Filesystem);
                                SPDiagnosticsService diagSvc = SPDiagnosticsService.Local;
                                SPDiagnosticsCategory diagCat = new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error);
                                diagSvc.WriteTrace(0, diagCat, TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                                throw new Exception("Die Klasse ist bereits vorhanden! Bitte geben Sie einen anderen Namen für die Klasse ein.");
                            }
                            finally
                            {
                                // Runs on success and on failure, so the parent web and site do
                                // not keep unsafe updates enabled.
                                parentWeb.AllowUnsafeUpdates = false;
                                currentWebApplicationSite.AllowUnsafeUpdates = false;
                            }
                        }
                        else
                        {
                            // Without self-service site creation no site is created. The move
                            // fails with this exception, which leaves both the delegate and
                            // addClassSiteCollection.
                            DirectoryService.WriteLog("Versetzen-" + targetClassID.ToString() + "-" + LogTime, "SITE", "Bitte aktivieren Sie die Self Service Site Creation in der Webanwendung!", obvoTix.Shared.Enums.LogLevels.Error, Communication.LogTypes.Filesystem);
                            throw new Exception("Bitte aktivieren Sie die Self Service Site Creation in der Webanwendung!");
                        }
                    }

                    // Umstellung der Site Collection auf obvoTix Layout
                    SPWeb newWeb = newSiteCollection.OpenWeb();
                    // The new collection is configured after the parent objects are disposed.
                    // Unsafe updates are switched off again just before disposal at the end of the
                    // delegate.
                    newSiteCollection.AllowUnsafeUpdates = true;
                    newWeb.AllowUnsafeUpdates = true;

                    DirectoryService.WriteLog("Versetzen-" + targetClassID.ToString() + "-" + LogTime, "SITE", "Site Collection wurde erfolgreich erstellt!", obvoTix.Shared.Enums.LogLevels.Verbose, Communication.LogTypes.Filesystem);
                    DirectoryService.WriteLog("Versetzen-" + targetClassID.ToString() + "-" + LogTime, "SITE", "Site Collection wird konfiguriert...", obvoTix.Shared.Enums.LogLevels.Verbose, Communication.LogTypes.Filesystem);

                    // Navigation anpassen

                    if (siteTitle.Contains("MySite - "))
                        siteTitle = siteTitle.Replace("MySite - ", "");

                    // The top navigation ends up with a link to the new web first, then the
                    // existing entries, then links to the school console and the exam site from
                    // the settings.
                    newSiteCollection.RootWeb.Navigation.TopNavigationBar.AddAsFirst(new Microsoft.SharePoint.Navigation.SPNavigationNode(siteTitle, newWeb.Url));
                    newSiteCollection.RootWeb.Navigation.TopNavigationBar.AddAsLast(new Microsoft.SharePoint.Navigation.SPNavigationNode("obvoTix Schulkonsole", CommonService.GetSchoolUrl()));
                    newSiteCollection.RootWeb.Navigation.TopNavigationBar.AddAsLast(new Microsoft.SharePoint.Navigation.SPNavigationNode("obvoTix Klassenarbeiten", CommonService.GetSettingItem("ExamUrl").ToString()));
                    // The logo is loaded from the layouts folder of the school console.
                    newSiteCollection.RootWeb.SiteLogoUrl = $"{CommonService.GetSchoolUrl()}/_layouts/15/Images/obvoTix.School.Console/WELLANO-klein.png";
                    // Persists navigation and logo on the root web before the groups are added.
                    newSiteCollection.RootWeb.Update();

                    // Gruppenberechtigungen erstellen
                    newWeb.SiteGroups.Add("Benutzer", newWeb.CurrentUser, newWeb.CurrentUser, "");
                    // Both groups are owned by the current user of newWeb, who also becomes their
                    // default member. The description is empty.
                    newWeb.SiteGroups.Add("Lehrer", newWeb.CurrentUser, newWeb.CurrentUser, "");

                    DirectoryService.WriteLog("Versetzen-" + targetClassID.ToString() + "-" + LogTime, "SITE", "Benutzergruppen werden erzeugt...", obvoTix.Shared.Enums.LogLevels.Verbose, Communication.LogTypes.Filesystem);

                    // The groups are read back by name to get SPGroup objects for the role
                    // assignments.
                    SPGroup benutzerGroup = newWeb.SiteGroups["Benutzer"];
                    // Both groups receive the Contributor role on newWeb; the same role definition
                    // is reused for Lehrer.
                    SPRoleDefinition roleDefinition = newWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);
                    SPRoleAssignment roleAssignment = new SPRoleAssignment(benutzerGroup);
                    roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
                    newWeb.RoleAssignments.Add(roleAssignment);
                    newWeb.Update();

                    SPGroup lehrerGroup = newWeb.SiteGroups["Lehrer"];
                    SPRoleAssignment roleAssignment2 = new SPRoleAssignment(lehrerGroup);
                    roleAssignment2.RoleDefinitionBindings.Add(roleDefinition);
                    newWeb.RoleAssignments.Add(roleAssignment2);
                    newWeb.Update();

                    // Resolves the class's school type abbreviation from the Klassen and
                    // Schularten lists of the web the request came from, not from the new site.
                    string classType = getSchoolTypeFromClassShort(SPContext.Current.Web, classTitle, classID);
                    // Versuchen das AD-Konto der zuständigen Lehrergruppe anzuzeigen
                    SPUser teacherGroup = null;
                    try
                    {
                        // Example: domain SCHULE and abbreviation GS give SCHULE\G_Lehrer_GS.
                        // RemoveSpecialCharacters turns spaces into hyphens and strips characters
                        // such as /.
                        teacherGroup = newWeb.EnsureUser($"{CommonService.GetDomain()}\\G_Lehrer_{RemoveSpecialCharacters(classType)}");
                    }
                    catch (SPException)
                    {
                        // An SPException from EnsureUser, as raised when the account cannot be
                        // resolved, leads to the general teacher group below. Other exception
                        // types are not caught here.
                        teacherGroup = null;
                    }

                    // Wenn das nicht geht, wird die allgemeine Lehrergruppe hinzugefügt
                    if (teacherGroup != null)
                    {
                        lehrerGroup.AddUser(teacherGroup);
                        lehrerGroup.Update();
                    }
                    else
                    {
                        // Fallback: the domain-wide G_Lehrer account is added to Lehrer instead.
                        SPUser nullTeacherGroup = newWeb.EnsureUser(CommonService.GetDomain() + "\\G_Lehrer");
                        lehrerGroup.AddUser(nullTeacherGroup);
                        lehrerGroup.Update();
                    }

                    // Speicherung
                    newWeb.Update();

                    // Copied into the outer NewUrl before the objects are disposed.
                    NewUrl = newSiteCollection.Url;
                    newSiteCollection.AllowUnsafeUpdates = false;
                    newWeb.AllowUnsafeUpdates = false;

                    // Disposed explicitly, because these objects were created outside any using
                    // block.
                    newWeb.Dispose();
                    newSiteCollection.Dispose();
                });
                // Holds the URL set inside the delegate, which RunWithElevatedPrivileges executes
                // before returning.
                return NewUrl;
            }
        }

        /// <summary>
        /// Returns the prefix matched by ^\d*_ : leading digits followed by an underscore, e.g.
        /// "2023_" for "2023_5a". Because \d* also allows zero digits, "_x" yields "_". Input
        /// without a leading match, such as "5a", yields an empty string.
        /// </summary>
        private string GetSchoolYearFromUrl(string Url)
        {
            var regEx = new System.Text.RegularExpressions.Regex(@"^\d*_");
            var result = regEx.Match(Url);
            if (result.Success)
            {
                return result.Value;
            }
            return "";
        }
        /// <summary>
        /// Scans every site collection of the web application that owns parentSite. It compares URL
        /// with each server-relative URL stripped of leading slashes, so "klassen/2023_5a" matches
        /// "/klassen/2023_5a". The comparison is case-sensitive, and the loop always runs to the
        /// end.
        /// </summary>
        private bool IsExistingSite(string URL, SPSite parentSite)
        {
            bool isExistingSiteCollection = false;

            SPWebApplication webApp = parentSite.WebApplication;
            SPSiteCollection scs = webApp.Sites; // retrieves the web applications collection of Site Collections
            foreach (SPSite s in scs)
            {
                if (URL == s.ServerRelativeUrl.TrimStart('/'))
                    isExistingSiteCollection = true;
                // Each SPSite returned by the enumeration is disposed, whether or not it matched.
                s.Dispose();
            }
            return isExistingSiteCollection;
        }

        /// <summary>
        /// Strips the characters \ / : * ? " &lt; &gt; |, turns spaces into hyphens and spells out
        /// umlauts and ß. For example, "5a Ä/B" becomes "5a-AeB". Used for both the site URL and
        /// the AD group name.
        /// </summary>
        private static string RemoveSpecialCharacters(string FolderName)
        {
            string NewFolderName = System.Text.RegularExpressions.Regex.Replace(FolderName, @"[\\/:*?""<>|]", string.Empty);
            NewFolderName = NewFolderName.Replace(" ", "-");
            NewFolderName = NewFolderName.Replace("ä", "ae");
            NewFolderName = NewFolderName.Replace("ö", "oe");
            NewFolderName = NewFolderName.Replace("ü", "ue");
            NewFolderName = NewFolderName.Replace("ß", "ss");
            NewFolderName = NewFolderName.Replace("Ä", "Ae");
            NewFolderName = NewFolderName.Replace("Ö", "Oe");
            NewFolderName = NewFolderName.Replace("Ü", "Ue");
            return NewFolderName;
        }

        /// <summary>
        /// Follows the class item's Schulart lookup to the Schularten list and returns that item's
        /// Kuerzel. The lookup value is parsed from the field's text form, and only its ID is used.
        /// </summary>
        internal string getSchoolTypeFromClassShort(SPWeb currentWeb, string classTitle, int classID)
        {
            SPListItem classListItem = _getClassListItem(currentWeb, classID);
            SPFieldLookupValue schoolType = new SPFieldLookupValue(classListItem["Schulart"].ToString());

            SPListItem schoolTypeListItem = currentWeb.Lists["Schularten"].Items.GetItemById(schoolType.LookupId);

            return schoolTypeListItem["Kuerzel"].ToString();
        }

        /// <summary>
        /// Fetches the item with ID classID from the Klassen list of the given web.
        /// </summary>
        private SPListItem _getClassListItem(SPWeb currentWeb, int classID)
        {
            SPList klassenList = currentWeb.Lists["Klassen"];
            SPListItem currentListItem = klassenList.GetItemById(classID);
            return currentListItem;
        }
        #endregion local methods.
    }
}
