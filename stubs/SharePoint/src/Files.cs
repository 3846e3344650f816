// Stand-in for the SharePoint 2013 server object model (not part of the product).
// Document libraries: a file or folder is an item of its library with its name (FileLeafRef), its
// folder's URL below the web (FileDirRef), FSObjType 1 for a folder, and a file's bytes (Content).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Farm;

namespace Microsoft.SharePoint
{
    public enum SPBaseType
    {
        GenericList = 0,
        DocumentLibrary = 1
    }

    public enum SPListTemplateType
    {
        GenericList = 100,
        DocumentLibrary = 101,
        Tasks = 107,
        WorkflowHistory = 140
    }

    public enum SPFileSystemObjectType
    {
        Invalid = -1,
        File = 0,
        Folder = 1
    }

    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, ListData data) : base(web, data) { }
    }

    /// <summary>
    /// A content type id; a list's own type is its parent's id, "00" and the list's GUID.
    /// </summary>
    public class SPContentTypeId
    {
        private readonly string id;

        public SPContentTypeId(string id)
        {
            this.id = id;
        }

        public SPContentTypeId Parent => new SPContentTypeId(id.Length > 34 && id.Substring(id.Length - 34, 2) == "00" ? id.Substring(0, id.Length - 34) : id.Substring(0, id.Length - 2));

        public override string ToString() => id;

        public override bool Equals(object obj) => string.Equals(id, (obj as SPContentTypeId)?.id, StringComparison.OrdinalIgnoreCase);

        public override int GetHashCode() => id.ToUpperInvariant().GetHashCode();

        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) => Equals(a, b);

        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) => !Equals(a, b);
    }

    public static class SPBuiltInContentTypeId
    {
        public static readonly SPContentTypeId Document = new SPContentTypeId("0x0101");

        public static readonly SPContentTypeId Folder = new SPContentTypeId("0x0120");
    }

    public class SPFolder
    {
        internal const string Leaf = "FileLeafRef", Dir = "FileDirRef", Type = "FSObjType", Content = "Content";
        private readonly SPWeb web;

        internal SPWeb Web => web;

        internal SPFolder(SPWeb web, string url)
        {
            this.web = web;
            Url = url.Trim('/');
        }

        /// <summary>Below the web, e.g. Lists/Klassen or Eingesammelte Dokumente/x.</summary>
        public string Url { get; }

        public string Name => Url.Substring(Url.LastIndexOf('/') + 1);

        public string ServerRelativeUrl => web.ServerRelativeUrl.TrimEnd('/') + "/" + Url;

        /// <summary>The library the folder is in: the one whose URL its URL begins with.</summary>
        internal SPList List => web.Lists.Cast<SPList>()
            .Where(l => Same(Url, l.Data.Url) || Url.StartsWith(l.Data.Url + "/", StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(l => l.Data.Url.Length).FirstOrDefault();

        public bool Exists
        {
            get
            {
                SPList list = List;
                return list != null && (Same(Url, list.Data.Url) || list.Data.Items.Any(i => IsFolder(i) && Same(PathOf(i), Url)));
            }
        }

        public SPFileCollection Files => new SPFileCollection(this);

        /// <summary>The web's welcome page (on the web's own folder).</summary>
        public string WelcomePage { get; set; }

        public void Update()
        {
            string page = WelcomePage;
            if (Url == "") web.Commit(w => w.Properties["WelcomePage"] = page);
        }

        public override string ToString() => Url;

        public SPFolderCollection SubFolders => new SPFolderCollection(this);

        internal IEnumerable<ItemData> Children(bool folders) => List.Data.Items.Where(i => i.Values.ContainsKey(Dir) && IsFolder(i) == folders && Same(i.Values[Dir].ToString(), Url));

        /// <summary>
        /// Deletes the folder with everything in it.
        /// </summary>
        public void Delete()
        {
            Guid list = List.ID;
            string url = Url;
            web.Commit(w => w.Lists.First(l => l.Id == list).Items.RemoveAll(i => i.Values.ContainsKey(Dir) && (Same(PathOf(i), url) || PathOf(i).StartsWith(url + "/", StringComparison.OrdinalIgnoreCase))));
        }

        /// <summary>
        /// Stores a file or folder by its URL below the web, or by its name in this folder; a file of that URL is replaced.
        /// </summary>
        internal string Store(string url, bool folder, byte[] content)
        {
            url = web.WebRelative(url);
            string path = url.Contains("/") ? url : Url + "/" + url;
            var target = new SPFolder(web, path.Substring(0, path.LastIndexOf('/')));
            if (!target.Exists) throw new FileNotFoundException("The folder " + target.Url + " does not exist.");
            SPList list = target.List;
            ItemData entry = NewEntry(target.Url, path.Substring(path.LastIndexOf('/') + 1), folder, content);
            entry.Id = list.Data.Items.FirstOrDefault(i => i.Values.ContainsKey(Dir) && Same(PathOf(i), path))?.Id ?? 0;
            new SPListItem(list, entry).Update();
            return path;
        }

        internal static ItemData NewEntry(string dir, string leaf, bool folder, byte[] content)
        {
            var entry = new ItemData { Values = { [Dir] = dir.Trim('/'), [Leaf] = leaf, [Type] = folder ? 1 : 0 } };
            if (content != null) entry.Values[Content] = Convert.ToBase64String(content);
            return entry;
        }

        internal static bool IsFolder(ItemData item) => item.Values.TryGetValue(Type, out object type) && Convert.ToInt32(type) == 1;

        internal static string PathOf(ItemData item) => item.Values[Dir] + "/" + item.Values[Leaf];

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    public class SPFolderCollection : IEnumerable
    {
        private readonly SPFolder folder;

        internal SPFolderCollection(SPFolder folder)
        {
            this.folder = folder;
        }

        public SPFolder Add(string url) => new SPFolder(folder.List.Web, folder.Store(url, true, null));

        public SPFolder this[string url] => new SPFolder(folder.Web, folder.Web.WebRelative(url));

        public IEnumerator GetEnumerator() => folder.Children(true).Select(i => new SPFolder(folder.List.Web, SPFolder.PathOf(i))).ToList().GetEnumerator();
    }

    public class SPFileCollection : IEnumerable
    {
        private readonly SPFolder folder;

        internal SPFileCollection(SPFolder folder)
        {
            this.folder = folder;
        }

        public SPFile Add(string urlOfFile, byte[] file) => new SPFile(folder.List.Web, folder.Store(urlOfFile, false, file));

        public SPFile Add(string urlOfFile, Stream file, bool overwrite)
        {
            var bytes = new MemoryStream();
            file.CopyTo(bytes);
            return Add(urlOfFile, bytes.ToArray());
        }

        public IEnumerator GetEnumerator() => folder.Children(false).Select(i => new SPFile(folder.List.Web, SPFolder.PathOf(i))).ToList().GetEnumerator();
    }

    public class SPFile
    {
        private readonly SPWeb web;

        internal SPFile(SPWeb web, string url)
        {
            this.web = web;
            Url = url;
        }

        /// <summary>Below the web, e.g. Dokumente/Arbeitsblatt.txt.</summary>
        public string Url { get; }

        public string Name => Url.Substring(Url.LastIndexOf('/') + 1);

        public string ServerRelativeUrl => web.ServerRelativeUrl.TrimEnd('/') + "/" + Url;

        private ItemData Entry
        {
            get
            {
                var folder = new SPFolder(web, Url.Substring(0, Url.LastIndexOf('/')));
                return folder.List.Data.Items.First(i => i.Values.ContainsKey(SPFolder.Leaf) && string.Equals(SPFolder.PathOf(i), Url, StringComparison.OrdinalIgnoreCase));
            }
        }

        public byte[] OpenBinary() => Entry.Values.TryGetValue(SPFolder.Content, out object content) ? Convert.FromBase64String(content.ToString()) : new byte[0];

        /// <summary>
        /// Copies the file to a URL below this web, or to an absolute URL in any site of the farm.
        /// </summary>
        public void CopyTo(string strNewUrl, bool bOverWrite = true)
        {
            SPWeb target = strNewUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new SPSite(strNewUrl).OpenWeb() : web;
            target.GetFolder("").Store(strNewUrl, false, OpenBinary());
        }
    }
}
