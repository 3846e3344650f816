using System;
using System.Linq;
using Microsoft.SharePoint;
using Xunit;

namespace Tests
{
    // 012's ribbon dialog pages and 014's system pages on the school console, opened as the ribbon
    // opens them (?act=&ids= of the selected items) and submitted like a browser. A page ends with the
    // dialog's close script: 1 done, 0 cancelled, -1 error.
    public class RibbonTests
    {
        const string School = "https://intranet.example/schulkonsole";

        static SharingTests.Form Ribbon(string page, string query) => new SharingTests.Form(School + "/_layouts/15/obvoTix.School.SPRibbon/" + page + "?" + query);

        static SharingTests.Form SystemPage(string page, string query) => new SharingTests.Form(School + "/_layouts/15/obvoTix.School.SystemWebPart/" + page + "?" + query);

        static string Closed(int result, string message) => "commonModalDialogClose(" + result + ", \"" + message;

        // An item written with the receivers off, as data the pages work on.
        internal static int Quiet(string list, params (string Field, object Value)[] values)
        {
            var firing = new SPItemEventReceiver { EventFiringEnabled = false };
            try { return DirectoryServiceTests.AddItem(list, values); } finally { firing.EventFiringEnabled = true; }
        }

        static readonly string Stamp = (DateTime.Now.Ticks / 10000000 % 90 + 10).ToString();

        [Fact]
        public void J012_1_switches_a_rooms_pupil_self_login_on_for_a_class_and_off()
        {
            int type = Quiet("Schularten", ("Title", "Grundschule Nord"), ("Kuerzel", "GSN"));
            int schoolClass = Quiet("Klassen", ("Title", "2c"), ("SchulartenLookup", type + ";#Grundschule Nord"), ("FirewallKategorie", "1;#Schule"));
            int room = Quiet("Räume", ("Title", "R1" + Stamp));
            var page = Ribbon("BsaMode.aspx", "act=BSAON&ids=" + room);
            page.Submit(("dropdownSchoolType", type.ToString()), ("__EVENTTARGET", "dropdownSchoolType"));
            page.Submit(("dropdownSchoolType", type.ToString()), ("dropdownClass", schoolClass.ToString()), ("buttonActivate", "Aktivieren"));
            Assert.Contains(Closed(1, "Selbstanmeldung wurde angeschaltet für: R1" + Stamp), page.Html);
            var item = EventTests.Item("Räume", room);
            Assert.Equal((true, "GSN", "2c"), ((bool)item["BSA"], item["BsaSchulart"], item["BsaKlasse"]));
            Assert.Contains(Closed(1, "Selbstanmeldung wurde ausgeschaltet für: R1" + Stamp), Ribbon("BsaMode.aspx", "act=BSAOFF&ids=" + room).Html);
            Assert.False((bool)EventTests.Item("Räume", room)["BSA"]);
        }

        [Fact]
        public void J012_2_turns_a_pupils_account_request_into_a_pupil_item()
        {
            int type = Quiet("Schularten", ("Title", "Grundschule Nord"), ("Kuerzel", "GSN"));
            int schoolClass = Quiet("Klassen", ("Title", "3c"), ("SchulartenLookup", type + ";#Grundschule Nord"), ("FirewallKategorie", "1;#Schule"));
            int request = Quiet("Benutzeranfragen", ("Title", "Ida Anfrage"), ("Vorname", "Ida"), ("Nachname", "Anfrage" + Stamp), ("Klasse", schoolClass + ";#3c"));
            Assert.Contains(Closed(1, "Ida Anfrage" + Stamp + " wurde als Benutzer angelegt."), Ribbon("StudentAction.aspx", "act=MCREATEUSER&ids=" + request).Html);
            using (var site = new SPSite(School))
            {
                var web = site.OpenWeb();
                var pupil = web.Lists["Schüler"].Items.Cast<SPListItem>().Single(i => (string)i["Nachname"] == "Anfrage" + Stamp);
                Assert.Equal(("Ida", schoolClass + ";#3c"), (pupil["Vorname"], pupil["Klasse"]));
                Assert.DoesNotContain(web.Lists["Benutzeranfragen"].Items.Cast<SPListItem>(), i => i.ID == request);
            }
        }

        [Fact]
        public void J012_3_locks_and_unlocks_the_internet_of_selected_pupils()
        {
            // pupils made through the list, with 007's receivers active as on the console
            using (new EventTests())
            {
                SPListItem[] pupils = { EventTests.Pupil("Lea", "Sperre", "LSP"), EventTests.Pupil("Tim", "Sperre", "TSP") };
                string ids = "ids=" + pupils[0].ID + "," + pupils[1].ID;
                Assert.Contains(Closed(1, "2 von 2 Surfprofilen wurden aktualisiert"), Ribbon("StudentAction.aspx", "act=INETMINON&" + ids).Html);
                Locked(pupils, true);
                Ribbon("StudentAction.aspx", "act=INETMINOFF&" + ids);
                Locked(pupils, false);
            }
        }

