using System;
using System.Security.Principal;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Linq;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using obvoTix.Core.Configuration;
using obvoTix.Core.Services;


namespace obvoTix.Core.Layouts.obvoTix.Core
{
    public class SchoolClassDialog : LayoutsPageBase
    {
        protected Menu TabNavigation;
        protected TreeView tw_CompleteSchool;
        protected Button addschoolclasses;
        protected Button cancel;

        protected void Page_Load(object sender, EventArgs e)
        {
            TabNavigation.Items[0].Selected = true;
            renderSchoolClassesTree();
            
        }

        protected void tw_CompleteSchool_TreeNodeCheckChanged(object sender, TreeNodeEventArgs e)
        {
            TreeNode changednode = e.Node;
            TreeNodeCollection checkednodes = this.tw_CompleteSchool.CheckedNodes;
            string selectedValues = "";
            if (e.Node.Checked)
                selectedValues = e.Node.Value + ";";
            foreach (TreeNode checkednode in checkednodes)
            {
                if (checkednode.Value != e.Node.Value)
                    selectedValues = selectedValues + checkednode.Value + ";";
            }
        }
        private void renderSchoolClassesTree()
        {
            tw_CompleteSchool.Nodes.Clear();
            SharePointService sps = new SharePointService();

            List<SPListItem> schools = sps.getSchoolTypes();
            foreach (var school in schools)
            {

                TreeNode schoolNode = new TreeNode(school.Title, school.ID.ToString());
                schoolNode.SelectAction = TreeNodeSelectAction.None;
                List<SPListItem> classesOfSchooltype = sps.getClassesOfSchooltype(school);

                classesOfSchooltype.Sort(delegate(SPListItem a, SPListItem b)
                {
                    return a.Name.CompareTo(b.Name);
                });
                foreach (var schoolClass in classesOfSchooltype)
                {

                    string leadershipDrive = "";
                    if (schoolClass["Netzlaufwerk"] != null)
                        leadershipDrive = schoolClass["Netzlaufwerk"].ToString();

                    if (schoolClass.Title.ToLower().Contains("versetzen_"))
                        continue;

                    TreeNode classNode = new TreeNode(schoolClass.Title, schoolClass.ID.ToString(), null, leadershipDrive, null);
                    classNode.ShowCheckBox = false;
                    classNode.NavigateUrl = "javascript:window.frameElement.commitPopup('" + schoolClass.ID + "')";
                    schoolNode.ChildNodes.Add(classNode);
                }

                schoolNode.CollapseAll();
                if (schoolNode.ChildNodes.Count > 0)
                    tw_CompleteSchool.Nodes.Add(schoolNode);

            }

        }

        protected void cancel_Click(object sender, EventArgs e)
        {
            HttpContext curctx = HttpContext.Current;
            // if we are within a dialog, we need to close it
            if (System.Web.HttpContext.Current.Request.QueryString["IsDlg"] != null)
            {
                curctx.Response.Write("<script type='text/javascript'>window.frameElement.commonModalDialogClose(0, 0);</script>");
                curctx.Response.Flush();
                curctx.Response.End();
            }
        }

        protected void addusers_Click(object sender, EventArgs e)
        {

            HttpContext curctx = HttpContext.Current;
            TreeNodeCollection checkednodes = this.tw_CompleteSchool.CheckedNodes;
            string selectedValues = "";
            foreach (TreeNode checkednode in checkednodes)
            {
                selectedValues = selectedValues + checkednode.Value + ",";
            }
            if (System.Web.HttpContext.Current.Request.QueryString["IsDlg"] != null)
            {
                curctx.Response.Write("<script type='text/javascript'>window.frameElement.commitPopup('" + selectedValues + "')</script>");
                curctx.Response.Flush();
                curctx.Response.End();
            }
        }

    }


    public class PeoplePickerDialog : LayoutsPageBase
    {
        protected Menu TabNavigation;
        protected TreeView tw_CompleteSchool;
        protected Button addusers;
        protected Button cancel;

