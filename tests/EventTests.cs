using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Xunit;

namespace Tests
{
    // 007's receivers, registered by its feature, fired by item events in the SharePoint stand-in
    // against the running services. The feature is active for each test only, so the other tests'
    // list items stay plain.
    public class EventTests : IDisposable
    {
        const string School = "https://intranet.example/schulkonsole";
        static readonly string Feature = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../007_obvoTixSchoolEvent/Features/SchoolEvents"));

        public EventTests()
        {
            Microsoft.SharePoint.Farm.Features.Activate(Feature, School);
            // Mono's WCF caches each loaded assembly's config types in a list on first use and breaks for
            // the process when two threads add at once (the receivers open clients in tasks): one client
            // from configuration, before any receiver runs, fills that cache.
            new obvoTix.ServiceReferences.CommonService.CommonServiceClient().Close();
        }

        public void Dispose() => Microsoft.SharePoint.Farm.Features.Deactivate(Feature, School);

        static SPListItem Add(string list, params (string Field, object Value)[] values) => Item(list, DirectoryServiceTests.AddItem(list, values));

        internal static SPListItem Item(string list, int id)
        {
            using (var site = new SPSite(School)) return site.OpenWeb().Lists[list].GetItemById(id);
        }

        static string Dn(string filter) => DirectoryServiceTests.Dn(filter);

        static string Attribute(string filter, string name) => ServiceTests.Attribute(filter, name);

        // A teacher's account, as 015 makes it: it finishes the account (names, groups) in a task it does not await,
        // whose last step puts the teacher in the school's teacher group; the test waits that out.
        static string Teacher(string first, string last)
        {
            string username = ServiceTests.Connector.AddUser(new obvoTix.Shared.Models.DtoTeacher { Firstname = first, Lastname = last, School = "GYM", SchoolLong = "Gymnasium", Password = "Start#2026x" }).Username;
            ServiceTests.Eventually(() => Dn("(&(cn=G_Lehrer_GYM)(member=" + Dn("(sAMAccountName=" + username + ")") + "))") != null, 120);
            return username;
        }

        internal static SPListItem Class(string school, string title)
        {
            var type = Add("Schularten", ("Title", "Schule " + school), ("Kuerzel", school));
            return Add("Klassen", ("Title", title), ("SchulartenLookup", type.ID.ToString()), ("FirewallKategorie", "1;#Schule"), ("RechteLaufwerk", "Schüler lesend und schreibend"));
        }

        // A project led by one teacher with another as member, as the new form posts it (person fields as claims, empty fields empty).
        static SPListItem Project(string title, string leader, string member) =>
            Add("Projekte", ("Title", title), ("Projektleiter", Person(leader)), ("Projektteilnehmer", Person(member)),
                ("FirewallKategorie", "1;#Schule"), ("FirewallPriorities", ""), ("RechteLaufwerk", "Schüler lesend und schreibend"));

        static string Person(string account)
        {
            using (var site = new SPSite(School))
            {
                SPUser user = site.OpenWeb().EnsureUser("i:0#.w|musterschule\\" + account);
                return user.ID + ";#" + user.LoginName;
            }
        }

        [Fact]
        public void J007_1_registers_a_school_type_with_its_groups()
        {
            Add("Schularten", ("Title", "Oberschule"), ("Kuerzel", "OBS"));
            Assert.NotNull(Dn("(&(objectClass=organizationalUnit)(ou=OBS))"));
            Assert.NotNull(Dn("(cn=G_Lehrer_OBS)"));
            Assert.True(Directory.Exists(@"D:\MLData\Benutzer\Schueler\OBS"));
            Assert.Contains(@"MUSTERSCHULE\G_Lehrer_OBS Allow Modify", DirectoryServiceTests.Rights(@"D:\MLData\Tausch\OBS\Lehrer"));
        }

