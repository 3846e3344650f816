// Stand-in for the SharePoint 2013 server object model (not part of the product).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Farm;

namespace Microsoft.SharePoint
{
    public class SPField
    {
        internal readonly FieldData Data;

        internal SPField(FieldData data)
        {
            Data = data;
        }

        public string InternalName => Data.InternalName;

        public string Title => Data.Title ?? Data.InternalName;

        public SPFieldType Type => Enum.TryParse(Data.Type, true, out SPFieldType type) ? type : SPFieldType.Text;

        /// <summary>
        /// The fields every list has from its base type; the content file declares only Title of them.
        /// </summary>
        public bool FromBaseType => InternalName == "Title" || InternalName == "ID";

        internal static SPField Of(FieldData data) => data.Type == "Lookup" ? new SPFieldLookup(data) : data.Type == "Note" ? new SPFieldMultiLineText(data) : new SPField(data);
    }

    public enum SPFieldType
    {
        Text, Note, Number, Integer, Boolean, DateTime, Choice, MultiChoice, Lookup, User, URL, Counter
    }

    /// <summary>
    /// A plain multi-line text field: as HTML its text is encoded and its line breaks are &lt;br/&gt;.
    /// </summary>
    public class SPFieldMultiLineText : SPField
    {
        internal SPFieldMultiLineText(FieldData data) : base(data) { }

        public string GetFieldValueAsText(object value) => value?.ToString() ?? "";

        public string GetFieldValueAsHtml(object value, SPListItem item) => System.Web.HttpUtility.HtmlEncode(GetFieldValueAsText(value)).Replace("\r\n", "<br/>").Replace("\n", "<br/>");
    }

    public class SPFieldLookup : SPField
    {
        internal SPFieldLookup(FieldData data) : base(data) { }

        public string LookupList => Data.LookupList;

        public string LookupField => Data.LookupField ?? "Title";
    }

    public class SPQuery
    {
        public string Query { get; set; }

        public bool ViewFieldsOnly { get; set; }
    }

    public class SPFieldCollection : IEnumerable
    {
        private readonly SPList list;

        internal SPFieldCollection(SPList list)
        {
            this.list = list;
        }

        public int Count => list.Data.Fields.Count;

        public SPField this[string displayName] => SPField.Of(list.Data.Fields.FirstOrDefault(f => f.Title == displayName) ?? list.FindField(displayName));

        public SPField GetField(string name) => SPField.Of(list.FindField(name));

        public IEnumerator GetEnumerator() => list.Data.Fields.Select(SPField.Of).GetEnumerator();
    }

    public class SPList : SPSecurableObject
    {
        internal readonly SPWeb Web;
        internal readonly ListData Data;

        internal SPList(SPWeb web, ListData data) : base(data)
        {
            Web = web;
            Data = data;
        }

        internal override SPWeb OwnerWeb => Web;

        internal override SecurableData Find(WebData web) => web.Lists.First(l => l.Id == Data.Id);

        public Guid ID => Data.Id;

        public string Title
        {
            get { return Data.Title; }
            set { Data.Title = value; }
        }

        public SPWeb ParentWeb => Web;

        public SPFolder RootFolder => new SPFolder(Web, Data.Url);

        public bool Hidden => Data.Hidden;

        public bool IsApplicationList => false;

        public bool IsSiteAssetsLibrary => Data.IsSiteAssetsLibrary;

        // Display settings, kept for the object's life: no job reads them back.
        public bool OnQuickLaunch { get; set; }

        public bool EnableVersioning { get; set; }

        public bool EnableMinorVersions { get; set; }

        public bool NoCrawl { get; set; }

        public bool NavigateForFormsPages { get; set; }

        public void Delete() => Web.Lists.Delete(ID);

        public Workflow.SPWorkflowAssociationCollection WorkflowAssociations => new Workflow.SPWorkflowAssociationCollection();

        public SPListTemplateType BaseTemplate => Data.DocumentLibrary ? SPListTemplateType.DocumentLibrary : SPListTemplateType.GenericList;

        internal static SPList Of(SPWeb web, ListData data) => data.DocumentLibrary ? new SPDocumentLibrary(web, data) : new SPList(web, data);

        public string DefaultViewUrl => RootFolder.ServerRelativeUrl + "/AllItems.aspx";

