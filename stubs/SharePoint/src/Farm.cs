// Stand-in for the SharePoint 2013 server object model (not part of the product).
// The farm: its content kept as one JSON file in the folder named by the setting SharePointFarm
// (appSettings, else the environment variable SHAREPOINT_FARM). An empty farm is filled from the
// site content file named by SharePointContent / SHAREPOINT_CONTENT. Each Update() reads the file
// afresh, applies the one change and writes it back, so several processes share one farm.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;

namespace Microsoft.SharePoint.Farm
{
    public class FarmData
    {
        public List<SiteData> Sites = new List<SiteData>();
        public List<JobData> Jobs = new List<JobData>();
        /// <summary>The lists a new site collection of a web template starts with.</summary>
        public Dictionary<string, List<ListData>> Templates = new Dictionary<string, List<ListData>>();
        /// <summary>Other addresses of sites (alternate access mappings): address → the one they are stored under.</summary>
        public Dictionary<string, string> AlternateUrls = new Dictionary<string, string>();
        /// <summary>Wildcard managed paths (e.g. https://mysites/personal): each site collection below one is a site of its own.</summary>
        public List<string> ManagedPaths = new List<string>();
    }

    public class JobData
    {
        public string Name;
        public string Title;
        public string Type;
        public string WebApplication;
        public string Schedule;
    }

    public class SiteData
    {
        public Guid Id = Guid.NewGuid();
        public string Url;
        public List<WebData> Webs = new List<WebData>();
        public List<PrincipalData> Users = new List<PrincipalData>();
        public List<PrincipalData> Groups = new List<PrincipalData>();
        public int NextPrincipalId = 1;
    }

    public class PrincipalData
    {
        public int Id;
        public string Name;
        public string LoginName;
        public string Email;
        public string Description;
        public bool IsSiteAdmin;
        public bool IsDomainGroup;
        public List<int> Members = new List<int>();
    }

    public class RoleAssignmentData
    {
        public int PrincipalId;
        public List<string> Roles = new List<string>();
    }

    public class SecurableData
    {
        public bool HasUniqueRoleAssignments;
        public List<RoleAssignmentData> RoleAssignments = new List<RoleAssignmentData>();
    }

    public class NodeData
    {
        public int Id;
        public string Title;
        public string Url;
        public List<NodeData> Children = new List<NodeData>();
    }

    public class WebPartData
    {
        public string Type;
        public string Zone;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
    }

    public class WebData : SecurableData
    {
        public Guid Id = Guid.NewGuid();
        public string Url;
        public string Title;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
        public List<ListData> Lists = new List<ListData>();
        public List<NodeData> TopNavigationBar = new List<NodeData>();
        public List<NodeData> QuickLaunch = new List<NodeData>();
        public int NextNodeId = 1000;
        public Dictionary<string, List<WebPartData>> WebParts = new Dictionary<string, List<WebPartData>>();
        public List<string> Features = new List<string>();
    }

    public class FieldData
    {
        public string InternalName;
        public string Title;
        public string Type = "Text";
        public string LookupList;
        public string LookupField;
    }

    public class ReceiverData
    {
        public string Feature;
        public string Name;
        public string Type;
        public string Assembly;
        public string Class;
        public int SequenceNumber = 10000;
    }

    public class ItemData
    {
        public int Id;
        public Dictionary<string, object> Values = new Dictionary<string, object>();
    }

    public class ListData : SecurableData
    {
        public Guid Id = Guid.NewGuid();
        public string Title;
        public string Url;
        public List<FieldData> Fields = new List<FieldData>();
        public List<ItemData> Items = new List<ItemData>();
        public int NextItemId = 1;
        public bool DocumentLibrary;
        public bool Hidden;
        public bool IsSiteAssetsLibrary;
        public List<ReceiverData> Receivers = new List<ReceiverData>();
    }

    /// <summary>
    /// The farm file and the settings of the stand-in.
    /// </summary>
    public static class FarmStore
    {
        private static FarmData cache;
        private static DateTime cacheTime;
        private static readonly object sync = new object();

        public static string Setting(string name, string variable, string fallback)
        {
            return ConfigurationManager.AppSettings[name] ?? Environment.GetEnvironmentVariable(variable) ?? fallback;
        }

        public static string Folder => Setting("SharePointFarm", "SHAREPOINT_FARM", "farm");

