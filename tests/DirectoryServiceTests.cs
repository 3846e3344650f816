using System;
using System.Linq;
using System.ServiceModel;
using obvoTix.ServiceReferences.ClientWebService;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.Shared.Classes;
using obvoTix.ServiceReferences.ComputerDirectoryService;
using obvoTix.ServiceReferences.FirewallDirectoryService;
using obvoTix.ServiceReferences.GroupDirectoryService;
using obvoTix.ServiceReferences.PrinterDirectoryService;
using obvoTix.ServiceReferences.RoomDirectoryService;
using obvoTix.ServiceReferences.UserDirectoryService;
using obvoTix.Shared.Enums;
using obvoTix.Shared.Helper;
using Xunit;

namespace Tests
{
    // The 005 services as the parts call them: a 016 proxy over https against the running
    // service stack (./run.sh services), with the binding of 017's ConfigurationHelper.
    public class DirectoryServiceTests
    {
        static T Client<T>(Func<System.ServiceModel.Channels.Binding, EndpointAddress, T> create, string service) =>
            create(new ConfigurationHelper().GetWsHttpBinding(), new EndpointAddress("https://services.example:43123/Services/" + service + ".svc"));

        internal static CommonServiceClient Common => Client((b, a) => new CommonServiceClient(b, a), "CommonService");
        internal static UserDirectoryServiceClient Users => Client((b, a) => new UserDirectoryServiceClient(b, a), "UserDirectoryService");

        static void Ok(obvoTix.Shared.Classes.StatusReport report) => Assert.True(report.SuccessStatus, report.CancelMessage);

        internal static string Dn(string filter)
        {
            var found = new System.DirectoryServices.DirectorySearcher(filter).FindOne();
            return found == null ? null : (string)found.Properties["distinguishedName"][0];
        }

        static System.DirectoryServices.DirectoryEntry Entry(string filter) => new System.DirectoryServices.DirectorySearcher(filter).FindOne().GetDirectoryEntry();

        internal const string Base = ",DC=musterschule,DC=schule,DC=obvotix";

        // A folder's explicit rules as NTFS shows them ("MUSTERSCHULE\x Allow Modify"), read from the NTFS rights stand-in.
        internal static string[] Rights(string folder) =>
            NtfsRights.Ntfs.GetAccessRules(NtfsRights.Ntfs.GetAccessControl(new System.IO.DirectoryInfo(folder)), true, false, typeof(System.Security.Principal.NTAccount))
                .Cast<System.Security.AccessControl.FileSystemAccessRule>().Select(r => r.IdentityReference + " " + r.AccessControlType + " " + r.FileSystemRights).ToArray();

        [Fact]
        public void J005_4_creates_students_and_teachers_with_policy_usernames()
        {
            Ok(Users.addStudent("Lena", "Neumann", "", "Start#2026", "", "Realschule", "7b"));
            Assert.Equal("CN=lena.neumann,OU=Realschule,OU=Schueler,OU=Benutzer" + Base, Dn("(sAMAccountName=lena.neumann)"));
            Assert.Contains(@"MUSTERSCHULE\lena.neumann Allow Modify", Rights(@"D:\MLData\Benutzer\Schueler\Realschule\2026_7b\lena.neumann"));

            Ok(Users.addTeacher("Paul", "Becker", "", "Start#2026", "", "Realschule"));
            Assert.Equal("CN=pbecker,OU=Realschule,OU=Lehrer,OU=Benutzer" + Base, Dn("(sAMAccountName=pbecker)"));
            Assert.Contains(@"MUSTERSCHULE\pbecker Allow Modify", Rights(@"D:\MLData\Benutzer\Lehrer\Realschule\pbecker"));
        }

        static string Student(string first, string last)
        {
            Users.addStudent(first, last, "", "Start#2026", "", "Gesamtschule", "5a");
            return (first + "." + last).ToLowerInvariant();
        }

        [Fact]
        public void J005_5_updates_and_renames_an_account()
        {
            string name = Student("Tom", "Alt");
            Ok(Users.updateUser(name, "Thomas", "Alt", "thomas.alt@musterschule.example", "5a", "Gesamtschule"));
            var entry = Entry("(sAMAccountName=" + name + ")");
            Assert.Equal("Thomas", entry.Properties["givenName"].Value);
            Assert.Equal("thomas.alt@musterschule.example", entry.Properties["mail"].Value);

            Ok(Users.renameUser(name, "thomas.alt"));
            Assert.NotNull(Dn("(sAMAccountName=thomas.alt)"));
            Assert.Null(Dn("(sAMAccountName=" + name + ")"));
        }

