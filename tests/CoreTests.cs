using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Xunit;

namespace Tests
{
    // 004's dialogs on the school console, served by the SharePoint stand-in's site and submitted like
    // a browser does; its web-part feature activated through the stand-in.
    public class CoreTests
    {
        const string School = "https://intranet.example/schulkonsole";

        static SharingTests.Form Dialog(string page) => new SharingTests.Form(School + "/_layouts/15/obvoTix.Core/" + page);

        // A school type and a class of it in the lists.
        static int Class(string school, string schoolClass)
        {
            int type = DirectoryServiceTests.AddItem("Schularten", ("Title", "Schule " + school), ("Kuerzel", school));
            return DirectoryServiceTests.AddItem("Klassen", ("Title", schoolClass), ("SchulartenLookup", type.ToString()), ("FirewallKategorie", "1;#Schule"), ("RechteLaufwerk", "Schüler lesend und schreibend"));
        }

        [Fact]
        public void J004_1_picks_the_checked_pupils_of_a_class()
        {
            Class("PKS", "6p");
            // A pupil of the class in the directory, through 015.
            string pupil = ServiceTests.Connector.AddUser(new obvoTix.Shared.Models.DtoStudent { Firstname = "Pia", Lastname = "Wahl", School = "PKS", SchoolLong = "Schule PKS", SchoolClass = "6p", Password = "Start#2026x" }).Username;
            System.Threading.Thread.Sleep(2500);
            var page = Dialog("PeoplePickerDialog.aspx?fieldName=Teilnehmer&IsDlg=1&viewType=students");
            Assert.Contains("Pia Wahl (" + pupil + ")", page.Html);
            string box = Regex.Match(page.Html, "<input name=\"([^\"]+)\" type=\"checkbox\" /><a[^>]*>Pia Wahl").Groups[1].Value;
            Assert.Contains("commitPopup('" + pupil + ",')", page.Submit((box, "on"), ("addusers", "Hinzufügen")).Html);
            DirectoryServiceTests.AddItem("Rechteverwaltung", ("Title", "G_Chor"), ("CreateADGroup", true));
            Assert.Contains(">G_Chor</a>", Dialog("PeoplePickerDialog.aspx?fieldName=Teilnehmer&IsDlg=1&viewType=groups").Html);
        }

        [Fact]
        public void J004_2_offers_each_class_of_the_school_types_to_pick()
        {
            int id = Class("PKK", "7k");
            Assert.Contains("commitPopup('" + id + "')", System.Net.WebUtility.HtmlDecode(Dialog("SchoolClassDialog.aspx?IsDlg=1").Html));
        }

        [Fact]
        public void J004_3_adds_and_removes_the_people_picker_on_the_list_forms()
        {
            string feature = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../004_obvoTixCore/Features/PeoplePicker"));
            Func<int> pickers = () =>
            {
                using (var site = new SPSite(School))
                {
                    SPWeb web = site.OpenWeb();
                    var form = web.GetLimitedWebPartManager(web.Lists["Klassen"].DefaultEditFormUrl, System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared);
                    return Enumerable.Range(0, form.WebParts.Count).Count(i => form.WebParts[i].GetType().Name == "PeoplePicker");
                }
            };
            Microsoft.SharePoint.Farm.Features.Activate(feature, School);
            Assert.Equal(1, pickers());
            Microsoft.SharePoint.Farm.Features.Deactivate(feature, School);
            Assert.Equal(0, pickers());
        }
    }
}
