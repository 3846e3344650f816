using System.Net;
using Xunit;

namespace Tests
{
    // Core.svc as its REST callers use it, against the running service stack.
    public class CoreServiceTests
    {
        internal static string Get(string route)
        {
            using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
                return client.DownloadString("https://coreservice.example:43123/Services/Core.svc/" + route);
        }

        static string Send(string method, string route, string json)
        {
            using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString("https://coreservice.example:43123/Services/Core.svc/" + route, method, json);
            }
        }

        [Fact]
        public void J005_23_reports_a_computer_and_sends_it_commands()
        {
            DirectoryServiceTests.AddItem("Computer", ("Title", "PC2301"), ("IpAdresse", "127.0.0.123"));
            Get("Settings/Cache/obvoTixComputerCacheKey");
            Assert.Contains("\"IP\":\"127.0.0.123\"", Get("Computers/PC2301"));
            Assert.NotEqual("\"\"", Get("Computers/PC2301/Screenshot"));
            Assert.Equal("{\"ManageComputersResult\":true}", Send("POST", "Computers", "{\"computerNames\":[\"PC2301\"],\"command\":\"Logoff\"}"));
            Assert.Contains("command: CallClientJSON", System.IO.File.ReadAllText(System.Environment.GetEnvironmentVariable("WINDRIVES") + "/powershell.log"));
        }

        [Fact]
        public void J005_24_lists_and_reads_users_and_sites()
        {
            DirectoryServiceTests.Users.addTeacher("Rita", "Lesen", "rlesen", "Start#2026", "", "Realschule");
            string user = Get("Users/rlesen");
            Assert.Contains("\"IsTeacher\":true", user);
            Assert.Contains("\"Username\":\"rlesen\"", user);
            Assert.Contains("\"https:\\/\\/mysites\"", Get("Sites/MySites"));
            Assert.Contains("https:\\/\\/arbeitsbereiche\\/sites\\/Robotik", Get("Sites/Workspaces"));
        }

        [Fact]
        public void J005_25_writes_lists_and_reads_text_logs()
        {
            Send("POST", "Logs", "{\"Filename\":\"Import\",\"Title\":\"Schueler\",\"Message\":\"12 angelegt\",\"LogLevel\":0,\"LogType\":1}");
            Assert.Contains("\"Import\"", Get("Logs"));
            Assert.Contains("\"Nachricht\":\"12 angelegt\"", Get("Logs/Import"));
        }

        [Fact]
        public void J005_26_finds_orphaned_student_folders()
        {
            System.IO.Directory.CreateDirectory(@"D:\MLData\Benutzer\Schueler\Gymnasium\2020_9c\verwaist.user");
            Assert.Contains("\"User\":\"verwaist.user\"", Get("Cleanup/Folders/Students"));
        }

        [Fact]
        public void J005_27_answers_settings_lookups()
        {
            Assert.Equal("[\"administrator\",\"spdirservice\"]", Get("Settings/SystemAccounts"));
            Assert.Equal("\"2026\"", Get("Settings/SchoolYear"));
            Assert.Contains("\"Field\":\"Benutzername\"", Get("Settings/Validations"));
            Assert.Contains("{\"IsOnline\":true,\"System\":\"ActiveDirectory\"}", Get("Settings/SystemStatus"));
        }
    }
}
