/*
 * Shows the classes chosen in the dialog's selected IDs as a tree (school type, then class, then
 * student), collects the user names of those students, and on submit sets one password for all of
 * them through the user directory service. Page_Load builds the tree and fills studentUserNames on
 * every request, including the postback, so btnSubmit_Click can read the list in the same request.
 * The password is either the typed value or the student default from the settings service, and it
 * must meet the PasswordLength setting. Every exit goes through CloseWithMessage, which sends a
 * script that closes the modal dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using obvoTix.School.SPRibbon.Helper;
using System.Web;
using obvoTix.School.SPRibbon.Configuration;
using obvoTix.ServiceReferences.CommonService;

namespace obvoTix.School.SPRibbon.Layouts.obvoTix.School.SPRibbon
{
    public partial class UserPasswordReset : obvoTixDialogPageBage
    {
        private SPRibbonHelper spRibbonHelper = new SPRibbonHelper();
        private CommonServiceClient CommonService = WebServicesConfiguration.CommonService;
        public int ClassID;

        /// <summary>
        /// Null until BuildTreeViewOfSelectedItems runs. It is an instance field, so it does not
        /// survive between requests and is rebuilt on each load.
        /// </summary>
        private List<string> studentUserNames = null;
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before the button handlers on a postback, which is what refills
            // studentUserNames before btnSubmit_Click uses it.
            PreparePage();
        }

        private void PreparePage()
        {
            if (IDPARAMS.Count > 0)
            {
                // In Password mode the text box does not render its value back to the browser, so
                // the typed password is not echoed after a postback.
                txtNewPasswordInput.TextMode = TextBoxMode.Password;

                BuildTreeViewOfSelectedItems(IDPARAMS);

                // Index 0 of getPasswordConfig is the student default, so the label shows the
                // password that an empty input would fall back to.
                lblDefaultPassword.Text = getPasswordConfig()[0].ToString();
            }
            else
            {
                // With no IDs there is nothing to reset, and CloseWithMessage ends the response
                // here.
                CloseWithMessage(global::obvoTix.Shared.Enums.ModalDialogResult.Cancel, "Bitte wiederholen Sie den Vorgang (Es wurden keine Klassen gewählt)");
            }
        }

        private void BuildTreeViewOfSelectedItems(List<int> IDPARAMS)
        {
            using (SPSite currentSite = new SPSite("https://schule/schulkonsole/"))
            using (SPWeb spWeb = currentSite.OpenWeb())
            {


                studentUserNames = new List<string>();
                SPList listClasses = spWeb.GetList("/schulkonsole/Lists/Klassen");

                if (listClasses == null)
                {
                    CloseWithMessage(global::obvoTix.Shared.Enums.ModalDialogResult.Cancel, "Bitte wiederholen Sie den Vorgang (Es wurden keine Klassen gewählt)");
                    return;
                }

                // Keeps only the classes whose ID was passed in, sorted by title. The query is
                // lazy, so it runs again each time PrepareClassNodes enumerates it (once per
                // school type).
                IOrderedEnumerable<SPListItem> classListItems = listClasses.Items.OfType<SPListItem>()
                    .Where(li => IDPARAMS.Any(i => i.Equals(li.ID)))
                    .OrderBy(li => li.Title);
                // Picks one class per distinct SchoolType value to stand for that type. For
                // example, classes 5a and 5b of one type and 7c of another give [5a, 7c].
                List<SPListItem> schooltypeItems = classListItems
                        .GroupBy(test => test[FieldNames.SchoolType].ToString())
                        .Select(grp => grp.First())
                        .ToList();

                //Alle Schüler
                List<SPListItem> studentListItems = spRibbonHelper.GetAllStudents();

                // A single root node whose text is the FieldNames.SchoolType constant. All school
                // type nodes hang under it.
                tvOverview.Nodes.Add(
                    new TreeNode(FieldNames.SchoolType, string.Empty)
                    {
                        NavigateUrl = string.Empty,
                        SelectAction = TreeNodeSelectAction.None
                    }
                );

                TreeNode topNode = tvOverview.Nodes[0];
                TreeNode schoolTypeNode = null;
                TreeNode classdNode = null;
                string schoolTypeTitle = string.Empty;

                // The ref arguments come back holding the last nodes and title that were built.
                // Nothing after this call reads them.
                PrepareSchoolTypeNodes(classListItems, schooltypeItems, studentListItems, topNode, studentUserNames, ref schoolTypeNode, ref classdNode, ref schoolTypeTitle);

                tvOverview.DataBind();
            }
        }

        private static void PrepareSchoolTypeNodes(IOrderedEnumerable<SPListItem> classListItems, List<SPListItem> schooltypeItems, List<SPListItem> studentListItems, TreeNode topNode, List<string> studentUserNames, ref TreeNode schoolTypeNode, ref TreeNode classdNode, ref string schoolTypeTitle)
        {
            foreach (SPListItem item in schooltypeItems)
            {
                // The node text is the lookup title, while the grouping above used the raw field
                // string.
                schoolTypeTitle = GetSchoolTypeTitleFromClass(item);
                schoolTypeNode = new TreeNode(schoolTypeTitle)
                {
                    SelectAction = TreeNodeSelectAction.None
                };
                topNode.ChildNodes.Add(schoolTypeNode);
                // Each pass scans every selected class and keeps the ones of this school type. The
                // cost grows with the number of types times the number of classes.
                classdNode = PrepareClassNodes(classListItems, studentListItems, studentUserNames, schoolTypeNode, classdNode, schoolTypeTitle);
                }
        }

        private static TreeNode PrepareClassNodes(IOrderedEnumerable<SPListItem> classListItems, List<SPListItem> studentListItems, List<string> studentUserNames, TreeNode schoolTypeNode, TreeNode classdNode, string schoolTypeTitle)
        {
            foreach (SPListItem item in classListItems)
            {
                // The type is compared by lookup title, so classes of the same type land under the
                // same node in title order.
                if (GetSchoolTypeTitleFromClass(item) != schoolTypeTitle)
                    continue;

                classdNode = new TreeNode(item.Title)
                {
                    SelectAction = TreeNodeSelectAction.None
                };
                schoolTypeNode.ChildNodes.Add(classdNode);
                PrepareStudentNodes(studentListItems, classdNode, item, studentUserNames);
                // Classes start folded, so only school types and class names show until a class is
                // expanded.
                classdNode.Collapse();
            }

            // This is the last class node created, or the incoming value if no class matched this
            // school type.
            return classdNode;
        }

        private static void PrepareStudentNodes(List<SPListItem> studentListItems, TreeNode classdNode, SPListItem item, List<string> studentUserNames)
        {
            foreach (SPListItem studentItem in studentListItems)
            {
                // A student belongs to a class when the lookup title of its class field equals the
                // class item's Title. The match uses title text, not ID. Students with no class
                // are skipped.
                if (studentItem[FieldNames.Class] == null || new SPFieldLookupValue(studentItem[FieldNames.Class].ToString()).LookupValue != item.Title)
                    continue;

                // A student without a user name still appears in the tree but is never passed to
                // setPassword.
                if (studentItem["Benutzername"] != null)
                    studentUserNames.Add(studentItem["Benutzername"].ToString());
                // Shown as "last, first". A missing name field makes ToString throw.
                string studentFullName = studentItem[FieldNames.LastName].ToString() + ", " + studentItem[FieldNames.FirstName].ToString();
                TreeNode studentNode = new TreeNode(studentFullName)
                {
                    SelectAction = TreeNodeSelectAction.None
                };
                classdNode.ChildNodes.Add(studentNode);
            }
        }

        private static string GetSchoolTypeTitleFromClass(SPListItem item)
        {
            // SPFieldLookupValue parses the stored "id;#title" lookup string. A null Schulart
            // value throws on ToString.
            SPFieldLookupValue splv = new SPFieldLookupValue(item["Schulart"].ToString());
            return splv.LookupValue;
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
         
            try
            {
                string newPassword = txtNewPasswordInput.Text;
                // An empty input means "use the configured student default". A typed value is only
                // checked against the minimum length.
                if (newPassword != null && newPassword.Length > 0)
                {
                    if (newPassword.Length < getPasswordLength()) throw new Exception("Bitte geben Sie ein längeres Passwort ein!");
                }
                else
                {
                    List<string> PasswordConfig = getPasswordConfig();
                    newPassword = PasswordConfig[0].ToString();
                    // The default is checked as well, so a too-short setting stops the reset
                    // before any account changes.
                    if (newPassword.Length < getPasswordLength()) throw new Exception("Das standardmäßig hinterlegte Passwort ist zu kurz!");
                }

                // Accounts are set one by one. If a call throws, the accounts already changed keep
                // the new password and the rest are left as they were.
                for (int i = 0; i < studentUserNames.Count; i++) {
                    WebServicesConfiguration.UserDirectoryServiceClient.setPassword(studentUserNames[i], newPassword);
                }
                CloseWithMessage(global::obvoTix.Shared.Enums.ModalDialogResult.Ok, "Die Kennwörter der Schüler wurden erfolgreich geändert.");
            }
            catch (Exception ex) {
                // Any failure leaves the dialog open and shows the exception text in the error
                // label.
                lblError.Text = ex.Message;
                lblError.Visible = true;
            }
        }

        private List<string> getPasswordConfig()
        {
            List<string> PasswordConfig = new List<string>();
            string TeacherDefaultPassword = CommonService.GetSettingItem("TeacherDefaultPassword").ToString();
            string StudentDefaultPassword = CommonService.GetSettingItem("StudentDefaultPassword").ToString();

            // The order is the contract: index 0 is the student default and index 1 is the teacher
            // default. Both settings are fetched on every call.
            PasswordConfig.Add(StudentDefaultPassword); //0
            PasswordConfig.Add(TeacherDefaultPassword); //1

            return PasswordConfig;
        }

        private int getPasswordLength() { 
            // Convert.ToInt32 turns a null setting into 0 (no minimum) and throws on text that is
            // not a number.
            int passwordLength = Convert.ToInt32(CommonService.GetSettingItem("PasswordLength"));

            return passwordLength;
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            CloseWithMessage(global::obvoTix.Shared.Enums.ModalDialogResult.Cancel, "Kennwörter Änderung abgebrochen");
        }

        protected void CloseWithMessage(global::obvoTix.Shared.Enums.ModalDialogResult resT, string Message)
        {
            // Double quotes are removed because the message is placed inside a JavaScript string
            // literal below. If only whitespace or quotes remain, a fallback text is used.
            string msgM = string.Format("{0}", Message).Trim().Replace("\"", string.Empty);

            if (string.IsNullOrEmpty(msgM))
            {
                msgM = "keine weiteren Details";
            }

            // Discards any page output already buffered, so the response holds only the closing
            // script.
            Page.Response.Clear();
            switch (resT)
            {
                case global::obvoTix.Shared.Enums.ModalDialogResult.Cancel:
                    // Cancel maps to 0, Ok to 1 and Error to -1. A null or empty Message sends
                    // null instead of the cleaned text.
                    Page.Response.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "<script type=\"text/javascript\">window.frameElement.commonModalDialogClose({0}, {1});</script>", 0, string.IsNullOrEmpty(Message) ? "null" : string.Format("\"{0}\"", msgM)));
                    break;
                case global::obvoTix.Shared.Enums.ModalDialogResult.Ok:
                    Page.Response.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "<script type=\"text/javascript\">window.frameElement.commonModalDialogClose({0}, {1});</script>", 1, string.IsNullOrEmpty(Message) ? "null" : string.Format("\"{0}\"", msgM)));
                    break;
                case global::obvoTix.Shared.Enums.ModalDialogResult.Error:
                    Page.Response.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "<script type=\"text/javascript\">window.frameElement.commonModalDialogClose({0}, {1});</script>", -1, string.IsNullOrEmpty(Message) ? "null" : string.Format("\"{0}\"", msgM)));
                    break;
            }
            Page.Response.Flush();
            // Ending the response stops the rest of the page life cycle, so no page markup follows
            // the script.
            Page.Response.End();
        }

        /// <summary>
        /// Has no body. The new password is read only in btnSubmit_Click.
        /// </summary>
        protected void txtNewPasswordInput_TextChanged(object sender, EventArgs e)
        {
        }
    }
}