        public string DefaultNewFormUrl => RootFolder.ServerRelativeUrl + "/NewForm.aspx";

        public string DefaultEditFormUrl => RootFolder.ServerRelativeUrl + "/EditForm.aspx";

        public SPFieldCollection Fields => new SPFieldCollection(this);

        public SPListItemCollection Items => new SPListItemCollection(this, Data.Items);

        public int ItemCount => Data.Items.Count;

        public SPListItem GetItemById(int id) => Items.GetItemById(id);

        public SPListItemCollection GetItems() => Items;

        /// <summary>
        /// Honours the query's Where with one Eq and its OrderBy on one field; other CAML is not read.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            IEnumerable<ItemData> items = Data.Items;
            var eq = System.Text.RegularExpressions.Regex.Match(query.Query ?? "", @"<Eq>\s*<FieldRef Name='([^']+)'\s*/>\s*<Value[^>]*>(.*?)</Value>\s*</Eq>", System.Text.RegularExpressions.RegexOptions.Singleline);
            if (eq.Success)
            {
                string field = FindField(eq.Groups[1].Value).InternalName, wanted = System.Net.WebUtility.HtmlDecode(eq.Groups[2].Value);
                // A lookup matches by its item's value too, as a Text value compares it.
                items = items.Where(i => i.Values.TryGetValue(field, out object value) && (value?.ToString() == wanted || new SPListItem(this, i).GetFormattedValue(field) == wanted));
            }
            var order = System.Text.RegularExpressions.Regex.Match(query.Query ?? "", @"<OrderBy><FieldRef Name='([^']+)'");
            if (order.Success)
            {
                string field = FindField(order.Groups[1].Value).InternalName;
                items = items.OrderBy(i => i.Values.TryGetValue(field, out object value) ? value?.ToString() : null);
            }
            return new SPListItemCollection(this, items.ToList());
        }

        /// <summary>
        /// A field by internal name or display name, as SharePoint's item indexer finds it.
        /// </summary>
        internal FieldData FindField(string name)
        {
            return Data.Fields.FirstOrDefault(f => f.InternalName == name)
                ?? Data.Fields.FirstOrDefault(f => f.Title == name)
                ?? throw new ArgumentException("Value does not fall within the expected range.");
        }

