using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;

namespace obvoTix.DirectoryService.Common
{
    public partial class ExamRepository
    {
        #region helper
        private static List<Exam> LoadFromSharePoint()
        {
            Log.WriteInformation("Loading exams to cache... (Cache expires in 1 minute)");
            List<Exam> newCacheEntry = new List<Exam>();

            using (SPSite site = new SPSite(new Services.CommonService().GetSettingItem("ExamUrl")))
            using (SPWeb web = site.OpenWeb())
            {
                foreach (SPListItem item in web.Lists["Klassenarbeiten"].Items)
                {
                    Exam exam = new Exam();
                    exam.ID = item.ID.ToString();
                    exam.Title = item.Title;
                    exam.Description = item["Beschreibung"] as string;
                    if (item["Lehrer"] != null) { exam.Teacher = GetUsernames(new SPFieldUserValue(web, item["Lehrer"].ToString())); }
                    if (item["Vertretungslehrer"] != null) { exam.Substitude = GetUsernames(new SPFieldUserValue(web, item["Vertretungslehrer"].ToString())); }
                    exam.Participants = item["Teilnehmer"] == null ? new List<string>() : GetUsernames(new SPFieldUserValueCollection(web, item["Teilnehmer"].ToString()));
                    exam.LogonAccounts = item["Anmeldekonten"] == null ? new string[0] : ParseExamUsers(item["Anmeldekonten"].ToString());
                    exam.Password = item["Passwort"] as string;
                    exam.WhitelistUrls = item["WhitelistUrls"] == null ? new string[0] : ParseExamUsers(item["WhitelistUrls"].ToString());
                    if (item["URL"] != null) { exam.Url = new SPFieldUrlValue(item["URL"].ToString()).Url; }
                    exam.Active = Convert.ToBoolean(item["Aktiv"]);
                    newCacheEntry.Add(exam);
                }
            }
            return newCacheEntry;
        }
        #endregion
    }
}
