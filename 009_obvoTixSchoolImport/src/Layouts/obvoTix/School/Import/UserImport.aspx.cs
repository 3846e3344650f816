/*
 * Imports students or teachers from an uploaded delimited text file and also shows a report of
 * earlier imports, all on one SharePoint layouts page. The importType query value picks the mode,
 * and Page_Load sets the menu tab and panels to match. The upload step splits the file into a raw
 * DataTable and stores it in session. The preview step maps the chosen columns, plus the school
 * type and class sources, onto named columns and replaces the session table with the result.
 * Submit reads those named columns into DTOs, sends each one through a ServiceConnector and
 * records it in ImportLog, then redirects to the job queue. Page fields reset on every request, so
 * the steps share their data only through session keys.
 */
using obvoTix.Shared.Models;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Threading;
using obvoTix.School.Import.Configuration;
using obvoTix.School.Import.lib;
using System.Text.RegularExpressions;

namespace obvoTix.School.Import.Layouts.obvoTix.School.Import
{
    /// <summary>
    /// Wizard page for the import. Every handler branches on currentImportType, which Page_Load
    /// sets again from the query string on each request.
    /// </summary>
    public class UserImport : LayoutsPageBase
    {
        /// <summary>
        /// Set at the start of each submit to the short date, a hyphen and the long time, with
        /// colons replaced by hyphens.
        /// </summary>
        public String LogTime;

        /// <summary>
        /// Student, Teacher or Undefined. It is set in Page_Load before any event handler runs, and
        /// reporting or an unknown query value gives Undefined.
        /// </summary>
        private ImportType currentImportType;
        /// <summary>
        /// Built from the posted file name during upload. Its ComputedHash is kept in session as
        /// "fileHash" for ImportLog entries.
        /// </summary>
        private global::obvoTix.School.Import.lib.Hash fileHash;
        /// <summary>
        /// Column count of the widest uploaded line. It is only non-zero inside the upload handler
        /// of the request that read the file, because the page instance is rebuilt per request.
        /// </summary>
        private int maxImportFileCols = 0;

        /// <summary>
        /// Shared status label. Every catch block and validation failure writes its red, bold
        /// "Fehler" message here.
        /// </summary>
        protected System.Web.UI.WebControls.Label lbl_Status;
        protected System.Web.UI.WebControls.Menu mTab;
        protected System.Web.UI.WebControls.Wizard wSteps;
        protected System.Web.UI.WebControls.WizardStep FileUpload;
        protected System.Web.UI.WebControls.TextBox txt_Delimiter;
        protected System.Web.UI.WebControls.FileUpload ImportFile;
        protected System.Web.UI.WebControls.Button PreviewButton;
        protected System.Web.UI.WebControls.WizardStep Target;
        protected System.Web.UI.WebControls.RadioButton SelectSchool;
        protected System.Web.UI.WebControls.RadioButton ImportSchool;
        protected System.Web.UI.WebControls.RadioButton ManualSchool;
        protected System.Web.UI.WebControls.DropDownList ddl_SchoolType;
        protected System.Web.UI.WebControls.DropDownList ddl_SchoolTypeImport;
        protected System.Web.UI.WebControls.TextBox txt_SchoolType;
        protected System.Web.UI.WebControls.Panel classPanel;
        protected System.Web.UI.WebControls.RadioButton SelectClass;
        protected System.Web.UI.WebControls.RadioButton ImportClass;
        protected System.Web.UI.WebControls.RadioButton ManualClass;
        protected System.Web.UI.WebControls.DropDownList ddl_SchoolClass;
        protected System.Web.UI.WebControls.DropDownList ddl_SchoolClassImport;
        protected System.Web.UI.WebControls.TextBox txt_Class;
        protected System.Web.UI.WebControls.WizardStep ImportSettings;
        /// <summary>
        /// Column-mapping dropdowns hold 1-based column numbers as values. The optional ones also
        /// carry a "-" item with value "0", which means not mapped.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ddl_Firstname;
        protected System.Web.UI.WebControls.DropDownList ddl_Lastname;
        protected System.Web.UI.WebControls.Panel InitialsPanel;
        protected System.Web.UI.WebControls.DropDownList ddl_Initials;
        protected System.Web.UI.WebControls.DropDownList ddl_Username;
        protected System.Web.UI.WebControls.CheckBox chk_GenerateUsername;
        protected System.Web.UI.WebControls.DropDownList ddl_Password;
        protected System.Web.UI.WebControls.TextBox tbPassword;
        protected System.Web.UI.WebControls.DropDownList ddl_EMail;
        protected System.Web.UI.WebControls.DropDownList ddl_UserID;
        /// <summary>
        /// The three Yes/No pairs feed ExpirePasswordNow, UserCannotChangePassword and
        /// PasswordNeverExpires on every imported DTO. Only the Yes button of each pair is read.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButton ChangePasswordYes;
        protected System.Web.UI.WebControls.RadioButton ChangePasswordNo;
        protected System.Web.UI.WebControls.RadioButton NeverChangePasswordYes;
        protected System.Web.UI.WebControls.RadioButton NeverChangePasswordNo;
        protected System.Web.UI.WebControls.RadioButton NeverExpirePasswordYes;
        protected System.Web.UI.WebControls.RadioButton NeverExpirePasswordNo;
        protected System.Web.UI.WebControls.WizardStep Preview;
        protected System.Web.UI.WebControls.GridView csvOutPut;
        protected System.Web.UI.WebControls.Panel ReportingPanel;
        protected System.Web.UI.WebControls.GridView ReportingGrid;
        protected System.Web.UI.WebControls.Label lbl_Preview;
        protected System.Web.UI.WebControls.GridView PreviewGrid;

        #region "Webservices"

        /// <summary>
        /// Web service client. It is only used here for GetSchoolUrl, which forms the job queue
        /// redirect target after an import.
        /// </summary>
        private global::obvoTix.ServiceReferences.CommonService.CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

        #endregion

        /// <summary>
        /// Sets up mode, tab and control visibility on every request, before wizard and button
        /// events run.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // A first visit clears any import table left from an earlier session, so the upload
            // handler's "already loaded" shortcut does not fire on stale data.
            if (!IsPostBack) this.Session.Add("StudentsImport", null);

            // With no importType the page redirects to itself with importType=student, using "&"
            // or "?" depending on whether a query string already exists. This guarantees that
            // later URLs contain a "?", which mTab_MenuItemClick relies on.
            if (String.IsNullOrEmpty(Request.QueryString["importType"]))
            {
                currentImportType = ImportType.Student;

                // Passing true ends the response, so code below is not reached on this request.
                HttpContext.Current.Response.Redirect(HttpContext.Current.Request.RawUrl + (HttpContext.Current.Request.RawUrl.Contains("?") ? "&" : "?") + "importType=student", true);
                HttpContext.Current.Response.End();
            }

            // Comparison is case-insensitive, and menu items 0, 1 and 2 mark the student, teacher
            // and reporting tabs.
            if (Request.QueryString["importType"].ToString().ToLower() == "student")
            {
                currentImportType = ImportType.Student;
                mTab.Items[0].Selected = true;
            }
            else if (Request.QueryString["importType"].ToString().ToLower() == "teacher")
            {
                currentImportType = ImportType.Teacher;
                mTab.Items[1].Selected = true;
            }
            else if (Request.QueryString["importType"].ToString().ToLower() == "reporting")
            {
                // Reporting hides the wizard and builds the report table. The mode is Undefined,
                // so none of the import branches below or in the handlers run.
                currentImportType = ImportType.Undefined;
                mTab.Items[2].Selected = true;
                wSteps.Visible = false;
                ReportingPanel.Visible = true;
                generateReport();
            }
            else
            {
                // An unrecognised importType only shows an error. Mode stays Undefined and the
                // wizard remains visible.
                lbl_Status.ForeColor = Color.Red;
                lbl_Status.Font.Bold = true;
                lbl_Status.Visible = true;
                lbl_Status.Text = "Fehler: Url Parameter ist nicht erkannt worden!";

                currentImportType = ImportType.Undefined;
            }
            
