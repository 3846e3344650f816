using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Xunit;

namespace Tests
{
    // 011's pages, opened from a teacher's MySite library as its ribbon opens them and submitted like a
    // browser does, served by the SharePoint stand-in's site; the files land in the pupil's MySite.
    public class SharingTests : IDisposable
    {
        readonly string Stamp = DateTime.Now.Ticks.ToString("x");
        string Teacher => "https://mysites/lehrer/tshare" + Stamp;
        string Pupil => "https://mysites/schueler/pshare" + Stamp;
        string PupilLogin => "pshare" + Stamp;

        public SharingTests()
        {
            Microsoft.SharePoint.Farm.FarmStore.AddSite(Teacher, "MySite", "", "obvoTix.Templates.MySite.Teacher#0", @"MUSTERSCHULE\Administrator", "Administrator", "");
            Microsoft.SharePoint.Farm.FarmStore.AddSite(Pupil, "MySite", "", "obvoTix.Templates.MySite.Student#0", @"MUSTERSCHULE\Administrator", "Administrator", "");
            pupilItem = DirectoryServiceTests.AddItem("Schüler", ("Title", PupilLogin), ("Benutzername", PupilLogin), ("Netzlaufwerk", Pupil));
            using (var site = new SPSite(Teacher))
            {
                SPFolder documents = site.OpenWeb().GetFolder("Dokumente");
                documents.Files.Add("Blatt.txt", Encoding.UTF8.GetBytes("Aufgabe 1"));
                documents.SubFolders.Add("Mappe").Files.Add("Teil.txt", Encoding.UTF8.GetBytes("Aufgabe 2"));
            }
        }

        readonly int pupilItem;

        // The pupil has no class, which the school lists' receivers don't expect: the item goes again.
        public void Dispose() => Web("https://intranet.example/schulkonsole").Lists["Schüler"].GetItemById(pupilItem).Delete();

        static SPWeb Web(string url) => new SPSite(url).OpenWeb();

        // The library's list id and the ids of its items of those names, as the ribbon passes them.
        static string Selection(string web, string list, params string[] names)
        {
            SPList library = Web(web).Lists[list];
            return "listId=" + library.ID + "&ids=" + string.Join(",", library.Items.Cast<SPListItem>().Where(i => names.Contains(i.Name)).Select(i => i.ID));
        }

        internal static string Text(SPWeb web, string url) => Encoding.UTF8.GetString(web.GetFolder(url.Substring(0, url.LastIndexOf('/'))).Files.Cast<SPFile>().First(f => f.Url == url).OpenBinary());

        // A page as a browser keeps it: its form's hidden fields are posted back with the next submit,
        // its cookies (the session) with every request; a file goes as multipart form data.
        internal class Form
        {
            readonly string url;
            readonly CookieContainer cookies = new CookieContainer();
            public string Html, Location;

            public Form(string url)
            {
                this.url = url;
                Send(null, null);
            }

            public Form Submit(params (string Name, string Value)[] fields) => Upload(null, fields);

            public Form Upload((string Name, string FileName, string Content)? file, params (string Name, string Value)[] fields)
            {
                var values = Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"").Cast<Match>()
                    .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
                foreach (var field in fields) values[field.Name] = field.Value;
                Send(values, file);
                return this;
            }

            void Send(System.Collections.Generic.Dictionary<string, string> values, (string Name, string FileName, string Content)? file)
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.AllowAutoRedirect = false;
                request.CookieContainer = cookies;
                request.Referer = url;
                if (values != null)
                {
                    string body = string.Join("&", values.Select(v => v.Key + "=" + Uri.EscapeDataString(v.Value)));
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    if (file != null)
                    {
                        const string boundary = "----form";
                        body = string.Concat(values.Select(v => "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + v.Key + "\"\r\n\r\n" + v.Value + "\r\n"))
                            + "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Value.Name + "\"; filename=\"" + file.Value.FileName + "\"\r\nContent-Type: text/plain\r\n\r\n"
                            + file.Value.Content + "\r\n--" + boundary + "--\r\n";
                        request.ContentType = "multipart/form-data; boundary=" + boundary;
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    Location = response.Headers["Location"];
                    Html = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();
                }
            }
        }

