/*
 * Keeps a list of school exams in step with user accounts, exam sites and firewall settings by
 * reacting to SharePoint item events on the list titled "Klassenarbeiten". Adding an item resolves
 * the chosen participants, expands domain groups into their members and drops teachers. It then
 * creates exam accounts and an exam site, and records the exam login names one per line in the
 * "Anmeldekonten" field. Updating an item reads that field back to add accounts for newly chosen
 * pupils and reset passwords, and when the "Aktiv" flag flips it swaps which accounts are enabled.
 * Deleting enables the participants' own accounts again and removes the exam accounts, groups,
 * site and whitelist, while failures in the adding, updating and deleting events cancel the change
 * and report the error in the status bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using obvoTix.School.Exam.Classes;
using obvoTix.School.Exam.Shared.Helper;

namespace obvoTix.School.Exam.Klassenarbeit
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class Klassenarbeit : SPItemEventReceiver
    {
        #region Fields
        /// <summary>
        /// Collects the names reported back as unresolvable while groups are expanded. It grows
        /// across every call to CleanSelectedPrincipals on this receiver instance and is read only
        /// by ItemAdding, which lists its entries in the success message.
        /// </summary>
        private List<string> ErrorUsers = new List<string>();     
        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns the given principals with each domain group replaced by the members that
        /// ShareGroup resolves, and with ordinary users passed through unchanged in their original
        /// order. Duplicates are kept, so a pupil chosen directly and also through a group appears
        /// twice. A group whose lowercased name contains a blocked substring makes it throw, and
        /// the calling event handler turns that into a cancelled change.
        /// </summary>
        private List<SPUser> CleanSelectedPrincipals(SPItemEventProperties properties, List<SPUser> userCollection) {
            List<SPUser> tmpUsers = new List<SPUser>();
            foreach (SPUser user in userCollection) {
                if (user.IsDomainGroup) {
                    // The "g_schueler_" test blocks only short names: "g_schueler_abc" has 14
                    // characters and is rejected, while "g_schueler_abcd" has 15 and is expanded
                    // like any other group. The other substrings are blocked at any length.
                    if ((user.Name.ToLower().Contains("g_lehrer") || user.Name.ToLower().Contains("g_klassenarbeiten") || user.Name.ToLower().Contains("octo_") || user.Name.ToLower().Contains("g_schule")) || (user.Name.ToLower().Contains("g_schueler_") && user.Name.Length < 15)) {
                        // Throwing mid-loop discards the partial result, but error names already
                        // added to ErrorUsers from earlier groups stay there.
                        throw new Exception("Es können nur Gruppen von Schulklassen und benutzerdefinierte Gruppen als Teilnehmer hinzugefügt werden. Bitte entfernen Sie die Gruppe " + user.Name + " und versuchen Sie es erneut!");
                    }
                    ShareGroup group = new ShareGroup(properties.Web, user.Name, true);
                    // Each of the two lists may be null and is checked on its own, so a group that
                    // yields only failures still contributes its error names.
                    if (group.Users != null)
                        tmpUsers.AddRange(group.Users);
                    if (group.UserErrors != null)
                        ErrorUsers.AddRange(group.UserErrors);
                }
                else {
                    tmpUsers.Add(user);
                }
            }
            return tmpUsers;
        }

        #endregion

        #region LOCAL

        /// <summary>
        /// An item was added.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            try {
                base.ItemAdded(properties);
            }
            catch (Exception ex) {
                // Writes the message and stack trace to the diagnostics log under the "obvoTix"
                // category, then sends the browser to the error page with the same message.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                SPUtility.TransferToErrorPage(ex.Message);
            }
        }

        /// <summary>
        /// An item is being added.
        /// </summary>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            try {
             
                SPValueHelper spValueHelper = new SPValueHelper();
                
                // Only the "Klassenarbeiten" list is handled. The ids are compared as strings, so
                // GetListId must return the GUID in the same uppercase form. If the web has no
                // such list, TryGetList returns null and the resulting exception lands in the
                // catch below, cancelling the add.
                if (spValueHelper.GetListId(properties) == properties.Web.Lists.TryGetList("Klassenarbeiten").ID.ToString().ToUpper()) {

                    SPClaimProviderManager cpm = SPClaimProviderManager.Local;
                    obvoTix.School.Exam.Communication.SharePointService sharePointService = new obvoTix.School.Exam.Communication.SharePointService();
                    obvoTix.School.Exam.Communication.DirectoryService directoryService = new obvoTix.School.Exam.Communication.DirectoryService();
                    obvoTix.Shared.Classes.StatusReport status = new obvoTix.Shared.Classes.StatusReport();

                    SPFieldUserValue assistantTeacher = null;
                    // The substitute teacher is optional; a missing or empty value leaves it null,
                    // and the site is then created without one.
                    if (properties.AfterProperties["Vertretungslehrer"] != null && properties.AfterProperties["Vertretungslehrer"].ToString() != String.Empty) {
                        assistantTeacher = new SPFieldUserValue(properties.Web, properties.AfterProperties["Vertretungslehrer"].ToString());
                    }

                    // A missing "Teilnehmer" value makes ToString throw, which cancels the add.
                    SPFieldUserValueCollection spDirtyUsers = new SPFieldUserValueCollection(properties.Web, properties.AfterProperties["Teilnehmer"].ToString());
                    
                    List<SPUser> users = new List<SPUser>();
                    List<SPUser> selectedPrincipals = new List<SPUser>();
                    foreach (SPFieldUserValue selectedUser in spDirtyUsers) {
                        try {
                            // Each entry is resolved by its lookup value; entries that EnsureUser
                            // cannot resolve are dropped without notice.
                            SPUser currentUser = properties.Web.EnsureUser(selectedUser.LookupValue);
                            selectedPrincipals.Add(currentUser);
                        }
                        catch {
                        }
                    }

                    selectedPrincipals = this.CleanSelectedPrincipals(properties, selectedPrincipals);

                    foreach (SPUser spUser in selectedPrincipals) {
                        string loginName = cpm.DecodeClaim(spUser.LoginName).Value;
                        // Keeps only the text after the last backslash of the decoded login.
                        // "DOMAIN\s123" becomes "s123", and "a\b\c" becomes "c" because the
                        // leading ".*" is greedy; a name without a backslash is left as is.
                        loginName = System.Text.RegularExpressions.Regex.Replace(loginName, @".*\\(.*)", "$1");
                        // Teachers are removed by their bare login name, so only pupils become
                        // exam participants.
                        bool isTeacher = directoryService.IsTeacher(loginName);
                        if (!isTeacher) users.Add(spUser);
                    }

                    SPFieldUserValueCollection spUsers = new SPFieldUserValueCollection();

                    SPUserCollection allUsers = properties.Web.AllUsers;

                    foreach (SPUser user in users) {
                        spUsers.Add(new SPFieldUserValue(properties.Web, user.ID, user.Name));
                    }
                    
                    // Writes the filtered participants back, so the saved item holds individual
                    // pupils instead of the groups and teachers that were picked.
                    properties.AfterProperties["Teilnehmer"] = spUsers.ToString();

                    obvoTix.School.Exam.Shared.SchoolExam schoolExam = new obvoTix.School.Exam.Shared.SchoolExam();
                    schoolExam.Title = properties.AfterProperties["Title"].ToString();
                    schoolExam.Description = properties.AfterProperties["Beschreibung"].ToString();
                    // The exam date is the time of the event, not a value taken from the item.
                    schoolExam.Date = DateTime.Now;
                    // Title, description, password and whitelist are each read with ToString, so a
                    // missing value in any of them throws and cancels the add.
                    schoolExam.Password = properties.AfterProperties["Passwort"].ToString();
                    schoolExam.WhitelistUrls = properties.AfterProperties["WhitelistUrls"].ToString();

                    // Exam accounts are created for the filtered pupils with the exam password.
                    // The URL argument is empty because the exam site does not exist yet.
                    List<SPUser> spExamusers = directoryService.createExamParticipants(properties, users, schoolExam.Password, "");
                    foreach (SPUser user in spExamusers) {
                        string loginName = cpm.DecodeClaim(user.LoginName).Value;
                        loginName = System.Text.RegularExpressions.Regex.Replace(loginName, @".*\\(.*)", "$1");
                        // Appending to the object value concatenates as a string and treats a null
                        // start as empty, so two accounts give "s1\ns2\n". ItemUpdating and
                        // ItemDeleting parse this one-login-per-line text.
                        properties.AfterProperties["Anmeldekonten"] += loginName + "\n";
                    }

                    // NEW FIREWALL
                    directoryService.addFirewallGroup(schoolExam.Title);
                    // Convert.ToBoolean turns a missing value into false, so without the flag no
                    // accounts are put behind the firewall, even though the group named after the
                    // title has already been created.
                    if (Convert.ToBoolean(properties.AfterProperties["Internetsperre"])) {
                        directoryService.addUsersToFirewall(schoolExam.Title, spExamusers);
                    }

                    // An inactive item is stored as a draft, and Draft decides below whether the
                    // exam accounts are disabled straight away.
                    if (Convert.ToBoolean(properties.AfterProperties["Aktiv"])) {
                        schoolExam.Draft = false;
                    }
                    else {
                        schoolExam.Draft = true;
                    }

                    if (assistantTeacher != null) {
                        // When the value carries no SPUser object, the teacher is resolved again
                        // from the lookup value before the site is created.
                        if (assistantTeacher.User == null) {
                            SPUser spUser = properties.Web.EnsureUser(assistantTeacher.LookupValue);
                            // The returned site URL goes into "URL", from which ItemUpdating and
                            // ItemDeleting later derive the site number.
                            properties.AfterProperties["URL"] = sharePointService.CreateExamSite(schoolExam, spUser, spExamusers, properties);
                        }
                        else {
                            properties.AfterProperties["URL"] = sharePointService.CreateExamSite(schoolExam, assistantTeacher.User, spExamusers, properties);
                        }
                    }
                    else {
                        properties.AfterProperties["URL"] = sharePointService.CreateExamSite(schoolExam, null, spExamusers, properties);
                    }

                    string message = "";
                    // A draft keeps its exam accounts disabled until the item is later set active,
                    // which ItemUpdating handles.
                    if (schoolExam.Draft) {
                        // Klassenarbeit als Entwurf anlegen

                        // Benutzer sperren
                        directoryService.disableUsers(spExamusers);
                        message = "Klassenarbeit wurde erfolgreich angelegt. ";
                    }
                    else {
                        message = "Klassenarbeit wurde angelegt und gestartet. ";
                    }

                    // Fehlerhafte Benutzer in Meldung anzeigen
                    if (ErrorUsers.Count != 0) {
                        message += "<br /><br /><b>ACHTUNG: Folgende Benutzer konnten nicht zur Klassenarbeit hinzugefügt werden (Benutzer wurden vermutlich deaktiviert oder gelöscht):</b> ";
                        // Each name is followed by ", ", so the list ends with a trailing
                        // separator.
                        foreach (string user in ErrorUsers) message = message + user + ", ";
                    }

                    // The message is shown as a success even when some users failed; the failures
                    // appear only in its text.
                    Controls.ControlHelper.Notification.AddStatusBarNotification(properties, message, Controls.ControlHelper.Notification.DisplayMessageType.Success);
                }

                // The base call runs last and for every list, including lists that fail the check
                // above.
                base.ItemAdding(properties);
            }
            catch (Exception ex) {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                // CancelNoError cancels the add without the standard error page, and the
                // notification below reports the failure instead. Accounts, firewall groups or
                // sites created before the exception are not removed here.
                properties.Status = SPEventReceiverStatus.CancelNoError;
                Controls.ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Anlegen der Klassenarbeit ist ein Fehler aufgetreten: " + ex.Message, Controls.ControlHelper.Notification.DisplayMessageType.Error);
            }
        }

        /// <summary>
        /// An item was deleted.
        /// </summary>
        public override void ItemDeleted(SPItemEventProperties properties)
        {
            try {
                base.ItemDeleted(properties);
            }
            catch (Exception ex) {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                // Same handling as in ItemAdded: log the error, then show the error page.
                SPUtility.TransferToErrorPage(ex.Message);
            }
        }

        /// <summary>
        /// An item is being deleted.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            try {
                SPValueHelper spValueHelper = new SPValueHelper();

                // LoginNames stays empty when the field is not a multi-line text field, so no exam
                // accounts are parsed for deletion in that case.
                string LoginNames = "";
                // Same list check as in ItemAdding; for any other list only the notification and
                // the base call run.
                if (spValueHelper.GetListId(properties) == properties.Web.Lists.TryGetList("Klassenarbeiten").ID.ToString().ToUpper()) {

                    obvoTix.School.Exam.Communication.SharePointService sharePointService = new obvoTix.School.Exam.Communication.SharePointService();
                    obvoTix.School.Exam.Communication.DirectoryService directoryService = new obvoTix.School.Exam.Communication.DirectoryService();

                    SPFieldMultiLineText multiLineTextField = properties.ListItem.Fields.GetField("Anmeldekonten") as SPFieldMultiLineText;
                    // The site number is taken from the stored exam URL and is used for both the
                    // group removal and the whitelist removal below.
                    String examSiteNumber = Communication.SharePointService.GetSiteNumberFromUrl((new SPFieldUrlValue(properties.ListItem["URL"].ToString())).Url);
                    if (multiLineTextField != null) {
                        LoginNames = multiLineTextField.GetFieldValueAsText(properties.ListItem["Anmeldekonten"]);
                    }

                    // Participants come from the stored item, because a deletion carries no new
                    // values; entries without a resolved SPUser are skipped.
                    SPFieldUserValueCollection spUsers = new SPFieldUserValueCollection(properties.Web, properties.ListItem["Teilnehmer"].ToString());
                    List<SPUser> users = new List<SPUser>();
                    foreach (SPFieldUserValue spUser in spUsers) {
                        if (spUser.User != null) users.Add(spUser.User);
                    }
                    // Groups are expanded again, so their members are included as well.
                    users = this.CleanSelectedPrincipals(properties, users);
                    
                    // The participants' own accounts are enabled before the exam accounts are
                    // deleted, undoing the lock applied when the exam started.
                    directoryService.enableUsers(users);

                    // Parse LoginNames and delete exam users in AD and portalShare
                    directoryService.ParseAndDeleteExamUsers(properties, LoginNames);

                    // Delete firewall groups
                    directoryService.removeGroups(properties.ListItem[SPBuiltInFieldId.Title].ToString(), examSiteNumber);

                    // Löschen
                    sharePointService.deleteSiteCollection(properties);

                    // Whitelist removal runs last, after the site collection has been deleted.
                    Communication.FirewallDirectoryService _firewallDirectory = new Communication.FirewallDirectoryService(Communication.FirewallObjectType.Exam);
                    _firewallDirectory.RemoveWhitelist(properties, examSiteNumber);
                }

                // This notification sits outside the list check, so it is also shown for items
                // deleted from other lists.
                Controls.ControlHelper.Notification.AddStatusBarNotification(properties, "Klassenarbeit wurde erfolgreich gelöscht.", Controls.ControlHelper.Notification.DisplayMessageType.Success);

                base.ItemDeleting(properties);
            }
            catch (Exception ex) {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                // Cancelling keeps the item, but steps finished before the failure, such as
                // enabled or deleted accounts, stay as they are.
                properties.Status = SPEventReceiverStatus.CancelNoError;
                Controls.ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Löschen der Klassenarbeit ist ein Fehler aufgetreten: " + ex.Message, Controls.ControlHelper.Notification.DisplayMessageType.Error);
            }
        }

        /// <summary>
        /// An item was updated.
        /// </summary>
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            try {
                base.ItemUpdated(properties);
            }
            catch (Exception ex) {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                // Same handling as in ItemAdded: log the error, then show the error page.
                SPUtility.TransferToErrorPage(ex.Message);
            }
        }

        /// <summary>
        /// An item is being updated.
        /// </summary>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            try {
                // Unlike ItemAdding, the base call comes first here.
                base.ItemUpdating(properties);

                SPValueHelper spValueHelper = new SPValueHelper();

                // Same list check as in ItemAdding.
                if (spValueHelper.GetListId(properties) == properties.Web.Lists.TryGetList("Klassenarbeiten").ID.ToString().ToUpper()) {

                    SPClaimProviderManager cpm = SPClaimProviderManager.Local;

                    // SERVICES
                    Communication.SharePointService sharePointService = new obvoTix.School.Exam.Communication.SharePointService();
                    Communication.DirectoryService directoryService = new obvoTix.School.Exam.Communication.DirectoryService();

                    SPFieldMultiLineText multiLineTextField = properties.ListItem.Fields.GetField("Anmeldekonten") as SPFieldMultiLineText;
                    // Reads the current login list as text, one login per line. This value is later
                    // replaced by the rebuilt list, before passwords are changed and accounts are disabled.
                    string LoginNames = multiLineTextField.GetFieldValueAsText(properties.ListItem["Anmeldekonten"]);

                    SPFieldUserValueCollection spDirtyUsers;
                    // The site number from the stored URL keys the firewall and whitelist calls
                    // below.
                    String examSiteNumber = Communication.SharePointService.GetSiteNumberFromUrl((new SPFieldUrlValue(properties.ListItem["URL"].ToString())).Url);
                    // The update may not carry "Teilnehmer"; ToString on null then throws, and the
                    // stored value is used instead.
                    try {
                        spDirtyUsers = new SPFieldUserValueCollection(properties.Web, properties.AfterProperties["Teilnehmer"].ToString());
                    }
                    catch {
                        spDirtyUsers = new SPFieldUserValueCollection(properties.Web, properties.ListItem["Teilnehmer"].ToString());
                    }
                    List<SPUser> users = new List<SPUser>();
                    List<SPUser> selectedPrincipals = new List<SPUser>();
                    foreach (SPFieldUserValue spUser in spDirtyUsers) {
                        SPUser tmpUser = null;
                        try {
                            tmpUser = properties.Web.EnsureUser(spUser.LookupValue);
                        }
                        catch {
                            // When EnsureUser fails, the SPUser already attached to the value is
                            // used, and that can be null.
                            tmpUser = spUser.User;
                        }
                        selectedPrincipals.Add(tmpUser);
                    }

                    selectedPrincipals = this.CleanSelectedPrincipals(properties, selectedPrincipals);

                    foreach (SPUser spUser in selectedPrincipals) {
                        string loginName = cpm.DecodeClaim(spUser.LoginName).Value;
                        loginName = System.Text.RegularExpressions.Regex.Replace(loginName, @".*\\(.*)", "$1");
                        bool isTeacher = directoryService.IsTeacher(loginName);
                        if (!isTeacher) users.Add(spUser);
                    }

                    // The participants whose accounts a start locks and an end unlocks; users is cut
                    // down to the newly added pupils below.
                    List<SPUser> participants = new List<SPUser>(users);

                    // The account rebuild runs only when the update carries a participant value.
                    // Other edits, such as changing only "Aktiv", go straight to the whitelist and
                    // activation steps and use the stored login list.
                    if (properties.AfterProperties["Teilnehmer"] != null) {

                        List<SPUser> examUsers = new List<SPUser>();
                        List<SPUser> enumeratedUsers = new List<SPUser>();

                        // Userlist where user deleted on web-ui
                        directoryService.ParseAndEnableExamUsers(properties, LoginNames);
                        // oldUsers holds the exam accounts already listed in "Anmeldekonten".
                        List<SPUser> oldUsers = directoryService.ParseExamUsers(properties, LoginNames);

                        selectedPrincipals = new List<SPUser>();
                        List<SPUser> updatedUsers = new List<SPUser>();
                        List<SPUser> selectedOldUsers = new List<SPUser>();
                        // This second pass reads the participants stored before the edit and
                        // filters them the same way as the new selection.
                        SPFieldUserValueCollection tempSpUsers = new SPFieldUserValueCollection(properties.Web, properties.ListItem["Teilnehmer"].ToString());
                        foreach (SPFieldUserValue spUser in tempSpUsers) {
                            SPUser tmpUser = null;
                            try {
                                tmpUser = properties.Web.EnsureUser(spUser.LookupValue);
                            }
                            catch {
                                tmpUser = spUser.User;
                            }
                            selectedPrincipals.Add(tmpUser);
                        }

                        selectedPrincipals = this.CleanSelectedPrincipals(properties, selectedPrincipals);

                        foreach (SPUser spUser in selectedPrincipals) {
                            string loginName = cpm.DecodeClaim(spUser.LoginName).Value;
                            loginName = System.Text.RegularExpressions.Regex.Replace(loginName, @".*\\(.*)", "$1");
                            bool isTeacher = directoryService.IsTeacher(loginName);
                            if (!isTeacher) selectedOldUsers.Add(spUser);
                        }

                        // Removes from users every pupil who was already stored, matching by login
                        // name, so users ends up holding only newly added pupils. With stored A, B
                        // and new A, B, C, users becomes C. Each stored pupil removes at most one
                        // occurrence.
                        foreach (SPUser oldUser in selectedOldUsers) {
                            try {
                                SPUser spUser = (from u in users
                                                 where u.LoginName == oldUser.LoginName
                                                 select u).FirstOrDefault();
                                if (spUser != null) users.Remove((from u in users
                                                                  where u.LoginName == oldUser.LoginName
                                                                  select u).FirstOrDefault());
                            }
                            catch { }

                        }

                        // updatedUsers joins stored and new pupils. With stored A, B and new A,
                        // the result is still A, B, because the stored pupils come from the old
                        // value rather than from the new selection.
                        updatedUsers.AddRange(selectedOldUsers);
                        updatedUsers.AddRange(users);

                        // Only the new pupils get accounts. The password falls back to the stored
                        // one when the update does not carry one, and the existing site URL is
                        // passed.
                        enumeratedUsers = directoryService.createExamParticipants(properties, users, (properties.AfterProperties["Passwort"] ?? properties.ListItem["Passwort"]).ToString(), new SPFieldUrlValue(properties.ListItem["URL"].ToString()).Url);

                        // Update newly added exam users with all users which has been added AFTER the exam has been started!
                        examUsers.AddRange(enumeratedUsers);
                        // The login list is rebuilt from the new accounts followed by the existing
                        // ones, in that order.
                        examUsers.AddRange(oldUsers);

                        // Cleared first, so the appends below start from an empty string instead
                        // of extending the old list.
                        properties.AfterProperties["Anmeldekonten"] = "";
                        foreach (SPUser user in examUsers) {
                            string loginName = cpm.DecodeClaim(user.LoginName).Value;
                            loginName = System.Text.RegularExpressions.Regex.Replace(loginName, @".*\\(.*)", "$1");
                            properties.AfterProperties["Anmeldekonten"] += loginName + "\n";
                        }

                        // LoginNames now holds the rebuilt list, so the password change and the
                        // enable or disable calls below also reach the new accounts.
                        LoginNames = properties.AfterProperties["Anmeldekonten"].ToString();
                        // The exam site is given every exam account, old and new.
                        sharePointService.updateExamSite(new SPFieldUrlValue(properties.ListItem["URL"].ToString()).Url, examUsers);

                        // NEW FIREWALL
                        if (Convert.ToBoolean(properties.AfterProperties["Internetsperre"])) {
                            // Only the newly created accounts are added to the firewall, under the
                            // site number.
                            directoryService.addUsersToFirewall(examSiteNumber, enumeratedUsers);
                        }

                        //passwort ändern
                        string password = "";
                        // Uses the same fallback to the stored password as above.
                        try {
                            password = properties.AfterProperties["Passwort"].ToString();
                        }
                        catch {
                            password = properties.ListItem["Passwort"].ToString();
                        }

                        directoryService.ParseUsersAndChangePassword(properties, LoginNames, password);

                        // Exam accounts stay enabled only when the exam was active and remains
                        // active. Traced: a change from false to true disables them here, and the
                        // start branch below enables them again; true to false and false to false
                        // leave them disabled. A missing "Aktiv" value counts as false.
                        if (!(Convert.ToBoolean(properties.AfterProperties["Aktiv"]) && Convert.ToBoolean(properties.ListItem["Aktiv"])))
                            directoryService.ParseAndDisableExamUsers(properties, LoginNames);

                        SPFieldUserValueCollection spUsers = new SPFieldUserValueCollection();

                        // Benutzerzuordnung im Web-UI aktualisieren
                        SPUserCollection allUsers = properties.Web.AllUsers;

                        foreach (SPUser user in updatedUsers) {
                            spUsers.Add(new SPFieldUserValue(properties.Web, user.ID, user.Name));
                        }

                        // The saved participants become updatedUsers, which combines the stored
                        // pupils with the newly added ones.
                        properties.AfterProperties["Teilnehmer"] = spUsers.ToString();
                    }

                    // Whitelisting der Domains
                    if (properties.AfterProperties["WhitelistUrls"] != null) {
                        Communication.FirewallDirectoryService _firewallDirectory = new Communication.FirewallDirectoryService(Communication.FirewallObjectType.Exam);
                        _firewallDirectory.CreateWhitelist(properties, examSiteNumber);
                    }


                    //Vorher NICHT aktiv und NEU aktiv
                    if (Convert.ToBoolean(properties.AfterProperties["Aktiv"]) && !Convert.ToBoolean(properties.ListItem["Aktiv"])) {
                        directoryService.ParseAndEnableExamUsers(properties, LoginNames);

                        sharePointService.handleExam(properties);

                        directoryService.disableUsers(participants);
                    }
                    //Reihenfolge nicht verdrehen
                    //Vorher aktiv und NEU NICHT aktiv
                    else if (!Convert.ToBoolean(properties.AfterProperties["Aktiv"]) && Convert.ToBoolean(properties.ListItem["Aktiv"])) {
                        // Exam end: the pupils' own accounts are enabled first, then handleExam
                        // runs, and then the exam accounts are disabled.
                        directoryService.enableUsers(participants);

                        sharePointService.handleExam(properties);

                        directoryService.ParseAndDisableExamUsers(properties, LoginNames);
                    }

                }

                // Reported as a success for every list, including updates that changed nothing
                // here.
                Controls.ControlHelper.Notification.AddStatusBarNotification(properties, "Klassenarbeit wurde erfolgreich aktualisiert.", Controls.ControlHelper.Notification.DisplayMessageType.Success);
            }
            catch (Exception ex) {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                // Cancelling keeps the item unchanged, but accounts or whitelist entries changed
                // before the failure are not reverted.
                properties.Status = SPEventReceiverStatus.CancelNoError;
                Controls.ControlHelper.Notification.AddStatusBarNotification(properties, "Beim Aktualisieren der Klassenarbeit ist ein Fehler aufgetreten: " + ex.Message, Controls.ControlHelper.Notification.DisplayMessageType.Error);
            }
        }

        #endregion

    }
}
