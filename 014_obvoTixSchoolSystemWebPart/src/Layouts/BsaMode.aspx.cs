/*
 * Runs a dialog page that switches a self-registration mode on or off through
 * SPRibbonHelper.SetBSAMode for the IDs in IDPARAMS, choosing the path from the TARGETACTION text.
 * On the first request an unknown action or missing parameters close the dialog straight away.
 * doSwitchBSAModusOff turns the mode off for every ID without showing the form. Any other valid
 * action fills the class and school-type dropdowns instead, and the activate button later turns
 * the mode on for the first ID with those selections.
 */
using obvoTix.School.SystemWebPart.Configuration;
using obvoTix.School.SystemWebPart.Helper;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.Shared.Enums;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Configuration;
using System.Web;

namespace obvoTix.School.SystemWebPart.Layouts
{
    public partial class BsaMode : obvoTixDialogPageBage
    {
        /// <summary>
        /// Taken from configuration when the page object is built; FillDropdowLists asks it for the
        /// school site URL.
        /// </summary>
        CommonServiceClient CommonService = WebServicesConfiguration.CommonService;
        SPRibbonHelper spRibbonHelper = new SPRibbonHelper();

        protected void Page_Load(object sender, EventArgs e)
        {
            // The checks and list filling run only on the first request, so postbacks from the
            // buttons or the class dropdown go straight to their handlers without rebuilding the
            // lists.
            if (!Page.IsPostBack)
            {
                //validate action
                ClientActionType clientActionParsed;
                // Parsing ignores case, so "DOSWITCHBSAMODUSOFF" selects the same member as
                // doSwitchBSAModusOff.
                bool parsable = Enum.TryParse<ClientActionType>(TARGETACTION, true, out clientActionParsed);

                if (!parsable)
                {
                    CloseWithMessage(ModalDialogResult.Error, string.Format("Command [{0}] not known as valid BSAAction", TARGETACTION));
                }
                else
                {
                    // Parameters are checked only after the action parses, so an unknown action
                    // reports an error even when no IDs were passed.
                    if (!HasValidParameters)
                    {
                        CloseWithMessage(ModalDialogResult.Cancel, string.Format("no parameters for BsaMode action [{0}]", TARGETACTION));
                    }
                    else if (ClientActionType.doSwitchBSAModusOff.Equals(clientActionParsed))
                    {
                        SetBsaModusOff();
                    }
                    else
                    {
                        FillDropdowLists();
                    }
                }
            }
        }

        protected void buttonActivate_Click(object sender, EventArgs e)
        {
            SetBsaModusOn();
        }

        protected void buttonCancel_Click(object sender, EventArgs e)
        {
            CloseWithMessage(ModalDialogResult.Cancel, "Benutzerselbstanmeldung abgebrochen");
        }

        #region Private methods
        