        // The pupils' lock in the list and their internet group in the directory.
        static void Locked(SPListItem[] pupils, bool locked)
        {
            foreach (SPListItem pupil in pupils)
            {
                Assert.Equal(locked, (bool)EventTests.Item("Schüler", pupil.ID)["Internetsperre"]);
                string account = DirectoryServiceTests.Dn("(sAMAccountName=" + pupil["Benutzername"] + ")");
                Assert.NotNull(DirectoryServiceTests.Dn("(&(cn=" + (locked ? "G_Kein_Internet" : "G_Internet") + ")(member=" + account + "))"));
                Assert.Null(DirectoryServiceTests.Dn("(&(cn=" + (locked ? "G_Internet" : "G_Kein_Internet") + ")(member=" + account + "))"));
            }
        }

        [Fact]
        public void J012_4_resets_the_passwords_of_a_classes_pupils()
        {
            int type = Quiet("Schularten", ("Title", "Grundschule Nord"), ("Kuerzel", "GSN"));
            int schoolClass = Quiet("Klassen", ("Title", "4c" + Stamp), ("SchulartenLookup", type + ";#Grundschule Nord"), ("FirewallKategorie", "1;#Schule"));
            string account = Account("paul.reset" + Stamp);
            Quiet("Schüler", ("Vorname", "Paul"), ("Nachname", "Reset"), ("Benutzername", account), ("KlassenLookup", schoolClass + ";#4c" + Stamp));
            var page = Ribbon("UserPasswordReset.aspx", "ids=" + schoolClass);
            Assert.Contains("Reset, Paul", page.Html);
            page.Submit(("txtNewPasswordInput", "Klasse#2026"), ("btnSubmit", "Zurücksetzen"));
            Assert.Contains(Closed(1, "Die Kennwörter der Schüler wurden erfolgreich geändert."), page.Html);
            Assert.Equal("Klasse#2026", ServiceTests.Attribute("(sAMAccountName=" + account + ")", "userPassword"));
        }

        [Fact]
        public void J012_5_syncs_the_directorys_computers_into_the_list_from_the_sync_button()
        {
            DirectoryServiceTests.Rooms.addRoom("R125");
            DirectoryServiceTests.Computers.addComputer("PC1251", "R125");
            DirectoryServiceTests.Computers.addComputer("PC1252", "R125");
            Quiet("Computer", ("Title", "PC1259"));
            // the link of the button the feature puts on the computer list, with 007's receivers active
            using (new EventTests())
            using (new SynchronizationTests.Resolves("PC1251", "127.0.0.125"))
                Assert.Equal(School + "/Lists/Computer/AllItems.aspx", Ribbon("ComputerAction.aspx", "act=Sync").Location);
            SynchronizationTests.Imported("PC1251", "127.0.0.125", "R125", "PC1252");
            Assert.Null(SynchronizationTests.Listed("Computer", "PC1259"));
        }

        // The job queue's and the log page's content was in markup and script the first commit doesn't hold.
        [Fact]
        public void J012_6_answers_the_job_queue_page() => Assert.Null(Ribbon("JobQueue.aspx", "").Location);

        // The administrator owns the school console: no redirect to the access-denied page.
        [Fact]
        public void J012_7_lets_an_administrator_open_the_log_page() => Assert.Null(Ribbon("LogResults.aspx", "").Location);

