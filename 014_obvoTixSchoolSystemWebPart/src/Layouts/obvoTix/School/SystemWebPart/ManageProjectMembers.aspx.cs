/*
 * Dialog page that edits the member list of one item in the Projekte list through a people picker.
 * Page_Load reads the item id from the pid query value. On the first load only, it fills the
 * picker under elevation with the users stored in Projektteilnehmer, and lists in messageLabel any
 * accounts it could not load. submit_Click checks with the caller's own token that they may edit
 * the item, writes the picker's resolved users back under elevation, and closes the popup.
 * cancel_Click closes the popup without saving.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using obvoTix.School.SystemWebPart.Configuration;
using obvoTix.School.SystemWebPart.Helper;
using ClientWeb = obvoTix.School.SystemWebPart.Communication.ClientService;


namespace obvoTix.School.SystemWebPart.Layouts.obvoTix.School.SystemWebPart
{
    public class ManageProjectMembers : LayoutsPageBase
      {
        protected Label messageLabel;
        protected ClientPeoplePicker manageMembers;
        protected Button submit;
        protected Button cancel;

        /// <summary>
        /// Stays 0 when pid is missing. It is read on every request, including postbacks, because
        /// submit_Click uses it.
        /// </summary>
        private int projectID = 0;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(Request.QueryString["pid"]))
            {
                // Convert.ToInt32 throws FormatException for a non-numeric pid.
                projectID = Convert.ToInt32(Request.QueryString["pid"]);
            }

            if (!IsPostBack)
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite("https://portal.example/konsole"))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            SPList listProject = web.Lists["Projekte"];
                            SPListItem project = listProject.GetItemById(projectID);
                            List<PickerEntity> exisitingProjectMembers = new List<PickerEntity>();
                            SPFieldUserValueCollection users = new SPFieldUserValueCollection();
                            List<String> invalidUsers = new List<String>();

                            // If nothing is stored, the collection stays empty and the picker
                            // starts empty.
                            if (project["Projektteilnehmer"] != null)
                                users = new SPFieldUserValueCollection(web, project["Projektteilnehmer"].ToString());
                            foreach (SPFieldUserValue userInfo in users)
                            {
                                try
                                {
                                    // Each stored user becomes a pre-resolved picker entry keyed
                                    // by login name. If building an entry fails, that user goes
                                    // into invalidUsers by its lookup text, so one broken account
                                    // does not stop the rest from loading.
                                    PickerEntity existingProjectMember = new PickerEntity();
                                    existingProjectMember.EntityData["AccountName"] = userInfo.User.LoginName;
                                    existingProjectMember.EntityData["SPUserID"] = userInfo.User.ID;
                                    existingProjectMember.EntityData["Email"] = userInfo.User.Email;
                                    existingProjectMember.Key = userInfo.User.LoginName;
                                    existingProjectMember.Description = userInfo.User.LoginName;
                                    existingProjectMember.DisplayText = userInfo.User.Name;
                                    existingProjectMember.IsResolved = true;
                                    exisitingProjectMembers.Add(existingProjectMember);
                                }
                                catch
                                {
                                    invalidUsers.Add(userInfo.LookupValue);
                                }

                            }
                            manageMembers.AddEntities(exisitingProjectMembers);

                            if (invalidUsers.Count > 0)
                            {
                                // Every name is followed by ", ", so two bad accounts a and b give
                                // "a, b, " before the closing breaks. The Text is rendered as
                                // HTML, so the br tags take effect.
                                messageLabel.Text = "Achtung: Es konnten nicht alle Benutzerkonten geladen werden. Möglicherweise sind die Konten defekt oder gelöscht wurden. Bitte wenden Sie sich an Ihren Administrator!<br /><br />Fehlerhafte Benutzerkonten: ";
                                foreach (string user in invalidUsers)
                                {
                                    messageLabel.Text = messageLabel.Text + user + ", ";
                                }
                                messageLabel.Text = messageLabel.Text + "<br /><br />";
                                messageLabel.Visible = true;

                            }

                        }
                    }
                });
            }
        }

        protected void submit_Click(object sender, EventArgs e)
        {
            bool canEdit = false;
            // Opened with the caller's UserToken rather than elevated, so DoesUserHavePermissions
            // reflects the caller's own rights on this item before anything is written.
            using (SPSite userSite = new SPSite("https://portal.example/konsole", SPContext.Current.Web.CurrentUser.UserToken))
            {
                using (SPWeb userWeb = userSite.OpenWeb())
                {
                    canEdit = userWeb.Lists["Projekte"].GetItemById(projectID).DoesUserHavePermissions(SPBasePermissions.EditListItems);
                }
            }
            if (!canEdit)
            {
                // Thrown before the long operation starts, so nothing is saved for callers without
                // edit rights.
                throw new UnauthorizedAccessException();
            }

            using (SPLongOperation operation = new SPLongOperation(Page))
            {
                operation.LeadingHTML = "Aktualisiere Projekt...";
                operation.TrailingHTML = "Dies kann einen Moment dauern...";
                // Begin shows the waiting page. EndScript below ends it by running the
                // popup-commit script.
                operation.Begin();

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite("https://portal.example/konsole"))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            web.AllowUnsafeUpdates = true;
                            SPList project = web.Lists["Projekte"];
                            SPListItem item = project.GetItemById(projectID);
                            List<SPUser> users = new List<SPUser>();
                            foreach (PickerEntity user in manageMembers.ResolvedEntities)
                            {
                                // EnsureUser adds a login to the site if needed and returns its
                                // SPUser, so every resolved picker key has a user ID to store.
                                users.Add(web.EnsureUser(user.Key));
                            }
                            SPFieldUserValueCollection userCollection = new SPFieldUserValueCollection();
                            SPUserCollection allUsers = web.AllUsers;
                            foreach (SPUser user in users)
                            {
                                userCollection.Add(new SPFieldUserValue(web, user.ID, user.Name));
                            }
                            // Replaces the whole field. Users removed in the picker are dropped,
                            // and an empty picker clears all members.
                            item["Projektteilnehmer"] = userCollection.ToString();
                            item.Update();
                            web.AllowUnsafeUpdates = false;
                        }
                    }
                });

                operation.EndScript("window.frameElement.commitPopup();");
            }
        }

        protected void cancel_Click(object sender, EventArgs e)
        {
            // Response.End stops processing after the script is sent, so the popup closes and
            // nothing is saved.
            Context.Response.Write("<script type='text/javascript'>window.frameElement.commitPopup();</script>");
            Context.Response.Flush();
            Context.Response.End();
        }

    }
}
