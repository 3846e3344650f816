using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Data;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls;
using System.Linq;
using obvoTix.School.PasswordChanger.Communication;

namespace obvoTix.School.PasswordChanger.Layouts.obvoTix.School.PasswordChanger
{
    public partial class ManagePasswords : LayoutsPageBase
    {
        protected override bool RequireSiteAdministrator
        {
            get
            {
                return true;
            }
        }

        #region Properties
        private XmlSettings settings = null;
        #endregion

        #region Events
        protected void Page_Load(object sender, EventArgs e)
        {
            settings = new XmlSettings(SPContext.Current.Web);
            short activetab = 0;

            SPContext.Current.Web.AllowUnsafeUpdates = true;
            SPUtility.ValidateFormDigest();

            // Hier kommt die Verarbeitung der Daten
            settings.Initialize();

            this.getTabs();
            string groupname = mTab.Items[0].Value;
            if (!string.IsNullOrEmpty(Request.QueryString["index"]) && !string.IsNullOrEmpty(Request.QueryString["groupName"]))
            {
                activetab = (System.Convert.ToInt16(Request.QueryString["index"]));
                groupname = Request.QueryString["groupName"];
                mTab.Items[activetab].Selected = true;
            }
            else
            {
                mTab.Items[0].Selected = true;
            }

            this.loadContent(groupname);
            SPContext.Current.Web.AllowUnsafeUpdates = false;
        }
        #endregion

        #region Methods
        private void getTabs()
        {
            List<User> col = this.settings.UserAccounts;
            List<string> groupnames = new List<string>();

            this.mTab.Items.Clear();

            int i = 0;
            foreach (User usr in col)
            {
                MenuItem menu = new MenuItem(usr.Group, i.ToString());
                if (!groupnames.Contains(menu.Text))
                {
                    this.mTab.Items.Add(menu);
                    groupnames.Add(menu.Text);
                    i++;
                }
            }

            MenuItem m = new MenuItem("Lokale Administratoren", i.ToString());
            this.mTab.Items.Add(m);

            User admin = new User();
            admin.Name = @"SP01\Administrator";
            admin.Description = "Lokaler Administrator SP01";
            admin.Group = "Lokale Administratoren";

            User client = new User();
            client.Name = @"&lt;Client&gt;\Administrator";
            client.Description = @"Lokaler Administrator obvoTix Clients";
            client.Group = "Lokale Administratoren";

            settings.UserAccounts.Add(admin);
            settings.UserAccounts.Add(client);
        }

        private void loadContent(string Group)
        {
            DataTable dt = new DataTable();
            List<User> col = this.settings.UserAccounts;

            dt.Columns.Add("Benutzername");
            dt.Columns.Add("Beschreibung");
            dt.Columns.Add("Kennwort");

            foreach (User usr in col)
            {
                if (usr.Group == Group)
                {
                    dt.Rows.Add(new object[] { usr.Name, usr.Description });
                }
            }

            foreach (DataColumn dc in dt.Columns)
            {
                if (dc.ColumnName == "Kennwort")
                {
                    TemplateField tfield = new TemplateField();
                    tfield.HeaderTemplate = new GridViewTemplate(ListItemType.Header, Group, dc.ColumnName);
                    tfield.ItemTemplate = new GridViewTemplate(ListItemType.Item, Group, dc.ColumnName);
                    csvOutPut.Columns.Add(tfield);
                }
                else
                {
                    TemplateField tfield = new TemplateField();
                    tfield.HeaderTemplate = new GridViewTemplate(ListItemType.Header, Group, dc.ColumnName);
                    tfield.ItemTemplate = new GridViewTemplate(ListItemType.AlternatingItem, Group, dc.ColumnName);
                    csvOutPut.Columns.Add(tfield);
                }
            }

            csvOutPut.DataSource = dt;
            csvOutPut.DataBind();
        }
        #endregion

        #region mTab Events
        protected void mTab_MenuItemClick(object sender, MenuEventArgs e)
        {
            int i = Int32.Parse(e.Item.Value);
            string s = e.Item.Text;

            if (System.Web.HttpContext.Current.Request.RawUrl.Contains("?"))
            {
                System.Web.HttpContext.Current.Response.Redirect((System.Web.HttpContext.Current.Request.RawUrl
                    .Remove(System.Web.HttpContext.Current.Request.RawUrl.IndexOf('?'))) + "?index=" + i + "&groupName=" + s, true);
            }
            else
            {
                System.Web.HttpContext.Current.Response.Redirect(System.Web.HttpContext.Current.Request.RawUrl + "?index=" + i + "&groupName=" + s, true);
            }

            System.Web.HttpContext.Current.Response.End();
        }
        #endregion
    }
}
