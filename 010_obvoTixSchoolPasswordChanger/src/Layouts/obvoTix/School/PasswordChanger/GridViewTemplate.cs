using System;
using System.Drawing;

namespace obvoTix.School.PasswordChanger.Layouts.obvoTix.School.PasswordChanger
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using global::obvoTix.School.PasswordChanger.Communication;
    using global::obvoTix.Shared.Helper;
    using System.ServiceModel;
    using global::obvoTix.Shared.Classes;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    public class GridViewTemplate : ITemplate
    {
        private ListItemType _templateType;
        private string _columnName;
        private string _groupName;

        public GridViewTemplate(ListItemType type, string groupName, string colname)
        {
            _templateType = type;
            _columnName = colname;
            _groupName = groupName;
        }

        void ITemplate.InstantiateIn(System.Web.UI.Control container)
        {
            switch (_templateType)
            {
                case ListItemType.Header:
                    Label lbl = new Label();
                    lbl.Text = _columnName;
                    container.Controls.Add(lbl);
                    break;
                case ListItemType.Item:
                    TextBox tb1 = new TextBox();
                    tb1.DataBinding += new EventHandler(tb1_DataBinding);
                    tb1.Columns = 15;
                    container.Controls.Add(tb1);
                    Button btn = new Button();
                    btn.Text = "Speichern";
                    btn.Click += new EventHandler(btn_ClickEvent);
                    container.Controls.Add(btn);
                    break;
                case ListItemType.EditItem:
                    break;
                case ListItemType.Footer:
                    CheckBox cb = new CheckBox();
                    cb.ID = "Chk" + _columnName;
                    container.Controls.Add(cb);
                    break;
                case ListItemType.AlternatingItem:
                    Label lbla = new Label();
                    lbla.Text = _columnName;
                    lbla.DataBinding += new EventHandler(lbla_DataBinding);
                    container.Controls.Add(lbla);
                    break;
                default:
                    break;
            }
        }

        private void tb1_DataBinding(object sender, EventArgs e)
        {

            TextBox txtdata = (TextBox)sender;
            GridViewRow container = (GridViewRow)txtdata.NamingContainer;
            object dataValue = DataBinder.Eval(container.DataItem, _columnName);
            if (dataValue != DBNull.Value)
            {
                txtdata.ID = "txt_" + dataValue.ToString();
                txtdata.Text = dataValue.ToString();
            }
        }
        private void lbla_DataBinding(object sender, EventArgs e)
        {
            Label txtdata = (Label)sender;
            GridViewRow container = (GridViewRow)txtdata.NamingContainer;
            object dataValue = DataBinder.Eval(container.DataItem, _columnName);
            if (dataValue != DBNull.Value)
            {
                txtdata.ID = "txt_" + dataValue.ToString();
                txtdata.Text = dataValue.ToString();
            }
        }

        private int getPasswordLength()
        {
            int minLength = 6;
            SPList list = SPContext.Current.Web.Lists.TryGetList("Basiseinstellungen");
            SPListItemCollection col = list.GetItems();

            foreach (SPListItem i in col)
            {
                minLength = Convert.ToInt32(i["Kennwortlaenge"]);
            }

            return minLength;
        }

        private void btn_ClickEvent(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            GridViewRow container = (GridViewRow)btn.Parent.Parent;
            System.Web.UI.ControlCollection btncoll = btn.Parent.Controls;

            string password = @"";
            string userName = "";
            foreach (Control ctrlindex in btncoll)
            {
                var test = ctrlindex.GetType();
                if (test.Name.ToLower() == "textbox")
                {
                    TextBox tb = (TextBox)ctrlindex;
                    password = tb.Text;
                }
            }

            TableCell cell = container.Cells[0];
            foreach (Control c in cell.Controls)
            {
                var test = c.GetType();
                if (test.Name.ToLower() == "label")
                {
                    Label l = (Label)c;
                    userName = l.Text;
                }
            }

            if (userName != string.Empty && password != string.Empty)
            {
                try
                {
                    if (password.Length < this.getPasswordLength())
                        throw new Exception("Kennwort hat keine ausreichende Länge");
                    else if (_groupName.ToLower().Contains("sharepoint"))
                    {
                        DirectoryService.SetSharePointPassword(userName, password);
                    }
                    else if (_groupName.ToLower().Contains("lokale administratoren"))
                    {
                        if (userName.ToLower().Contains("sp01"))
                            DirectoryService.SetLocalAdminPassword(password);
                        else if (userName.ToLower().Contains("&lt;client&gt;"))
                            DirectoryService.SetClientPasswords(password);
                    }
                    else if (_groupName.ToLower().Contains("opsi") && userName.ToLower() == "adminuser")
                    {
                        DirectoryService.SetOpsiAdmin(password);
                    }
                    else
                    {
                        StatusReport result = DirectoryService.SetPassword(userName, password);
                    }
                    btn.Text = "Kennwort wurde gespeichert";
                    btn.ForeColor = Color.Green;
                    btn.Enabled = false;
                }
                catch
                {
                    btn.Text = "Kennwort konnte nicht gespeichert werden";
                    btn.Enabled = false;
                }
            }
            else
            {
                btn.Text = "Kennwort konnte nicht gespeichert werden";
                btn.ForeColor = Color.Red;
                btn.Enabled = false;
            }
        }
    }
}
