using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Xunit;

namespace Tests
{
    // 010's password page on the school console, served by the SharePoint stand-in's site and
    // submitted like a browser does; its feature activated through the stand-in.
    public class PasswordTests
    {
        const string School = "https://intranet.example/schulkonsole";

        static SharingTests.Form Tab(int index, string group) =>
            new SharingTests.Form(School + "/_layouts/15/obvoTix/School/PasswordChanger/ManagePasswords.aspx?index=" + index + "&groupName=" + Uri.EscapeDataString(group));

        // The first account row's password box and save button, as the grid renders them.
        static SharingTests.Form Save(SharingTests.Form page, string password)
        {
            string box = Regex.Match(page.Html, "<input[^>]*name=\"([^\"]+)\"[^>]*type=\"text\"|<input[^>]*type=\"text\"[^>]*name=\"([^\"]+)\"").Groups.Cast<Group>().Skip(1).First(g => g.Success).Value;
            string button = Regex.Match(page.Html, "<input[^>]*type=\"submit\"[^>]*name=\"([^\"]+)\"|<input[^>]*name=\"([^\"]+)\"[^>]*type=\"submit\"").Groups.Cast<Group>().Skip(1).First(g => g.Success).Value;
            return page.Submit((box, password), (button, "Speichern"));
        }

        [Fact]
        public void J010_1_sets_a_directory_account_and_the_local_administrator_password()
        {
            Assert.Contains("Kennwort wurde gespeichert", Save(Tab(1, "Active Directory"), "Dienst#2026").Html);
            Assert.Equal("Dienst#2026", ServiceTests.Attribute("(sAMAccountName=spdirservice)", "userPassword"));
            Assert.Contains("Kennwort wurde gespeichert", Save(Tab(3, "Lokale Administratoren"), "Lokal#2026").Html);
            Assert.Contains("administrator=Lokal#2026\n", File.ReadAllText(Environment.GetEnvironmentVariable("WINDRIVES") + "/local-users"));
            // A password shorter than the school's minimum (Basiseinstellungen: Kennwortlaenge) is refused.
            Assert.Contains("Kennwort konnte nicht gespeichert werden", Save(Tab(1, "Active Directory"), "kurz").Html);
        }

        [Fact]
        public void J010_2_activates_the_password_page_feature()
        {
            Microsoft.SharePoint.Farm.Features.Activate(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../010_obvoTixSchoolPasswordChanger/Features/Feature1")), School);
            using (var site = new SPSite(School))
                Assert.NotNull(site.OpenWeb().Features[new Guid("05965b98-58a3-410d-8c5b-2e71ecca4124")]);
        }
    }
}