        [Fact]
        public void J007_2_keeps_the_teacher_group_in_step_with_the_teachers_field()
        {
            var school = Add("Schularten", ("Title", "Realschule West"), ("Kuerzel", "RSW"));
            string teacher = Teacher("Lena", "Lehr");
            school["Lehrer"] = Person(teacher);
            school.Update();
            ServiceTests.Eventually(() => Dn("(&(cn=G_Lehrer_RSW)(member=" + Dn("(sAMAccountName=" + teacher + ")") + "))") != null);
        }

        [Fact]
        public void J007_3_deletes_a_school_type_with_its_classes_groups()
        {
            var school = Add("Schularten", ("Title", "Hauptschule Süd"), ("Kuerzel", "HSS"));
            Add("Klassen", ("Title", "7a"), ("SchulartenLookup", school.ID.ToString()), ("FirewallKategorie", "1;#Schule"), ("RechteLaufwerk", "Schüler lesend und schreibend"));
            school.Delete();
            Assert.Null(Dn("(cn=G_Schueler_HSS_HSS_7a_2026)"));
            using (var site = new SPSite(School)) Assert.Null(site.OpenWeb().Lists["Schularten"].Items.OfType<SPListItem>().FirstOrDefault(item => item.ID == school.ID));
        }

        [Fact]
        public void J007_4_creates_a_class_with_groups_and_site()
        {
            var school = Add("Schularten", ("Title", "Gesamtschule Ost"), ("Kuerzel", "GSO"));
            Add("Klassen", ("Title", "8d"), ("SchulartenLookup", school.ID.ToString()), ("FirewallKategorie", "1;#Schule"), ("RechteLaufwerk", "Schüler lesend und schreibend"));
            Assert.NotNull(Dn("(cn=G_Schueler_GSO_GSO_8d_2026)"));
            Assert.NotNull(Dn("(cn=obvoTix_GSO8d)"));
            using (var site = new SPSite("https://arbeitsbereiche/klassen/2026_GSO_8d")) Assert.Equal("https://arbeitsbereiche/klassen/2026_GSO_8d", site.Url);
            Assert.Contains(@"MUSTERSCHULE\G_Schueler_GSO_GSO_8d_2026 Allow Modify", DirectoryServiceTests.Rights(@"D:\MLData\Tausch\GSO\Klassen\2026_GSO_8d"));
        }

        [Fact]
        public void J007_5_changes_a_class_firewall_categories()
        {
            var klass = Class("FSK", "6b");
            klass["FirewallKategorie"] = "1;#Schule;#2;#Medien";
            klass.Update();
            Assert.StartsWith("Schule,Medien,", Attribute("(cn=obvoTix_FSK6b)", "description"));
        }

        [Fact]
        public void J007_6_deletes_a_class_with_its_groups_and_site()
        {
            var klass = Class("DKS", "5c");
            Item("Klassen", klass.ID).Delete();
            Assert.Null(Dn("(cn=obvoTix_DKS5c)"));
            Assert.Null(Dn("(cn=G_Schueler_DKS_DKS_5c_2026)"));
            Assert.False(ServiceTests.SiteExists("https://arbeitsbereiche/klassen/2026_DKS_5c"));
        }

        [Fact]
        public void J007_7_creates_a_project_with_its_groups_and_site()
        {
            string member = Teacher("Mara", "Mitglied");
            Project("Bio AG", Teacher("Pia", "Projekt"), member);
            Assert.NotNull(Dn("(&(cn=G_Projekte_BioAG_Mitglieder)(member=" + Dn("(sAMAccountName=" + member + ")") + "))"));
            Assert.NotNull(Dn("(cn=obvoTix_BioAG)"));
            Assert.Contains(@"MUSTERSCHULE\G_Projekte_BioAG_Leiter Allow Modify", DirectoryServiceTests.Rights(@"D:\MLData\Tausch\_Projekte\BioAG"));
        }

