/*
 * Restricts the log results page to members of four console groups. Page_Load checks each group of
 * the current web and redirects everyone else to the access-denied page. For POST requests it also
 * validates the form digest.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace obvoTix.School.SPRibbon.Layouts.obvoTix.School.SPRibbon
{
    public class LogResults : LayoutsPageBase
    {

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            var allowedGroups = new[]
            {
                "Besitzer von obvoTix Schulkonsole",
                "Administratoren",
                "Klassenadministratoren",
                "Schüleradministratoren"
            };
            var userAllowed = false;

            var currentWeb = SPContext.Current.Web;
            {
                foreach (var allowedGroup in allowedGroups)
                {
                    var group = currentWeb.Groups[allowedGroup];
                    // The loop checks all groups without stopping at the first match; one match is
                    // enough.
                    if (group.ContainsCurrentUser)
                        userAllowed = true;
                }
                if (!userAllowed)
                    Response.Redirect("/_layouts/15/accessdenied.aspx");

                if (Request.HttpMethod == "POST")
                    SPUtility.ValidateFormDigest();
            }
        }
    }
}
