/*
 * A SharePoint dialog page that switches self-registration ("BSA") mode on or off for the ids in
 * IDPARAMS, with TARGETACTION naming the command. On first load, BSAOFF is carried out at once for
 * every id. Any other valid command fills the school-type dropdown, so the user picks a school
 * type, then a class, then presses activate. Changing the school type posts back and refills the
 * class list filtered by that type. All switching goes through SPRibbonHelper.SetBSAMode, and each
 * outcome closes the dialog through CloseWithMessage with a result code and message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using obvoTix.School.SPRibbon.Helper;
using obvoTix.Shared.Enums;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.School.SPRibbon.Configuration;

namespace obvoTix.School.SPRibbon.Layouts

{
    public partial class BsaMode : obvoTixDialogPageBage
    {

        #region [Private/Protected fields]

        private readonly ClientActionType[] wellKnownComputerActions = new[]{ClientActionType.BSAON, ClientActionType.BSAOFF};
        private CommonServiceClient CommonService = WebServicesConfiguration.CommonService;
        private SPRibbonHelper spRibbonHelper = new SPRibbonHelper();        

        #endregion

        #region [protected methods]

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {

            // Command handling runs only on the first request; postbacks from the dropdowns and
            // buttons skip it and reach their event handlers instead.
            if (!Page.IsPostBack)
            {
                // Store Referrer Url
                _hidden.Text = Request.UrlReferrer.AbsoluteUri;

                //Check command
                ClientActionType clientAction;
                // Parsing ignores case, so "bsaoff" also gives BSAOFF; a name that is not a member
                // closes the dialog as Failed.
                bool validCommand = Enum.TryParse(TARGETACTION, true, out clientAction);                

                if (!validCommand)
                {                    
                    CloseWithMessage(ModalDialogResult.Failed, String.Format("Command [{0}] not known as valid BSAAction", TARGETACTION));
                    return;
                }

                if (!HasValidParameters)
                {                    
                    CloseWithMessage(ModalDialogResult.Cancel, String.Format("no parameters for BsaMode action [{0}]", TARGETACTION));
                    return;
                }

                //Modus beenden als Sonderfalle
                if (ClientActionType.BSAOFF.Equals(clientAction))
                {                    
                    SetBsaModusOff();
                }
                else
                {             
                    //verschiedene andere Aktionen wegen Answer durch Klassenansicht anzeigen
                    FillDropdowLists();
                }
            }

        }

        /// <summary>
        /// Handles the Click event of the buttonActivate control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void buttonActivate_Click(object sender, EventArgs e)
        {
            // The wait page is shown before SetBsaModusOn runs and is ended with a redirect to the
            // school's Raeume list.
            SPLongOperation op = new SPLongOperation(this.Page);
            op.LeadingHTML = "BSA-Modus wird aktiviert...";
            op.TrailingHTML = "Bitte warten Sie bis der Vorgang abgeschlossen ist. Dies kann einige Sekunden dauern.";
            op.Begin();

            try
            {
                SetBsaModusOn();
                // ThreadAbortException is caught on its own, so an aborted request does not reach
                // the general handler that would close the dialog with its message.
                op.End(CommonService.GetSchoolUrl() + "/Lists/Raeume/AllItems.aspx", SPRedirectFlags.DoNotEndResponse, HttpContext.Current, null);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Any other exception, including one from SetBsaModusOn or GetSchoolUrl, closes
                // the dialog as Cancel with the exception text.
                CloseWithMessage(ModalDialogResult.Cancel, ex.Message);
            }
            finally
            {
                // The finally block calls End again with the same list URL, so the long operation
                // is finished on every path, including after a handled exception.
                op.End(CommonService.GetSchoolUrl() + "/Lists/Raeume/AllItems.aspx");
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void buttonCancel_Click(object sender, EventArgs e)
        {
            CloseWithMessage(ModalDialogResult.Cancel, "Benutzerselbstanmeldung abgebrochen");
        }

        /// <summary>
        /// Handles the OnSelectedIndexChanged event of the dropdownSchoolType control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void dropdownClass_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Clearing first means the placeholder or a school type without classes leaves the
                // list empty, not showing the previous type's classes.
                dropdownClass.Items.Clear();

                // "0" is the value of the "Bitte wählen..." placeholder added in FillDropdowLists.
                if (dropdownSchoolType.SelectedValue == "0") return;

                // Site and web are opened inside the elevated delegate so list reads run under the
                // elevated identity; the using blocks dispose them before it returns.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    //Elevated Rights..!
                    using (SPSite site = new SPSite(CommonService.GetSchoolUrl()))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            SPList schoolTypesList = web.Lists[ListItemId.GetListByUrl(web, FieldNames.SchoolTypes)];
                            SPList classList = web.Lists[ListItemId.GetListByUrl(web, FieldNames.ClassListUrl)];

                            foreach (SPListItem item in classList.Items)
                            {
                                if (item["Title"] != null && item["SchulartenLookup"] != null)
                                {
                                    var LookUpValue = new SPFieldLookupValue(item["SchulartenLookup"].ToString());
                                    // SPFieldLookupValue parses the stored "id;#text" lookup. A
                                    // class is kept only when its lookup id equals the selected
                                    // school-type id; for example, selected value "3" keeps items
                                    // whose lookup id is 3. Each kept class shows its Title and
                                    // carries its item ID as its value.
                                    if (Convert.ToInt32(dropdownSchoolType.SelectedValue) == LookUpValue.LookupId)
                                        dropdownClass.Items.Add(new ListItem(item["Title"].ToString(), item.ID.ToString()));
                                }
                            }
                            dropdownClass.Enabled = true;
                        }
                    }
                });
            }
            catch (Exception ex)
            {

                SPDiagnosticsService diagSvc = SPDiagnosticsService.Local;
                diagSvc.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                SPUtility.TransferToErrorPage(ex.Message);
            }
        }

        #endregion

        #region [private methods]

        /// <summary>
        /// Fills the dowlown lists.
        /// </summary>
        private void FillDropdowLists()
        {
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    //Elevated Rights..!
                    using (SPSite site = new SPSite(CommonService.GetSchoolUrl()))
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            // Here the lists are resolved via ListItemId.GetListByUrl, as in the
                            // class handler.
                            SPList schoolTypesList = web.Lists[ListItemId.GetListByUrl(web, FieldNames.SchoolTypes)];
                            SPList classList = web.Lists[ListItemId.GetListByUrl(web, FieldNames.ClassListUrl)];

                            // The placeholder goes first with value "0", which
                            // dropdownClass_OnSelectedIndexChanged treats as no selection.
                            dropdownSchoolType.Items.Add(new ListItem("Bitte wählen...", "0"));
                            foreach (SPListItem item in schoolTypesList.Items)
                            {
                                // School types with a null or empty Kuerzel are skipped. The rest
                                // show their Kuerzel and carry their item ID as value, which the
                                // class filter compares against the lookup id.
                                if (item["Kuerzel"] != null && !String.IsNullOrEmpty(item["Kuerzel"].ToString()))
                                    dropdownSchoolType.Items.Add(new ListItem(item["Kuerzel"].ToString(), item.ID.ToString()));
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diagSvc = SPDiagnosticsService.Local;
                diagSvc.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                SPUtility.TransferToErrorPage(ex.Message);
            }
        }

        /// <summary>
        /// Sets the room for selbstanmeldung modus.
        /// </summary>
        private void SetBsaModusOn()
        {
            var computerId = IDPARAMS[0];

            // Only the first id is used, and the dropdowns' display texts (Kuerzel and class
            // Title), not their ids, go to SetBSAMode. If no class is listed, SelectedItem is null
            // and the call throws into buttonActivate_Click's catch.
            string result;
            //Raumklasse übergeben..
            var success = spRibbonHelper.SetBSAMode(IDPARAMS[0], dropdownSchoolType.SelectedItem.Text, dropdownClass.SelectedItem.Text, out result);

            if (success)
            {
                var message = String.Format("Selbstanmeldung wurde angeschaltet für: {0}", result);
                CloseWithMessage(ModalDialogResult.OK, message);
            }
            else
            {
                CloseWithMessage(ModalDialogResult.Failed, result);
            }
        }

        /// <summary>
        /// Settes the room for selbstanmeldung modus off.
        /// </summary>
        private void SetBsaModusOff()
        {
            var returnValues = new List<string>();

            var totalParams = IDPARAMS.Count;
            var totalSuccess = 0;
            foreach (var p in IDPARAMS)
            {
                string result;
                // Empty school type and class are passed for every id when switching off.
                var success = spRibbonHelper.SetBSAMode(p, String.Empty, String.Empty, out result);

                if (success)
                {
                    totalSuccess++;
                }
                returnValues.Add(result);
            }

            var message = String.Format("Selbstanmeldung wurde ausgeschaltet für: {0}", String.Join(", ", returnValues.ToArray()));

            // OK only when every id succeeded; with 3 ids and 2 successes the dialog closes as
            // Failed but still lists all three results.
            if (totalParams == totalSuccess)
            {
                CloseWithMessage(ModalDialogResult.OK, message);
            }
            else
            {
                CloseWithMessage(ModalDialogResult.Failed, message);
            }
        }

        #endregion
    }
}