        [Fact]
        public void J007_8_changes_a_project_members()
        {
            var project = Project("Chor AG", Teacher("Carl", "Chor"), Teacher("Clara", "Chor"));
            string member = Teacher("Conny", "Chor");
            project["Projektteilnehmer"] = Person(member);
            project.Update();
            Assert.NotNull(Dn("(&(cn=G_Projekte_ChorAG_Mitglieder)(member=" + Dn("(sAMAccountName=" + member + ")") + "))"));
        }

        [Fact]
        public void J007_9_deletes_a_project_with_its_groups()
        {
            var project = Project("Foto AG", Teacher("Finn", "Foto"), Teacher("Fiona", "Foto"));
            Item("Projekte", project.ID).Delete();
            Assert.Null(Dn("(cn=G_Projekte_FotoAG_Mitglieder)"));
            Assert.Null(Dn("(cn=obvoTix_FotoAG)"));
        }

        // A pupil's item in a school type and class of its own, as the school's secretary enters it in the
        // new form (the empty mail field empty).
        internal static SPListItem Pupil(string first, string last, string school)
        {
            var klass = Class(school, "9" + school.ToLowerInvariant());
            var pupil = Add("Schüler", ("Vorname", first), ("Nachname", last), ("EMail", ""), ("SchulartenLookup", klass["SchulartenLookup"]), ("KlassenLookup", klass.ID.ToString()));
            ServiceTests.Finished(pupil["Benutzername"].ToString(), school, "9" + school.ToLowerInvariant());
            return pupil;
        }

        [Fact]
        public void J007_10_creates_the_account_of_a_new_pupil_item()
        {
            var pupil = Pupil("Nina", "Neu", "NNA");
            Assert.Equal("nina.neu", Item("Schüler", pupil.ID)["Benutzername"]);
            Assert.NotNull(Dn("(sAMAccountName=nina.neu)"));
        }

        [Fact]
        public void J007_11_changes_a_pupil_name_and_internet_lock_in_the_directory()
        {
            var pupil = Item("Schüler", Pupil("Emil", "Eins", "EEA").ID);
            string account = "(sAMAccountName=" + pupil["Benutzername"] + ")";
            // as the edit form posts it: every field comes along, the empty mail field too, the class lookup as its id
            foreach (SPField field in pupil.Fields) pupil[field.InternalName] = pupil[field.InternalName];
            pupil["KlassenLookup"] = new SPFieldLookupValue(pupil["KlassenLookup"].ToString()).LookupId.ToString();
            pupil["Nachname"] = "Zwei";
            pupil["EMail"] = "";
            pupil["Internetsperre"] = true;
            pupil.Update();
            Assert.Equal("Zwei", Attribute(account, "sn"));
            Assert.NotNull(Dn("(&(cn=G_Kein_Internet)(member=" + Dn(account) + "))"));
        }