            // Teachers have no class but do have initials. Students are the reverse.
            if (currentImportType == ImportType.Teacher)
            {
                classPanel.Visible = false;
                InitialsPanel.Visible = true;
            }
            
            if (currentImportType == ImportType.Student)
            {
                classPanel.Visible = true;
                InitialsPanel.Visible = false;
            }

            // Shows the control for the chosen school type source: list dropdown, manual text, or
            // file column.
            if (SelectSchool.Checked)
            {
                ddl_SchoolType.Visible = true;
                txt_SchoolType.Visible = false;
                ddl_SchoolTypeImport.Visible = false;

                // Rebinds the school type list on every load and restores the previously selected
                // index, so the selection survives postbacks.
                getSchoolTypes(ddl_SchoolType.SelectedIndex);
            }
            else if (ManualSchool.Checked)
            {
                txt_SchoolType.Visible = true;
                ddl_SchoolType.Visible = false;
                ddl_SchoolTypeImport.Visible = false;
            }
            else if (ImportSchool.Checked)
            {
                txt_SchoolType.Visible = false;
                ddl_SchoolType.Visible = false;
                ddl_SchoolTypeImport.Visible = true;
            }

            // Same switch for the class source. The class list is only loaded on first visit, and
            // later reloads come from updateSchoolClasses.
            if (SelectClass.Checked)
            {
                ddl_SchoolClass.Visible = true;
                txt_Class.Visible = false;
                ddl_SchoolClassImport.Visible = false;

                // Passes sender and e through only because updateSchoolClasses has an
                // event-handler signature.
                if (!IsPostBack) updateSchoolClasses(sender, e);
            }
            else if (ManualClass.Checked)
            {
                txt_Class.Visible = true;
                ddl_SchoolClass.Visible = false;
                ddl_SchoolClassImport.Visible = false;
            }
            else if (ImportClass.Checked)
            {
                txt_Class.Visible = false;
                ddl_SchoolClass.Visible = false;
                ddl_SchoolClassImport.Visible = true;
            }
        }

        /// <summary>
        /// Handles the upload step by reading the file into raw rows, storing them in session and
        /// filling every mapping dropdown with one item per column.
        /// </summary>
        protected void firstPreviewButtonClick(object sender, EventArgs e)
        {
            if (!ImportFile.HasFile)
            {
                if (this.Session["StudentsImport"] != null)
                {
                    // "Import ausführen" wird geklickt, Preview wird nicht neu geladen.
                    return;
                }

                lbl_Status.ForeColor = Color.Red;
                lbl_Status.Font.Bold = true;
                lbl_Status.Visible = true;
                lbl_Status.Text = "Bitte geben Sie eine Datei an!";

                return;
            }

            // Both the name and its hash go into session so that ImportLog entries written at
            // submit can identify the source file.
            String filename = ImportFile.PostedFile.FileName;

            // The hash is built from the posted file name, not from the file contents.
            fileHash = new Hash(filename);

            this.Session.Add("fileName", ImportFile.PostedFile.FileName);
            this.Session.Add("fileHash", fileHash.ComputedHash);

            // Reads with the server's default ANSI code page. Files in another encoding may show
            // altered umlauts.
            StreamReader fileReader = new StreamReader(ImportFile.PostedFile.InputStream, Encoding.Default);
            List<string[]> fileLines = GeneratePreview(fileReader);

            DataTable previewTable = new DataTable();
            DataTable importTable = new DataTable();

            // Preview shows at most the first three lines, while the import table keeps all of
            // them.
            int colCount = 0;
            int previewRowCount = 3;

            foreach (string[] line in fileLines)
            {
                // The widest line sets the column count, for example lines of 4, 6 and 5 fields
                // give 6 columns named "Spalte 1" to "Spalte 6".
                if (line.Length > colCount) colCount = line.Length;
            }

            for (int p = 0; p < colCount; p++)
            {
                previewTable.Columns.Add("Spalte " + (p + 1));
                importTable.Columns.Add("Spalte " + (p + 1));
            }

            // Shorter lines fill only their leading columns and leave the rest empty. No line can
            // be wider than colCount.
            foreach (string[] line in fileLines)
            {
                importTable.Rows.Add(line);
            }

            // Stops once three rows are in, so a 2-line file shows 2 rows and a 50-line file shows
            // 3.
            foreach (string[] line in fileLines)
            {
                previewTable.Rows.Add(line);

                if (previewTable.Rows.Count == previewRowCount) break;
            }

            // Must be set before the getMaximumColumnListItems calls below, otherwise every
            // dropdown would be left empty.
            maxImportFileCols = colCount;

            // Both keys receive the same raw table. "StudentsImport" is replaced by the mapped
            // table in ViewPreview, while "StudentsImportFile" keeps the raw rows for re-mapping.
            this.Session.Add("StudentsImport", importTable);
            this.Session.Add("StudentsImportFile", importTable);

            PreviewGrid.DataSource = previewTable;
            PreviewGrid.DataBind();
            PreviewGrid.Visible = true;

            PreviewButton.Text = "Datei aktualisieren";
            lbl_Preview.Visible = true;
            
            // Each dropdown gets its own array from a fresh call, so no ListItem instance is
            // shared between two lists.
            ddl_SchoolTypeImport.Items.Clear();
            ddl_SchoolTypeImport.Items.AddRange(getMaximumColumnListItems());

            ddl_SchoolClassImport.Items.Clear();
            ddl_SchoolClassImport.Items.AddRange(getMaximumColumnListItems());

            ddl_Firstname.Items.Clear();
            ddl_Firstname.Items.AddRange(getMaximumColumnListItems());
            // Default mapping is first name from column 1 and last name from column 2.
            ddl_Firstname.SelectedValue = "1";

            ddl_Lastname.Items.Clear();
            ddl_Lastname.Items.AddRange(getMaximumColumnListItems());
            // A one-column file has no value "2", so the setter throws and last name falls back to
            // column 1.
            try
            {
                ddl_Lastname.SelectedValue = "2";
            }
            catch
            {
                ddl_Lastname.SelectedValue = "1";
            }
                        
            ddl_Initials.Items.Clear();
            ddl_Initials.Items.AddRange(getMaximumColumnListItems());
            // Optional fields get the "-" item with value "0" appended after the column items and
            // selected by default.
            ddl_Initials.Items.Add(new ListItem("-", "0"));
            ddl_Initials.SelectedValue = "0";

            ddl_Username.Items.Clear();
            ddl_Username.Items.AddRange(getMaximumColumnListItems());
            ddl_Username.Items.Add(new ListItem("-", "0"));
            ddl_Username.SelectedValue = "0";

            ddl_Password.Items.Clear();
            ddl_Password.Items.AddRange(getMaximumColumnListItems());
            ddl_Password.Items.Add(new ListItem("-", "0"));
            ddl_Password.SelectedValue = "0";

            ddl_EMail.Items.Clear();
            ddl_EMail.Items.AddRange(getMaximumColumnListItems());
            ddl_EMail.Items.Add(new ListItem("-", "0"));
            ddl_EMail.SelectedValue = "0";

            ddl_UserID.Items.Clear();
            ddl_UserID.Items.AddRange(getMaximumColumnListItems());
            ddl_UserID.Items.Add(new ListItem("-", "0"));
            ddl_UserID.SelectedValue = "0";
        }



