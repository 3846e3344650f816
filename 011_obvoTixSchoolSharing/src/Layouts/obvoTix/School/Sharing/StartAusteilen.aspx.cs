namespace obvoTix.School.Sharing.Layouts.obvoTix.School.Sharing
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using global::obvoTix.School.Sharing.Communication;
    using global::obvoTix.School.Sharing.Configuration;
    using global::obvoTix.School.Sharing.Objects;
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.WebControls;


    public partial class StartAusteilen : LayoutsPageBase
    {
        List<SPUser> Users = new List<SPUser>();
        List<ShareGroup> Groups = new List<ShareGroup>();

        protected void Page_Load(object sender, EventArgs e)
        {
            string listId = Request["listId"].ToString();

            string[] ids = Request["ids"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);


        }

        protected void StartSharing_Click(object sender, EventArgs e)
        {
            string listId = Request["listId"].ToString();

            string[] ids = Request["ids"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);


            switch (ShareMode.SelectedValue.ToLower())
            {
                case "default":
                    validateSelectedPrincipals();
                    SharePointService sharePointService = new SharePointService(SPContext.Current.Web, txt_Title.Text, listId, ids, Users, Groups);
                    sharePointService.ProcessSharing();
                    sharePointService.RegisterTransfer();
                    SPUtility.Redirect(Microsoft.SharePoint.SPContext.Current.Web.Lists["Verteilte Dokumente"].DefaultViewUrl, SPRedirectFlags.Default, this.Context);
                    break;
                case "exam":
                    SharePointService sharePointService2 = new SharePointService(SPContext.Current.Web, listId, ids, Convert.ToInt32(ddl_ExamList.SelectedValue));
                    sharePointService2.TransferExamFiles();
                    SPUtility.Redirect(Microsoft.SharePoint.SPContext.Current.Web.Url, SPRedirectFlags.Default, this.Context);
                    break;
            }


        }

        protected void Cancel_Click(object sender, EventArgs e)
        {
            SPUtility.Redirect(Microsoft.SharePoint.SPContext.Current.Web.Url, SPRedirectFlags.Default, this.Context);
        }

        private void fillExamList()
        {
            var CommonService = WebServicesConfiguration.CommonService;

            try
            {
                ddl_ExamList.Items.Clear();
                SPSecurity.RunWithElevatedPrivileges(() =>
                {
                    using (var schoolSite = new SPSite(CommonService.GetSettingItem("ExamUrl").ToString()))
                    {
                        using (var weblend = schoolSite.OpenWeb())
                        {
                            var ExamList = weblend.Lists["Klassenarbeiten"];
                            foreach (SPListItem item in ExamList.Items)
                            {
                                var listItem = new ListItem(item.GetFormattedValue("Title"), item.ID.ToString());
                                ddl_ExamList.Items.Add(listItem);
                            }
                        }
                    }
                });

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        private void validateSelectedPrincipals()
        {
            foreach (PickerEntity entity in userPicker.ResolvedEntities)
            {
                switch (entity.EntityType.ToString())
                {
                    case "SPGroup":
                        SPGroup spGroup = SPContext.Current.Web.SiteGroups[entity.Key];
                        ShareGroup group = new ShareGroup(SPContext.Current.Web, spGroup.Name, false);
                        Groups.Add(group);
                        break;
                    case "User":
                        SPUser user = SPContext.Current.Web.EnsureUser(entity.Key);
                        Users.Add(user);
                        break;
                    case "SecGroup":
                        ShareGroup adGroup = new ShareGroup(SPContext.Current.Web,entity.DisplayText,true);
                        Groups.Add(adGroup);
                        break;
                    case "DL":
                        throw new NotImplementedException("Verteilerlisten werden derzeit nicht unterstützt");
                }
            }
        }

        protected void ShareMode_TextChanged(object sender, EventArgs e)
        {
            switch (ShareMode.SelectedValue.ToLower())
            {
                case "default":
                    DefaultMode.Visible = true;
                    ExamMode.Visible = false;
                    break;
                case "exam":
                    DefaultMode.Visible = false;
                    ExamMode.Visible = true;
                    fillExamList();
                    break;
            }
        }


    }
}