        public void Update()
        {
            string title = Data.Title;
            Web.Commit(w => w.Lists.First(l => l.Id == Data.Id).Title = title);
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly SPList list;
        private readonly List<ItemData> items;

        internal SPListItemCollection(SPList list, IEnumerable<ItemData> items)
        {
            this.list = list;
            this.items = items.ToList();
        }

        public int Count => items.Count;

        public SPListItem this[int index] => new SPListItem(list, items[index]);

        public SPListItem GetItemById(int id) => new SPListItem(list, items.FirstOrDefault(i => i.Id == id)
            ?? throw new ArgumentException("Item does not exist. It may have been deleted by another user."));

        /// <summary>
        /// A new item; it is stored, and gets its ID, on Update().
        /// </summary>
        public SPListItem Add() => new SPListItem(list, new ItemData());

        /// <summary>
        /// The items as a table: ID, Title, LinkTitle and a column per field, values as text.
        /// </summary>
        public System.Data.DataTable GetDataTable()
        {
            if (items.Count == 0) return null;
            var table = new System.Data.DataTable();
            table.Columns.Add("ID");
            table.Columns.Add("LinkTitle");
            foreach (FieldData field in list.Data.Fields) table.Columns.Add(field.InternalName);
            foreach (SPListItem item in this)
            {
                var row = table.NewRow();
                row["ID"] = item.ID;
                row["LinkTitle"] = item.Title;
                foreach (FieldData field in list.Data.Fields) row[field.InternalName] = item.GetFormattedValue(field.InternalName);
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// A new file or folder item in a library folder ("" is the root folder); stored on Update().
        /// </summary>
        public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName) =>
            new SPListItem(list, SPFolder.NewEntry(string.IsNullOrEmpty(folderUrl) ? list.Data.Url : list.Web.WebRelative(folderUrl), leafName, underlyingObjectType == SPFileSystemObjectType.Folder, null));

        public IEnumerator GetEnumerator() => items.Select(i => new SPListItem(list, i)).GetEnumerator();
    }

    public abstract class SPItem : SPSecurableObject
    {
        internal SPItem(SecurableData securable) : base(securable) { }

        public abstract object this[string fieldName] { get; set; }

        public abstract void Delete();

        public abstract SPFieldCollection Fields { get; }
    }

    public class SPListItem : SPItem
    {
        internal readonly SPList List;
        internal ItemData Data;

        /// <summary>The fields set since the item was read: an update's AfterProperties, as the object model sends them.</summary>
        internal readonly HashSet<string> Changed = new HashSet<string>();

        internal SPListItem(SPList list, ItemData data) : base(new SecurableData())
        {
            List = list;
            Data = data;
        }

        internal override SPWeb OwnerWeb => List.Web;

        internal override SecurableData Find(WebData web) => Securable;

        public int ID => Data.Id;

        public SPList ParentList => List;

        public SPWeb Web => List.Web;

        public object this[Guid fieldId]
        {
            get { return this[SPBuiltInFieldId.Name(fieldId)]; }
            set { this[SPBuiltInFieldId.Name(fieldId)] = value; }
        }

        public string Title => this["Title"] as string;

        public string Name => Data.Values.TryGetValue(SPFolder.Leaf, out object leaf) ? (string)leaf : Title;

        public SPFolder Folder => SPFolder.IsFolder(Data) ? new SPFolder(List.Web, SPFolder.PathOf(Data)) : null;

        public SPFile File => Data.Values.ContainsKey(SPFolder.Leaf) && !SPFolder.IsFolder(Data) ? new SPFile(List.Web, SPFolder.PathOf(Data)) : null;

        public SPContentTypeId ContentTypeId => new SPContentTypeId((SPFolder.IsFolder(Data) ? SPBuiltInContentTypeId.Folder : SPBuiltInContentTypeId.Document) + "00" + List.ID.ToString("N"));

        /// <summary>
        /// Copies the item's file to an absolute URL in any site of the farm.
        /// </summary>
        public void CopyTo(string destinationUrl) => File.CopyTo(destinationUrl);

        public override object this[string fieldName]
        {
            get
            {
                if (fieldName == "ID") return Data.Id;
                if (fieldName == "Created") return Data.Values.TryGetValue("Created", out object created) ? DateTime.Parse(created.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : (object)null;
                FieldData field = List.FindField(fieldName);
                object value;
                if (Data.Values.TryGetValue(field.InternalName, out value))
                    return field.Type == "UserMulti" && value != null ? new SPFieldUserValueCollection(List.Web, value.ToString()) : Read(field, Lookup(field, value));
                // A yes/no column's default is no, as in SharePoint.
                return field.Type == "Boolean" ? (object)false : null;
            }
            set
            {
                if (fieldName == "ID") return;
                string name = List.FindField(fieldName).InternalName;
                Data.Values[name] = Store(value);
                Changed.Add(name);
            }
        }

        // A lookup stored as its item's id (as a new form posts it) reads as SharePoint gives it: "id;#value".
        private object Lookup(FieldData field, object value)
        {
            int id;
            if (field.Type != "Lookup" || field.LookupList == null || value == null || !int.TryParse(value.ToString(), out id)) return value;
            SPListItem target = List.ParentWeb.Lists[field.LookupList].Items.Cast<SPListItem>().FirstOrDefault(i => i.ID == id);
            return target == null ? value : id + ";#" + target[field.LookupField ?? "Title"];
        }

        private static object Store(object value)
        {
            if (value is DateTime) return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            // Lookup, user and URL values are kept in SharePoint's text form ("id;#value").
            if (value is SPFieldLookupValue || value is SPFieldLookupValueCollection || value is SPFieldUserValueCollection || value is SPFieldUrlValue) return value.ToString();
            return value;
        }

        /// <summary>
        /// Values come back typed by their field, as SharePoint gives them.
        /// </summary>
        internal static object Read(FieldData field, object value)
        {
            if (value == null) return null;
            switch (field.Type)
            {
                case "Boolean":
                    return value is bool ? value : (object)(value.ToString() == "1" || value.ToString().Equals("true", StringComparison.OrdinalIgnoreCase));
                case "Number":
                case "Currency":
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case "Integer":
                case "Counter":
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case "DateTime":
                    return value is DateTime ? value : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                default:
                    return value is string ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public void Update()
        {
            SPEvents.Save(this);
        }

        public void SystemUpdate()
        {
            SPEvents.Save(this);
        }

        public void SystemUpdate(bool incrementListItemVersion)
        {
            SPEvents.Save(this);
        }

        public override void Delete()
        {
            SPEvents.Delete(this);
        }

        public override SPFieldCollection Fields => List.Fields;

        /// <summary>
        /// The value as text: a lookup's or user's value without its id.
        /// </summary>
        public string GetFormattedValue(string fieldName)
        {
            string value = this[fieldName]?.ToString() ?? "";
            return System.Text.RegularExpressions.Regex.IsMatch(value, @"^\d+;#") ? new SPFieldLookupValue(value).LookupValue : value;
        }
    }

    /// <summary>
    /// A lookup value as SharePoint stores it: "id;#value".
    /// </summary>
    public class SPFieldLookupValue
    {
        public SPFieldLookupValue() { }

        public SPFieldLookupValue(string fieldValue)
        {
            string[] parts = (fieldValue ?? "").Split(new[] { ";#" }, StringSplitOptions.None);
            int id;
            LookupId = int.TryParse(parts[0], out id) ? id : 0;
            LookupValue = parts.Length > 1 ? parts[1] : parts[0];
        }

        public SPFieldLookupValue(int lookupId, string lookupValue)
        {
            LookupId = lookupId;
            LookupValue = lookupValue;
        }

        public int LookupId { get; set; }

        public string LookupValue { get; set; }

        public override string ToString() => LookupId + ";#" + LookupValue;
    }

    /// <summary>
    /// A person field's value: "id;#name" of a user of the site.
    /// </summary>
    public class SPFieldUserValue : SPFieldLookupValue
    {
        private readonly SPWeb web;

        public SPFieldUserValue() { }

        public SPFieldUserValue(SPWeb web, string fieldValue) : base(fieldValue)
        {
            this.web = web;
        }

        public SPFieldUserValue(SPWeb web, int lookupId, string lookupValue) : base(lookupId, lookupValue)
        {
            this.web = web;
        }

        public SPUser User => web.SiteUsers.GetByID(LookupId);
    }

    /// <summary>
    /// Several person values: "id;#name;#id;#name".
    /// </summary>
    public class SPFieldUserValueCollection : List<SPFieldUserValue>
    {
        public SPFieldUserValueCollection() { }

        public SPFieldUserValueCollection(SPWeb web, string fieldValue)
        {
            string[] parts = (fieldValue ?? "").Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
                Add(new SPFieldUserValue(web, parts[i] + ";#" + parts[i + 1]));
        }

        public override string ToString() => string.Join(";#", this.Select(v => v.ToString()));
    }

    /// <summary>
    /// A hyperlink field's value: "url, description".
    /// </summary>
    public class SPFieldUrlValue
    {
        public SPFieldUrlValue() { }

        public SPFieldUrlValue(string fieldValue)
        {
            string[] parts = (fieldValue ?? "").Split(new[] { ", " }, 2, StringSplitOptions.None);
            Url = parts[0];
            Description = parts.Length > 1 ? parts[1] : parts[0];
        }

        public string Url { get; set; }

        public string Description { get; set; }

        public override string ToString() => Url + ", " + Description;
    }

    /// <summary>
    /// Several lookup values: "id;#value;#id;#value".
    /// </summary>
    public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
        public SPFieldLookupValueCollection() { }

        public SPFieldLookupValueCollection(string fieldValue)
        {
            string[] parts = (fieldValue ?? "").Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
                Add(new SPFieldLookupValue(parts[i] + ";#" + parts[i + 1]));
        }

        public override string ToString() => string.Join(";#", this.Select(v => v.ToString()));
    }

    public static class SPBuiltInFieldId
    {
        public static readonly Guid Title = new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247");

        public static readonly Guid URL = new Guid("c29e077d-f466-4d8e-8bbe-72b66c5f205c");

        public static readonly Guid Created = new Guid("8c06beca-0777-48f7-91c7-6da68bc07b69");

        internal static string Name(Guid id) => id == Title ? "Title" : id == URL ? "URL" : id == Created ? "Created" : throw new ArgumentException("Value does not fall within the expected range.");
    }
}