        /// <summary>
        /// Builds "Spalte n" items valued "n" for n from 1 to maxImportFileCols, so 3 columns give
        /// values "1", "2" and "3". It returns an empty array when the count is 0.
        /// </summary>
        private ListItem[] getMaximumColumnListItems()
        {
            List<ListItem> items = new List<ListItem>();

            for (int i = 0; i < maxImportFileCols; i++)
            {
                items.Add(new ListItem("Spalte " + (i + 1), (i + 1).ToString()));
            }

            return items.ToArray();
        }

        /// <summary>
        /// Menu item values "0", "1" and "2" redirect to the student, teacher and reporting modes.
        /// </summary>
        protected void mTab_MenuItemClick(object sender, MenuEventArgs e)
        {
            int selectedIndex = int.Parse(e.Item.Value);

            if (selectedIndex == 0)
            {
                // Cuts the URL at the first "?" and appends a fresh query. Page_Load's redirect
                // ensures a "?" is present by the time the menu can be clicked.
                HttpContext.Current.Response.Redirect(HttpContext.Current.Request.RawUrl.Remove(HttpContext.Current.Request.RawUrl.IndexOf('?')) + "?importType=student", true);
                HttpContext.Current.Response.End();
            }
            if (selectedIndex == 1)
            {
                HttpContext.Current.Response.Redirect(HttpContext.Current.Request.RawUrl.Remove(HttpContext.Current.Request.RawUrl.IndexOf('?')) + "?importType=teacher", true);
                HttpContext.Current.Response.End();
            }
            if (selectedIndex == 2)
            {
                HttpContext.Current.Response.Redirect(HttpContext.Current.Request.RawUrl.Remove(HttpContext.Current.Request.RawUrl.IndexOf('?')) + "?importType=reporting", true);
                HttpContext.Current.Response.End();
            }
        }

        /// <summary>
        /// Makes a name usable as a username or short name. It drops the characters \ / : * ? "
        /// &lt; &gt; |, turns spaces into hyphens and spells out German umlauts and ß. Null or
        /// empty input is returned unchanged.
        /// </summary>
        private static string RemoveSpecialCharacters(string FolderName)
        {
            if (String.IsNullOrEmpty(FolderName)) return FolderName;

            // Example: "Klasse 5ä/b" loses "/" to become "Klasse 5äb", then the space becomes
            // "Klasse-5äb", then "Klasse-5aeb".
            string retVal = Regex.Replace(FolderName, @"[\\/:*?""<>|]", string.Empty);

            // Replacements run after the regex, so a hyphen produced here is never removed.
            retVal = retVal.Replace(" ", "-");
            retVal = retVal.Replace("ä", "ae");
            retVal = retVal.Replace("ö", "oe");
            retVal = retVal.Replace("ü", "ue");
            retVal = retVal.Replace("ß", "ss");
            retVal = retVal.Replace("Ä", "Ae");
            retVal = retVal.Replace("Ö", "Oe");
            retVal = retVal.Replace("Ü", "Ue");

            return retVal;
        }

        /// <summary>
        /// Final wizard step. It turns the mapped session table into DTOs and hands them to the
        /// student or teacher import routine.
        /// </summary>
        protected void wSteps_SubmitButtonClick(object sender, WizardNavigationEventArgs e)
        {
            try
            {
                // Example value: "01.02.2024-13-45-07" for the German short date format, with
                // colons in the time swapped for hyphens.
                LogTime = DateTime.Now.ToShortDateString() + "-" + DateTime.Now.ToLongTimeString().Replace(":", "-");

                global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "INIT", "== INITIERE NEUEN IMPORT-PROZESS ==", global::obvoTix.School.Import.Communication.LogLevels.Information, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);
                lbl_Status.Text = "";
                lbl_Status.Visible = false;

                // Columns are read by name below, so this must be the mapped table from
                // ViewPreview. The raw "Spalte n" table would throw on the first lookup, and the
                // catch would show that error.
                DataTable FileImport = (DataTable)this.Session["StudentsImport"];

                if (currentImportType == ImportType.Student)
                {
                    List<DtoStudent> studentCollection = new List<DtoStudent>();

                    // Each row becomes one DtoStudent, and the form-level password options are
                    // copied onto every student alike.
                    foreach (DataRow inputRow in FileImport.Rows)
                    {
                        global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "INIT", "Lade Schüler " + inputRow["Vorname"].ToString() + " " + inputRow["Nachname"].ToString() + "...", global::obvoTix.School.Import.Communication.LogLevels.Information, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);
                        DtoStudent tmpStudent = new DtoStudent();
                        tmpStudent.Firstname = inputRow["Vorname"].ToString();
                        tmpStudent.Lastname = inputRow["Nachname"].ToString();
                        tmpStudent.Username = RemoveSpecialCharacters(inputRow["Benutzername"].ToString());
                        tmpStudent.eMail = inputRow["E-Mail"].ToString();
                        tmpStudent.Password = inputRow["Passwort"].ToString();
                        tmpStudent.SchoolClass = inputRow["Schulklasse"].ToString();
                        tmpStudent.School = inputRow["Schulart"].ToString();

                        // ChangePasswordYes becomes ExpirePasswordNow, so the user must set a new
                        // password at next logon.
                        if (ChangePasswordYes.Checked) tmpStudent.ExpirePasswordNow = true;
                        else tmpStudent.ExpirePasswordNow = false;
                        tmpStudent.UserCannotChangePassword = NeverChangePasswordYes.Checked;
                        tmpStudent.PasswordNeverExpires = NeverExpirePasswordYes.Checked;

                        // The length test always passes, so whenever no password column is mapped
                        // (value "0") the typed password replaces the row value, even when it is
                        // empty.
                        if (tbPassword.Text.Length >= 0 && Convert.ToInt32(ddl_Password.SelectedValue) == 0)
                        {
                            tmpStudent.Password = tbPassword.Text;
                        }

                        // Remove special Chars -- May breaks something with class.SchoolType and underscore
                        if (!String.IsNullOrEmpty(tmpStudent.SchoolClass)) tmpStudent.SchoolClass = global::obvoTix.School.Import.Communication.DirectoryService.RemoveSpecialCharacters(tmpStudent.SchoolClass);

                        tmpStudent.Enabled = true;

                        studentCollection.Add(tmpStudent);
                    }

                    // All rows are collected first and then imported in one long operation.
                    addStudentsToList(studentCollection);
                }