        [Fact]
        public void J005_6_deletes_an_account()
        {
            Ok(Users.addTeacher("Ida", "Weg", "ida.weg", "Start#2026", "", "Hauptschule"));
            Assert.True(System.IO.Directory.Exists(@"D:\MLData\Benutzer\Lehrer\Hauptschule\ida.weg"));
            Ok(Users.deleteUser("ida.weg", userType.teacher));
            Assert.Null(Dn("(sAMAccountName=ida.weg)"));
            for (int i = 0; i < 50 && System.IO.Directory.Exists(@"D:\MLData\Benutzer\Lehrer\Hauptschule\ida.weg"); i++) System.Threading.Thread.Sleep(100);
            Assert.False(System.IO.Directory.Exists(@"D:\MLData\Benutzer\Lehrer\Hauptschule\ida.weg"));
        }

        [Fact]
        public void J005_7_disables_and_enables_an_account()
        {
            string name = Student("Ben", "Aus");
            Ok(Users.disableAccount(name));
            Assert.Equal(2, (int)Entry("(sAMAccountName=" + name + ")").Properties["userAccountControl"].Value & 2);
            Ok(Users.enableAccount(name));
            Assert.Equal(0, (int)Entry("(sAMAccountName=" + name + ")").Properties["userAccountControl"].Value & 2);
        }

        [Fact]
        public void J005_8_sets_a_password_and_asks_for_a_change_at_next_logon()
        {
            string name = Student("Eva", "Kenn");
            Ok(Users.setPassword(name, "Neu#2026"));
            Assert.Equal("Neu#2026", Entry("(sAMAccountName=" + name + ")").Properties["userPassword"].Value);
            Ok(Users.needToChangePassword(name, true));
            Assert.Equal(0L, Entry("(sAMAccountName=" + name + ")").Properties["pwdLastSet"].Value);
        }

        [Fact]
        public void J005_9_adds_to_and_removes_from_groups()
        {
            string name = Student("Max", "Gruppe");
            Assert.True(Groups.addGroup("G_Chor", groupType.global));
            Ok(Users.addtoGroup(name, "G_Chor"));
            Assert.Contains(Users.getGroups(name), g => g.Contains("G_Chor"));
            Ok(Users.removeFromGroup(name, "G_Chor"));
            Assert.DoesNotContain(Users.getGroups(name), g => g.Contains("G_Chor"));
        }

        [Fact]
        public void J005_10_sets_up_and_removes_school_types_classes_and_projects()
        {
            Ok(Users.AddSchoolType("Grundschule"));
            Assert.Contains(@"MUSTERSCHULE\G_Lehrer_Grundschule Allow Modify", Rights(@"D:\MLData\Tausch\Grundschule\Lehrer"));
            Ok(Users.AddClass("1a", "Grundschule", "2026"));
            Assert.NotNull(Dn("(cn=G_Schueler_Grundschule_1a_2026)"));
            Assert.Contains(@"MUSTERSCHULE\G_Schueler_Grundschule_1a_2026 Allow ReadAndExecute", Rights(@"D:\MLData\Tausch\Grundschule\Klassen\2026_1a"));
            Ok(Users.AddProject("Grundschule", "Theater"));
            Assert.True(System.IO.Directory.Exists(@"D:\MLData\Tausch\Grundschule\_Projekte\Theater"));
            // The folders are deleted in the background (rd), and the deny rules set on them after it.
            Ok(Users.DeleteProject("Grundschule", "Theater"));
            Ok(Users.DeleteClass("1a", "Grundschule", "2026"));
            Assert.Null(Dn("(cn=G_Schueler_Grundschule_1a_2026)"));
        }

        internal static GroupDirectoryServiceClient Groups => Client((b, a) => new GroupDirectoryServiceClient(b, a), "GroupDirectoryService");

