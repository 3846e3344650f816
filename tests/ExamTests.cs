using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Xunit;

namespace Tests
{
    // 008's exam list receiver, registered by its feature on the exam portal and fired by item
    // events in the SharePoint stand-in against the running services; the exam site lands in the farm.
    public class ExamTests : IDisposable
    {
        const string Portal = "https://exam-portal.example";
        static readonly string Feature = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../008_obvoTixSchoolExam/Features/Klassenarbeit"));

        public ExamTests()
        {
            Microsoft.SharePoint.Farm.Features.Activate(Feature, Portal);
            new obvoTix.ServiceReferences.CommonService.CommonServiceClient().Close();
        }

        public void Dispose() => Microsoft.SharePoint.Farm.Features.Deactivate(Feature, Portal);

        // A pupil's account made through 015, and the site user that the exam form's people picker
        // resolves it to ("id;#login" is what the form posts).
        static SPUser Pupil(string first, string last)
        {
            string username = ServiceTests.Finished(ServiceTests.Connector.AddUser(new obvoTix.Shared.Models.DtoStudent { Firstname = first, Lastname = last, School = "GYM", SchoolLong = "Gymnasium", SchoolClass = "5a", Password = "Start#2026x", Enabled = true }).Username, "GYM", "5a");
            using (var site = new SPSite(Portal)) return site.OpenWeb().EnsureUser("i:0#.w|musterschule\\" + username);
        }

        static SPListItem Exam(int id)
        {
            using (var site = new SPSite(Portal)) return site.OpenWeb().Lists["Klassenarbeiten"].GetItemById(id);
        }

        const string Whitelist = @"D:\obvoTix\Firewall\whitelist.obvoTix_Klassenarbeiten_";

        static string Url(SPListItem exam) => new SPFieldUrlValue(exam["URL"].ToString()).Url;

        static string Attribute(string filter, string name) => ServiceTests.Attribute(filter, name);

        static void ItemsOff(Action change)
        {
            var firing = new SPItemEventReceiver { EventFiringEnabled = false };
            try { change(); } finally { firing.EventFiringEnabled = true; }
        }

        // An exam as 008's add makes it (J008_1): its exam account, groups, whitelist and site with the
        // account's library (titled with the account's display name) holding a pupil's file, and the item
        // with its participants as the add stores them, written with the receivers off.
        static int next = 1000 + (int)(DateTime.Now.Ticks / 10000000 % 8000);

        static (SPListItem Item, string Account, string Pupil) Created(string first, string last, bool active)
        {
            SPUser pupil = Pupil(first, last);
            string number = System.Threading.Interlocked.Increment(ref next).ToString();
            string account = "ka." + number + "." + first.Substring(0, 3).ToLower() + "." + last.Substring(0, 3).ToLower(), url = Portal + "/sites/" + number;
            DirectoryServiceTests.Users.addStudent(first, last + " (KA)", account, "Exam#2026x", "", "Klassenarbeiten", "KA_" + number);
            DirectoryServiceTests.Groups.addGroupWithDescription("obvoTix_KA_" + number, "octo-prio:1000, whitelist-only", obvoTix.Shared.Enums.groupType.Device);
            DirectoryServiceTests.Firewall.CreateWhitelist("Klassenarbeiten_" + number, new[] { "alt.example" });
            using (var site = new SPSite(Portal).SelfServiceCreateSite(url, "Mathe", "", 1031, "STS#1", @"MUSTERSCHULE\administrator", "Administrator", "", "", "", ""))
            {
                SPList library = site.RootWeb.Lists[site.RootWeb.Lists.Add(account, "", SPListTemplateType.DocumentLibrary)];
                library.Title = first + " " + last + " (KA)";
                library.Update();
                library.BreakRoleInheritance(true);
                library.RootFolder.Files.Add("Loesung.txt", System.Text.Encoding.UTF8.GetBytes("x = 2"));
            }
            int id = 0;
            ItemsOff(() => id = DirectoryServiceTests.AddItem(Portal, "Klassenarbeiten", ("Title", "Mathe"), ("Beschreibung", "Test"), ("Lehrer", "1;#MUSTERSCHULE\\administrator"), ("Teilnehmer", pupil.ID + ";#" + pupil.Name), ("Anmeldekonten", account + "\n"),
                ("Passwort", "Exam#2026x"), ("WhitelistUrls", "alt.example"), ("Aktiv", active), ("URL", url + ", Mathe")));
            return (Exam(id), account, pupil.LoginName.Substring(pupil.LoginName.LastIndexOf('\\') + 1));
        }

        static void Change(SPListItem exam, params (string Field, object Value)[] values)
        {
            foreach (var value in values) exam[value.Field] = value.Value;
            exam.Update();
        }