        [Fact]
        public void J007_12_moves_a_pupil_to_another_class()
        {
            var pupil = Item("Schüler", Pupil("Mia", "Wechsel", "MWA").ID);
            string account = "(sAMAccountName=" + pupil["Benutzername"] + ")";
            var target = Add("Klassen", ("Title", "9b"), ("SchulartenLookup", pupil["SchulartenLookup"]), ("FirewallKategorie", "1;#Schule"), ("RechteLaufwerk", "Schüler lesend und schreibend"));
            pupil["KlassenLookup"] = target.ID.ToString();
            pupil["EMail"] = "";
            pupil.Update();
            Assert.NotNull(Dn("(&(cn=G_Schueler_MWA_MWA_9b_2026)(member=" + Dn(account) + "))"));
            Assert.Contains(@"MUSTERSCHULE\" + pupil["Benutzername"] + " Allow Modify", DirectoryServiceTests.Rights(@"D:\MLData\Benutzer\Schueler\MWA\2026_MWA_9b\" + pupil["Benutzername"]));
        }

        [Fact]
        public void J007_13_deactivates_a_pupil_on_the_first_delete_and_deletes_on_the_second()
        {
            var pupil = Pupil("Olaf", "Ohne", "OOA");
            try { pupil.Delete(); } catch (SPException) { }
            Assert.Equal("514", new System.DirectoryServices.DirectorySearcher("(sAMAccountName=olaf.ohne)").FindOne().Properties["userAccountControl"][0].ToString());
            Item("Schüler", pupil.ID).Delete();
            Assert.Null(Dn("(sAMAccountName=olaf.ohne)"));
        }

        [Fact]
        public void J007_14_clears_the_settings_cache_when_the_settings_change()
        {
            var common = new obvoTix.ServiceReferences.CommonService.CommonServiceClient(new obvoTix.Shared.Helper.ConfigurationHelper().GetWsHttpBinding(),
                new System.ServiceModel.EndpointAddress("https://services.example:43123/Services/CommonService.svc"));
            var settings = Item("Basiseinstellungen", 1);
            object length = settings["Kennwortlaenge"];
            common.GetSettingItem("PasswordLength");
            settings["Kennwortlaenge"] = 11;
            settings.Update();
            try
            {
                Assert.Equal("11", common.GetSettingItem("PasswordLength").ToString());
            }
            finally
            {
                settings["Kennwortlaenge"] = length;
                settings.Update();
            }
        }

        [Fact]
        public void J007_15_registers_a_classroom()
        {
            Add("Räume", ("Title", "R301"));
            Assert.NotNull(Dn("(&(ou=R301)(objectClass=organizationalUnit))"));
        }

        // 007's application page as the browser opens it (a redirect is not followed).
        static System.Net.HttpWebResponse Page(string page)
        {
            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(School + "/_layouts/15/obvoTix.School.Event/" + page);
            request.AllowAutoRedirect = false;
            return (System.Net.HttpWebResponse)request.GetResponse();
        }

        [Fact]
        public void J007_21_allows_a_printer_for_students()
        {
            var printer = Add("Drucker", ("Title", "DR2101"));
            using (var page = Page("EnableDisablePrinter.aspx?mode=EnableForStudents&itemids=" + printer.ID + "|&Source=" + School + "/Lists/Drucker"))
                Assert.Equal(School + "/Lists/Drucker", page.Headers["Location"]);
            Assert.True(Convert.ToBoolean(Item("Drucker", printer.ID)["Druckenzugelassen"]));
            Assert.Contains("object DR2101 type 3; action 1; ace trustee=G_Schueler permission=print", File.ReadAllText(Environment.GetEnvironmentVariable("WINDRIVES") + "/SetACL.log"));
        }

        [Fact]
        public void J007_25_shows_the_notification_test_page()
        {
            using (var page = Page("Notification.aspx"))
                Assert.Contains("value=\"Test\"", new StreamReader(page.GetResponseStream()).ReadToEnd());
        }

        [Fact]
        public void J007_22_writes_the_school_wide_whitelist()
        {
            Add("Globale Whitelist", ("Title", "Schule"), ("Beschreibung", "lernen.example"));
            Assert.Contains("lernen.example", File.ReadAllText(@"D:\obvoTix\Firewall\whitelist"));
            // An active class entry writes the class's list.
            var klass = Class("KWL", "6w");
            Add("KlassenWhitelist", ("Title", "Lernen"), ("KlassenLookup", klass.ID.ToString()), ("Beschreibung", "wiki.example"));
            Assert.Contains("wiki.example", File.ReadAllText(@"D:\obvoTix\Firewall\whitelist.obvoTix_KWL_6w"));
        }

        [Fact]
        public void J007_23_creates_a_free_security_group_in_the_directory_and_the_site()
        {
            Add("Rechteverwaltung", ("Title", "G_Technik"), ("CreateADGroup", true), ("CreateSPGroup", true), ("Projektteilnehmer", ""));
            Assert.Equal("CN=G_Technik,OU=Active Directory,OU=Sicherheitsgruppen,DC=musterschule,DC=schule,DC=obvotix", Dn("(cn=G_Technik)"));
            using (var site = new SPSite(School)) Assert.Equal("G_Technik", site.OpenWeb().SiteGroups["G_Technik"].Name);
        }

        // A PC that joined the domain in a room, and its item, as the new form posts it (a lookup as its id).
        static SPListItem Computer(string name, string joinedIn, SPListItem room, params (string Field, object Value)[] values)
        {
            DirectoryServiceTests.Computers.addComputer(name, joinedIn);
            return Add("Computer", new[] { ("Title", (object)name), ("RaumLookup", room.ID.ToString()), ("IpAdresse", ""), ("Internetsperre", false) }.Concat(values).ToArray());
        }

        [Fact]
        public void J007_16_locks_internet_for_the_computers_of_a_room()
        {
            var room = Add("Räume", ("Title", "R116"));
            var computer = Computer("PC1161", "R116", room);
            room["Internetsperre"] = true;
            room.Update();
            Assert.True(Convert.ToBoolean(Item("Computer", computer.ID)["Internetsperre"]));
            Assert.NotNull(Dn("(&(cn=OCTO_PC_Kein_Internet)(member=" + Dn("(&(objectClass=computer)(cn=PC1161))") + "))"));
        }

        [Fact]
        public void J007_17_enables_the_BSA_account_while_a_room_is_in_BSA_mode()
        {
            var room = Add("Räume", ("Title", "R117"));
            room["BSA"] = true;
            room.Update();
            Assert.Equal("512", Attribute("(sAMAccountName=BSA)", "userAccountControl"));
            room = Item("Räume", room.ID);
            room["BSA"] = false;
            room.Update();
            bool otherRoomInBsaMode;
            using (var site = new SPSite(School)) otherRoomInBsaMode = site.OpenWeb().Lists["Räume"].Items.OfType<SPListItem>().Any(item => Convert.ToBoolean(item["BSA"]));
            Assert.Equal(otherRoomInBsaMode ? "512" : "514", Attribute("(sAMAccountName=BSA)", "userAccountControl"));
        }

        [Fact]
        public void J007_18_registers_and_removes_a_computer()
        {
            Add("Räume", ("Title", "R118a"));
            var computer = Computer("PC1181", "R118a", Add("Räume", ("Title", "R118")));
            Assert.Equal("R118", DirectoryServiceTests.Computers.getComputerRoom("PC1181"));
            Assert.NotNull(Dn("(&(cn=OCTO_PC_Internet)(member=" + Dn("(&(objectClass=computer)(cn=PC1181))") + "))"));
            Item("Computer", computer.ID).Delete();
            Assert.Null(Dn("(&(objectClass=computer)(cn=PC1181))"));
        }

        [Fact]
        public void J007_19_asks_a_new_computer_for_its_info()
        {
            Computer("PC1191", "R119", Add("Räume", ("Title", "R119")), ("IpAdresse", "127.0.0.1"));
            // (the agent logs the action's name; GetClientInfo has others: RequestInfo, GetStatus)
            Assert.Contains("PC1191 " + obvoTix.Shared.Enums.ClientActionType.GetClientInfo, File.ReadAllText(Environment.GetEnvironmentVariable("WINDRIVES") + "/clientagent.log"));
        }

        [Fact]
        public void J007_20_moves_a_printer_and_removes_it_in_two_steps()
        {
            var from = Add("Räume", ("Title", "R201"));
            var to = Add("Räume", ("Title", "R202"));
            DirectoryServiceTests.PublishPrinter("R201", "DR2001", "SP01-DR2001");
            var printer = Add("Drucker", ("Title", "DR2001"), ("Room", from.ID.ToString()));
            printer["Room"] = to.ID.ToString();
            printer.Update();
            Assert.Equal("R202", DirectoryServiceTests.Printers.getPrinterRoom("DR2001"));
            printer = Item("Drucker", printer.ID);
            var cancelled = Assert.Throws<SPException>(() => printer.Delete());
            Assert.StartsWith("Der Drucker wurde deaktiviert.", cancelled.Message);
            Assert.True(Convert.ToBoolean(Item("Drucker", printer.ID)["Disabled"]));
        }
    }
}
