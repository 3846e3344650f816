using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using obvoTix.Administration.CleanUp.Models;
using obvoTix.Shared.Communication;
using obvoTix.Shared.Models;
using RestSharp;

namespace obvoTix.Administration.CleanUp.Communication
{
    /// <summary>
    /// The clean-up tool's calls: the directory service's REST endpoint Core.svc, the obvoTix service (015)
    /// and the school console's lists (settings CoreServiceUrl, ServiceUrl, SchoolUrl).
    /// </summary>
    public class DirectoryService
    {
        private static readonly string CoreServiceUrl = ConfigurationManager.AppSettings["CoreServiceUrl"];
        private static readonly string ServiceUrl = ConfigurationManager.AppSettings["ServiceUrl"];
        private static readonly string SchoolUrl = ConfigurationManager.AppSettings["SchoolUrl"];

        private static IRestResponse Execute(string baseUrl, RestRequest request)
        {
            request.UseDefaultCredentials = true;
            IRestResponse response = new RestClient(baseUrl).Execute(request);
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.NoContent)
                throw new Exception(response.ErrorMessage ?? response.Content);
            return response;
        }

        private static T Get<T>(string baseUrl, string resource) => JsonConvert.DeserializeObject<T>(Execute(baseUrl, new RestRequest(resource, Method.GET)).Content);

        private static Task<T> GetAsync<T>(string resource, CancellationToken ct = default(CancellationToken)) => Task.Run(() => Get<T>(CoreServiceUrl, resource), ct);

        // A path or URL goes into one URL segment, escaped for Core.svc (which unescapes it) and for the way there.
        private static Task DeleteAsync(string resource, string value, CancellationToken ct)
        {
            var request = new RestRequest(resource + Uri.EscapeDataString(Uri.EscapeDataString(value)), Method.DELETE);
            return Task.Run(() => Execute(CoreServiceUrl, request), ct);
        }

        /// <summary>
        /// True when the obvoTix service knows the signed-in Windows user (015 GET CurrentUser names it).
        /// </summary>
        public static bool IsAuthenticated()
        {
            return !string.IsNullOrEmpty(Get<string>(ServiceUrl, "CurrentUser"));
        }

        public static void WriteLog(string ProcessTitle, string Title, string Message, LogLevels LogLevel, LogTypes LogType)
        {
            var request = new RestRequest("Logs", Method.POST) { UseDefaultCredentials = true };
            request.AddJsonBody(new { Filename = ProcessTitle, Title, Message, LogLevel, LogType });
            new RestClient(CoreServiceUrl).Execute(request);
        }

        public static List<SystemStatus> GetSystemStatus() => Get<List<SystemStatus>>(CoreServiceUrl, "Settings/SystemStatus");

        public static string GetSchoolYear() => Get<string>(CoreServiceUrl, "Settings/SchoolYear");

        public Task<List<string>> GetSystemAccountsAsync() => GetAsync<List<string>>("Settings/SystemAccounts");

        public Task<List<DtoStudent>> GetStudentUsernamesAsync(CancellationToken ct) => Task.Run(() => new ServiceConnector().GetUsers<DtoStudent>(), ct);

        public Task<List<DtoTeacher>> GetTeacherUsernamesAsync(CancellationToken ct) => Task.Run(() => new ServiceConnector().GetUsers<DtoTeacher>(), ct);

        /// <summary>
        /// The items of the school console's list of pupils or teachers.
        /// </summary>
        public Task<List<ListItem>> GetUsersFromSharePointAsync(UserType userType, CancellationToken ct) => Task.Run(() =>
        {
            using (var context = new ClientContext(SchoolUrl))
            {
                ListItemCollection items = context.Web.Lists.GetByTitle(userType == UserType.Teacher ? "Lehrer" : "Schüler").GetItems(CamlQuery.CreateAllItemsQuery());
                context.Load(items);
                context.ExecuteQuery();
                return items.ToList();
            }
        }, ct);

        public Task<List<string>> GetSchoolClassesAsync(CancellationToken ct) => GetAsync<List<string>>("Classes", ct);

        public Task<List<string>> GetProjectsAsync(CancellationToken ct) => GetAsync<List<string>>("Projects", ct);

        /// <summary>
        /// The site collections of "MySites" or "Workspaces".
        /// </summary>
        public Task<List<string>> GetSiteCollectionsAsync(string type, CancellationToken ct) => GetAsync<List<string>>("Sites/" + type, ct);

        public Task<List<string>> GetOrphanedFirewallFilesAsync(CancellationToken ct) => GetAsync<List<string>>("Cleanup/Firewall", ct);

        /// <summary>
        /// The folders the obvoTix service lists for a clean-up method (AllStudents, OrphanedStudents, AllTeachers, DeleteExams, ...).
        /// </summary>
        public Task<List<FolderCleanup>> GetFolderPathsAsync(string method) => Task.Run(() => Get<List<FolderCleanup>>(ServiceUrl, "Cleanup/Folders/" + method));

        /// <summary>
        /// The school years with their classes, as the obvoTix service groups them.
        /// </summary>
        public Task<List<DtoSchoolYearGroup>> GetSchoolClassesInSchoolYearAsync() => Task.Run(() => Get<List<DtoSchoolYearGroup>>(ServiceUrl, "SchoolYears"));

        public Task DeleteFolderPathsAsync(string path, CancellationToken ct) => DeleteAsync("Delete/Folders/", path, ct);

        public Task CleanupFolderPathsAsync(string path, CancellationToken ct) => DeleteAsync("Cleanup/Folders/", path, ct);

        public Task DeleteFileAsync(string path, CancellationToken ct) => DeleteAsync("Cleanup/Files/", path, ct);

        public Task DeleteSiteCollectionAsync(string url, CancellationToken ct) => DeleteAsync("Users/MySites/", url, ct);

        /// <summary>
        /// Deletes a user's item from its list in the school console.
        /// </summary>
        public Task DeleteUserItemAsync(ListItem item, CancellationToken ct) => Task.Run(() =>
        {
            using (var context = new ClientContext(SchoolUrl))
            {
                context.Web.Lists.GetByTitle(item.ParentList.Title).GetItemById(item.Id).DeleteObject();
                context.ExecuteQuery();
            }
        }, ct);

        // The syncs run on in the service; the tool does not wait for them.
        public void SyncStudents() => new RestClient(ServiceUrl).ExecuteAsync(new RestRequest("Sync/Students", Method.GET) { UseDefaultCredentials = true }, response => { });

        public void SyncTeachers() => new RestClient(ServiceUrl).ExecuteAsync(new RestRequest("Sync/Teachers", Method.GET) { UseDefaultCredentials = true }, response => { });
    }
}
