using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.SharePoint;
using obvoTix.Administration.CleanUp.Communication;
using obvoTix.Administration.CleanUp.Models;
using Xunit;

namespace Tests
{
    // 003's window handlers can't run here (WPF): their calls go through 003's own DirectoryService
    // against the running services, on data made here.
    public class CleanUpTests
    {
        const string School = "https://intranet.example/schulkonsole";
        static readonly string Stamp = (DateTime.Now.Ticks / 10000000 % 9000 + 1000).ToString();
        readonly DirectoryService service = new DirectoryService();
        readonly CancellationToken ct = CancellationToken.None;

        [Fact]
        public void J003_1_checks_the_sign_in_logs_the_start_and_reads_the_systems_status()
        {
            // No Windows sign-in reaches the service from here, so 015 names no user.
            Assert.False(DirectoryService.IsAuthenticated());
            DirectoryService.WriteLog("Bereinigung", "INITIALISIERUNG", "Start " + Stamp, LogLevels.Warning, LogTypes.Filesystem);
            Assert.Contains("Start " + Stamp, CoreServiceTests.Get("Logs/Bereinigung"));
            Assert.Contains(DirectoryService.GetSystemStatus(), s => s.System == "ActiveDirectory" && s.IsOnline);
        }

        [Fact]
        public void J003_2_scans_for_orphaned_folders_users_sites_and_firewall_files()
        {
            Directory.CreateDirectory(@"D:\MLData\Benutzer\Schueler\GYM\5a\weg." + Stamp);
            File.WriteAllText(@"D:\obvoTix\Firewall\whitelist.obvoTix_Weg" + Stamp, "");
            int type = RibbonTests.Quiet("Schularten", ("Title", "Schule West"), ("Kuerzel", "SWE"));
            int schoolClass = RibbonTests.Quiet("Klassen", ("Title", "5w" + Stamp), ("SchulartenLookup", type + ";#Schule West"), ("FirewallKategorie", "1;#Schule"));
            DirectoryServiceTests.AddItem("Schüler", ("Vorname", "Lea"), ("Nachname", "Weg"), ("Benutzername", "lea.weg" + Stamp), ("KlassenLookup", schoolClass + ";#5w" + Stamp));
            Assert.NotEmpty(service.GetSystemAccountsAsync().Result);
            Assert.NotNull(service.GetStudentUsernamesAsync(ct).Result);
            Assert.NotNull(service.GetTeacherUsernamesAsync(ct).Result);
            Assert.Contains(service.GetUsersFromSharePointAsync(UserType.Student, ct).Result, i => (string)i["Benutzername"] == "lea.weg" + Stamp);
            Assert.NotNull(service.GetUsersFromSharePointAsync(UserType.Teacher, ct).Result);
            Assert.NotNull(service.GetSchoolClassesAsync(ct).Result);
            Assert.NotNull(service.GetProjectsAsync(ct).Result);
            Assert.Contains("https://mysites", service.GetSiteCollectionsAsync("MySites", ct).Result);
            Assert.Contains("https://arbeitsbereiche/sites/Robotik", service.GetSiteCollectionsAsync("Workspaces", ct).Result);
            Assert.Contains(service.GetFolderPathsAsync("AllStudents").Result, f => f.Path.EndsWith("weg." + Stamp) && f.User == "Verwaist!");
            Assert.Contains(service.GetOrphanedFirewallFilesAsync(ct).Result, f => f.EndsWith("whitelist.obvoTix_Weg" + Stamp));
            // listing leaves the file in place; the delete window removes it
            Assert.True(File.Exists(@"D:\obvoTix\Firewall\whitelist.obvoTix_Weg" + Stamp));
        }

        [Fact]
        public void J003_3_deletes_orphaned_folders_firewall_files_sites_and_user_items()
        {
            string folder = @"D:\MLData\Benutzer\Schueler\GYM\5a\alt." + Stamp, file = @"D:\obvoTix\Firewall\whitelist.obvoTix_Alt" + Stamp;
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, "");
            string site = "https://mysites/personal/alt" + Stamp;
            new SPSite("https://mysites").SelfServiceCreateSite(site, "Alt", "", 1031, "SPSPERS#0", @"MUSTERSCHULE\administrator", "Administrator", "", "", "", "").Dispose();
            DirectoryServiceTests.AddItem("Lehrer", ("Vorname", "Udo"), ("Nachname", "Alt"), ("Benutzername", "udo.alt" + Stamp));
            var item = service.GetUsersFromSharePointAsync(UserType.Teacher, ct).Result.Single(i => (string)i["Benutzername"] == "udo.alt" + Stamp);

