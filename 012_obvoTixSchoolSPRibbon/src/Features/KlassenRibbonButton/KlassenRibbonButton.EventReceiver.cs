/*
 * Sets up and tears down the school console's extras when the feature is turned on or off on a
 * web. Activation adds a ComputerSync script web part with a sync button to the Computer list
 * view. It then inserts a Log-Files link after the Import entry of the QuickLaunch and appends a
 * JobQueue child under Organisation. Each navigation change runs in its own try block, so an
 * existing entry or a missing anchor is only logged through DirectoryService.WriteLog and does not
 * stop activation. Deactivation removes the ComputerSync web part again.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using System.Linq;
using Microsoft.SharePoint.Navigation;
using obvoTix.School.SPRibbon.Communication;

namespace obvoTix.School.SPRibbon.Features.KlassenRibbonButton
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("ca21e5fa-8f04-4b8e-81db-2544914ac2de")]
    public class KlassenRibbonButtonEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Computer Webpart hinzufügen
            SPWeb web = properties.Feature.Parent as SPWeb;

            // Shared scope makes the web part visible to all users of the Computer list's All
            // Items page.
            SPLimitedWebPartManager wpmgr = web.GetLimitedWebPartManager("Lists/Computer/AllItems.aspx",
                                      PersonalizationScope.Shared);

            ScriptEditorWebPart htmlWebPart = new ScriptEditorWebPart();
            htmlWebPart.Title = "ComputerSync";
            htmlWebPart.ChromeType = PartChromeType.None;
            System.Text.StringBuilder contentScript = new System.Text.StringBuilder(@"");
            contentScript.Append("<html><head>");
            contentScript.Append("<script type=\"text/javascript\" src=\"../_layouts/15/obvoTix.School.SPRibbon/paedMLSPRibbon.js\"></script>");
            // The button calls obvoTixActionCall from the script file loaded above, passing the
            // ComputerAction page with act=Sync and the title shown for the action.
            contentScript.Append("<script type=\"text/javascript\"> function obvoTixAction(){obvoTixActionCall('/schulkonsole/_layouts/15/obvoTix.School.SPRibbon/ComputerAction.aspx?act=Sync', 'Computer synchronisieren',false);}</script>");
            contentScript.Append("</head><body> <img src=\"../_layouts/15/Images/obvoTix.School.SPRibbon/Icons/Sync.png\" align=\"middle\" alt=\"Computer Synchronisation\" height=\"32\" width=\"32\" style=\"PADDING-RIGHT: 5px\">");
            contentScript.Append("<input type=\"button\" align=\"middle\" value=\"Computer Synchronisation\" onclick=\"obvoTixAction()\";/></body></html>");

            htmlWebPart.Content = contentScript.ToString();
            // Index 0 places the web part at the top of the zone "Haupt".
            wpmgr.AddWebPart(htmlWebPart, "Haupt", 0);
            wpmgr.SaveChanges(htmlWebPart);
            web.Update();


           
            // Logging Webpart der QuickLaunch hinzufügen
            SPNavigationNodeCollection QuickLaunch = web.Navigation.QuickLaunch;
            // Both nodes are created as external links (third argument true) to layouts pages
            // under /schulkonsole.
            SPNavigationNode nodeLogMenuItem = new SPNavigationNode("Log-Files", "/schulkonsole/_layouts/15/obvoTix.School.SPRibbon/LogResults.aspx", true);
            SPNavigationNode nodeJobQueue = new SPNavigationNode("JobQueue", "/schulkonsole/_layouts/15/obvoTix.School.SPRibbon/JobQueue.aspx", true);

            try
            {
                // Prüfung ob die Log-Files bereits existieren.
                foreach (SPNavigationNode node in QuickLaunch)
                {
                    // An existing entry is signalled by throwing. This skips the insert and lands
                    // in the catch below as a logged error.
                    if (node.Title.ToLower() == "log-files")
                        throw new Exception("Log-Files ist bereits vorhanden. Eintrag wird nicht neu erstellt.");
                }

                // Durchsuchen des QuickLaunch-Objektes
                foreach (SPNavigationNode node in QuickLaunch)
                {
                    // Die Log-Files sollen nach dem Eintrag Import aufgelistet sein.
                    if (node.Title.ToLower() == "import")
                    {
                        // Add with a previous node places Log-Files directly after Import. Without
                        // an Import entry nothing is added.
                        QuickLaunch.Add(nodeLogMenuItem, node);
                        nodeLogMenuItem.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                DirectoryService.WriteLog("Feature Activation", "obvoTix.School.SPRibbon", ex.Message, obvoTix.Shared.Enums.LogLevels.Error, LogTypes.Filesystem);
            }



            try
            {
                // Prüfung ob die JobQueue bereits existiert.
                foreach (SPNavigationNode node in QuickLaunch.OfType<SPNavigationNode>().Where(n => n.Title.ToLower() == "organisation").FirstOrDefault().Children)
                {
                    if (node.Title.ToLower() == "jobqueue")
                        throw new Exception("JobQueue ist bereits vorhanden. Eintrag wird nicht neu erstellt.");
                }

                // Durchsuchen der QuickLaunch Elemente
                foreach (SPNavigationNode node in QuickLaunch)
                {
                    // Hinzufügen der JobQueue zur Menüstruktur
                    if (node.Title.ToLower() == "organisation")
                    {
                        // JobQueue is appended as the last child of Organisation.
                        node.Children.AddAsLast(nodeJobQueue);
                        node.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                DirectoryService.WriteLog("Feature Activation", "obvoTix.School.SPRibbon", ex.Message, obvoTix.Shared.Enums.LogLevels.Error, LogTypes.Filesystem);
            }


        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWeb web = properties.Feature.Parent as SPWeb;

            SPLimitedWebPartManager wpmgr = web.GetLimitedWebPartManager("Lists/Computer/AllItems.aspx",
                                      PersonalizationScope.Shared);

            // Auf der Computer-Seite das Webpart "ComputerSync" entfernen
            WebPart part = null;
            // Keeps the last web part titled ComputerSync, so only that one is deleted.
            foreach (WebPart wp in wpmgr.WebParts)
            {
                if (wp.Title != "ComputerSync")
                    continue;
                part = wp;
            }
            if (part != null)
                wpmgr.DeleteWebPart(part);
            web.Update();
        }

    }
}
