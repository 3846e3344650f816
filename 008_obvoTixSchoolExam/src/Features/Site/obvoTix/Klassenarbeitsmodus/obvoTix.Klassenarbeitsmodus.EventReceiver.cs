using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using obvoTix.School.Exam.Classes;
using obvoTix.Shared.Helper;
using obvoTix.School.Exam.Shared;
using obvoTixNavSource = obvoTix.School.Exam.Shared.NavigationHandler.obvoTixNavSource;
using obvoTix.School.Exam.Shared.Enums;
using obvoTix.School.Exam.Configuration;
using obvoTix.ServiceReferences.CommonService;
using System.Xml;
using Microsoft.SharePoint.Navigation;
using System.Globalization;
using Microsoft.SharePoint.Workflow;

namespace obvoTix.School.Exam.Features.Site.obvoTix.Klassenarbeitsmodus
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("1300e3c7-ffe3-4ede-a3da-d30fc5273cad")]
    public class SitepaedMLEventReceiver : SPFeatureReceiver
    {
        private CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            var site = (SPSite) properties.Feature.Parent;
            var web= site.OpenWeb();
            web.AllowUnsafeUpdates = true;
            if (!web.Properties.ContainsKey("ZIPRootFolder"))
                web.Properties.Add("ZIPRootFolder", "d:\\MLData\\FileManagerTemp");
            else
                web.Properties["ZIPRootFolder"] = "d:\\MLData\\FileManagerTemp";
            web.Properties.Update();
            web.AllowUnsafeUpdates = false;
            
            CleanUpDefaultLists(site);
            CreateNavigation(properties, site);
            SetDefaultSettings(site);
            ActivateModalDialog(site);
        }

        /// <summary>
        /// Creates Site Permission Groups with corresponding permissions for maintaining and taking exams.
        /// </summary>
        /// <param name="site"></param>
        public void CreateGroups(SPSite site)
        {
            try
            {
                var systemAdministrator = site.RootWeb.EnsureUser(CommonService.GetDomain() + @"\administrator");
                SPRoleDefinition fullControlRoleDef =
                    site.RootWeb.RoleDefinitions.GetByType(SPRoleType.Administrator);
                var administratorRoleAssignment =
                    new SPRoleAssignment(systemAdministrator);
                administratorRoleAssignment.RoleDefinitionBindings.Add(fullControlRoleDef);
                site.RootWeb.RoleAssignments.Add(administratorRoleAssignment);
                site.RootWeb.Update();

                var groupPermission = new GroupPermissionsInfo();
                var groups = groupPermission.GetGroupPermissions();

                foreach (var group in groups)
                {
                    SPGroup grp;
                    if (!SecurityHandler.isGroupExist(site.RootWeb, group.GroupName))
                        grp = SecurityHandler.CreateSiteGroup(site.RootWeb, group.GroupName);
                    else
                        grp = site.RootWeb.SiteGroups.GetByName(group.GroupName);
                    SecurityHandler.AssignGroupRoleToSecurableObject(site.RootWeb, site.RootWeb, group.RoleType, grp);

                    if (grp.Name == "Besitzer von Klassenarbeiten" || grp.Name.ToLower().Contains("administratoren"))
                    {
                        site.RootWeb.AssociatedOwnerGroup = grp;
                        site.RootWeb.Update();
                        grp.AddUser(systemAdministrator.LoginName, systemAdministrator.Email, systemAdministrator.Name,
                                    systemAdministrator.Notes);
                    }
                    else if (grp.Name == "Lehrer")
                    {
                        site.RootWeb.AssociatedMemberGroup = grp;
                        site.RootWeb.Update();
                    }
                    else if (grp.Name == "Besucher von Klassenarbeiten")
                    {
                        site.RootWeb.AssociatedVisitorGroup = grp;
                        site.RootWeb.Update();
                    }
                }

                site.RootWeb.AnonymousPermMask64 = SPBasePermissions.ViewListItems |
                                                   SPBasePermissions.OpenItems |
                                                   SPBasePermissions.ViewVersions |
                                                   SPBasePermissions.Open |
                                                   SPBasePermissions.ViewFormPages |
                                                   SPBasePermissions.UseClientIntegration;
                site.RootWeb.Update();
            }
            catch (Exception e)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                                                      new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                                                                                EventSeverity.Error),
                                                      TraceSeverity.Unexpected, e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Creates Workflow Associations like a workflow to distribute files
        /// </summary>
        /// <param name="site"></param>
        public static void CreateWorkflowAssociations(SPSite site)
        {
            try
            {
                SPWeb web = site.RootWeb;

                // create a workflowhistory if it doesn't exist
                SPList pHistoryList = web.Lists.TryGetList("WorkflowHistory");
                if (pHistoryList == null)
                {
                    Guid pHistoryListID = web.Lists.Add("WorkflowHistory", string.Empty, SPListTemplateType.WorkflowHistory);
                    pHistoryList = web.Lists.GetList(pHistoryListID, false);
                }

                // create a workflowtasks list if it doesn't exist
                SPList pTaskList = web.Lists.TryGetList("WorkflowTasks");
                if (pTaskList == null)
                {
                    Guid pTaskListID = web.Lists.Add("WorkflowTasks", string.Empty, SPListTemplateType.Tasks);
                    pTaskList = web.Lists.GetList(pTaskListID, false);
                }

                // retrieve the list for which you are establishing the workflow and the history/task 
                // lists in which the workflow should store dynamic information
                if (pHistoryList != null && pTaskList != null)
                {
                    SPWorkflowAssociation wfAssociation = null;
                    SPWorkflowTemplate wfTemplate = null;
                    wfTemplate = web.WorkflowTemplates.GetTemplateByName("Dateien austeilen",
                                                                         CultureInfo.CurrentCulture);

                    SPList datalist = web.Lists[FieldNames.AusteilbareDokumenteUrl];
                    if (datalist != null)
                    {
                        if (wfTemplate != null && datalist.WorkflowAssociations.GetAssociationByName("Dateien austeilen",
                                                                                                     CultureInfo
                                                                                                         .
                                                                                                         CurrentCulture) ==
                            null)
                        {
                            wfAssociation = SPWorkflowAssociation.CreateListAssociation(wfTemplate, "Dateien austeilen",
                                                                                        pTaskList,
                                                                                        pHistoryList);
                            wfAssociation.AllowManual = true;
                            wfAssociation.AutoStartCreate = false;
                            wfAssociation.AutoStartChange = false;
                            datalist.WorkflowAssociations.Add(wfAssociation);
                            wfAssociation.Enabled = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Opens the forms of the exam lists in modal dialogs
        /// </summary>
        /// <param name="site"></param>
        public void ActivateModalDialog(SPSite site)
        {
            try
            {
                foreach (string url in FieldNames.KlassenarbeitenLists)
                {
                    SPList list = site.RootWeb.Lists[FieldNames.GetListByUrl(site.RootWeb, url)];
                    if (list != null)
                    {
                        list.NavigateForFormsPages = false;
                        list.Update();
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Deletes unused default lists
        /// </summary>
        /// <param name="site"></param>
        public void CleanUpDefaultLists(SPSite site)
        {
            try
            {
                foreach (string defaultList in FieldNames.KlassenarbeitenDefaultListsToDelete)
                {
                    SPList list = site.RootWeb.Lists.TryGetList(defaultList);
                    if (list != null)
                        list.Delete();
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// creates the default obvoTix Klassenarbeitsmodus navigation
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="site"></param>
        public void CreateNavigation(SPFeatureReceiverProperties properties, SPSite site)
        {
            try
            {
                var navItemsCollection = new List<obvoTixNavSource>();
                string xmlPath = properties.Definition.RootDirectory +
                                 FieldNames.QuickLaunchLinksSource;
                using (XmlReader reader = XmlReader.Create(xmlPath))
                {
                    while (reader.Read())
                    {
                        if (reader.IsStartElement())
                        {
                            switch (reader.Name)
                            {
                                case "TopNavigationBar":
                                    {
                                        var newItem = new obvoTixNavSource();
                                        string title = reader["Title"];
                                        if (title != null)
                                            newItem.Title = title;
                                        string url = reader["Url"];
                                        if (url != null)
                                            newItem.Url = url;
                                        else
                                            newItem.Url = site.Url;
                                        newItem.Level = FieldNames.NavLevel.Header;
                                        newItem.Type = FieldNames.NavType.TopNavigationBar;
                                        navItemsCollection.Add(newItem);
                                        break;
                                    }
                                case "Node":
                                    {
                                        var newItem = new obvoTixNavSource();
                                        string title = reader["Title"];
                                        if (title != null)
                                            newItem.Title = title;
                                        string url = reader["Url"];
                                        if (url != null)
                                            newItem.Url = url;
                                        if (newItem.Url == null &&
                                            newItem.Title != FieldNames.NodeZuletztverwendet &&
                                            newItem.Title != FieldNames.NodeInstallationsdateien)
                                            newItem.Url = site.RootWeb.Url;
                                        newItem.Level = FieldNames.NavLevel.Header;
                                        newItem.Type = FieldNames.NavType.QuickLaunch;
                                        navItemsCollection.Add(newItem);
                                        break;
                                    }
                                case "Child":
                                    {
                                        var newItem = new obvoTixNavSource();

                                        string title = reader["Title"];
                                        if (title != null)
                                            newItem.Title = title;
                                        string url = reader["Url"];
                                        if (url != null)
                                            newItem.Url = url;
                                        newItem.Level = FieldNames.NavLevel.Child;
                                        newItem.Type = FieldNames.NavType.QuickLaunch;
                                        navItemsCollection.Add(newItem);
                                        break;
                                    }
                            }
                        }
                    }
                }
                var deployNavigation = new global::obvoTix.School.Exam.Shared.NavigationHandler();
                deployNavigation.DeployNavigation(site.RootWeb, navItemsCollection);
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Sets obvoTix Klassenarbeitsmodus specifc default settings
        /// </summary>
        /// <param name="site"></param>
        public void SetDefaultSettings(SPSite site)
        {
            SPFolder rootfolder = site.RootWeb.RootFolder;
            rootfolder.WelcomePage = FieldNames.DefaultPageUrl;
            rootfolder.Update();
            site.RootWeb.Update();
            site.RootWeb.SiteLogoUrl = site.Url + "/_layouts/15/Images/obvoTix.School.Exam/WELLANO-klein.png";
            site.RootWeb.Update();
        }
    }
}