        [Fact]
        public void J008_1_creates_an_exam_with_its_account_groups_whitelist_folder_and_site()
        {
            SPUser pupil = Pupil("Ida", "Kern");
            var exam = Exam(DirectoryServiceTests.AddItem(Portal, "Klassenarbeiten", ("Title", "Mathe 9a"), ("Beschreibung", "Test"), ("Teilnehmer", pupil.ID + ";#" + pupil.LoginName),
                ("Passwort", "Exam#2026x"), ("WhitelistUrls", "mathe.example"), ("Internetsperre", true), ("Aktiv", false)));
            // The participants as 008 stores them: the site user's id and the directory's display name.
            Assert.Equal(pupil.ID + ";#Ida Kern", exam["Teilnehmer"].ToString());
            string account = exam["Anmeldekonten"].ToString().Trim(), number = account.Split('.')[1];
            Assert.Contains("OU=Klassenarbeiten", DirectoryServiceTests.Dn("(sAMAccountName=" + account + ")"));
            Assert.Equal("514", Attribute("(sAMAccountName=" + account + ")", "userAccountControl"));
            Assert.NotNull(DirectoryServiceTests.Dn("(cn=obvoTix_KA_" + number + ")"));
            Assert.NotNull(DirectoryServiceTests.Dn("(cn=G_KA_" + number + ")"));
            Assert.Contains("mathe.example", File.ReadAllText(Whitelist + number));
            Assert.Contains(@"MUSTERSCHULE\" + account + " Allow Modify", DirectoryServiceTests.Rights(@"D:\MLData\Klassenarbeiten\KA_" + number + @"\" + account));
            Assert.NotNull(new SPSite(Url(exam)).OpenWeb().Lists.TryGetList("Ida Kern (KA)"));
            // The tests' own exam sites are numbered after this one.
            next = Math.Max(next, int.Parse(number));
        }

        [Fact]
        public void J008_2_changes_an_exams_whitelist_and_password()
        {
            var exam = Created("Ole", "Sand", false);
            // The edit form sends every field, the participants too.
            Change(exam.Item, ("Teilnehmer", exam.Item["Teilnehmer"]), ("WhitelistUrls", "neu.example"), ("Passwort", "Neu#2026xy"));
            string number = exam.Account.Split('.')[1];
            Assert.Contains("neu.example", File.ReadAllText(Whitelist + number));
            Assert.Equal(exam.Account + "\n", Exam(exam.Item.ID)["Anmeldekonten"]);
            Assert.Equal("514", Attribute("(sAMAccountName=" + exam.Account + ")", "userAccountControl"));
            Assert.NotNull(new SPSite(Url(exam.Item)).OpenWeb().Lists.TryGetList("Ole Sand (KA)"));
            // A running exam keeps its accounts on through an edit.
            var running = Created("Uwe", "Lauf", false);
            Change(running.Item, ("Aktiv", true));
            Change(Exam(running.Item.ID), ("Teilnehmer", running.Item["Teilnehmer"]), ("Aktiv", true), ("Passwort", "Neu#2026xy"));
            Assert.Equal("512", Attribute("(sAMAccountName=" + running.Account + ")", "userAccountControl"));
        }

        [Fact]
        public void J008_3_starts_an_exam_enabling_its_accounts_locking_the_pupils_and_preparing_their_pcs()
        {
            var exam = Created("Eva", "Rost", false);
            DirectoryServiceTests.AddItem("Computer", ("Title", "PCKA01"), ("IpAdresse", "127.0.0.131"));
            DirectoryServiceTests.Common.RemoveCache("obvoTixComputerCacheKey");
            DirectoryServiceTests.Common.GetComputer();
            DirectoryServiceTests.Common.UpdateComputer("PCKA01", "127.0.0.131", "", "MUSTERSCHULE\\" + exam.Account);
            // Started by setting Aktiv alone, as code does (the edit form would also send the participants).
            Change(exam.Item, ("Aktiv", true));
            Assert.Equal("512", Attribute("(sAMAccountName=" + exam.Account + ")", "userAccountControl"));
            Assert.Equal("514", Attribute("(sAMAccountName=" + exam.Pupil + ")", "userAccountControl"));
            Assert.Contains("PCKA01 ClassMode", DirectoryServiceTests.AgentLog);
        }

        [Fact]
        public void J008_4_ends_an_exam_and_zips_the_pupils_files_into_the_teachers_MySite()
        {
            string teacher = "https://mysites/lehrer/tzip";
            if (!ServiceTests.SiteExists(teacher)) Microsoft.SharePoint.Farm.FarmStore.AddSite(teacher, "MySite", "", "obvoTix.Templates.MySite.Teacher#0", @"MUSTERSCHULE\administrator", "Administrator", "");
            Microsoft.SharePoint.Farm.Features.Activate(Path.Combine(Feature, "../Klassenarbeitsmodus"), Portal);
            // The zip folder is made new, with full control for the farm's SQL account.
            if (Directory.Exists(@"D:\MLData\FileManagerTemp")) Directory.Delete(@"D:\MLData\FileManagerTemp", true);
            var exam = Created("Tom", "Hahn", true);
            Environment.SetEnvironmentVariable("SHAREPOINT_USER", "i:0#.w|musterschule\\tzip");
            try { Change(exam.Item, ("Aktiv", false)); }
            finally { Environment.SetEnvironmentVariable("SHAREPOINT_USER", null); }
            Assert.Equal("514", Attribute("(sAMAccountName=" + exam.Account + ")", "userAccountControl"));
            Assert.Equal("512", Attribute("(sAMAccountName=" + exam.Pupil + ")", "userAccountControl"));
            SPFile zip = new SPSite(teacher).OpenWeb().GetFolder("Eingesammelte Dokumente").Files.Cast<SPFile>().Single(f => f.Name.EndsWith("Mathe_" + DateTime.Now.ToString("dd-MM-yyyy") + ".zip"));
            using (var archive = new System.IO.Compression.ZipArchive(new MemoryStream(zip.OpenBinary())))
                Assert.Contains(archive.Entries, e => e.FullName.Replace('\\', '/').EndsWith(exam.Account + "/Loesung.txt"));
        }

        [Fact]
        public void J008_5_deletes_an_exam_with_its_groups_site_and_whitelist()
        {
            var exam = Created("Max", "Lund", true);
            string number = exam.Account.Split('.')[1];
            exam.Item.Delete();
            Assert.False(ServiceTests.SiteExists(Url(exam.Item)));
            Assert.Null(DirectoryServiceTests.Dn("(cn=obvoTix_KA_" + number + ")"));
            Assert.Null(DirectoryServiceTests.Dn("(cn=G_KA_" + number + ")"));
            Assert.DoesNotContain("alt.example", File.ReadAllText(Whitelist + number));
            Assert.Equal("512", Attribute("(sAMAccountName=" + exam.Pupil + ")", "userAccountControl"));
        }

        [Fact]
        public void J008_6_sets_up_the_exam_portal()
        {
            Microsoft.SharePoint.Farm.Features.Activate(Path.Combine(Feature, "../Klassenarbeitsmodus"), Portal);
            SPWeb web = new SPSite(Portal).OpenWeb();
            Assert.Equal(@"d:\MLData\FileManagerTemp", web.Properties["ZIPRootFolder"]);
            Assert.Equal("CustomPage.aspx", web.Properties["WelcomePage"]);
            Assert.Equal(Portal + "/_layouts/15/Images/obvoTix.School.Exam/WELLANO-klein.png", web.SiteLogoUrl);
            Assert.Equal("Klassenarbeiten", web.Navigation.TopNavigationBar[0].Title);
            Assert.Equal("Übersicht", web.Navigation.QuickLaunch[0].Children[0].Title);
        }

        [Fact]
        public void J008_7_shows_who_is_logged_on_to_an_exam()
        {
            string url = Portal + "/sites/" + System.Threading.Interlocked.Increment(ref next);
            using (var site = new SPSite(Portal).SelfServiceCreateSite(url, "Mathe", "", 1031, "STS#1", @"MUSTERSCHULE\administrator", "Administrator", "", "", "", ""))
            {
                SPWeb web = site.RootWeb;
                SPList status = web.Lists[web.Lists.Add("Teilnehmerstatus", "", web.ListTemplates[web.ListTemplates.Count - 1])];
                var entry = status.Items.Add();
                entry["UserDisplayName"] = "Ida Kern";
                entry["ComputerNetworkName"] = "PCKA07";
                entry["EnteringDateTime"] = new DateTime(2026, 12, 13, 8, 0, 0);
                entry.Update();
                var part = (System.Web.UI.WebControls.WebParts.WebPart)Activator.CreateInstance(Type.GetType("obvoTix.School.Exam.LogDefinition.UIParts.ParticipantsStatusWebPart.ParticipantsStatusWebPart, obvoTix.School.Exam", true));
                web.GetLimitedWebPartManager(url + "/default.aspx", System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared).AddWebPart(part, "Left", 0);
            }
            string page = new System.Net.WebClient { Encoding = System.Text.Encoding.UTF8 }.DownloadString(url + "/default.aspx");
            Assert.Contains("Ida Kern", page);
            Assert.Contains("PCKA07", page);
        }
    }
}