        protected void Page_Load(object sender, EventArgs e)
        {

            string fieldName = HttpUtility.UrlEncode(this.Page.Request.QueryString["fieldName"]);

            TabNavigation.Items[0].NavigateUrl = SPContext.Current.Web.Url + @"/_layouts/15/obvoTix.Core/PeoplePickerDialog.aspx?fieldName=" + fieldName + "&IsDlg=1&viewType=students";
            TabNavigation.Items[0].Target = "_self";

            TabNavigation.Items[1].NavigateUrl = SPContext.Current.Web.Url + @"/_layouts/15/obvoTix.Core/PeoplePickerDialog.aspx?fieldName=" + fieldName + "&IsDlg=1&viewType=teacher";
            TabNavigation.Items[1].Target = "_self";

            if (String.IsNullOrEmpty(this.Page.Request.QueryString["viewType"]))
            {
                System.Web.HttpContext.Current.Response.Redirect(SPContext.Current.Web.Url + @"/_layouts/15/obvoTix.Core/PeoplePickerDialog.aspx?fieldName=" + fieldName + "&IsDlg=1&viewType=students", true);
                System.Web.HttpContext.Current.Response.End();
            }

            // A postback keeps the tree, and the nodes checked in it, from its view state.
            if (IsPostBack) return;

            if (this.Page.Request.QueryString["viewType"].ToString().ToLower()== "students")
            {
                TabNavigation.Items[0].Selected = true;
                renderStudentTree();
            }
            else if (this.Page.Request.QueryString["viewType"].ToString().ToLower() == "teacher")
            {
                TabNavigation.Items[1].Selected = true;
                renderTeacherTree();
            }
            else if (this.Page.Request.QueryString["viewType"].ToString().ToLower() == "groups")
            {
                TabNavigation.Items[2].Selected = true;
                renderSecurityGroupsTree();
            }

            
            
        }

        protected void tw_CompleteSchool_TreeNodeCheckChanged(object sender, TreeNodeEventArgs e)
        {
            TreeNode changednode = e.Node;
            TreeNodeCollection checkednodes = this.tw_CompleteSchool.CheckedNodes;
            string selectedValues = "";
            if (e.Node.Checked)
                selectedValues = e.Node.Value + ";";
            foreach (TreeNode checkednode in checkednodes)
            {
                if (checkednode.Value != e.Node.Value)
                    selectedValues = selectedValues + checkednode.Value + ";";
            }
        }
        private void renderStudentTree()
        {
            tw_CompleteSchool.Nodes.Clear();
            SharePointService sps = new SharePointService();

            List<SPListItem> schools = sps.getSchoolTypes();
            foreach (var school in schools)
            {

                TreeNode schoolNode = new TreeNode(school.Title, school.ID.ToString());
                schoolNode.SelectAction = TreeNodeSelectAction.None;
                List<SPListItem> classesOfSchooltype = sps.getClassesOfSchooltype(school);
                foreach (var schoolClass in classesOfSchooltype)
                {
                    string schoolClassName = string.Empty,shoolName = string.Empty;
                    SPListItem _school = sps.getSchoolById(new SPFieldLookupValue(schoolClass["SchulartenLookup"].ToString()).LookupId);
                    shoolName = _school["Kuerzel"].ToString();
                    SPListItem _schoolClass = sps.getClassById(Convert.ToInt32(schoolClass.ID));
                    schoolClassName = _schoolClass.Title;
                

                    

                    var students = sps.getStudentsOfClass(schoolClassName, shoolName);


                    

                    string leadershipDrive = "";
                    if (schoolClass["Netzlaufwerk"] != null)
                        leadershipDrive = schoolClass["Netzlaufwerk"].ToString();

                    TreeNode classNode = new TreeNode(schoolClass.Title, schoolClass.ID.ToString(), null, leadershipDrive, null);
                    classNode.ShowCheckBox = true;
                    foreach (var student in students)
                    {
                        string displayName = student.Firstname + " " + student.Lastname;
                        TreeNode studentNode = new TreeNode(displayName + " (" + student.Username + ")", student.Username, null, student.MySite, "");
                        classNode.ChildNodes.Add(studentNode);
                    }
                    if (classNode.ChildNodes.Count > 0) 
                        schoolNode.ChildNodes.Add(classNode);
                }

                schoolNode.CollapseAll();
                if (schoolNode.ChildNodes.Count > 0)
                tw_CompleteSchool.Nodes.Add(schoolNode);

            }

        }

