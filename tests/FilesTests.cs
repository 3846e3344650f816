using System;
using System.IO;
using System.Net;
using System.Net.Http;
using obvoTix.Shared.Models;
using Xunit;

namespace Tests
{
    // 015's file distribution and share records, called as a signed-in teacher.
    public class FilesTests
    {
        static string Send(string account, string method, string route, string json = null)
        {
            using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
            {
                if (account != "") client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(account + ":Start#2026x"));
                if (json == null && method == "GET") return client.DownloadString("https://service.example:43000/" + route);
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString("https://service.example:43000/" + route, method, json ?? "");
            }
        }

        static string Teacher(string first, string last) =>
            new obvoTix.Shared.Communication.ServiceConnector().AddUser(new DtoTeacher { Firstname = first, Lastname = last, School = "GYM", SchoolLong = "Gymnasium", Password = "Start#2026x" }).Username;

        // A pupil with a home folder, as the queued share task leaves it (J015_1). The account's class and groups
        // are set in the background; sharing reads them.
        static string Pupil(string first, string last)
        {
            string user = new obvoTix.Shared.Communication.ServiceConnector().AddUser(new DtoStudent { Firstname = first, Lastname = last, School = "GYM", SchoolLong = "Gymnasium", SchoolClass = "5a", Password = "Start#2026x" }).Username;
            Directory.CreateDirectory(Home(user));
            return ServiceTests.Finished(user, "GYM", "5a");
        }

        static string Home(string pupil) => @"D:\MLData\Benutzer\Schueler\GYM\2026_GYM_5a\" + pupil;

        static string Claim(string account) => @"i:0#.w|musterschule\" + account;

        // The teacher's _Austeilen folder with one sheet, handed out to one pupil.
        static string HandOut(string teacher, string pupil, string title)
        {
            string folder = @"D:\MLData\Benutzer\Lehrer\GYM\" + teacher + @"\_Austeilen\" + title;
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + @"\aufgabe.txt", "Aufgabe 1");
            Assert.Equal("true", Send(teacher, "GET", "Files/PrivateShareFolderStatus"));
            Send(teacher, "POST", "Files/PrivateShareFolder", "{\"Title\":\"" + title + "\",\"Mode\":0,\"Item\":\"" + Claim(pupil).Replace(@"\", @"\\") + "\"}");
            return Home(pupil) + @"\_Ausgeteilt\" + teacher + @"\" + title + @"\" + title + @"\aufgabe.txt";
        }

        static string Upload(string teacher, string shareTarget, string text)
        {
            using (var client = new HttpClient())
            using (var form = new MultipartFormDataContent())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(teacher + ":x")));
                form.Add(new StringContent("filesystem"), "mode");
                form.Add(new StringContent(shareTarget), "shareTarget");
                form.Add(new StringContent("Blatt 7!"), "uploadContext");
                form.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(text)) { Headers = { ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain") } }, "file", "blatt.txt");
                return client.PostAsync("https://service.example:43000/Files/ShareFileUpload", form).Result.Content.ReadAsStringAsync().Result;
            }
        }

        [Fact]
        public void J015_17_distributes_an_uploaded_file_to_pupils()
        {
            string teacher = Teacher("Ute", "Upload"), first = Pupil("Ali", "Eins"), second = Pupil("Bea", "Zwei");
            Assert.Contains("\"Title\":\"Blatt7\"", Upload(teacher, Claim(first) + ";" + Claim(second), "Text"));
            Assert.Equal("Text", File.ReadAllText(Home(second) + @"\_Ausgeteilt\" + teacher + @"\Blatt7\blatt.txt"));
            Assert.True(File.Exists(Home(first) + @"\_Ausgeteilt\" + teacher + @"\Blatt7\blatt.txt"));
            // A corrected sheet of the same name, handed out to one pupil alone, replaces the first.
            Upload(teacher, Claim(first), "Text 2");
            Assert.Equal("Text 2", File.ReadAllText(Home(first) + @"\_Ausgeteilt\" + teacher + @"\Blatt7\blatt.txt"));
        }

        [Fact]
        public void J015_18_distributes_the_teachers_hand_out_folder()
        {
            string sheet = HandOut(Teacher("Hans", "Aus"), Pupil("Cem", "Drei"), "Blatt 8");
            ServiceTests.Eventually(() => File.Exists(sheet));
        }

        [Fact]
        public void J015_19_collects_handed_out_files()
        {
            string teacher = Teacher("Eva", "Ein"), pupil = Pupil("Dan", "Vier");
            string sheet = HandOut(teacher, pupil, "Blatt 9");
            ServiceTests.Eventually(() => File.Exists(sheet));
            var share = Newtonsoft.Json.Linq.JArray.Parse(Send(teacher, "GET", "Files/ShareFileUploadFolders"))[0];
            Assert.Equal("Blatt 9", (string)share["Title"]);
            // Another teacher can't collect the share.
            Assert.Throws<WebException>(() => Send(Teacher("Olaf", "Fremd"), "DELETE", "Files/ShareFileUploadFolders/" + share["ID"]));
            Assert.True(File.Exists(sheet));
            Send(teacher, "DELETE", "Files/ShareFileUploadFolders/" + share["ID"]);
            ServiceTests.Eventually(() => File.Exists(@"D:\MLData\Benutzer\Lehrer\GYM\" + teacher + @"\_Eingesammelt\Blatt 9\" + pupil + @"\Blatt 9\aufgabe.txt"));
            ServiceTests.Eventually(() => !File.Exists(sheet));
        }

        [Fact]
        public void J015_20_keeps_share_file_records()
        {
            string id = Guid.NewGuid().ToString();
            string record = "{\"ID\":\"" + id + "\",\"TimeStamp\":\"2026-12-13T10:00:00\",\"Title\":\"Blatt 10\",\"Mode\":0,\"Initiator\":\"hlehr\"}";
            Send("", "POST", "ShareFiles", record);
            Send("", "PUT", "ShareFiles/" + id, record.Replace("Blatt 10", "Blatt 11"));
            Assert.Contains("\"Title\":\"Blatt 11\"", Send("", "GET", "ShareFiles/" + id));
            Send("", "DELETE", "ShareFiles/" + id);
            Assert.DoesNotContain(id, Send("", "GET", "ShareFiles"));
        }

        [Fact]
        public void J015_21_lists_and_deletes_a_pupils_share_folder()
        {
            string pupil = Pupil("Eli", "Fuenf");
            Assert.Contains("\"Name\":\"" + pupil + "\"", Send("", "GET", "Files/GetByStudent/" + pupil));
            Send("", "DELETE", "Files", "{\"Name\":\"" + pupil + "\",\"FullPath\":\"" + Home(pupil).Replace(@"\", @"\\") + "\"}");
            ServiceTests.Eventually(() => !Directory.Exists(Home(pupil)));
        }
    }
}