        private static string FilePath => Path.Combine(Folder, "farm.json");

        static FarmStore()
        {
            // Receivers and feature classes are found in the folders of SharePointBin, as SharePoint finds them in the GAC.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string name = new AssemblyName(args.Name).Name;
                foreach (string folder in Setting("SharePointBin", "SHAREPOINT_BIN", "").Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
                {
                    foreach (string file in new[] { Path.Combine(folder, name + ".dll"), Path.Combine(folder, name + ".exe") })
                        if (File.Exists(file)) return Assembly.LoadFrom(file);
                }
                return null;
            };
        }

        /// <summary>
        /// The farm as the file holds it now; loaded from the site content file when the farm is empty.
        /// </summary>
        public static FarmData Load()
        {
            lock (sync)
            {
                using (Lock())
                {
                    if (!File.Exists(FilePath))
                    {
                        string content = Setting("SharePointContent", "SHAREPOINT_CONTENT", null);
                        FarmData empty = content == null ? new FarmData() : JsonConvert.DeserializeObject<FarmData>(File.ReadAllText(content));
                        Write(empty);
                    }
                    DateTime time = File.GetLastWriteTimeUtc(FilePath);
                    if (cache == null || time != cacheTime)
                    {
                        cache = JsonConvert.DeserializeObject<FarmData>(File.ReadAllText(FilePath));
                        cacheTime = time;
                    }
                    return cache;
                }
            }
        }

        /// <summary>
        /// Reads the farm afresh, applies one change and writes it back under the farm's lock.
        /// </summary>
        public static void Change(Action<FarmData> change)
        {
            Load();
            lock (sync)
            {
                using (Lock())
                {
                    FarmData fresh = JsonConvert.DeserializeObject<FarmData>(File.ReadAllText(FilePath));
                    change(fresh);
                    Write(fresh);
                    cache = null;
                }
            }
        }

        /// <summary>
        /// Adds a site collection with its root web, owned by the given login; its URL as a Uri.
        /// </summary>
        public static Uri AddSite(string url, string title, string description, string template, string ownerLogin, string ownerName, string ownerEmail)
        {
            url = url.TrimEnd('/');
            Change(farm =>
            {
                if (farm.Sites.Any(s => string.Equals(s.Url.TrimEnd('/'), url, StringComparison.OrdinalIgnoreCase)))
                    throw new SPException("A site collection already exists at " + url + ".");
                var site = new SiteData { Url = url, NextPrincipalId = 2 };
                site.Users.Add(new PrincipalData { Id = 1, Name = ownerName, LoginName = ownerLogin, Email = ownerEmail, IsSiteAdmin = true });
                var web = new WebData { Url = "/", Title = title, Properties = { ["Description"] = description, ["WebTemplate"] = template } };
                if (template != null && farm.Templates.TryGetValue(template, out List<ListData> lists))
                    foreach (ListData list in Copy(lists)) { list.Id = Guid.NewGuid(); web.Lists.Add(list); }
                site.Webs.Add(web);
                farm.Sites.Add(site);
            });
            return new Uri(url);
        }

        public static T Copy<T>(T data)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(data));
        }

        private static void Write(FarmData data)
        {
            string temp = FilePath + "." + System.Diagnostics.Process.GetCurrentProcess().Id + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(data, Formatting.Indented));
            if (File.Exists(FilePath)) File.Delete(FilePath);
            File.Move(temp, FilePath);
        }

        /// <summary>
        /// The farm's lock across processes: a lock file made exclusively (Mono keeps file sharing
        /// within one process only), removed when released; one left by a dead process expires.
        /// </summary>
        private static FileStream Lock()
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, "farm.lock");
            for (int i = 0; ; i++)
            {
                try
                {
                    return new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose);
                }
                catch (IOException) when (i < 2000)
                {
                    try
                    {
                        if (File.GetLastWriteTimeUtc(path) < DateTime.UtcNow.AddSeconds(-30)) File.Delete(path);
                    }
                    catch (IOException) { }
                    Thread.Sleep(10);
                }
            }
        }

        public static SiteData Site(FarmData farm, Guid id) => farm.Sites.First(s => s.Id == id);

        public static WebData Web(FarmData farm, Guid site, Guid web) => Site(farm, site).Webs.First(w => w.Id == web);
    }
}
