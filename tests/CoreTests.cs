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
        public void J004_1_commits_the_checked_pupils_and_teachers_and_lists_the_groups()
        {
            int school = DirectoryServiceTests.AddItem("Schularten", ("Title", "Schule PKT"), ("Kuerzel", "PKT"));
            DirectoryServiceTests.AddItem("Lehrer", ("Title", "Wahl"), ("Benutzername", "pwahl"), ("FirstName", "Pia"), ("Nachname", "Wahl"), ("SchulartenLookup", school + ";#Schule PKT"));
            DirectoryServiceTests.Common.RemoveCache("obvoTixTeacherCacheKey");
            var page = Dialog("PeoplePickerDialog.aspx?fieldName=Teilnehmer&IsDlg=1&viewType=teacher");
            string box = Regex.Match(page.Html, "<input name=\"([^\"]+)\" type=\"checkbox\" /><a[^>]*>Pia Wahl \\(pwahl\\)").Groups[1].Value;
            Assert.Contains("commitPopup('pwahl,')", page.Submit((box, "on"), ("addusers", "Hinzufügen")).Html);

            // The class's pupils, made through 015 as the console makes them; 015's sync drops its pupil list.
            foreach (string last in new[] { "Eins", "Zwei" })
                ServiceTests.Finished(ServiceTests.Connector.AddUser(new obvoTix.Shared.Models.DtoStudent { Firstname = "Pia", Lastname = last, School = "PKT", SchoolLong = "Schule PKT", SchoolClass = "7p", Password = "Start#2026x" }).Username, "PKT", "7p");
            ServiceTests.Get("Sync/Students");
            page = Dialog("PeoplePickerDialog.aspx?fieldName=Teilnehmer&IsDlg=1&viewType=students");
            string[] boxes = new[] { "Pia Eins \\(pia.eins\\)", "Pia Zwei \\(pia.zwei\\)" }
                .Select(name => Regex.Match(page.Html, "<input name=\"([^\"]+)\" type=\"checkbox\" /><a[^>]*>" + name).Groups[1].Value).ToArray();
            Assert.Contains("commitPopup('pia.eins,pia.zwei,')", page.Submit((boxes[0], "on"), (boxes[1], "on"), ("addusers", "Hinzufügen")).Html);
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
