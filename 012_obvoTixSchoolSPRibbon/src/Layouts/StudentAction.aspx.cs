/*
 * A SharePoint dialog page that runs one bulk student command on every id in IDPARAMS, chosen by
 * TARGETACTION. MCREATEUSER creates students from user-request items, while INETMINOFF and
 * INETMINON change internet access. Page_Load stores the school URL in the static
 * SPRibbonHelper.obvoTixSchoolUrl on every request, then validates and dispatches the command on
 * first load only. Each handler counts successes, gathers one result line per id, and closes the
 * dialog as OK only when all ids succeeded, otherwise as Cancel.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using obvoTix.School.SPRibbon.Configuration;
using obvoTix.School.SPRibbon.Helper;
using obvoTix.Shared.Enums;
using obvoTix.ServiceReferences.CommonService;

namespace obvoTix.School.SPRibbon.Layouts
{
    public class StudentAction : obvoTixDialogPageBage
    {

        private readonly ClientActionType[] wellKnownComputerActions = new[] { ClientActionType.INETMINOFF, ClientActionType.INETMINON, ClientActionType.MCREATEUSER };
        private CommonServiceClient CommonService = WebServicesConfiguration.CommonService;
        private SPRibbonHelper spRibbonHelper = new SPRibbonHelper();

        #region [public Methods]

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            //Set SchoolUrl for obvoTix common Uses
            SPRibbonHelper.obvoTixSchoolUrl = CommonService.GetSchoolUrl();



            if (!IsPostBack)
            {
                //Check command
                ClientActionType clientAction = ClientActionType.INETMINON;
                // TryParse overwrites the INETMINON start value, setting default(ClientActionType)
                // when parsing fails; the value is used only after a successful parse.
                bool validCommand = Enum.TryParse(TARGETACTION, true, out clientAction);

                if (!validCommand)
                {
                    CloseWithMessage(ModalDialogResult.Failed, String.Format("Command [{0}] not known as valid StudentAction", TARGETACTION));
                    return;
                }

                if (!HasValidParameters)
                {
                    CloseWithMessage(ModalDialogResult.Cancel, String.Format("no parameters for StudentAction [{0}]", TARGETACTION));
                    return;
                }

                //Exclude unsupported commands
                if (!wellKnownComputerActions.Any(cd => cd.Equals(clientAction)))
                {
                    // A name that parses but is not in wellKnownComputerActions, such as BSAON, is
                    // rejected here as Cancel.
                    CloseWithMessage(ModalDialogResult.Cancel, String.Format("Command [{0}] not yet handled by StudentAction", TARGETACTION));
                    return;
                }
                
                if (ClientActionType.MCREATEUSER.Equals(clientAction))
                {
                    HandleMultiCreateUser();
                }
                else if (ClientActionType.INETMINOFF.Equals(clientAction))
                {
                    // Lock off (INETMINOFF) grants ACCESS, and lock on (INETMINON) below sets
                    // NOACCESS.
                    HandleMultiInternetAccess(InternetAccessLockType.ACCESS);
                }
                else if (ClientActionType.INETMINON.Equals(clientAction))
                {
                    HandleMultiInternetAccess(InternetAccessLockType.NOACCESS);
                }
            }
        }
        #endregion

        #region [private methods]

        /// <summary>
        /// Standards the not implemented.
        /// </summary>
        private void StandardNotImplemented()
        {
            CloseWithMessage(ModalDialogResult.Cancel, String.Format("Die Aktion [{0}] wird in dieser Version nicht unterstützt.", TARGETACTION));
        }

        /// <summary>
        /// Handles the multi create user.
        /// </summary>
        private void HandleMultiCreateUser()
        {
            var returnValues = new StringBuilder();

            var totalParams = IDPARAMS.Count;
            var totalSuccess = 0;

            // The wait page begins before the loop and covers all create calls, one per id.
            var op = new SPLongOperation(Page);
            op.LeadingHTML = "Schüler werden angelegt...";
            op.TrailingHTML = "Bitte warten Sie bis der Vorgang abgeschlossen ist. Dies kann einige Sekunden dauern.";
            op.Begin();

            try
            {
                foreach (var p in IDPARAMS)
                {
                    string result;
                    var success = spRibbonHelper.CreateStudenFromUserRequestItem(p, out result);

                    if (success)
                    {
                        totalSuccess++;
                    }
                    // One line per id is added, whether the call succeeded or not.
                    returnValues.AppendLine(result);
                }

                // With 4 ids and 3 students created, the dialog closes as Cancel and shows all
                // four lines.
                if (totalParams == totalSuccess)
                {
                    CloseWithMessage(ModalDialogResult.OK, returnValues.ToString());
                }
                else
                {
                    CloseWithMessage(ModalDialogResult.Cancel, returnValues.ToString());
                }

                op.End(CommonService.GetSchoolUrl() + "/Lists/Schueler/AllItems.aspx", SPRedirectFlags.DoNotEndResponse,
                    HttpContext.Current, null);
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (Exception)
            {
                // Lines gathered before the exception are still shown, so the message lists the
                // ids processed up to the failure.
                CloseWithMessage(ModalDialogResult.Cancel, returnValues.ToString());
            }
            finally
            {
                // The finally block ends the operation with the redirect to the Schueler list on
                // every path.
                op.End(CommonService.GetSchoolUrl() + "/Lists/Schueler/AllItems.aspx");
            }

        }

        /// <summary>
        /// Handles the multi internet access.
        /// </summary>
        /// <param name="accessType">Type of the access.</param>
        private void HandleMultiInternetAccess(InternetAccessLockType accessType)
        {
            // Unlike student creation, this loop runs without a long-operation page.
            var returnValues = new StringBuilder();

            var totalParams = IDPARAMS.Count;
            var totalSuccess = 0;
            foreach (var p in IDPARAMS)
            {
                string result;
                var success = spRibbonHelper.ManageUsersInternetAccess(accessType, p, out result);

                if (success)
                {
                    totalSuccess++;
                }
                returnValues.AppendLine(result);
            }

            // A summary follows the per-id lines; for example, one failure among five ids gives "4
            // von 5 Surfprofilen wurden aktualisiert" and the dialog closes as Cancel.
            returnValues.AppendFormat("{0} von {1} Surfprofilen wurden aktualisiert", totalSuccess, totalParams).AppendLine();

            if (totalParams == totalSuccess)
            {
                CloseWithMessage(ModalDialogResult.OK, returnValues.ToString());
            }
            else
            {
                CloseWithMessage(ModalDialogResult.Cancel, returnValues.ToString());
            }
        }

        #endregion
}
}