            service.DeleteFolderPathsAsync(folder, ct).Wait();
            service.DeleteFileAsync(file, ct).Wait();
            service.DeleteSiteCollectionAsync(site, ct).Wait();
            service.DeleteUserItemAsync(item, ct).Wait();

            ServiceTests.Eventually(() => !Directory.Exists(folder));
            Assert.False(File.Exists(file), "file");
            Assert.False(ServiceTests.SiteExists(site), "site");
            Assert.DoesNotContain(service.GetUsersFromSharePointAsync(UserType.Teacher, ct).Result, i => (string)i["Benutzername"] == "udo.alt" + Stamp);
        }

        [Fact]
        public void J003_4_cleans_up_a_users_folder_chosen_from_the_list()
        {
            string folder = @"D:\MLData\Benutzer\Schueler\GYM\5a\voll." + Stamp;
            Directory.CreateDirectory(folder + @"\Alt");
            File.WriteAllText(folder + @"\alt.txt", "");
            // 015 may still be busy with a sync's unawaited updates (J003_6): the list is asked for again when it does not come in time.
            System.Collections.Generic.List<FolderCleanup> folders = null;
            for (int i = 0; i < 5 && folders == null; i++)
                try { folders = service.GetFolderPathsAsync("AllStudents").Result; }
                catch (AggregateException e) when (e.InnerException.Message.Contains("timed out")) { }
            Assert.Contains(folders, f => f.Path.EndsWith("voll." + Stamp));
            service.CleanupFolderPathsAsync(folder, ct).Wait();
            ServiceTests.Eventually(() => Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any());
        }

        [Fact]
        public void J003_5_reads_the_school_years_with_their_classes()
        {
            // as 015 groups its pupils' classes by school year
            var years = Newtonsoft.Json.Linq.JArray.Parse(ServiceTests.Get("SchoolYears"));
            var read = service.GetSchoolClassesInSchoolYearAsync().Result;
            Assert.Equal(years.Select(y => (string)y["SchoolYear"] + ":" + string.Join(",", y["SchoolClasses"].Select(c => (string)c["School"] + "/" + (string)c["Title"]))),
                read.Select(y => y.SchoolYear + ":" + string.Join(",", y.SchoolClasses.Select(c => c.School + "/" + c.Title))));
            Assert.Equal("2026", DirectoryService.GetSchoolYear());
        }

        [Fact]
        public void J003_6_starts_the_pupils_sync()
        {
            // 015 queues the new pupil's list item; the sync writes it
            string pupil = ServiceTests.Connector.AddUser(new obvoTix.Shared.Models.DtoStudent { Firstname = "Uwe", Lastname = "Sync" + Stamp, School = "GYM", SchoolLong = "Gymnasium", SchoolClass = "5a", Password = "Start#2026x" }).Username;
            service.SyncStudents();
            // the sync first runs the queued jobs, which takes a while
            Func<bool> listed = () => new SPSite(School).OpenWeb().Lists["Schüler"].Items.Cast<SPListItem>().Any(i => (string)i["Benutzername"] == pupil);
            ServiceTests.Eventually(listed, 600);
            // the sync ends (and frees its lock) before other tests start one; it first runs every job the tests queued
            ServiceTests.Eventually(() => !File.Exists(@"D:\obvoTix\_api\sync.lock"), 600);
        }

        // The buttons start the programs of 018 and 002 from the applications folder.
        [Fact]
        public void J003_7_finds_the_permission_repair_program() => Assert.True(File.Exists(@"D:\obvoTix\Apps\Rechte_Bereinigung.exe"));

        [Fact]
        public void J003_8_finds_the_folder_name_clean_up_program() => Assert.True(File.Exists(@"D:\obvoTix\Apps\Ordnernamen_Bereinigung.exe"));
    }
}