        [Fact]
        public void J005_14_creates_describes_lists_and_deletes_security_groups()
        {
            Assert.True(Groups.addGroupWithDescription("G_Robotik", "Robotik-AG", groupType.activedirectory));
            Assert.True(Groups.GroupExists("G_Robotik"));
            Assert.Equal("CN=G_Robotik,OU=Active Directory,OU=Sicherheitsgruppen" + Base, Dn("(cn=G_Robotik)"));
            Assert.True(Groups.updateGroupWithDescription("G_Robotik", "Robotik"));
            Assert.Equal("Robotik", Entry("(cn=G_Robotik)").Properties["description"].Value);
            string name = Student("Kai", "Robo");
            Assert.True(Groups.addUserToGroup("G_Robotik", name));
            Assert.Contains(@"MUSTERSCHULE\" + name, Groups.getUsersFromGroup("G_Robotik"));
            Assert.True(Groups.removeUser("G_Robotik", name));
            Assert.Empty(Groups.getUsersFromGroup("G_Robotik"));
            Assert.True(Groups.deleteGroup("G_Robotik"));
            Assert.False(Groups.GroupExists("G_Robotik"));
        }

        internal static RoomDirectoryServiceClient Rooms => Client((b, a) => new RoomDirectoryServiceClient(b, a), "RoomDirectoryService");
        internal static ComputerDirectoryServiceClient Computers => Client((b, a) => new ComputerDirectoryServiceClient(b, a), "ComputerDirectoryService");
        internal static PrinterDirectoryServiceClient Printers => Client((b, a) => new PrinterDirectoryServiceClient(b, a), "PrinterDirectoryService");

        [Fact]
        public void J005_15_manages_computer_accounts()
        {
            Ok(Rooms.addRoom("R15"));
            Ok(Rooms.addRoom("R16"));
            Ok(Computers.addComputer("PC1501", "R15"));
            Assert.Equal("R15", Computers.getComputerRoom("PC1501"));
            Ok(Computers.moveComputer("PC1501", "R16"));
            Assert.Equal("R16", Computers.getComputerRoom("PC1501"));
            Ok(Computers.renameComputer("PC1501", "PC1601"));
            Assert.NotNull(Dn("(&(objectClass=computer)(cn=PC1601))"));
            Assert.True(Groups.addGroup("G_Internet", groupType.firewall));
            Ok(Computers.addtoGroup("PC1601", "G_Internet"));
            Assert.Contains("CN=G_Internet", (string)Entry("(cn=PC1601)").Properties["memberOf"].Value);
            Ok(Computers.removeFromGroup("PC1601", "G_Internet"));
            Ok(Computers.deleteComputer("PC1601"));
            Assert.Null(Dn("(cn=PC1601)"));
        }

        [Fact]
        public void J005_16_adds_renames_lists_and_deletes_rooms()
        {
            Ok(Rooms.addRoom("R20"));
            Assert.NotNull(Dn("(&(objectClass=organizationalUnit)(ou=R20))"));
            Ok(Computers.addComputer("PC2001", "R20"));
            Assert.Single(Rooms.getComputers("R20"));
            Ok(Rooms.renameRoom("R20", "R21"));
            Assert.Single(Rooms.getComputers("R21"));
            Assert.Empty(Rooms.getPrinters("R21"));
            Computers.deleteComputer("PC2001");
            Ok(Rooms.deleteRoom("R21"));
            Assert.Null(Dn("(ou=R21)"));
        }

        [Fact]
        public void J005_17_moves_renames_and_deletes_printer_queues_and_finds_their_room()
        {
            Ok(Rooms.addRoom("R30"));
            Ok(Rooms.addRoom("R31"));
            PublishPrinter("R30", "DR3001", "SP01-DR3001");
            Assert.Equal("R30", Printers.getPrinterRoom("DR3001"));
            Ok(Printers.movePrinter("DR3001", "R31"));
            Assert.Equal("R31", Printers.getPrinterRoom("DR3001"));
            PublishPrinter("R31", "DR3101", "SP01-DR3101");
            Ok(Printers.renamePrinter("DR3101", "DR3102"));
            Assert.NotNull(Dn("(&(objectClass=printQueue)(cn=DR3102)(printerName=DR3102))"));
            Ok(Printers.deletePrinter("DR3001", "R31"));
            Assert.Null(Dn("(&(objectClass=printQueue)(cn=SP01-DR3001))"));
        }

        // The print server publishes a printer's queue in its room as SP01-<name>.
        internal static void PublishPrinter(string room, string name, string printerName)
        {
            var queue = new System.DirectoryServices.DirectoryEntry("LDAP://OU=" + room + ",OU=Drucker" + Base).Children.Add("CN=SP01-" + name, "printQueue");
            queue.Properties["printerName"].Value = printerName;
            queue.CommitChanges();
        }

        internal static int AddItem(string list, params (string Field, object Value)[] values) => AddItem("https://intranet.example/schulkonsole", list, values);

        internal static int AddItem(string url, string list, params (string Field, object Value)[] values)
        {
            using (var site = new Microsoft.SharePoint.SPSite(url))
            {
                var item = site.OpenWeb().Lists[list].Items.Add();
                foreach (var value in values) item[value.Field] = value.Value;
                item.Update();
                return item.ID;
            }
        }

        [Fact]
        public void J005_2_lists_students_teachers_computers_rooms_and_exams()
        {
            AddItem("Lehrer", ("Title", "Sommer"), ("Benutzername", "asommer"), ("Vorname", "Anna"), ("Nachname", "Sommer"), ("SchulartenLookup", "1;#Realschule"));
            int room = AddItem("Räume", ("Title", "R202"), ("BSA", true));
            AddItem("Computer", ("Title", "PC2021"), ("IpAdresse", "127.0.0.21"), ("MACAdresse", "00-11-22-33-44-55"), ("RaumLookup", room + ";#R202"));
            AddItem("https://exam-portal.example", "Klassenarbeiten", ("Title", "Mathe 7b"), ("Teilnehmer", "1;#Administrator"), ("Anmeldekonten", "ka.mathe1\nka.mathe2\n"), ("Aktiv", true));
            // 015 lists the directory's accounts marked as pupils.
            var pupil = new System.DirectoryServices.DirectoryEntry("LDAP://OU=Schueler,OU=Benutzer" + Base).Children.Add("CN=jonas.kraft", "user");
            pupil.Properties["sAMAccountName"].Value = "jonas.kraft";
            pupil.Properties["givenName"].Value = "Jonas";
            pupil.Properties["employeeType"].Value = "Student";
            pupil.CommitChanges();
            foreach (string key in new[] { "obvoTixStudentsCacheKey", "obvoTixTeacherCacheKey", "obvoTixRoomsCacheKey", "obvoTixComputerCacheKey", "obvoTixExamsCacheKey" })
                Common.RemoveCache(key);

            var students = Common.GetStudents();
            // 015 keeps its list for 30 minutes from its first read: read before any pupil was made, it stays empty until its sync drops it.
            if (!students.Any())
            {
                ServiceTests.Get("Sync/Students");
                Common.RemoveCache("obvoTixStudentsCacheKey");
                students = Common.GetStudents();
            }
            Assert.NotEmpty(students);
            Assert.Contains(students, s => Dn("(sAMAccountName=" + s.Username + ")") != null);

            Assert.Contains(Common.GetTeacher(), t => t.Username == "asommer" && t.Firstname == "Anna" && t.SchoolId == 1);
            Assert.Contains(Common.GetRooms(), r => r.Name == "R202" && r.BSA);
            Assert.Contains(Common.GetComputer(), c => c.Name == "PC2021" && c.MAC == "00-11-22-33-44-55" && c.Room == "R202");
            Exam exam = Common.GetExams().Single(e => e.Title == "Mathe 7b");
            Assert.True(exam.Active);
            Assert.Equal(new[] { "ka.mathe1", "ka.mathe2" }, exam.LogonAccounts);
            Assert.Equal(new[] { "administrator" }, exam.Participants);
        }

        [Fact]
        public void J005_3_patches_one_cached_computer()
        {
            AddItem("Computer", ("Title", "PC3031"), ("IpAdresse", "127.0.0.31"));
            Common.RemoveCache("obvoTixComputerCacheKey");
            Assert.Contains(Common.GetComputer(), c => c.Name == "PC3031");
            Common.UpdateComputer("pc3031", "127.0.0.32", "AA-BB-CC-DD-EE-FF", "lena.neumann");
            Assert.Contains(Common.GetComputer(), c => c.Name == "pc3031" && c.IP == "127.0.0.32" && c.User == "lena.neumann");
        }

        [Fact]
        public void J005_11_promotes_a_student_to_the_next_class()
        {
            string name = Student("Nils", "Hoch");
            string home = @"D:\MLData\Benutzer\Schueler\Gesamtschule\2026_5a\" + name;
            System.IO.File.WriteAllText(home + @"\heft.txt", "Heft");
            Ok(Users.UpgradeClass("Gesamtschule", "2026_5a", "Gesamtschule", "2027_6a", name));
            string moved = @"D:\MLData\Benutzer\Schueler\Gesamtschule\2027_6a\" + name;
            ServiceTests.Eventually(() => System.IO.File.Exists(moved + @"\heft.txt"), 5);
            Assert.Contains(@"MUSTERSCHULE\" + name + " Allow Modify", Rights(moved));
            // The old class's exchange folder stays readable for the pupil after the year changed.
            Assert.Contains(@"MUSTERSCHULE\" + name + " Allow ReadAndExecute", Rights(@"D:\MLData\Tausch\Gesamtschule\Klassen\2026_5a"));
            // A promotion that throws (no such pupil) is reported as failed and written to the promotion log.
            Assert.False(Users.UpgradeClass("Gesamtschule", "5x", "Gesamtschule", "2027_6x", "niemand").SuccessStatus);
            Assert.Contains("Klasse 5x in der Schule Gesamtschule konnte  nicht", System.IO.File.ReadAllText(@"D:\obvoTix\Logs\Versetzen.txt"));
        }

        [Fact]
        public void J005_12_moves_a_teachers_folder_to_another_school_type()
        {
            Ok(Users.addTeacher("Olga", "Wechsel", "owechsel", "Start#2026", "", "Realschule"));
            Ok(Users.MoveTeacherToSchoolType("Realschule", "Gymnasium", "owechsel"));
            Assert.Contains(@"MUSTERSCHULE\owechsel Allow Modify", Rights(@"D:\MLData\Benutzer\Lehrer\Gymnasium\owechsel"));
            Assert.False(System.IO.Directory.Exists(@"D:\MLData\Benutzer\Lehrer\Realschule\owechsel"));
        }

        [Fact]
        public void J005_13_sets_a_groups_rights_on_a_class_exchange_folder()
        {
            const string folder = @"D:\MLData\Tausch\Gesamtschule\Klassen\2026_5b";
            Ok(Users.UpdateFolderPermissions("2026_5b", "Class", "Gesamtschule", "G_Schueler_Gesamtschule_5b_2026", "Nothing"));
            Assert.Contains(@"MUSTERSCHULE\G_Schueler_Gesamtschule_5b_2026 Deny DeleteSubdirectoriesAndFiles, Modify, ChangePermissions, TakeOwnership", Rights(folder));
            // Read replaces the earlier deny: the group may read, not write.
            Ok(Users.UpdateFolderPermissions("2026_5b", "Class", "Gesamtschule", "G_Schueler_Gesamtschule_5b_2026", "Read"));
            Assert.Equal(new[] { @"MUSTERSCHULE\G_Schueler_Gesamtschule_5b_2026 Allow Modify", @"MUSTERSCHULE\G_Schueler_Gesamtschule_5b_2026 Deny DeleteSubdirectoriesAndFiles, Write, Delete, ChangePermissions, TakeOwnership" }, Rights(folder));
        }

        [Fact]
        public void J005_18_allows_and_denies_printing_for_a_group()
        {
            string log = Environment.GetEnvironmentVariable("WINDRIVES") + "/SetACL.log";
            Ok(Printers.enablePrinter("SP01-DR1801", "G_Drucken", "print"));
            Assert.Contains("object SP01-DR1801 type 3; action 1; ace trustee=G_Drucken permission=print access=0", System.IO.File.ReadAllText(log));
            Ok(Printers.disablePrinter("SP01-DR1801", "G_Drucken"));
            Assert.Contains("permission=Print access=1 inherit=True applyTo=3", System.IO.File.ReadAllLines(log).Last());
        }

        static ClientWebServiceClient Clients => Client((b, a) => new ClientWebServiceClient(b, a), "ClientWebService");

        internal static string AgentLog => System.IO.File.ReadAllText(Environment.GetEnvironmentVariable("WINDRIVES") + "/clientagent.log");

        [Fact]
        public void J005_21_relays_commands_to_client_pcs_and_returns_their_answers()
        {
            var pc = new ComputerInfo { Name = "PC2101", IPAddress = "127.0.0.101", ClientAction = ClientActionType.BlockInput };
            Assert.True(Clients.ClientWeb(pc).SuccessStatus);
            pc.ClientAction = ClientActionType.GetClientInfo;
            StatusReport info = Clients.ClientWeb(pc);
            Assert.True(info.Client.Activate, "input lock reported");
            pc.ClientAction = ClientActionType.ScreenShot;
            StatusReport screen = Clients.ClientWeb(pc);
            Assert.True(screen.Client.ScreenShot.Length > 0);
            pc.ClientAction = ClientActionType.Shutdown;
            Assert.True(Clients.ClientWeb(pc).SuccessStatus);
            pc.ClientAction = ClientActionType.Reboot;
            Assert.False(Clients.ClientWeb(pc).SuccessStatus);
            Assert.Contains("PC2101 BlockInput", AgentLog);
            Assert.Contains("PC2101 GetDesktopScreenshot", AgentLog);

            pc.ClientAction = ClientActionType.WakeUp;
            pc.MacAdress = "00-21-01-00-21-01";
            // The wake-up answers with its own report, not the failed reboot's before it.
            Assert.Equal("PC2101 wurde geweckt.", Clients.ClientWeb(pc).SuccessMessage);
            for (int i = 0; i < 50 && !AgentLog.Contains("wake 00-21-01-00-21-01"); i++) System.Threading.Thread.Sleep(100);
            Assert.Contains("wake 00-21-01-00-21-01", AgentLog);

            pc.ClientAction = ClientActionType.GetSchoolListItems;
            Assert.Contains("Schularten", Clients.ClientWeb(pc).Client.SchoolListItems.Keys);
        }

        [Fact]
        public void J005_22_prepares_the_pcs_of_an_exams_participants()
        {
            AddItem("Computer", ("Title", "PC2201"), ("IpAdresse", "127.0.0.122"));
            Common.RemoveCache("obvoTixComputerCacheKey");
            Common.GetComputer();
            Common.UpdateComputer("PC2201", "127.0.0.122", "", "ka.deutsch1");
            var exam = new ExamInfo { ExamActionType = ExamActionType.IsAlive, ExamName = "Deutsch", ExamParticipants = new System.Collections.Generic.List<UserInfo> { new UserInfo { UserName = "ka.deutsch1" } } };
            Assert.True(Clients.ClientExam(exam).SuccessStatus);
            Assert.Contains("PC2201 ClassMode", AgentLog);
        }

        internal static FirewallDirectoryServiceClient Firewall => Client((b, a) => new FirewallDirectoryServiceClient(b, a), "FirewallDirectoryService");

        [Fact]
        public void J005_19_writes_and_clears_white_and_black_list_files()
        {
            Ok(Firewall.CreateWhitelist("8c", new[] { "lernen.example", "lexikon.example" }));
            Ok(Firewall.CreateBlacklist("8c", new[] { "spiele.example" }));
            Assert.Equal("\nlernen.example\nlexikon.example\n", System.IO.File.ReadAllText(@"D:\obvoTix\Firewall\whitelist.obvoTix_8c"));
            Assert.True(System.IO.File.Exists(@"D:\obvoTix\Firewall\whitelist.obvoTix_8c.release"));
            Assert.Contains("spiele.example", System.IO.File.ReadAllText(@"D:\obvoTix\Firewall\blacklist.obvoTix_8c"));
            Ok(Firewall.RemoveWhitelist("8c"));
            Assert.Equal("\n", System.IO.File.ReadAllText(@"D:\obvoTix\Firewall\whitelist.obvoTix_8c"));
        }

        [Fact]
        public void J005_20_switches_a_group_between_whitelist_only_and_allow_all()
        {
            Assert.True(Groups.addGroup("G_Internet_8c", groupType.firewall));
            Ok(Firewall.EnableWhitelistOnlyMode("G_Internet_8c"));
            Assert.Contains("whitelist-only", (string)Entry("(cn=G_Internet_8c)").Properties["description"].Value);
            Ok(Firewall.DisableWhitelistOnlyMode("G_Internet_8c"));
            Assert.DoesNotContain("whitelist-only", (string)Entry("(cn=G_Internet_8c)").Properties["description"].Value ?? "");
        }

        [Fact]
        public void J005_1_hands_out_the_configuration_merged_with_the_school_settings()
        {
            Assert.Equal("https://intranet.example/schulkonsole", Common.GetSchoolUrl());
            Assert.Equal("MUSTERSCHULE", Common.GetDomain());
            Assert.Equal("1;#V.N", Common.GetSettingItem("StudentUsernamePolicy"));
            SettingsItem[] all = Common.GetConfiguration();
            Assert.Equal(2026, Convert.ToInt32(all.Single(s => s.Name == "SchoolYear").Value));
        }
    }
}