        /// <summary>
        /// Rebuilds the school-type dropdown for the newly chosen class, reading from the site at
        /// SPRibbonHelper.obvoTixSchoolUrl rather than the URL from CommonService that
        /// FillDropdowLists uses.
        /// </summary>
        protected void dropdownClass_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite InstSite = new SPSite(SPRibbonHelper.obvoTixSchoolUrl))
                    {
                        using (SPWeb website = InstSite.OpenWeb())
                        {
                            SPList listSchoolTypes = website.Lists[ListItemId.GetListByUrl(website, FieldNames.SchoolTypes)];
                            SPList listClass = website.Lists[ListItemId.GetListByUrl(website, FieldNames.ClassListUrl)];
                            // Clearing first means the dropdown ends up empty when no class title
                            // matches the selection.
                            dropdownSchoolType.Items.Clear();

                            foreach (SPListItem item in listClass.Items)
                            {
                                if (item["Title"] != null && !string.IsNullOrEmpty(item["Title"].ToString()))
                                    if (item["Title"].ToString() == dropdownClass.SelectedValue.ToString())
                                    {
                                        // The lookup field holds text such as "4;#Name";
                                        // LookupValue keeps only the text after the separator,
                                        // here "Name". The break keeps just the first class with
                                        // that title.
                                        dropdownSchoolType.Items.Add(new SPFieldLookupValue(item["SchulartenLookup"] as string).LookupValue);
                                        break;
                                    }
                            }
                        }
                    }
                });

                    
                    
            
            }
            catch (Exception ex)
            {

                // Any failure, including a missing list, is traced under the "obvoTix" category
                // and then sends the user to the SharePoint error page with the exception message.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                SPUtility.TransferToErrorPage(ex.Message);
            }
        }
        /// <summary>
        /// Loads every class title that is not empty into the class dropdown, then fills the
        /// school-type dropdown for whichever class is selected. Right after filling, that
        /// selection is the first item added, so the school type shown belongs to the first listed
        /// class. With no classes, nothing matches and the school-type list stays empty.
        /// </summary>
        private void FillDropdowLists()
        {
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite currentSite = new SPSite(CommonService.GetSchoolUrl()))
                    {
                        using (SPWeb selectedWeb = currentSite.OpenWeb())
                        {
                            SPList listClass = selectedWeb.Lists[ListItemId.GetListByUrl(selectedWeb, FieldNames.ClassListUrl)];
                            
                            foreach (SPListItem item in listClass.Items)
                            {
                                if (item["Title"] != null && !string.IsNullOrEmpty(item["Title"].ToString()))
                                    dropdownClass.Items.Add(item["Title"].ToString());
                            }

                            foreach (SPListItem item in listClass.Items)
                            {
                                if (item["Title"] != null && !string.IsNullOrEmpty(item["Title"].ToString()))
                                    if(item["Title"].ToString() == dropdownClass.SelectedValue.ToString())
                                    {
                                        dropdownSchoolType.Items.Add(new SPFieldLookupValue(item["SchulartenLookup"] as string).LookupValue);
                                        break;
                                    }
                            }
                            
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                SPUtility.TransferToErrorPage(ex.Message);
            }
        }

        private void SetBsaModusOn()
        {
            string resultMessage;
            // Only the first ID is used. A true result wraps resultMessage into the success text,
            // while a false result shows resultMessage unchanged as the error.
            if (spRibbonHelper.SetBSAMode(IDPARAMS[0], dropdownSchoolType.SelectedValue, dropdownClass.SelectedValue, out resultMessage))
            {
                string output = string.Format("Selbstanmeldung wurde eingeschaltet für: {0}", resultMessage);
                CloseWithMessage(ModalDialogResult.OK, output);
            }
            else
            {
                CloseWithMessage(ModalDialogResult.Error, resultMessage);
            }
        }


        /// <summary>
        /// Empty school type and class values tell SetBSAMode to switch the mode off. Every ID is
        /// tried even after a failure.
        /// </summary>
        private void SetBsaModusOff()
        {
            List<string> distinctPcGroups = new List<string>();
            int nCountCall = IDPARAMS.Count;
            int nCountSuccessful = 0;

            foreach (int idParam in IDPARAMS)
            {
                string temp;
                if (spRibbonHelper.SetBSAMode(idParam, string.Empty, string.Empty, out temp))
                {
                    nCountSuccessful++;
                }

                // Messages are collected whether or not the call succeeded, and duplicates are
                // kept.
                distinctPcGroups.Add(temp);
            }

            string output = string.Format("Selbstanmeldung wurde ausgeschaltet für: {0}", string.Join(", ", distinctPcGroups.ToArray()));

            // The dialog closes with OK only if every call succeeded. For example, with 3 IDs and
            // 2 successes it closes with Error but still lists all three messages.
            if (nCountCall == nCountSuccessful)
            {
                CloseWithMessage(ModalDialogResult.OK, output);
            }
            else
            {
                CloseWithMessage(ModalDialogResult.Error, output);
            }
        }

        #endregion Privat methods

    }
}
