/*
 * Two SharePoint application pages. EnableDisablePrinter checks that the current user can manage
 * permissions on the printers list. It then reads a mode and a pipe-separated list of item ids
 * from the query string, all inside a long operation. For each printer item it calls the directory
 * service client to enable or disable an AD group, and it mirrors the change in a yes/no column on
 * the item. The teacher modes also give the item unique permissions and add or remove the teachers
 * SharePoint group's Contributor assignment. Notification only fills a text box when the page
 * loads.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SP = Microsoft.SharePoint;
using obvoTix.Shared;
using obvoTix.Shared.Models;
using obvoTix.School.Event.Communication;
using obvoTix.School.Event.Configuration;

#endregion
#pragma warning disable 1591
namespace obvoTix.School.Event.Layouts.obvoTix.School.Event
{
    public class EnableDisablePrinter : LayoutsPageBase
    {
        /// <summary>
        /// Fixed names. The AD group names go to the printer directory client. The SharePoint group
        /// name goes to the role-assignment helpers. The list name is used for the access check and
        /// the item lookup. The permission names are the third enablePrinter argument: man_docs for
        /// teachers and print for students.
        /// </summary>
        string TEACHERSADGROUP = "G_Lehrer";
        string STUDENTSADGROUP = "G_Schueler";
        string TEACHERSSPGROUPNAME = "Lehrer";
        string PRINTERSLISTNAME = "Drucker";
        string PRINTPERMISSIONNAME = "print";
        string MANAGEPRINTERPERMISSIONNAME = "man_docs";

        /// <summary>
        /// Event will be called when Page Load is fired
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The check runs under the requesting user's own context, before any elevation. A user
            // without ManagePermissions on the list gets the access-denied page and never reaches
            // the long operation.
            if (!SPContext.Current.Web.Lists[PRINTERSLISTNAME].DoesUserHavePermissions(SPBasePermissions.ManagePermissions))
            {
                SPUtility.HandleAccessDenied(new UnauthorizedAccessException());
                return;
            }
            // Begin shows the progress page while the loop runs. End, further down, always
            // redirects, even when the mode matches nothing.
            using (var longop = new SPLongOperation(Page))
            {
                longop.Begin();
                if (HttpContext.Current.Request.QueryString != null)
                {
                    string sMode = HttpContext.Current.Request.QueryString["mode"];
                    string sPrinterItemIds = HttpContext.Current.Request.QueryString["itemids"];
                    // The URL is captured outside the delegate so that a new SPSite can be opened
                    // inside it. Objects taken from SPContext keep the caller's rights, and only a
                    // freshly opened site carries the elevated identity.
                    string SiteUrl = SPContext.Current.Web.Url;
                    SPSecurity.RunWithElevatedPrivileges(delegate ()
                    {
                        using (var sit = new SPSite(SiteUrl))
                        {
                            using (var web = sit.OpenWeb())
                            {
                                // Lets Update calls succeed on this GET request. The flag is
                                // turned back off once every item is processed.
                                web.AllowUnsafeUpdates = true;
                                {
                                    SPList printersList = web.Lists[PRINTERSLISTNAME];
                                    // For example, "3|7|" splits into "3", "7" and "". The empty
                                    // trailing segment is skipped below, and int.Parse throws on
                                    // any segment that is not a number.
                                    string[] printerIds = sPrinterItemIds.Split('|');
                                    foreach (string id in printerIds)
                                    {
                                        if (id != "")
                                        {
                                            SPListItem Printer = printersList.GetItemById(int.Parse(id));
                                            if (Printer != null)
                                            {
                                                // An unrecognised or missing mode falls to default.
                                                // Nothing changes, and the page still redirects.
                                                switch (sMode)
                                                {
                                                    case "EnableForTeachers":
                                                        // AD Group
                                                        WebServicesConfiguration.PrinterDirectoryServiceClient.enablePrinter(Printer["Title"].ToString(), TEACHERSADGROUP, MANAGEPRINTERPERMISSIONNAME);

                                                        // SharePoint Group
                                                        Printer["Verwaltungzugelassen"] = true;
                                                        // The Verwaltungzugelassen column is saved before
                                                        // the permissions change, so the list shows the flag
                                                        // even if the group assignment step fails.
                                                        Printer.Update();

                                                        // Inheritance is broken first so that the new
                                                        // assignment applies to this item only and not to
                                                        // the parent list.
                                                        BreakRoleInheritance(Printer);
                                                        GrantPermission(Printer, TEACHERSSPGROUPNAME);
                                                        break;
                                                    case "DisableForTeachers":
                                                        // AD Group  
                                                        WebServicesConfiguration.PrinterDirectoryServiceClient.disablePrinter(
                                                        Printer["Title"].ToString(), TEACHERSADGROUP);

                                                        // SharePoint Group
                                                        Printer["Verwaltungzugelassen"] = false;
                                                        Printer.Update();

                                                        // Breaking inheritance before the removal keeps the
                                                        // change on this item. Removing from an inheriting
                                                        // item would not touch the parent's assignments.
                                                        BreakRoleInheritance(Printer);
                                                        RemovePermission(Printer, TEACHERSSPGROUPNAME);
                                                        break;
                                                    // The student modes change only the AD side and the
                                                    // Druckenzugelassen column. The item's SharePoint
                                                    // permissions stay as they are.
                                                    case "EnableForStudents":
                                                        // AD Group
                                                        WebServicesConfiguration.PrinterDirectoryServiceClient
                                                            .enablePrinter(Printer["Title"].ToString(), STUDENTSADGROUP, PRINTPERMISSIONNAME);

                                                        // SharePoint Group
                                                        Printer["Druckenzugelassen"] = true;
                                                        Printer.Update();
                                                        break;
                                                    case "DisableForStudents":
                                                        // AD Group  
                                                        WebServicesConfiguration.PrinterDirectoryServiceClient.disablePrinter(
                                                        Printer["Title"].ToString(), STUDENTSADGROUP);

                                                        // SharePoint Group
                                                        Printer["Druckenzugelassen"] = false;
                                                        Printer.Update();
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }

                                    }
                                }
                                web.AllowUnsafeUpdates = false;
                            }
                        }
                    });
                }
                // With SPRedirectFlags.UseSource, the redirect goes to the Source query parameter
                // when one is present. Otherwise it goes to "#".
                longop.End("#", SPRedirectFlags.UseSource, HttpContext.Current, null);
            }

        }

        /// <summary>
        /// Remove a selected Printer for target SPGroup from Sharepoint Printerlist 
        /// </summary>
        /// <param name="item"></param>
        /// <param name="TEACHERSSPGROUPNAME"></param>
        private void RemovePermission(SPListItem item, string TEACHERSSPGROUPNAME)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // Looks the group up by name among the site groups. A missing group makes the
                // indexer throw, and the whole request then fails.
                var spGroup = item.Web.SiteGroups[TEACHERSSPGROUPNAME];
                var ms = (SPPrincipal)spGroup;
                // Removes every role assignment the group holds on this item. The item's other
                // principals keep theirs.
                item.RoleAssignments.Remove(ms);
            });
        }

        /// <summary>
        /// Method to set a Permission in Sharepoint Printerlist for sharepoint group
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sGroupName"></param>
        private void GrantPermission(SPListItem item, string sGroupName)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // Uses the built-in Contributor role, whatever role the parent list gives this
                // group.
                SPRoleDefinition roleDefinition = item.Web.RoleDefinitions.GetByType(SPRoleType.Contributor);
                var spGroup = item.Web.SiteGroups[sGroupName];
                var ms = (SPPrincipal)spGroup;
                SPRoleAssignment roleAssign = new SPRoleAssignment(ms);
                roleAssign.RoleDefinitionBindings.Add(roleDefinition);
                item.RoleAssignments.Add(roleAssign);
                // Saves the item after adding the assignment.
                item.Update();
            });
        }

        /// <summary>
        /// Method to Break Inheritance on List Item of Sharepoint Printerlist
        /// </summary>
        /// <param name="item"></param>
        private void BreakRoleInheritance(SPListItem item)
        {
            // Only an item that still inherits is broken. This way a second enable or disable on
            // the same item keeps the unique assignments already set. Passing false copies none of
            // the parent's assignments.
            if (!item.HasUniqueRoleAssignments)
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
               {
                   item.BreakRoleInheritance(false);
               });
            }
        }
    }

    public class Notification : LayoutsPageBase
    {

        protected TextBox textbox;
        protected void Page_Load(object sender, EventArgs e)
        {         
             // Sets fixed text on the page's text box at every load, including postbacks.
             textbox.Text = "Test";
        }

        
    }
}
