using System;
using System.Linq;
using System.Net;
using Microsoft.SharePoint;
using obvoTix.Shared.Communication;
using obvoTix.Shared.Enums;
using obvoTix.Shared.Models;
using Xunit;

namespace Tests
{
    // 015's Web API as 017's ServiceConnector and its other callers use it, against the running stack.
    public class ServiceTests
    {
        internal static readonly ServiceConnector Connector = new ServiceConnector();

        // A sync first runs every job queued before it, which takes minutes late in a run: 015's answer is
        // waited for up to 10 minutes.
        class Client : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                request.Timeout = 600000;
                return request;
            }
        }

        static string Send(string method, string route, string json = null)
        {
            using (var client = new Client { Encoding = System.Text.Encoding.UTF8 })
            {
                if (json == null) return method == "GET" ? client.DownloadString("https://service.example:43000/" + route) : client.UploadString("https://service.example:43000/" + route, method, "");
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString("https://service.example:43000/" + route, method, json);
            }
        }

        internal static string Get(string route) => Send("GET", route);

        static string Student(string first, string last)
        {
            return Finished(Connector.AddUser(new DtoStudent { Firstname = first, Lastname = last, School = "GYM", SchoolLong = "Gymnasium", SchoolClass = "5a", Password = "Start#2026x" }).Username, "GYM", "5a");
        }

        // 015 finishes a new pupil's account in a task it does not await (class folders, names, groups); its last
        // step puts the pupil in the class's share group. On a slow machine it may wait long behind 015's other tasks.
        internal static string Finished(string user, string school, string schoolClass)
        {
            Eventually(() => DirectoryServiceTests.Dn("(&(sAMAccountName=" + user + ")(memberOf=CN=G_Schueler_" + school + "_" + schoolClass + "_2026,OU=Fileshare,OU=Sicherheitsgruppen" + DirectoryServiceTests.Base + "))") != null, 120);
            return user;
        }

        // Runs the tasks of one queued job, in their order.
        static void RunJob(string title)
        {
            var job = Newtonsoft.Json.Linq.JArray.Parse(Get("Jobs")).First(j => (string)j["Title"] == title);
            foreach (var task in job["Tasks"].OrderBy(t => (int)t["Priority"])) Get("Jobs/Run/" + job["ID"] + "/Tasks/" + task["ID"]);
        }

        static bool Listed(string list, string field, string value)
        {
            using (var site = new SPSite("https://intranet.example/schulkonsole"))
                return site.OpenWeb().Lists[list].Items.OfType<SPListItem>().Any(item => item[field]?.ToString() == value);
        }

        // An SPSite opened on a URL is the site collection holding it; below a managed path there is none but its own.
        internal static bool SiteExists(string url)
        {
            try { using (var site = new SPSite(url)) return site.Url == url; }
            catch (System.IO.FileNotFoundException) { return false; }
        }

        internal static string Attribute(string filter, string name)
        {
            var found = new System.DirectoryServices.DirectorySearcher(filter).FindOne();
            return found.Properties[name].Count == 0 ? null : found.Properties[name][0].ToString();
        }

        // True when the condition holds within a few seconds.
        static bool Settled(Func<bool> condition)
        {
            for (int i = 0; i < 12 && !condition(); i++) System.Threading.Thread.Sleep(250);
            return condition();
        }

        internal static void Eventually(Func<bool> condition, int seconds = 30)
        {
            for (int i = 0; i < seconds * 4 && !condition(); i++) System.Threading.Thread.Sleep(250);
            Assert.True(condition());
        }

        [Fact]
        public void J015_1_creates_a_student_with_list_item_and_MySite()
        {
            string user = Student("Jana", "Fuchs");
            Assert.Equal("jana.fuchs", user);
            Assert.NotNull(DirectoryServiceTests.Dn("(sAMAccountName=jana.fuchs)"));
            RunJob("Jana Fuchs (jana.fuchs) hinzufügen");
            Assert.True(Listed("Schüler", "Benutzername", user));
            Assert.True(SiteExists("https://mysites/schueler/jana.fuchs"));
            Assert.Contains(@"MUSTERSCHULE\jana.fuchs Allow Modify", DirectoryServiceTests.Rights(@"D:\MLData\Benutzer\Schueler\GYM\2026_GYM_5a\jana.fuchs"));
        }

        [Fact]
        public void J015_2_proposes_usernames_by_policy()
        {
            Assert.Equal("max.muster", Connector.GetUsername<DtoStudent>("Max", "Muster"));
            Assert.Equal("mmuster", Connector.GetUsername<DtoTeacher>("Max", "Muster"));
        }

        [Fact]
        public void J015_3_reads_students()
        {
            string user = Student("Ole", "Berg");
            Assert.Equal("Berg", Connector.GetUser<DtoStudent>(user).Lastname);
            Assert.NotNull(Connector.GetUsers<DtoStudent>());
            Assert.Equal("\"\"", Get("CurrentUser"));
        }

        [Fact]
        public void J015_4_changes_a_student_in_the_directory()
        {
            string user = Student("Kai", "Moor");
            // Sent again while the new account's own background update may still overwrite it.
            Eventually(() => Connector.UpdateUser(new DtoStudent { Username = user, Lastname = "Brandt", Enabled = false })
                && Settled(() => Attribute("(sAMAccountName=kai.moor)", "sn") == "Brandt" && Attribute("(sAMAccountName=kai.moor)", "userAccountControl") == "514"));
        }

        [Fact]
        public void J015_5_queues_the_move_of_a_student_to_a_new_class()
        {
            string user = Student("Max", "Wechsel");
            RunJob("Max Wechsel (max.wechsel) hinzufügen");
            Eventually(() => Connector.UpdateUser(new DtoStudent { Username = user, SchoolClass = "6b" })
                && Settled(() => Attribute("(sAMAccountName=max.wechsel)", "department") == "6b"));
            Eventually(() => Get("Jobs").Contains("Versetzen von Schüler Max Wechsel (max.wechsel)"));
            Assert.Contains("\"Method\":\"MoveStudentToNewClass\"", Get("Jobs"));
            RunJob("Versetzen von Schüler Max Wechsel (max.wechsel)");
            // robocopy moves the folder while the task goes on to set the new folder's rights.
            Eventually(() => !System.IO.Directory.Exists(@"D:\MLData\Benutzer\Schueler\GYM\2026_GYM_5a\max.wechsel")
                && DirectoryServiceTests.Rights(@"D:\MLData\Benutzer\Schueler\GYM\2026_GYM_6b\max.wechsel").Contains(@"MUSTERSCHULE\max.wechsel Allow Modify"));
        }

        [Fact]
        public void J015_6_deletes_student_and_teacher_accounts()
        {
            string user = Student("Tim", "Weg");
            Assert.True(Connector.DeleteUser<DtoStudent>(user));
            Assert.Null(DirectoryServiceTests.Dn("(sAMAccountName=tim.weg)"));

            // A teacher's list item goes with the queued task, from the teacher list.
            string teacher = Connector.AddUser(new DtoTeacher { Firstname = "Rolf", Lastname = "Ende", School = "GYM", SchoolLong = "Gymnasium", Password = "Start#2026x" }).Username;
            RunJob("Rolf Ende (rende) hinzufügen");
            Assert.True(Listed("Lehrer", "Benutzername", teacher));
            Assert.True(Connector.DeleteUser<DtoTeacher>(teacher));
            Get("Jobs/Run/ByPriority/0");
            Assert.False(Listed("Lehrer", "Benutzername", teacher));
        }

        [Fact]
        public void J015_7_syncs_directory_students_into_the_list()
        {
            string user = Student("Ina", "Sync");
            Assert.Contains("\"Username\":\"ina.sync\"", Get("Sync/Students"));
            Assert.True(Listed("Schüler", "Benutzername", user));
        }

        [Fact]
        public void J015_8_queues_the_cleanup_of_orphaned_folders_and_MySites()
        {
            Get("Cleanup/Students");
            Assert.Contains("Bereinigung MySites der Schulkonsole", Get("Jobs"));
        }

        [Fact]
        public void J015_9_lists_student_folders_live_and_orphaned()
        {
            string live = Student("Wanda", "Quirin"), gone = Student("Olaf", "Geist");
            // Their queued jobs make their folders; the deleted pupil's stays until its delete job runs.
            RunJob("Wanda Quirin (" + live + ") hinzufügen");
            RunJob("Olaf Geist (" + gone + ") hinzufügen");
            Assert.True(Connector.DeleteUser<DtoStudent>(gone));
            var folders = Newtonsoft.Json.Linq.JArray.Parse(Get("Cleanup/Folders/AllStudents"));
            Func<string, string> listed = user => folders.Where(f => ((string)f["Path"]).EndsWith(@"\2026_GYM_5a\" + user)).Select(f => f["School"] + " " + f["SchoolClass"] + " " + f["User"]).Single();
            Assert.Equal("GYM 2026_GYM_5a " + live, listed(live));
            Assert.Equal("GYM 2026_GYM_5a Verwaist!", listed(gone));
        }

        [Fact]
        public void J015_10_reads_a_school_with_its_groups_and_deletes_it()
        {
            DirectoryServiceTests.AddItem("Schularten", ("Title", "Realschule Nord"), ("Kuerzel", "RSN"));
            string school = Get("Schools/RSN");
            Assert.Contains("\"SecurityGroups\":[\"G_Lehrer_RSN\",\"G_Schueler_RSN\"]", school);
            Assert.NotNull(DirectoryServiceTests.Dn("(cn=G_Lehrer_RSN)"));
            // The school's classes are removed in the background; the school's item stays.
            Assert.True(Connector.DeleteSchool("RSN"));
        }

        [Fact]
        public void J015_11_creates_reads_and_deletes_a_school_class()
        {
            Student("Lea", "Klasse");
            Send("POST", "Schools/GYM/SchoolClasses/7c");
            Assert.NotNull(DirectoryServiceTests.Dn("(cn=G_Schueler_GYM_7c_2026)"));
            Assert.Equal("obvoTix_GYM_7c", Connector.GetSchoolClass("7c", "GYM").FirewallGroup);
            RunJob("Vervollständigung Schulklasse 7c (GYM)");
            Assert.True(SiteExists("https://arbeitsbereiche/klassen/2026_GYM_7c"));
            Assert.Contains(@"MUSTERSCHULE\G_Schueler_GYM_7c_2026 Allow Modify", DirectoryServiceTests.Rights(@"D:\MLData\Tausch\GYM\Klassen\2026_GYM_7c"));
            // The list item is the receiver's to delete; the service queues the class's removal.
            Assert.True(Connector.DeleteSchoolClass("7c", "GYM"));
            Assert.Contains("Löschen der Schulklasse 7c (GYM)", Get("Jobs"));
        }

        static string Exam(string title, string participant) =>
            Send("POST", "Exams", "{\"Title\":\"" + title + "\",\"Teacher\":\"asommer\",\"Participants\":\"i:0#.w|musterschule\\\\" + participant
                + "\",\"WhitelistUrls\":[\"example.org\"]}");

        static string Id(string json) => Newtonsoft.Json.Linq.JObject.Parse(json)["ID"].ToString();

        [Fact]
        public void J015_12_creates_an_exam_with_accounts_and_whitelist()
        {
            // A participant without an account gets none; the others' accounts are recorded.
            string exam = Exam("Physik 5a", Student("Pia", "Feld") + ";i:0#.w|musterschule\\\\niemand");
            Assert.Contains("\"LogonAccounts\":\"ka.pia.fel\"", exam);
            Assert.NotNull(DirectoryServiceTests.Dn("(sAMAccountName=ka.pia.fel)"));
            Assert.Contains("example.org", System.IO.File.ReadAllText(@"D:\obvoTix\Firewall\whitelist.obvoTix_KA_" + Guid.Parse(Id(exam)).ToString("N")));
            RunJob("Klassenarbeit Physik 5a erstellen");
            Assert.Contains(@"MUSTERSCHULE\ka.pia.fel Allow Modify", DirectoryServiceTests.Rights(@"D:\MLData\Klassenarbeiten\" + Guid.Parse(Id(exam)).ToString("N") + @"\ka.pia.fel"));
        }

        [Fact]
        public void J015_13_lists_reads_and_changes_exams()
        {
            string id = Id(Exam("Chemie 5a", Student("Cem", "Lab")));
            Assert.Contains("Chemie 5a", Get("AllExams"));
            Assert.Contains("\"Title\":\"Chemie 5a\"", Get("Exams/" + id));
            Send("PUT", "Exams/" + id, Get("Exams/" + id).Replace("Chemie 5a", "Chemie 5b"));
            Assert.Contains("\"Title\":\"Chemie 5b\"", Get("Exams/" + id));
        }

        [Fact]
        public void J015_14_starts_and_stops_an_exam()
        {
            string user = Student("Udo", "Start");
            string id = Id(Exam("Bio 5a", user));
            // AddUser finishes each exam account in a task it does not await; a teacher starts an exam later.
            System.Threading.Thread.Sleep(3000);
            Send("POST", "Exams/" + id + "/Active");
            Assert.Equal("514", Attribute("(sAMAccountName=udo.start)", "userAccountControl"));
            Assert.Equal("512", Attribute("(sAMAccountName=ka.udo.sta)", "userAccountControl"));
            Send("POST", "Exams/" + id + "/Inactive");
            Assert.Equal("512", Attribute("(sAMAccountName=udo.start)", "userAccountControl"));
        }

        [Fact]
        public void J015_15_deletes_an_exam_and_queues_its_removal()
        {
            string id = Id(Exam("Kunst 5a", Student("Kim", "Ende")));
            Send("DELETE", "Exams/" + id);
            Assert.DoesNotContain("Kunst 5a\"", Get("AllExams"));
            var job = Newtonsoft.Json.Linq.JArray.Parse(Get("Jobs")).First(j => (string)j["Title"] == "Klassenarbeit Kunst 5a löschen");
            Assert.Equal(2, (int)job["JobType"]);
        }

        [Fact]
        public void J015_16_records_and_lists_exam_logons()
        {
            string id = Id(Exam("Musik 5a", Student("Mia", "Ton")));
            string log = Send("POST", "ExamLogs", "{\"ExamID\":\"" + id + "\",\"Username\":\"ka.mia.ton\",\"Computer\":\"PC1601\",\"UserAction\":0,\"Timestamp\":\"2026-12-13T08:00:00\"}");
            Assert.Contains("\"Computer\":\"PC1601\"", Get("Exams/" + id + "/Logs"));
            Assert.Contains("\"Username\":\"ka.mia.ton\"", Get("ExamLogs/" + Id(log)));
        }

        [Fact]
        public void J015_22_lists_and_runs_one_task_of_a_job()
        {
            string user = Student("Jonas", "Lauf");
            var job = Newtonsoft.Json.Linq.JArray.Parse(Get("Jobs")).First(j => (string)j["Title"] == "Jonas Lauf (jonas.lauf) hinzufügen");
            Get("Jobs/Run/ByPriority/0");
            Assert.True(Listed("Schüler", "Benutzername", user));
            Assert.Contains("\"Status\":2", Get("Jobs/GetById/" + job["ID"]));
            Send("DELETE", "Jobs/" + job["ID"]);
            Assert.DoesNotContain("Jonas Lauf (jonas.lauf) hinzufügen", Get("Jobs"));
        }

        [Fact]
        public void J015_23_reads_settings_and_the_field_map()
        {
            Assert.Equal("2026", Connector.GetSetting("SchoolYear"));
            Assert.Equal("FirstName", Connector.GetSharePointField("Firstname"));
            Assert.Equal("Benutzername", Connector.GetSharePointFields()["Username"]);
        }

        [Fact]
        public void J015_24_reports_system_status()
        {
            string status = Get("SystemStatus");
            Assert.Contains("{\"System\":\"ActiveDirectory\",\"IsOnline\":\"Online\"", status);
            // SharePoint's SQL Server is a stand-in that speaks no TDS.
            Assert.Contains("{\"System\":\"Database\",\"IsOnline\":\"Offline\"", status);
            int.Parse(Get("SystemStatus/CPU"));
        }

        [Fact]
        public void J015_25_writes_and_reads_a_text_log()
        {
            Connector.WriteLog("Import015", "Schueler", "3 angelegt", LogLevels.Warning);
            Assert.Contains("\"Import015\"", Get("Logs"));
            Assert.Contains("\"Vorgang\":\"Schueler\",\"Nachricht\":\"3 angelegt\",\"Level\":1", Get("Logs/Import015"));
        }

        [Fact]
        public void J015_27_shows_the_API_help_pages()
        {
            Assert.Contains("<a href=\"/Help/Api/GET-Jobs-Run-ByPriority-priority\">Jobs/Run/ByPriority/{priority}</a>", Get("Help"));
            Assert.Contains("application/bson: Binary JSON content.", Get("Help/Api/POST-Computers"));
        }

        [Fact]
        public void J015_26_lists_the_computers()
        {
            DirectoryServiceTests.AddItem("Computer", ("Title", "PC2601"), ("IpAdresse", "127.0.0.126"));
            Assert.Contains("PC2601", Get("Computers"));
        }
    }
}