        Form Page(string page, string query) => new Form(Teacher + "/_layouts/15/obvoTix/School/Sharing/" + page + "?" + query);

        string Distribute()
        {
            var form = Page("StartAusteilen.aspx", Selection(Teacher, "Dokumente", "Blatt.txt", "Mappe")).Submit(("txt_Title", "Blatt"),
                ("userPicker", "[{\"Key\":\"i:0#.w|musterschule\\\\" + PupilLogin + "\",\"DisplayText\":\"Pupil\",\"EntityType\":\"User\"}]"), ("StartSharing", "Austeilen"));
            Assert.EndsWith("/Lists/Verteilte Dokumente/AllItems.aspx", Uri.UnescapeDataString(form.Location));
            return (string)Web(Teacher).Lists["Verteilte Dokumente"].Items[0]["Ordner"];
        }

        [Fact]
        public void J011_1_distributes_files_and_folders_into_a_pupils_MySite()
        {
            string folder = Distribute();
            Assert.StartsWith("administrator-", folder);
            SPWeb pupil = Web(Pupil);
            Assert.Equal("Aufgabe 1", Text(pupil, "Ausgeteilte Dokumente/" + folder + "/Blatt.txt"));
            Assert.Equal("Aufgabe 2", Text(pupil, "Ausgeteilte Dokumente/" + folder + "/Mappe/Teil.txt"));
            var shared = Web(Teacher).Lists["Verteilte Dokumente"].Items[0];
            Assert.Equal("Blatt", shared["Title"]);
            Assert.Contains(PupilLogin, ((SPFieldUserValueCollection)shared["Ausgeteilt an"])[0].User.LoginName);
        }

        [Fact]
        public void J011_2_distributes_a_file_into_the_pupil_libraries_of_an_exam_site_but_not_its_assets()
        {
            string exam = "https://exam-portal.example/sites/" + Stamp;
            using (var site = new SPSite("https://exam-portal.example").SelfServiceCreateSite(exam, "Mathe", "", 1031, "STS#1", @"MUSTERSCHULE\Administrator", "Administrator", "", "", "", ""))
                site.RootWeb.Lists.Add(PupilLogin, "Klassenarbeitsbereich", SPListTemplateType.DocumentLibrary);
            int item = DirectoryServiceTests.AddItem("https://exam-portal.example", "Klassenarbeiten", ("Title", "Mathe " + Stamp), ("URL", exam + ", Mathe"));
            var form = Page("StartAusteilen.aspx", Selection(Teacher, "Dokumente", "Blatt.txt")).Submit(("__EVENTTARGET", "ShareMode$1"), ("ShareMode", "exam"));
            Assert.Contains("value=\"" + item + "\"", form.Html);
            form.Submit(("ShareMode", "exam"), ("ddl_ExamList", item.ToString()), ("StartSharing", "Austeilen"));
            Assert.Equal(Teacher, form.Location);
            Assert.Equal("Aufgabe 1", Text(Web(exam), PupilLogin + "/Blatt.txt"));
            Assert.Empty(Web(exam).GetFolder("Websiteobjekte").Files.Cast<SPFile>());
        }

        [Fact]
        public void J011_3_collects_distributed_files_and_deletes_the_pupils_copies()
        {
            string folder = Distribute();
            var form = Page("StartEinsammeln.aspx", Selection(Teacher, "Verteilte Dokumente", "Blatt")).Submit(("btn_Okay", "Einsammeln"));
            Assert.EndsWith("/Eingesammelte Dokumente/AllItems.aspx", Uri.UnescapeDataString(form.Location));
            SPWeb teacher = Web(Teacher);
            SPFolder collected = teacher.GetFolder("Eingesammelte Dokumente/" + folder).SubFolders.Cast<SPFolder>().Single();
            Assert.StartsWith(PupilLogin + "-", collected.Name);
            Assert.Equal("Aufgabe 2", Text(teacher, collected.Url + "/Mappe/Teil.txt"));
            Assert.False(Web(Pupil).GetFolder("Ausgeteilte Dokumente/" + folder).Exists);
            Assert.Equal(0, teacher.Lists["Verteilte Dokumente"].ItemCount);
        }
    }
}
