// Stand-in for the SharePoint 2013 server object model (not part of the product).
// What SharePoint does when an item is added, updated or deleted: it calls the list's event
// receivers (registered from a feature's Elements.xml), before (-ing) and after (-ed) the change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Farm;

namespace Microsoft.SharePoint
{
    public enum SPEventReceiverType
    {
        ItemAdding = 1, ItemUpdating = 2, ItemDeleting = 3,
        ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003
    }

    public enum SPEventReceiverStatus
    {
        Continue, CancelNoError, CancelWithError, CancelWithRedirectUrl
    }

    public class SPItemEventDataCollection : IEnumerable
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public object this[string fieldName]
        {
            get { object value; return Values.TryGetValue(fieldName, out value) ? value : null; }
            set { Values[fieldName] = value; }
        }

        public IEnumerator GetEnumerator() => Values.Select(v => new DictionaryEntry(v.Key, v.Value)).GetEnumerator();
    }

    public class SPItemEventProperties : IDisposable
    {
        internal SPItemEventProperties(SPEventReceiverType type, SPWeb web, SPList list, SPListItem item, int itemId)
        {
            EventType = type;
            Web = web;
            List = list;
            ListItem = item;
            ListItemId = itemId;
        }

        public SPEventReceiverType EventType { get; }

        public SPWeb Web { get; }

        public SPSite Site => Web.Site;

        public Guid SiteId => Web.Site.ID;

        public SPList List { get; }

        public Guid ListId => List.ID;

        public string ListTitle => List.Title;

        public SPListItem ListItem { get; }

        public int ListItemId { get; }

        public SPItemEventDataCollection AfterProperties { get; } = new SPItemEventDataCollection();

        public SPItemEventDataCollection BeforeProperties { get; } = new SPItemEventDataCollection();

        public SPEventReceiverStatus Status { get; set; }

        [Obsolete("Use Status.")]
        public bool Cancel
        {
            get { return Status != SPEventReceiverStatus.Continue; }
            set { Status = value ? SPEventReceiverStatus.CancelWithError : SPEventReceiverStatus.Continue; }
        }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// The user who makes the change: the setting SharePointUser (SHAREPOINT_USER), else the process's account.
        /// </summary>
        public string UserLoginName => Farm.FarmStore.Setting("SharePointUser", "SHAREPOINT_USER", Environment.UserName);

        public string UserDisplayName => UserLoginName.Substring(UserLoginName.IndexOf('\\') + 1);

        public void Dispose() { }
    }

    public class SPEventReceiverBase
    {
        [ThreadStatic]
        private static bool firingDisabled;

        public bool EventFiringEnabled
        {
            get { return !firingDisabled; }
            set { firingDisabled = !value; }
        }

        internal static bool Firing => !firingDisabled;
    }

    public class SPItemEventReceiver : SPEventReceiverBase
    {
        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemUpdating(SPItemEventProperties properties) { }
        public virtual void ItemDeleting(SPItemEventProperties properties) { }
        public virtual void ItemAdded(SPItemEventProperties properties) { }
        public virtual void ItemUpdated(SPItemEventProperties properties) { }
        public virtual void ItemDeleted(SPItemEventProperties properties) { }
    }

    internal static class SPEvents
    {
        /// <summary>
        /// Stores a new or changed item between its -ing and -ed receivers.
        /// </summary>
        internal static void Save(SPListItem item)
        {
            bool adding = item.Data.Id == 0;
            var before = Fire(item, adding ? SPEventReceiverType.ItemAdding : SPEventReceiverType.ItemUpdating,
                adding ? item.Data.Values : item.Data.Values.Where(v => item.Changed.Contains(v.Key)).ToDictionary(v => v.Key, v => v.Value));
            if (before != null && before.Status != SPEventReceiverStatus.Continue)
            {
                Cancelled(before);
                return;
            }
            if (before != null)
                foreach (var value in before.AfterProperties.Values)
                    item[value.Key] = value.Value;

            ItemData data = item.Data;
            if (adding) data.Values["Created"] = DateTime.Now.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
            Guid list = item.List.ID;
            item.List.Web.Commit(web =>
            {
                ListData fresh = web.Lists.First(l => l.Id == list);
                if (data.Id == 0)
                    data.Id = fresh.NextItemId;
                fresh.NextItemId = Math.Max(fresh.NextItemId, data.Id + 1);
                fresh.Items.RemoveAll(i => i.Id == data.Id);
                fresh.Items.Add(FarmStore.Copy(data));
                fresh.Items.Sort((a, b) => a.Id.CompareTo(b.Id));
            });
            item.Changed.Clear();
            Fire(item, adding ? SPEventReceiverType.ItemAdded : SPEventReceiverType.ItemUpdated, item.Data.Values);
        }

        internal static void Delete(SPListItem item)
        {
            var before = Fire(item, SPEventReceiverType.ItemDeleting, new Dictionary<string, object>());
            if (before != null && before.Status != SPEventReceiverStatus.Continue)
            {
                Cancelled(before);
                return;
            }
            int id = item.Data.Id;
            Guid list = item.List.ID;
            item.List.Web.Commit(web => web.Lists.First(l => l.Id == list).Items.RemoveAll(i => i.Id == id));
            Fire(item, SPEventReceiverType.ItemDeleted, new Dictionary<string, object>());
        }

        private static void Cancelled(SPItemEventProperties properties)
        {
            if (properties.Status == SPEventReceiverStatus.CancelWithError)
                throw new SPException(string.IsNullOrEmpty(properties.ErrorMessage) ? "The operation was cancelled by an event receiver." : properties.ErrorMessage);
        }

        /// <summary>
        /// Calls the list's receivers of one type, in their sequence, on a web opened afresh, as
        /// SharePoint does. ListItem is the stored item (before an update, after an add); an added
        /// item has none before it is stored, a deleted one none after.
        /// </summary>
        private static SPItemEventProperties Fire(SPListItem item, SPEventReceiverType type, Dictionary<string, object> values)
        {
            List<ReceiverData> receivers = item.List.Data.Receivers.Where(r => r.Type == type.ToString()).OrderBy(r => r.SequenceNumber).ToList();
            if (receivers.Count == 0 || !SPEventReceiverBase.Firing)
                return null;

            SPWeb web = new SPSite(item.List.Web.Site.ID).OpenWeb(item.List.Web.ServerRelativeUrl);
            SPList list = web.Lists[item.List.ID];
            bool stored = type != SPEventReceiverType.ItemAdding && type != SPEventReceiverType.ItemDeleted;
            SPListItem listItem = stored ? list.GetItemById(item.Data.Id) : null;
            var properties = new SPItemEventProperties(type, web, list, listItem, item.Data.Id);
            // The item's fields; what else it keeps (created date, file data) is no field value. A single-valued
            // lookup comes as its id alone, in whatever form the code set it ("1;#R77" gives "1").
            foreach (var value in values)
            {
                FieldData field = item.List.Data.Fields.FirstOrDefault(f => f.InternalName == value.Key);
                if (field == null) continue;
                object read = SPListItem.Read(field, value.Value);
                properties.AfterProperties[value.Key] = field.Type == "Lookup" && read != null
                    ? System.Text.RegularExpressions.Regex.Replace(read.ToString(), @"^(\d+);#.*$", "$1", System.Text.RegularExpressions.RegexOptions.Singleline) : read;
            }

            foreach (ReceiverData receiver in receivers)
            {
                var instance = (SPItemEventReceiver)Activator.CreateInstance(Type.GetType(receiver.Class + ", " + receiver.Assembly, true));
                switch (type)
                {
                    case SPEventReceiverType.ItemAdding: instance.ItemAdding(properties); break;
                    case SPEventReceiverType.ItemUpdating: instance.ItemUpdating(properties); break;
                    case SPEventReceiverType.ItemDeleting: instance.ItemDeleting(properties); break;
                    case SPEventReceiverType.ItemAdded: instance.ItemAdded(properties); break;
                    case SPEventReceiverType.ItemUpdated: instance.ItemUpdated(properties); break;
                    case SPEventReceiverType.ItemDeleted: instance.ItemDeleted(properties); break;
                }
                if (properties.Status != SPEventReceiverStatus.Continue)
                    break;
            }
            return properties;
        }
    }
}