                if (currentImportType == ImportType.Teacher)
                {
                    List<DtoTeacher> teacherCollection = new List<DtoTeacher>();
                    foreach (DataRow inputRow in FileImport.Rows)
                    {
                        // Teacher rows use the teacher column layout, which has "Kürzel" and no
                        // "Schulklasse".
                        global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "INIT", "Lade Lehrer " + inputRow["Vorname"].ToString() + " " + inputRow["Nachname"].ToString() + "...", global::obvoTix.School.Import.Communication.LogLevels.Information, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);
                        DtoTeacher tmpTeacher = new DtoTeacher();
                        tmpTeacher.Firstname = inputRow["Vorname"].ToString();
                        tmpTeacher.Lastname = inputRow["Nachname"].ToString();
                        tmpTeacher.Initials = inputRow["Kürzel"].ToString();
                        tmpTeacher.Username = RemoveSpecialCharacters(inputRow["Benutzername"].ToString());
                        tmpTeacher.eMail = inputRow["E-Mail"].ToString();
                        tmpTeacher.Password = inputRow["Passwort"].ToString();
                        tmpTeacher.School = inputRow["Schulart"].ToString();

                        if (ChangePasswordYes.Checked) tmpTeacher.ExpirePasswordNow = true;
                        else tmpTeacher.ExpirePasswordNow = false;
                        tmpTeacher.UserCannotChangePassword = NeverChangePasswordYes.Checked;
                        tmpTeacher.PasswordNeverExpires = NeverExpirePasswordYes.Checked;

                        // Same rule as for students: with no password column mapped, the text box
                        // value is used for every teacher.
                        if (tbPassword.Text.Length >= 0 && Convert.ToInt32(ddl_Password.SelectedValue) == 0)
                        {
                            tmpTeacher.Password = tbPassword.Text;
                        }

                        tmpTeacher.Enabled = true;

                        teacherCollection.Add(tmpTeacher);
                    }
                    addTeacherToList(teacherCollection);
                }
            }
            catch (Exception ex)
            {
                // A thread abort raised by the long operation's redirect can reach this catch. Its
                // message is skipped in the log, but the label is still set.
                if (ex.Message.Trim() != "Der Thread wurde abgebrochen.") global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "INIT", ex.Message, global::obvoTix.School.Import.Communication.LogLevels.Error, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);

                lbl_Status.ForeColor = Color.Red;
                lbl_Status.Font.Bold = true;
                lbl_Status.Visible = true;
                lbl_Status.Text = "Fehler: " + ex.Message;
            }
        }

        /// <summary>
        /// Triggers work on entering wizard steps: step 1 reads the upload, and step 3 builds the
        /// mapped preview.
        /// </summary>
        protected void wSteps_NextButtonClick(object sender, WizardNavigationEventArgs e)
        {
            // Passing null EventArgs is fine because the upload handler does not use its event
            // arguments.
            if (e.NextStepIndex == 1) firstPreviewButtonClick(sender, null);

            if (e.NextStepIndex == 3)
            {
                ViewPreview();
            }
        }

        protected void wSteps_PreviousButtonClick(object sender, WizardNavigationEventArgs e)
        {
        }

        /// <summary>
        /// Grid editing works on the session table, so every change survives until submit reads it.
        /// </summary>
        protected void csvOutPut_RowEditing(object sender, GridViewEditEventArgs e)
        {
            csvOutPut.EditIndex = e.NewEditIndex;
            BindData();
        }

        /// <summary>
        /// Resetting EditIndex to -1 leaves edit mode without touching the session data.
        /// </summary>
        protected void csvOutPut_CancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // cancel the edit operation.
            csvOutPut.EditIndex = -1;
            BindData();
        }

        /// <summary>
        /// Writes the edited cells back into the mapped session table.
        /// </summary>
        protected void csvOutPut_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            // get the data table.
            DataTable dataSource = (DataTable)this.Session["StudentsImport"];

            // get the gridviewrow from the row index.
            GridViewRow row =  csvOutPut.Rows[e.RowIndex];

            // update the datasource that was in the session state.
            dataSource.Rows[row.DataItemIndex][0] = ((TextBox)row.Cells[1].Controls[0]).Text;
            // Grid cell 1 through 7 map to table columns 0 through 6, with cell 0 left out. Both
            // mapped layouts have exactly seven columns. DataItemIndex is the row's position in
            // the whole table, so edits land on the right row on any page.
            dataSource.Rows[row.DataItemIndex][1] = ((TextBox)row.Cells[2].Controls[0]).Text;
            dataSource.Rows[row.DataItemIndex][2] = ((TextBox)row.Cells[3].Controls[0]).Text;
            dataSource.Rows[row.DataItemIndex][3] = ((TextBox)row.Cells[4].Controls[0]).Text;
            dataSource.Rows[row.DataItemIndex][4] = ((TextBox)row.Cells[5].Controls[0]).Text;
            dataSource.Rows[row.DataItemIndex][5] = ((TextBox)row.Cells[6].Controls[0]).Text;
            dataSource.Rows[row.DataItemIndex][6] = ((TextBox)row.Cells[7].Controls[0]).Text;

            // put the session state back.
            this.Session["StudentsImport"] = dataSource;

            // refresh the grid.
            csvOutPut.EditIndex = -1;
            BindData();
        }

        /// <summary>
        /// Paging rebinds from the session table, so unsaved edits of other rows are not lost.
        /// </summary>
        protected void csvOutPut_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            csvOutPut.PageIndex = e.NewPageIndex;
            BindData();
        }

        /// <summary>
        /// Central rebind that all grid handlers use after changing edit index or page.
        /// </summary>
        private void BindData()
        {
            csvOutPut.DataSource = this.Session["StudentsImport"];
            csvOutPut.DataBind();
        }

        #region "Formular Functions"

        /// <summary>
        /// Fills the school type dropdown from the "Schularten" list, showing Title and storing the
        /// item ID as value, then restores the given index.
        /// </summary>
        protected void getSchoolTypes(int selectedIndex)
        {
            SPWeb webSchool = SPContext.Current.Web;
            SPList listSchoolTypes = webSchool.Lists["Schularten"];

            // On an empty list nothing is bound and the dropdown keeps its previous items.
            if (listSchoolTypes.ItemCount != 0)
            {
                SPListItemCollection schoolTypes = listSchoolTypes.Items;
                DataTable schoolTypesTable = schoolTypes.GetDataTable();

                ddl_SchoolType.DataSource = schoolTypesTable;
                // The column name strings come from the list's data table, so Title and ID must
                // exist as fields there.
                ddl_SchoolType.DataTextField = schoolTypesTable.Columns["Title"].ToString();
                ddl_SchoolType.DataValueField = schoolTypesTable.Columns["ID"].ToString();
                ddl_SchoolType.DataBind();
                // Page_Load passes the index from before the rebind, so the same position is
                // reselected when the list order is unchanged.
                ddl_SchoolType.SelectedIndex = selectedIndex;
            }
        }

        /// <summary>
        /// Refills the class dropdown with the classes of the selected school type. It only does so
        /// in student mode, and clears the dropdown in any mode.
        /// </summary>
        protected void updateSchoolClasses(object sender, EventArgs e)
        {
            ddl_SchoolClass.Items.Clear();
            // Teacher mode returns with an empty class list because teachers carry no class.
            if (currentImportType == ImportType.Student)
            {
                SPWeb webSchool = SPContext.Current.Web;
                SPList listSchoolClasses = webSchool.Lists["Klassen"];

                SPListItemCollection schoolClasses = listSchoolClasses.Items;

                if (schoolClasses.Count != 0)
                {
                    SPQuery query = new SPQuery();
                    // CAML query matching the lookup field text to the selected school type's
                    // title, sorted by title. SecurityElement.Escape keeps characters such as "&"
                    // or "<" from breaking the XML.
                    String queryString = "<OrderBy><FieldRef Name='Title' /></OrderBy><Where><Eq><FieldRef Name='SchulartenLookup' /><Value Type='Text'>" + System.Security.SecurityElement.Escape(ddl_SchoolType.SelectedItem.Text) + "</Value></Eq></Where>";
                    query.Query = queryString;

                    DataTable schoolClassesTable = listSchoolClasses.GetItems(query).GetDataTable();

                    // GetDataTable gives null when the query finds no items, and in that case the
                    // dropdown stays empty.
                    if (schoolClassesTable != null)
                    {
                        ddl_SchoolClass.DataSource = schoolClassesTable;
                        ddl_SchoolClass.DataTextField = schoolClassesTable.Columns["LinkTitle"].ToString();
                        ddl_SchoolClass.DataValueField = schoolClassesTable.Columns["ID"].ToString();
                        ddl_SchoolClass.DataBind();

                        foreach (ListItem listItem in ddl_SchoolClass.Items)
                        {
                            // Display text drops everything up to and including the first
                            // underscore, for example "GYMN_5a" shows as "5a". The value stays the
                            // item ID.
                            if (!String.IsNullOrEmpty(listItem.Text) && listItem.Text.Contains("_")) listItem.Text = listItem.Text.Remove(0, listItem.Text.IndexOf('_') + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checking "generate username" disables the username column dropdown.
        /// </summary>
        protected void CheckGenerateUsername(object sender, EventArgs e)
        {
            if (chk_GenerateUsername.Checked)
            {
                ddl_Username.Enabled = false;
            }
            else
            {
                ddl_Username.Enabled = true;
            }
        }

        /// <summary>
        /// A typed password disables the password column dropdown, and an empty text box enables it
        /// again.
        /// </summary>
        protected void CheckPassword(object sender, EventArgs e)
        {
            if (tbPassword.Text.Length > 0)
            {
                ddl_Password.Enabled = false;
            }
            else
            {
                ddl_Password.Enabled = true;
            }
        }

        /// <summary>
        /// Checks that school type and class are given, then maps the raw session table onto named
        /// columns. The session table is replaced by the result. The raw file table is kept under
        /// its own key, so a second preview maps the file again.
        /// </summary>
        protected void ViewPreview()
        {
            // Validation errors are thrown as exceptions with the user message and shown through
            // the catch at the end.
            try
            {
                lbl_Status.Text = "";
                lbl_Status.Visible = false;

                // A list-chosen school type needs a non-empty selected ID, and a manual one needs
                // text. A file column source is not checked.
                if (SelectSchool.Checked)
                {
                    if (ddl_SchoolType.SelectedValue == null || ddl_SchoolType.SelectedValue == String.Empty) throw new Exception("Bitte geben Sie eine Schulart an!");
                }
                if (ManualSchool.Checked && txt_SchoolType.Text == String.Empty) throw new Exception("Bitte geben Sie eine Schulart an!");

                if (currentImportType == ImportType.Student)
                {
                    if (SelectClass.Checked)
                    {
                        if (ddl_SchoolClass.SelectedValue == null || ddl_SchoolClass.SelectedValue == String.Empty) throw new Exception("Bitte geben Sie eine Schulklasse an!");
                    }
                    if (ManualClass.Checked && txt_Class.Text == String.Empty) throw new Exception("Bitte geben Sie eine Schulklasse an!");
                }

                // The mapped table is built fresh from the raw session table on each call.
                DataTable headerTable = new DataTable();
                DataTable inputTable = (DataTable)this.Session["StudentsImportFile"];

                if (currentImportType == ImportType.Student)
                {
                    headerTable.Columns.Clear();
                    headerTable.Columns.Add("Vorname");
                    headerTable.Columns.Add("Nachname");
                    headerTable.Columns.Add("Benutzername");
                    headerTable.Columns.Add("E-Mail");
                    headerTable.Columns.Add("Passwort");
                    headerTable.Columns.Add("Schulklasse");
                    headerTable.Columns.Add("Schulart");

                    foreach (DataRow inputRow in inputTable.Rows)
                    {
                        string[] tmpRow = new string[7];

                        // Dropdown values are 1-based, so value "1" reads column index 0 of the
                        // raw row.
                        tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_Firstname.SelectedValue) - 1].ToString().Trim(), 0);
                        tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_Lastname.SelectedValue) - 1].ToString().Trim(), 1);

                        // Fields mapped to "0" stay null in the row array and appear as empty
                        // cells.
                        if (Convert.ToInt32(ddl_Username.SelectedValue) > 0) tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_Username.SelectedValue) - 1].ToString().Trim(), 2);
                        if (Convert.ToInt32(ddl_EMail.SelectedValue) > 0) tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_EMail.SelectedValue) - 1].ToString().Trim(), 3);
                        if (Convert.ToInt32(ddl_Password.SelectedValue) > 0) tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_Password.SelectedValue) - 1].ToString().Trim(), 4);

                        if (SelectClass.Checked)
                        {
                            // For a list-chosen class the stored text is the class title after its
                            // first underscore, as returned by getSchoolClass, not the dropdown's
                            // display text.
                            tmpRow.SetValue(getSchoolClass(Convert.ToInt32(ddl_SchoolClass.SelectedValue.ToString())).Trim(), 5);
                        }
                        else if (ManualClass.Checked)
                        {
                            tmpRow.SetValue(txt_Class.Text.Trim(), 5);
                        }
                        else
                        {
                            tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_SchoolClassImport.SelectedValue) - 1].ToString().Trim(), 5);
                        }

                        if (SelectSchool.Checked)
                        {
                            // A list-chosen school type stores the type's "Kuerzel" field, not its
                            // title. Submit therefore receives that short value as the school
                            // name.
                            tmpRow.SetValue(getSchoolType(Convert.ToInt32(ddl_SchoolType.SelectedValue.ToString())).Trim(), 6);
                        }
                        else if (ManualSchool.Checked)
                        {
                            tmpRow.SetValue(txt_SchoolType.Text.Trim(), 6);
                        }
                        else
                        {
                            tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_SchoolTypeImport.SelectedValue) - 1].ToString().Trim(), 6);
                        }

                        headerTable.Rows.Add(tmpRow);
                    }
                }

                // Teacher layout puts initials at index 2 and shifts username, e-mail and password
                // one place right. The school type stays at index 6.
                if (currentImportType == ImportType.Teacher)
                {
                    headerTable.Columns.Add("Vorname");
                    headerTable.Columns.Add("Nachname");
                    headerTable.Columns.Add("Kürzel");
                    headerTable.Columns.Add("Benutzername");
                    headerTable.Columns.Add("E-Mail");
                    headerTable.Columns.Add("Passwort");
                    headerTable.Columns.Add("Schulart");

                    foreach (DataRow inputRow in inputTable.Rows)
                    {
                        string[] tmpRow = new string[7];

                        tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_Firstname.SelectedValue) - 1].ToString().Trim(), 0);
                        tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_Lastname.SelectedValue) - 1].ToString().Trim(), 1);

                        // The initials column is optional like the other "-" fields.
                        if (Convert.ToInt32(ddl_Initials.SelectedValue) > 0) tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_Initials.SelectedValue) - 1].ToString().Trim(), 2);
                        if (Convert.ToInt32(ddl_Username.SelectedValue) > 0) tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_Username.SelectedValue) - 1].ToString().Trim(), 3);
                        if (Convert.ToInt32(ddl_EMail.SelectedValue) > 0) tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_EMail.SelectedValue) - 1].ToString().Trim(), 4);
                        if (Convert.ToInt32(ddl_Password.SelectedValue) > 0) tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_Password.SelectedValue) - 1].ToString().Trim(), 5);

                        if (SelectSchool.Checked)
                        {
                            tmpRow.SetValue(getSchoolType(Convert.ToInt32(ddl_SchoolType.SelectedValue.ToString())).Trim(), 6);
                        }
                        else if (ManualSchool.Checked)
                        {
                            tmpRow.SetValue(txt_SchoolType.Text.Trim(), 6);
                        }
                        else
                        {
                            tmpRow.SetValue(inputRow[Convert.ToInt32(ddl_SchoolTypeImport.SelectedValue) - 1].ToString().Trim(), 6);
                        }

                        headerTable.Rows.Add(tmpRow);
                    }
                }

                // Session.Add replaces the existing value, so the grid handlers and submit now
                // read this mapped table.
                this.Session.Add("StudentsImport", headerTable);

                csvOutPut.Visible = true;
                csvOutPut.DataSource = headerTable;
                csvOutPut.DataBind();
            }
            catch (Exception ex)
            {
                lbl_Status.ForeColor = Color.Red;
                lbl_Status.Font.Bold = true;
                lbl_Status.Visible = true;
                lbl_Status.Text = "Fehler: " + ex.Message;
            }
        }

        /// <summary>
        /// Splits every line of the stream on the delimiter character and returns one string array
        /// per line.
        /// </summary>
        public List<string[]> GeneratePreview(StreamReader file)
        {
            string line = string.Empty;
            string[] columns;
            List<string[]> newFileLines = new List<string[]>();

            try
            {
                // Peek returns -1 at end of stream, so reading stops after the last line,
                // including a last line without a newline.
                while (file.Peek() > -1)
                {
                    line = file.ReadLine();
                    // Convert.ToChar needs exactly one character in the delimiter box. Otherwise
                    // it throws on the first line and the list comes back empty with the error
                    // shown.
                    columns = line.Split(new char[] { Convert.ToChar(txt_Delimiter.Text) });
                    newFileLines.Add(columns);
                }
            }
            catch (Exception ex)
            {
                lbl_Status.ForeColor = Color.Red;
                lbl_Status.Font.Bold = true;
                lbl_Status.Visible = true;
                lbl_Status.Text = "Fehler: " + ex.Message;
            }

            // After an error, the lines read before the failure are still returned.
            return newFileLines;
        }

        /// <summary>
        /// Reads the stream line by line straight into Student objects, using the same dropdown
        /// mapping as ViewPreview.
        /// </summary>
        public List<Student> ExtractStudents(StreamReader file)
        {
            string line = string.Empty;
            string[] columns;
            List<Student> studentCollection = new List<Student>();

            try
            {
                while (file.Peek() > -1)
                {
                    Student tmpStudent = new Student();

                    line = file.ReadLine();
                    columns = line.Split(new char[] { Convert.ToChar(txt_Delimiter.Text) });

                    tmpStudent.Firstname = columns[Convert.ToInt32(ddl_Firstname.SelectedValue) - 1].ToString().Trim();
                    tmpStudent.Lastname = columns[Convert.ToInt32(ddl_Lastname.SelectedValue) - 1].ToString().Trim();

                    // An empty text box takes the password from the mapped column, and any typed
                    // text overrides the file for every row.
                    if (tbPassword.Text.Length == 0)
                    {
                        tmpStudent.Password = columns[Convert.ToInt32(ddl_Password.SelectedValue) - 1].ToString().Trim();
                    }
                    else
                    {
                        tmpStudent.Password = tbPassword.Text.Trim();
                    }

                    // A password shorter than 4 characters throws, which ends the whole loop.
                    // Students read before it are still returned with the message shown.
                    if (tmpStudent.Password.ToString().Length < 4)
                    {
                        throw new Exception("Bitte verwenden Sie ein längeres Passwort!");
                    }

                    if (Convert.ToInt32(ddl_EMail.SelectedValue) != 0) tmpStudent.Email = columns[Convert.ToInt32(ddl_EMail.SelectedValue) - 1].ToString().Trim();
                    if (Convert.ToInt32(ddl_UserID.SelectedValue) != 0) tmpStudent.UserID = columns[Convert.ToInt32(ddl_UserID.SelectedValue) - 1].ToString().Trim();

                    // School type and class can each come from a file column, the list or manual
                    // text. Assignments further down win if more than one source is checked.
                    if (ImportSchool.Checked)
                    {
                        if (Convert.ToInt32(ddl_SchoolTypeImport.SelectedValue) != 0) tmpStudent.SchoolType = columns[Convert.ToInt32(ddl_SchoolTypeImport.SelectedValue) - 1].ToString().Trim();
                    }

                    if (ImportClass.Checked)
                    {
                        if (Convert.ToInt32(ddl_SchoolClassImport.SelectedValue) != 0) tmpStudent.SchoolClass = columns[Convert.ToInt32(ddl_SchoolClassImport.SelectedValue) - 1].ToString().Trim();
                    }

                    // List-chosen class and type are looked up by the selected item ID.
                    if (SelectClass.Checked)
                    {
                        tmpStudent.SchoolClass = getSchoolClass(Convert.ToInt32(ddl_SchoolClass.SelectedValue.ToString())).Trim();
                    }
                    if (SelectSchool.Checked)
                    {
                        tmpStudent.SchoolType = getSchoolType(Convert.ToInt32(ddl_SchoolType.SelectedValue.ToString())).Trim();
                    }
                    if (ManualSchool.Checked)
                    {
                        tmpStudent.SchoolType = txt_SchoolType.Text.Trim();
                    }
                    if (ManualClass.Checked)
                    {
                        tmpStudent.SchoolClass = txt_Class.Text.Trim();
                    }

                    // Username is read without the zero check the optional fields have, so a
                    // username column must be mapped here.
                    tmpStudent.Username = columns[Convert.ToInt32(ddl_Username.SelectedValue) - 1].ToString().Trim();
                    tmpStudent.PasswordChange = ChangePasswordYes.Checked;

                    studentCollection.Add(tmpStudent);
                }
            }
            catch (Exception ex)
            {
                lbl_Status.ForeColor = Color.Red;
                lbl_Status.Font.Bold = true;
                lbl_Status.Visible = true;
                lbl_Status.Text = "Fehler: " + ex.Message;
            }

            return studentCollection;
        }

        /// <summary>
        /// Teacher version of ExtractStudents. It has no class handling but the same password
        /// minimum and username rule.
        /// </summary>
        public List<Teacher> ExtractTeacher(StreamReader file)
        {
            string line = string.Empty;
            string[] columns;
            List<Teacher> teacherCollection = new List<Teacher>();

            try
            {
                while (file.Peek() > -1)
                {
                    Teacher tmpTeacher = new Teacher();

                    line = file.ReadLine();
                    columns = line.Split(new char[] { Convert.ToChar(txt_Delimiter.Text) });

                    tmpTeacher.Firstname = columns[Convert.ToInt32(ddl_Firstname.SelectedValue) - 1].ToString().Trim();
                    tmpTeacher.Lastname = columns[Convert.ToInt32(ddl_Lastname.SelectedValue) - 1].ToString().Trim();

                    // Same override rule: typed password first, otherwise the mapped column.
                    if (tbPassword.Text.Length == 0)
                    {
                        tmpTeacher.Password = columns[Convert.ToInt32(ddl_Password.SelectedValue) - 1].ToString().Trim();
                    }
                    else
                    {
                        tmpTeacher.Password = tbPassword.Text.Trim();
                    }

                    // Rejects passwords under 4 characters, and as with students this stops
                    // reading the remaining lines.
                    if (tmpTeacher.Password.ToString().Length < 4)
                    {
                        throw new Exception("Bitte verwenden Sie ein längeres Passwort!");
                    }

                    if (Convert.ToInt32(ddl_EMail.SelectedValue) != 0) tmpTeacher.Email = columns[Convert.ToInt32(ddl_EMail.SelectedValue) - 1].ToString().Trim();
                    if (Convert.ToInt32(ddl_UserID.SelectedValue) != 0) tmpTeacher.UserID = columns[Convert.ToInt32(ddl_UserID.SelectedValue) - 1].ToString().Trim();

                    if (ImportSchool.Checked)
                    {
                        if (Convert.ToInt32(ddl_SchoolTypeImport.SelectedValue) != 0) tmpTeacher.SchoolType = columns[Convert.ToInt32(ddl_SchoolTypeImport.SelectedValue) - 1].ToString().Trim();
                    }
                    // A later list or manual school type overwrites a value read from the file.
                    if (SelectSchool.Checked)
                    {
                        tmpTeacher.SchoolType = getSchoolType(Convert.ToInt32(ddl_SchoolType.SelectedValue.ToString())).Trim();
                    }
                    if (ManualSchool.Checked)
                    {
                        tmpTeacher.SchoolType = txt_SchoolType.Text.Trim();
                    }

                    // Reads the username column unconditionally, so it must be mapped.
                    tmpTeacher.Username = columns[Convert.ToInt32(ddl_Username.SelectedValue) - 1].ToString().Trim();
                    tmpTeacher.PasswordChange = ChangePasswordYes.Checked;

                    teacherCollection.Add(tmpTeacher);
                }
            }
            catch (Exception ex)
            {
                lbl_Status.ForeColor = Color.Red;
                lbl_Status.Font.Bold = true;
                lbl_Status.Visible = true;
                lbl_Status.Text = "Fehler: " + ex.Message;
            }

            return teacherCollection;
        }


        #endregion


        #region "obvoTix Framework"

        /// <summary>
        /// Creates each student through the service connector behind a SharePoint wait page, then
        /// redirects to the school's job queue.
        /// </summary>
        protected void addStudentsToList(List<DtoStudent> StudentCollection)
        {
            // SPLongOperation shows the lead and trail text while the work runs. It must be begun
            // before the loop and ended with a redirect.
            SPLongOperation longOperation = new SPLongOperation(this.Page);
            // The job queue URL is built before Begin so that both End calls below can use it.
            string redirectUrl = CommonService.GetSchoolUrl() + "/_layouts/15/obvoTix.School.SPRibbon/JobQueue.aspx";

            longOperation.LeadingHTML = "Schüler werden importiert...";
            longOperation.TrailingHTML = "Bitte warten Sie bis der Vorgang abgeschlossen ist. Dies kann einige Sekunden bis Minuten dauern.";
            longOperation.Begin();

            try
            {
                try
                {
                    global::obvoTix.Shared.Communication.ServiceConnector serviceConnector = new global::obvoTix.Shared.Communication.ServiceConnector();

                    global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "INIT", "Schüler werden importiert...", global::obvoTix.School.Import.Communication.LogLevels.Information, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);

                    foreach (DtoStudent student in StudentCollection)
                    {
                        try
                        {
                            global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "IMPORT", "Schüler " + student.Firstname + " " + student.Lastname + " wird angelegt...", global::obvoTix.School.Import.Communication.LogLevels.Information, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);

                            // The full school name is kept in SchoolLong, and School becomes the
                            // upper-case short name of at most four characters.
                            student.SchoolLong = student.School;
                            student.School = GetValidSchoolShortName(student.School);

                            // Each student is sent separately, and a failure is logged and skipped
                            // so the remaining students are still sent.
                            serviceConnector.AddUser<DtoStudent>(student);
                            // One ImportLog entry per created student, linking file name and hash
                            // with a hash of that person's username, names, class and short
                            // school.
                            ImportLog.WriteLog((string)Session["fileName"], (string)Session["fileHash"], new Hash(student.Username, student.Firstname, student.Lastname, student.SchoolClass, student.School), student.Firstname, student.Lastname, student.SchoolClass, student.SchoolLong);
                            global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "IMPORT", student.Firstname + " " + student.Lastname + " wurde erfolgreich angelegt!", global::obvoTix.School.Import.Communication.LogLevels.Information, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);
                        }
                        catch (Exception ex)
                        {
                            global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "IMPORT", student.Firstname + " " + student.Lastname + " konnte nicht angelegt werden: " + ex.Message, global::obvoTix.School.Import.Communication.LogLevels.Error, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);
                        }
                    }

                    // End redirects to the job queue. That redirect ends the request with a
                    // ThreadAbortException, caught below without output.
                    longOperation.End(redirectUrl, SPRedirectFlags.Static, HttpContext.Current, null);
                }
                catch (ThreadAbortException)
                {
                    // stop others error output
                }
                catch (Exception ex)
                {
                    if (ex.Message.Trim() != "Der Thread wurde abgebrochen.") global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "IMPORT", ex.Message, global::obvoTix.School.Import.Communication.LogLevels.Error, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);

                    lbl_Status.ForeColor = Color.Red;
                    lbl_Status.Font.Bold = true;
                    lbl_Status.Visible = true;
                    lbl_Status.Text = "Fehler: " + ex.Message;
                }
            }
            finally
            {
                // Also ends the operation when an error hit before the first End. Otherwise the
                // browser would be left on the wait page.
                longOperation.End(redirectUrl);
            }
        }

        /// <summary>
        /// Teacher version of the import loop, with the same per-user error handling. It has no
        /// finally block, and the redirect URL is built after the loop.
        /// </summary>
        protected void addTeacherToList(List<DtoTeacher> TeacherCollection)
        {
            SPLongOperation longOperation = new SPLongOperation(this.Page);

            longOperation.LeadingHTML = "Lehrer werden importiert...";
            longOperation.TrailingHTML = "Bitte warten Sie bis der Vorgang abgeschlossen ist. Dies kann einige Sekunden bis Minuten dauern.";
            longOperation.Begin();

            try
            {
                global::obvoTix.Shared.Communication.ServiceConnector serviceConnector = new global::obvoTix.Shared.Communication.ServiceConnector();

                global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "INIT", "Lehrer werden importiert...", global::obvoTix.School.Import.Communication.LogLevels.Information, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);

                // A failing teacher is logged and the loop continues with the next one.
                foreach (var teacher in TeacherCollection)
                {
                    try
                    {
                        global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "IMPORT", "Lehrer " + teacher.Firstname.ToString() + " " + teacher.Lastname.ToString() + " wird angelegt...", global::obvoTix.School.Import.Communication.LogLevels.Information, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);

                        teacher.SchoolLong = teacher.School;
                        teacher.School = GetValidSchoolShortName(teacher.School);

                        serviceConnector.AddUser<DtoTeacher>(teacher);
                        ImportLog.WriteLog((string)Session["fileName"], (string)Session["fileHash"], new Hash(teacher.Username, teacher.Firstname, teacher.Lastname, "", teacher.School), teacher.Firstname, teacher.Lastname, "", teacher.SchoolLong);
                        global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "IMPORT", teacher.Firstname.ToString() + " " + teacher.Lastname.ToString() + " wurde erfolgreich angelegt!", global::obvoTix.School.Import.Communication.LogLevels.Information, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);
                    }
                    catch (Exception ex)
                    {
                        global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "IMPORT", teacher.Firstname.ToString() + " " + teacher.Lastname.ToString() + " konnte nicht angelegt werden: " + ex.Message, global::obvoTix.School.Import.Communication.LogLevels.Error, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);
                    }
                }

                // The URL is only built once every teacher has been tried.
                string redirectUrl = CommonService.GetSchoolUrl() + "/_layouts/15/obvoTix.School.SPRibbon/JobQueue.aspx";

                // Ends the wait page with a redirect, and the resulting thread abort is swallowed
                // in the next catch.
                longOperation.End(redirectUrl, SPRedirectFlags.Static, HttpContext.Current, null);
            }
            catch (ThreadAbortException)
            {
                // stop others error output
            }
            catch (Exception ex)
            {
                if (ex.Message.Trim() != "Der Thread wurde abgebrochen.") global::obvoTix.School.Import.Communication.DirectoryService.WriteLog("Import", "IMPORT", ex.Message, global::obvoTix.School.Import.Communication.LogLevels.Error, global::obvoTix.School.Import.Communication.LogTypes.Filesystem);

                lbl_Status.ForeColor = Color.Red;
                lbl_Status.Font.Bold = true;
                lbl_Status.Visible = true;
                lbl_Status.Text = "Fehler: " + ex.Message;
            }
        }

        /// <summary>
        /// Finds a "Schularten" item by its "Kuerzel" field without regard to case, and returns
        /// null when none matches.
        /// </summary>
        private SPListItem GetSchoolIdByShortName(String ShortName)
        {
            SPWeb webSchool = SPContext.Current.Web;
            SPList listSchoolTypes = webSchool.Lists["Schularten"];

            SPListItemCollection schoolTypes = listSchoolTypes.Items;

            foreach (SPListItem schoolType in schoolTypes)
            {
                // Items without a short name are skipped rather than compared.
                if (schoolType["Kuerzel"] == null)
                    continue;

                // Compares upper-cased values, so "gymn" matches "GYMN".
                if (schoolType["Kuerzel"].ToString().ToUpper() == ShortName.ToUpper()) return schoolType;
            }

            return null;
        }

        /// <summary>
        /// Returns the ID of the first school type whose title or short name equals the given text
        /// exactly, with case significant. It returns 0 when none does.
        /// </summary>
        protected int getSchoolTypeId(string SchoolType)
        {
            SPWeb webSchool = SPContext.Current.Web;
            SPList listSchoolTypes = webSchool.Lists["Schularten"];

            SPListItemCollection schoolTypes = listSchoolTypes.Items;

            foreach (SPListItem schoolType in schoolTypes)
            {
                // Title is tested before "Kuerzel" on each item, so a title match returns first.
                if (schoolType[SPBuiltInFieldId.Title].ToString() == SchoolType) return schoolType.ID;
                if (schoolType["Kuerzel"].ToString() == SchoolType) return schoolType.ID;
            }

            return 0;
        }

        /// <summary>
        /// Derives a short school name by cleaning it with RemoveSpecialCharacters, keeping at most
        /// the first four characters and upper-casing.
        /// </summary>
        public string GetValidSchoolShortName(string SchoolName)
        {
            SchoolName = RemoveSpecialCharacters(SchoolName);

            // Example: "Förderschule" becomes "Foerderschule", which is cut to "Foer" and returned
            // as "FOER". A three-letter name such as "gym" becomes "GYM".
            if (SchoolName.Length >= 4)
            {
                SchoolName = SchoolName.Substring(0, 4);
                return SchoolName.ToUpper();
            }
            else
            {
                return SchoolName.ToUpper();
            }
        }

        /// <summary>
        /// Returns the ID of a class in the given school type, creating the school type and then
        /// the class item when no match exists.
        /// </summary>
        private int GetOrCreateClass(string ClassTitle, string SchoolTypeName)
        {
            SPWeb webSchool = SPContext.Current.Web;
            SPList listSchoolClasses = webSchool.Lists["Klassen"];

            // An unknown school type name yields 0, and a new "Schularten" item is created so the
            // class always has a type ID.
            int schoolTypeId = getSchoolTypeId(SchoolTypeName);

            if (schoolTypeId == 0)
            {
                schoolTypeId = createSchoolType(SchoolTypeName);
            }

            // The type item is loaded to get its short name for the prefixed title match below.
            SPListItem schoolType = webSchool.Lists["Schularten"].Items.GetItemById(schoolTypeId);

            foreach (SPListItem schoolClass in listSchoolClasses.Items)
            {
                // First rule: same title without regard to case, and the class's "Schulart" lookup
                // text equals the type name.
                if (schoolClass["Title"].ToString().ToLower() == ClassTitle.ToLower())
                {
                    String className = new SPFieldLookupValue(schoolClass["Schulart"].ToString()).LookupValue;

                    if (className.ToLower() == SchoolTypeName.ToLower()) return schoolClass.ID;
                }

                // Second rule: the title is the type's short name plus "_" plus the class title,
                // for example "gymn_5a" for short name "GYMN" and class "5a".
                if (schoolClass["Title"].ToString().ToLower() == schoolType["Kuerzel"].ToString().ToLower() + "_" + ClassTitle.ToLower()) return schoolClass.ID;
            }

            // No match was found, so a new class item is added with the plain title and the type
            // lookup, and Update saves it.
            SPListItem schoolClassListItem = listSchoolClasses.Items.Add();
            schoolClassListItem["Title"] = ClassTitle;
            schoolClassListItem["SchulartenLookup"] = schoolTypeId;
            schoolClassListItem["FirewallKategorie"] = "";
            schoolClassListItem["FirewallPriorities"] = "";
            schoolClassListItem["RechteLaufwerk"] = "Schüler lesend und schreibend";
            schoolClassListItem.Update();

            return schoolClassListItem.ID;
        }

        /// <summary>
        /// Adds a "Schularten" item with the given title and its derived short name, and returns
        /// the new item's ID.
        /// </summary>
        private int createSchoolType(string SchoolTitle)
        {
            SPWeb webSchool = SPContext.Current.Web;
            SPList listSchoolTypes = webSchool.Lists["Schularten"];

            SPListItemCollection schoolTypes = listSchoolTypes.Items;

            SPListItem schoolType = schoolTypes.Add();
            // Example: title "Gymnasium Nord" gets short name "GYMN".
            string schoolShortName = GetValidSchoolShortName(SchoolTitle);
            schoolType["Title"] = SchoolTitle;
            schoolType["Kuerzel"] = schoolShortName;
            schoolType.Update();

            // The item ID is available after Update has saved the item.
            return schoolType.ID;
        }

        /// <summary>
        /// Exact, case-sensitive title lookup in "Klassen", returning the class ID or 0 when no
        /// title matches.
        /// </summary>
        protected int getSchoolClassId(string SchoolClass)
        {
            SPWeb webSchool = SPContext.Current.Web;
            SPList listSchoolClasses = webSchool.Lists["Klassen"];

            SPListItemCollection schoolClasses = listSchoolClasses.Items;

            foreach (SPListItem schoolClass in schoolClasses)
            {
                if (schoolClass[SPBuiltInFieldId.Title].ToString() == SchoolClass) return schoolClass.ID;
            }

            return 0;
        }

        /// <summary>
        /// Returns the "Kuerzel" field of the school type with the given ID, as its formatted text.
        /// </summary>
        protected string getSchoolType(int SchoolTypeId)
        {
            SPWeb webSchool = SPContext.Current.Web;
            SPList listSchoolTypes = webSchool.Lists["Schularten"];
            SPListItem itemSchoolType = listSchoolTypes.Items.GetItemById(SchoolTypeId);
            // Callers pass the dropdown's ID value, so a list-chosen type is represented by its
            // short name.
            return itemSchoolType.GetFormattedValue("Kuerzel");
        }

        /// <summary>
        /// Returns a class title without the prefix up to its first underscore, for example
        /// "GYMN_5a" gives "5a" and "GYMN_5_a" gives "5_a". Titles without an underscore come back
        /// whole.
        /// </summary>
        protected string getSchoolClass(int SchoolClassId)
        {
            SPWeb webSchool = SPContext.Current.Web;
            SPList listSchoolClasses = webSchool.Lists["Klassen"];
            SPListItem itemSchoolClass = listSchoolClasses.Items.GetItemById(SchoolClassId);
            // Only the first underscore counts, because IndexOf finds the earliest one.
            if (itemSchoolClass.GetFormattedValue("Title").Contains("_")) return itemSchoolClass.GetFormattedValue("Title").Remove(0, itemSchoolClass.GetFormattedValue("Title").IndexOf('_') + 1);
            else return itemSchoolClass.GetFormattedValue("Title");
        }

        /// <summary>
        /// Builds the reporting grid from ImportLog entries: creation time, file name, names, class
        /// and school type per imported person.
        /// </summary>
        private void generateReport()
        {
            DataTable reportTable = new DataTable();

            reportTable.Columns.Add("Datum");
            reportTable.Columns.Add("Dateiname");
            reportTable.Columns.Add("Vorname");
            reportTable.Columns.Add("Nachname");
            reportTable.Columns.Add("Klasse");
            reportTable.Columns.Add("Schulart");

            // Each returned item is one ImportLog record written by the import loops above.
            List<SPListItem> items = ImportLog.getReportingData();

            foreach (SPListItem item in items)
            {
                String filename = item["Dateiname"].ToString();
                String firstname = item["Vorname"].ToString();
                String lastname = item["Nachname"].ToString();

                String schoolclass = "";
                // A class value that cannot be read becomes an empty string instead of failing the
                // report. Teacher entries carry an empty class.
                try
                {
                    schoolclass = item["Klasse"].ToString();
                }
                catch
                {
                    schoolclass = "";
                }

                String schoolType = item["Schulart"].ToString();

                // The item's Created timestamp serves as the import date column.
                reportTable.Rows.Add(item[SPBuiltInFieldId.Created].ToString(), filename, firstname, lastname, schoolclass, schoolType);
            }

            ReportingGrid.DataSource = reportTable;
            ReportingGrid.DataBind();
        }

        #endregion


        /// <summary>
        /// Parameterless public constructor with no setup. Fields and controls are initialised by
        /// their declarations and by the page framework.
        /// </summary>
        public UserImport()
        {
        }
    }
}
