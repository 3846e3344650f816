/*
 * Switches one or more entries of the "Drucker" list on or off for teachers or students, as chosen
 * by the mode and pid query parameters. Page_Load first confirms that the caller has
 * ManagePermissions on the school site, whose URL comes from the common service. Each item is then
 * processed under elevated privileges: the printer directory service is updated, the item's flag
 * field is set, and for the teacher modes the item's own permissions for the teachers' SharePoint
 * group are changed through the helper methods. The whole run is wrapped in a long-operation page
 * and ends with a redirect.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using obvoTix.School.SystemWebPart.Configuration;
using obvoTix.ServiceReferences.CommonService;
using System;
using System.Web;


namespace obvoTix.School.SystemWebPart.Layouts
{
    public partial class EnableDisablePrinter : Microsoft.SharePoint.WebControls.LayoutsPageBase
    {
        /// <summary>
        /// Initialized when the page object is constructed and used only to resolve the school site
        /// URL.
        /// </summary>
        CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

        /// <summary>
        /// The two AD group names and the two permission names are passed to the printer directory
        /// service. TEACHERSSPGROUPNAME is the SharePoint site group whose item permissions change.
        /// </summary>
        string TEACHERSADGROUP = "G_Lehrer";
        string STUDENTSADGROUP = "G_Schueler";
        string TEACHERSSPGROUPNAME = "Lehrer";
        string PRINTERSLISTNAME = "Drucker";
        string PRINTPERMISSIONNAME = "print";
        string MANAGEPRINTERPERMISSIONNAME = "man_docs";


        protected void Page_Load(object sender, EventArgs e)
        {
            using (SPLongOperation longOp = new SPLongOperation(Page))
            {
                longOp.Begin();

                if (HttpContext.Current.Request.QueryString != null)
                {

                    string sMode = HttpContext.Current.Request.QueryString["mode"];
                    string sPrinterItemIds = HttpContext.Current.Request.QueryString["pid"];

                    // The site is always the school URL from the service, not the current
                    // SPContext web.
                    string SiteUrl = CommonService.GetSchoolUrl();

                    bool bUserAllowed = false;
                    // Opened under the caller's identity, so the permission check reflects the
                    // real user before any elevated work starts.
                    using (SPSite userSite = new SPSite(SiteUrl))
                    {
                        using (SPWeb userWeb = userSite.OpenWeb())
                        {
                            bUserAllowed = userWeb.DoesUserHavePermissions(SPBasePermissions.ManagePermissions);
                        }
                    }
                    if (!bUserAllowed)
                    {
                        // Thrown before anything is changed, so a refused caller leaves every item
                        // untouched.
                        throw new UnauthorizedAccessException();
                    }

                    SPSecurity.RunWithElevatedPrivileges(delegate ()
                    {
                        // The site is opened again inside the delegate because only SharePoint
                        // objects created within RunWithElevatedPrivileges carry the elevated
                        // identity.
                        using (SPSite LOsite = new SPSite(SiteUrl))
                        {
                            using (SPWeb lowebsite = LOsite.OpenWeb())
                            {
                                // Needed so item updates and role changes are accepted on a
                                // request that is not a validated form post. It is turned off
                                // again after the loop.
                                lowebsite.AllowUnsafeUpdates = true;

                                SPList tmpList = lowebsite.Lists[PRINTERSLISTNAME];


                                // pid is a '|'-separated list of item ids. For example, "3|7|"
                                // yields "3", "7" and "", and the empty entry is skipped below.
                                string[] tmpIds = sPrinterItemIds.Split('|');

                                foreach (string sTmpId in tmpIds)
                                {
                                    if (sTmpId != "")
                                    {
                                        SPListItem item = tmpList.GetItemById(int.Parse(sTmpId));

                                        if (item != null)
                                        {
                                            // The directory service is called before the list item
                                            // is changed. If the service throws, that item's flag
                                            // is not updated and the remaining ids are not
                                            // processed. An unknown mode leaves every item
                                            // unchanged.
                                            switch (sMode)
                                            {
                                                case "EnableForTeachers":

                                                    WebServicesConfiguration.PrinterDirectoryServiceClient.enablePrinter(item["Title"].ToString(), TEACHERSADGROUP, MANAGEPRINTERPERMISSIONNAME);

                                                    item["Verwaltungzugelassen"] = true;
                                                    item.Update();

                                                    // Inheritance must be broken before the item can
                                                    // hold its own role assignment for the teachers
                                                    // group.
                                                    BreakRoleInheritance(item);
                                                    GrantPermission(item, TEACHERSSPGROUPNAME);


                                                    break;
                                                case "DisableForTeachers":

                                                    WebServicesConfiguration.PrinterDirectoryServiceClient.disablePrinter(item["Title"].ToString(), TEACHERSADGROUP);

                                                    item["Verwaltungzugelassen"] = false;
                                                    item.Update();

                                                    BreakRoleInheritance(item);
                                                    RemovePermission(item, TEACHERSSPGROUPNAME);


                                                    break;
                                                // The student modes only change the directory entry
                                                // and the Druckenzugelassen flag. Item permissions
                                                // stay as they are.
                                                case "EnableForStudents":

                                                    WebServicesConfiguration.PrinterDirectoryServiceClient.enablePrinter(item["Title"].ToString(), STUDENTSADGROUP, PRINTPERMISSIONNAME);

                                                    item["Druckenzugelassen"] = true;
                                                    item.Update();

                                                    break;
                                                case "DisableForStudents":

                                                    WebServicesConfiguration.PrinterDirectoryServiceClient.disablePrinter(item["Title"].ToString(), STUDENTSADGROUP);

                                                    item["Druckenzugelassen"] = false;
                                                    item.Update();


                                                    break;
                                            }
                                        }
                                    }
                                }

                                lowebsite.AllowUnsafeUpdates = false;
                            }
                        }

                    });

                }

                // Ends the long-operation page by redirecting to "#", leaving the response open.
                longOp.End("#", SPRedirectFlags.DoNotEndResponse, HttpContext.Current, null);
            }
        }

        /// <summary>
        /// The parameter shadows the field of the same name, so the group name passed in by the
        /// caller is the one removed.
        /// </summary>
        private void RemovePermission(SPListItem item, string TEACHERSSPGROUPNAME)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                SPGroup group = item.Web.SiteGroups[TEACHERSSPGROUPNAME];
                SPPrincipal principal = group as SPPrincipal;
                item.RoleAssignments.Remove(principal);
            });
        }

        private void GrantPermission(SPListItem item, string sGroupName)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // The teachers group gets the built-in Contributor role on this single item only.
                SPRoleDefinition roleDefContributor = item.Web.RoleDefinitions.GetByType(SPRoleType.Contributor);

                SPGroup group = item.Web.SiteGroups[sGroupName];
                SPPrincipal prinGroup = group as SPPrincipal;

                SPRoleAssignment roAss = new SPRoleAssignment(prinGroup);
                roAss.RoleDefinitionBindings.Add(roleDefContributor);
                item.RoleAssignments.Add(roAss);
            });
        }

        private void BreakRoleInheritance(SPListItem item)
        {
            // Inheritance is broken only once. With false, the item's assignments start empty
            // instead of copied from the parent, so on later calls the item keeps the assignments
            // it already has.
            if (!item.HasUniqueRoleAssignments)
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    item.BreakRoleInheritance(false);
                });
            }
        }
    }
}