        private void renderTeacherTree()
        {
            tw_CompleteSchool.Nodes.Clear();
            SharePointService sps = new SharePointService();

            List<SPListItem> schools = sps.getSchoolTypes();
                TreeNode schoolRootNode = new TreeNode("Schule", "Schule");
                schoolRootNode.SelectAction = TreeNodeSelectAction.None;
            foreach (var school in schools)
            {

                TreeNode schoolNode = new TreeNode(school.Title, school.ID.ToString(),null,school.ID.ToString(),null);
                schoolNode.ShowCheckBox = true;
                var teacherOfSchool  = sps.getTeacherOfSchool(school.ID);
                foreach (var teacher in teacherOfSchool)
                {
                    
                    TreeNode teacherNode = new TreeNode(teacher.Firstname + " " + teacher.Lastname + " (" + teacher.Username + ")", teacher.Username, null, teacher.NetworkDrive, "");
                    schoolNode.ChildNodes.Add(teacherNode);
                  }

                schoolNode.CollapseAll();
                if (schoolNode.ChildNodes.Count > 0)
                schoolRootNode.ChildNodes.Add(schoolNode);
                }
                tw_CompleteSchool.Nodes.Add(schoolRootNode);
        }
        private void renderSecurityGroupsTree()
        {
            tw_CompleteSchool.Nodes.Clear();
            SharePointService sps = new SharePointService();

            List<SPListItem> groupsType = sps.getUserGroups();
            var rechteGruppen    = sps.getPermissionGroups();
            TreeNode _rechteRootNode = new TreeNode("Sicherheitsgruppen","Sicherheitsgruppen");
            _rechteRootNode.SelectAction = TreeNodeSelectAction.None;
            TreeNode _rechteRootUserNode = new TreeNode("Benutzergruppen", "Benutzergruppen");
            TreeNode _rechteRootperm = new TreeNode("Rechteverwaltung", "Rechteverwaltung");
            foreach(var _userGroup in groupsType)
            {
                TreeNode _userGroupNode = new TreeNode(_userGroup.Title,_userGroup.ID.ToString(),null,_userGroup.ID.ToString(),null);
                _userGroupNode.ShowCheckBox = true;
                _rechteRootUserNode.ChildNodes.Add(_userGroupNode);
            }
            foreach(var rechteGruppe in rechteGruppen)
            {
                TreeNode rechteGruppeNode = new TreeNode(rechteGruppe.Title, rechteGruppe.ID.ToString(), null, rechteGruppe.ID.ToString(), null);
                rechteGruppeNode.ShowCheckBox = true;
                _rechteRootperm.ChildNodes.Add(rechteGruppeNode);
            }

            _rechteRootNode.ChildNodes.Add(_rechteRootUserNode);
            _rechteRootNode.ChildNodes.Add(_rechteRootperm);
            tw_CompleteSchool.Nodes.Add(_rechteRootNode);
        }

        protected void cancel_Click(object sender, EventArgs e)
        {
            HttpContext curctx = HttpContext.Current;
            // if we are within a dialog, we need to close it
            if (System.Web.HttpContext.Current.Request.QueryString["IsDlg"] != null)
            {
                curctx.Response.Write("<script type='text/javascript'>window.frameElement.commonModalDialogClose(0, 0);</script>");
                curctx.Response.Flush();
                curctx.Response.End();
            }
        }
        
        protected void addusers_Click(object sender, EventArgs e)
        {

            HttpContext curctx = HttpContext.Current;
            TreeNodeCollection checkednodes = this.tw_CompleteSchool.CheckedNodes;
            string selectedValues = "";
            foreach (TreeNode checkednode in checkednodes)
            {
                selectedValues = selectedValues + checkednode.Value + ",";
            }
            if (System.Web.HttpContext.Current.Request.QueryString["IsDlg"] != null)
            {
                curctx.Response.Write("<script type='text/javascript'>window.frameElement.commitPopup('" + selectedValues + "')</script>");
                curctx.Response.Flush();
                curctx.Response.End();
            }
        }
    
    }


}
