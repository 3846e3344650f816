using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Farm;
using Microsoft.SharePoint.WebControls;
using obvoTix.School.Controls.ControlHelper;
using obvoTix.School.Controls.WebParts.StatusBarWebpart;
using Xunit;

namespace Tests
{
    // A list receiver of the kind 007 registers: it reports on the list's default view.
    public class StatusBarTestReceiver : SPItemEventReceiver
    {
        public override void ItemAdded(SPItemEventProperties properties)
        {
            Notification.AddStatusBarNotification(properties, "Raum " + properties.AfterProperties["Title"] + " angelegt", Notification.DisplayMessageType.Success);
        }

        public override void ItemUpdating(SPItemEventProperties properties)
        {
            Notification.AddStatusBarNotification(properties, "Raum " + properties.ListItem["Title"] + " nicht geändert", Notification.DisplayMessageType.Error);
            properties.Status = SPEventReceiverStatus.CancelNoError;
        }
    }

    public class SchoolControlsTests
    {
        const string School = "https://intranet.example/schulkonsole";

        static StatusBarWebpart[] StatusBars(SPList list)
        {
            var manager = list.ParentWeb.GetLimitedWebPartManager(list.DefaultViewUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope.User);
            return Enumerable.Range(0, manager.WebParts.Count).Select(i => manager.WebParts[i]).OfType<StatusBarWebpart>().ToArray();
        }

        [Fact]
        public void J006_1_a_list_action_shows_its_message_in_the_status_bar_of_the_default_view()
        {
            Features.Activate("Features/StatusBarTest", School);
            try
            {
                int id;
                using (SPSite site = new SPSite(School))
                {
                    SPListItem room = site.OpenWeb().Lists["Räume"].Items.Add();
                    room["Title"] = "R101";
                    room["BSA"] = false;
                    room.Update();
                    id = room.ID;
                }

                using (SPSite site = new SPSite(School))
                {
                    StatusBarWebpart bar = StatusBars(site.OpenWeb().Lists["Räume"]).Single();
                    Assert.False(bar.Hidden);
                    Assert.Equal("Erfolgsmeldung: ", bar.Action);
                    Assert.Equal("Raum R101 angelegt", bar.Message);
                    Assert.Equal(SPPageStatusColor.Green, bar.StatusColor);

                    SPListItem room = site.OpenWeb().Lists["Räume"].GetItemById(id);
                    room["Title"] = "R102";
                    room.Update();
                }

                using (SPSite site = new SPSite(School))
                {
                    SPList rooms = site.OpenWeb().Lists["Räume"];
                    StatusBarWebpart bar = StatusBars(rooms).Single();
                    Assert.Equal("Raum R101 nicht geändert", bar.Message);
                    Assert.Equal(SPPageStatusColor.Red, bar.StatusColor);
                    Assert.Equal("R101", rooms.GetItemById(id)["Title"]);
                }
            }
            finally
            {
                // Its receivers would cancel the other tests' room changes.
                Features.Deactivate("Features/StatusBarTest", School);
            }
        }
    }
}