        [Fact]
        public void J012_8_adds_the_sync_button_and_the_log_and_job_queue_links()
        {
            string feature = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppContext.BaseDirectory, "../../../012_obvoTixSchoolSPRibbon/Features/KlassenRibbonButton"));
            Microsoft.SharePoint.Farm.Features.Activate(feature, School);
            try
            {
                using (var site = new SPSite(School))
                {
                    var web = site.OpenWeb();
                    var part = (Microsoft.SharePoint.WebPartPages.ScriptEditorWebPart)web.GetLimitedWebPartManager("Lists/Computer/AllItems.aspx", System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared).WebParts.Cast<System.Web.UI.WebControls.WebParts.WebPart>().Single(p => p.Title == "ComputerSync");
                    Assert.Contains("ComputerAction.aspx?act=Sync", part.Content);
                    var links = web.Navigation.QuickLaunch.ToList();
                    Assert.Equal("Log-Files", links[links.FindIndex(n => n.Title == "Import") + 1].Title);
                    Assert.Contains(links.Single(n => n.Title == "Organisation").Children, n => n.Title == "JobQueue");
                }
            }
            finally { Microsoft.SharePoint.Farm.Features.Deactivate(feature, School); }
            using (var site = new SPSite(School))
                Assert.Equal(0, site.OpenWeb().GetLimitedWebPartManager("Lists/Computer/AllItems.aspx", System.Web.UI.WebControls.WebParts.PersonalizationScope.Shared).WebParts.Count);
        }

        static string Account(string name)
        {
            var entry = new System.DirectoryServices.DirectoryEntry("LDAP://OU=Schueler,OU=Benutzer" + DirectoryServiceTests.Base).Children.Add("CN=" + name, "user");
            entry.Properties["sAMAccountName"].Value = name;
            entry.CommitChanges();
            return name;
        }

        // A PC in a room, as the client agent stand-in answers it, with a pupil logged on.
        static (int Room, int Computer, string Name) Computer(string number)
        {
            int room = Quiet("Räume", ("Title", "R" + number), ("Internetsperre", true));
            string user;
            using (var site = new SPSite(School)) { var pupil = site.OpenWeb().EnsureUser("MUSTERSCHULE\\" + Account("pc.user" + number)); user = pupil.ID + ";#" + pupil.Name; }
            return (room, Quiet("Computer", ("Title", "PC" + number), ("IpAdresse", "127.0.0." + number.Substring(2)), ("RaumLookup", room + ";#R" + number), ("Benutzer", user)), "PC" + number);
        }

        [Fact]
        public void J014_1_sends_a_command_to_the_selected_pcs()
        {
            var pc = Computer("14" + Stamp);
            Assert.Contains(Closed(1, pc.Name), SystemPage("ComputerAction.aspx", "act=Status&ids=" + pc.Computer).Html);
            Assert.Contains(pc.Name + " ", DirectoryServiceTests.AgentLog);
            // an action the page doesn't know
            Assert.Contains(Closed(-1, "Command [Explode] not known"), SystemPage("ComputerAction.aspx", "act=Explode&ids=" + pc.Computer).Html);
        }

        [Fact]
        public void J014_2_locks_a_pcs_internet_and_unlocks_a_rooms()
        {
            var pc = Computer("15" + Stamp);
            Assert.Contains(Closed(1, "1 von 1 Internetzugiffen wurden aktualisiert"), SystemPage("ComputerAction.aspx", "act=MultiInternetAccessLock&ids=" + pc.Computer).Html);
            Assert.True((bool)EventTests.Item("Computer", pc.Computer)["Internetsperre"]);
            Assert.Contains(Closed(1, "1 von 1 Internetzugiffen wurden aktualisiert"), SystemPage("ComputerAction.aspx", "act=RoomInternetAccessUnlock&ids=" + pc.Room).Html);
            Assert.False((bool)EventTests.Item("Räume", pc.Room)["Internetsperre"]);
        }

        [Fact]
        public void J014_3_locks_the_pcs_of_a_room_that_have_a_pupil_logged_on()
        {
            var pc = Computer("16" + Stamp);
            Assert.Contains(Closed(1, "1 von 1 Computerzugriffen wurden aktualisiert"), SystemPage("ComputerAction.aspx", "act=RoomComputerAccessLock&ids=" + pc.Room).Html);
            Assert.Contains(pc.Name + " ", DirectoryServiceTests.AgentLog);
        }

        [Fact]
        public void J014_4_shows_a_pcs_screenshot()
        {
            var pc = Computer("17" + Stamp);
            Assert.Contains("src=\"data:image/jpeg;base64,", SystemPage("ScreenShot.aspx", "ids=" + pc.Computer).Html);
        }

        [Fact]
        public void J014_5_changes_one_users_password()
        {
            string account = Account("eva.kennwort" + Stamp);
            var page = SystemPage("ChangeUserPassword.aspx", "userId=" + account);
            Assert.Contains("Kennwörter stimmen nicht überein!", page.Submit(("tb_Password", "Eins#2026"), ("tb_Password_Retype", "Zwei#2026"), ("btn_Submit", "Speichern")).Html);
            page = SystemPage("ChangeUserPassword.aspx", "userId=" + account);
            Assert.Contains(Closed(1, "Kennwort wurde erfolgreich geändert!"), page.Submit(("tb_Password", "Eins#2026"), ("tb_Password_Retype", "Eins#2026"), ("btn_Submit", "Speichern")).Html);
            Assert.Equal("Eins#2026", ServiceTests.Attribute("(sAMAccountName=" + account + ")", "userPassword"));
        }

        [Fact]
        public void J014_6_sets_the_members_of_a_project()
        {
            int project = Quiet("Projekte", ("Title", "Chor" + Stamp));
            string member = "MUSTERSCHULE\\" + Account("ben.chor" + Stamp);
            var page = new SharingTests.Form(School + "/_layouts/15/obvoTix.School.SystemWebPart/ManageProjectMembers.aspx?pid=" + project);
            page.Submit(("manageMembers", "[{\"Key\":\"" + member.Replace("\\", "\\\\") + "\",\"DisplayText\":\"Ben\",\"EntityType\":\"User\"}]"), ("submit", "Speichern"));
            Assert.Contains("window.frameElement.commitPopup();", page.Html);
            Assert.EndsWith(";#ben.chor" + Stamp, (string)EventTests.Item("Projekte", project)["Projektteilnehmer"]);
        }

        // The upload and exam manager pages' code-behinds are empty in the first commit.
        [Fact]
        public void J014_8_answers_the_upload_page() => Assert.Contains("peoplepciker", SystemPage("FileUploader/FileUpload.aspx", "").Html);

        [Fact]
        public void J014_9_answers_the_exam_manager_page() => Assert.Null(SystemPage("ExamManager.aspx", "").Location);
    }
}
