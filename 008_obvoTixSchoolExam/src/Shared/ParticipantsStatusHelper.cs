using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace obvoTix.School.Exam.Shared
{
    public class ParticipantStatusItem
    {
        public static readonly string fn_ActivationGroupId = "ActivationGroupId";
        public string UserDisplayName { get; set; }
        public string UserLoginName { get; set; }

        public string ComputerNetworkName { get; set; }
        public int ActivationGroupId { get; set; }

        public DateTime? EnteringDateTime { get; set; }
        public DateTime? ExitDateTime { get; set; }

        public bool AddToSPList(SPList logList)
        {
            bool erfolgreich = false;
            try
            {
                SPListItem newItem = logList.Items.Add();

                newItem["UserLoginName"] = UserLoginName;
                newItem["UserDisplayName"] = UserDisplayName;

                newItem["ActivationGroupId"] = ActivationGroupId;

                if (!string.IsNullOrEmpty(ComputerNetworkName))
                {
                    newItem["ComputerNetworkName"] = ComputerNetworkName;
                }
                if (EnteringDateTime.HasValue)
                    newItem["EnteringDateTime"] = EnteringDateTime.Value;
                if (ExitDateTime.HasValue)
                    newItem["ExitDateTime"] = ExitDateTime.Value;
                newItem.Update();
                logList.Update();
                erfolgreich = true;
            }
            catch
            {
                erfolgreich = false;
            }
            return erfolgreich;
        }

        public static ParticipantStatusItem FromSPListItem(SPListItem item)
        {
            return new ParticipantStatusItem()
                       {
                           UserLoginName = (string) item["UserLoginName"],
                           ActivationGroupId = Convert.ToInt32(item["ActivationGroupId"]),
                           UserDisplayName = (string) item["UserDisplayName"],
                           ComputerNetworkName = (string) item["ComputerNetworkName"],
                           EnteringDateTime = (DateTime?) item["EnteringDateTime"],
                           ExitDateTime = (DateTime?) item["ExitDateTime"],
                       };
        }
    }

    public static class ParticipantsStatusHelper
    {
        public static List<ParticipantStatusItem> GetLatestGroupParticipantsStatus(string newSiteUrl)
        {
            var teilnehmer = new List<ParticipantStatusItem>();
            using (var topLevelSite = new SPSite(newSiteUrl))
            {
                using (var web = topLevelSite.OpenWeb())
                {
                    var list = web.GetList(string.Format("{0}/Lists/Teilnehmerstatus", newSiteUrl.ToLowerInvariant().Replace("/default.aspx", "")));
                    foreach (SPListItem item in list.Items)
                    {
                        teilnehmer.Add(ParticipantStatusItem.FromSPListItem(item));
                    }
                }
            }
            return teilnehmer;
        }

        public static int GetNextGroupId(SPList logList)
        {
            int nextGroupId = 1;
            if (logList.ItemCount==0)
            {
                return nextGroupId;
            }
            
            int maxGroupId = int.MinValue;

            foreach (SPListItem item in logList.Items)
            {
                int currentGroupId = Convert.ToInt32(item[ParticipantStatusItem.fn_ActivationGroupId]);
                if (currentGroupId > maxGroupId)
                {
                    maxGroupId = currentGroupId;
                }
            }
            return Math.Max(1, maxGroupId + 1);
        }
    }
}
