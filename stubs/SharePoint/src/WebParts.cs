// Stand-in for the SharePoint 2013 server object model (not part of the product).
// Web parts on a page are kept in the farm with their type and public properties.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Farm;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPPageStatusColor
    {
        Blue, Green, Yellow, Red
    }

    /// <summary>
    /// Renders its messages as SharePoint's status bar does: one coloured line per status.
    /// </summary>
    public class SPPageStatusSetter : Control
    {
        private readonly List<Tuple<string, string, SPPageStatusColor>> statuses = new List<Tuple<string, string, SPPageStatusColor>>();

        public void AddStatus(string title, string message, SPPageStatusColor color)
        {
            statuses.Add(Tuple.Create(title, message, color));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            foreach (var status in statuses)
                writer.Write("<div class=\"ms-status-{0}\"><b>{1}</b> {2}</div>", status.Item3.ToString().ToLowerInvariant(),
                    HttpUtility.HtmlEncode(status.Item1), HttpUtility.HtmlEncode(status.Item2));
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>
    /// Lets a page be shown in a frame; nothing to render here.
    /// </summary>
    public class AllowFraming : Control
    {
    }

    public class SPLimitedWebPartCollection : IEnumerable<System.Web.UI.WebControls.WebParts.WebPart>
    {
        private readonly List<System.Web.UI.WebControls.WebParts.WebPart> parts;

        internal SPLimitedWebPartCollection(List<System.Web.UI.WebControls.WebParts.WebPart> parts)
        {
            this.parts = parts;
        }

        public int Count => parts.Count;

        public System.Web.UI.WebControls.WebParts.WebPart this[int index] => parts[index];

        public IEnumerator<System.Web.UI.WebControls.WebParts.WebPart> GetEnumerator() => parts.ToList().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Renders its Content (HTML and script) as it is.
    /// </summary>
    public class ScriptEditorWebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        public string Content { get; set; }

        protected override void RenderContents(HtmlTextWriter writer) => writer.Write(Content);
    }

    /// <summary>
    /// The web parts of one page of a web.
    /// </summary>
    public class SPLimitedWebPartManager : IDisposable
    {
        private readonly SPWeb web;
        private readonly string page;
        private readonly List<System.Web.UI.WebControls.WebParts.WebPart> parts = new List<System.Web.UI.WebControls.WebParts.WebPart>();

        internal SPLimitedWebPartManager(SPWeb web, string pageUrl)
        {
            this.web = web;
            page = pageUrl.ToLowerInvariant();
            List<WebPartData> stored;
            if (web.Data.WebParts.TryGetValue(page, out stored))
                parts.AddRange(stored.Select(Create));
        }

        public SPLimitedWebPartCollection WebParts => new SPLimitedWebPartCollection(parts);

        public SPWeb Web => web;

        public void AddWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart, string zoneId, int zoneIndex)
        {
            parts.Insert(Math.Min(zoneIndex, parts.Count), webPart);
            webPart.ID = zoneId;
            Save();
        }

        public void DeleteWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            parts.Remove(webPart);
            Save();
        }

        public void SaveChanges(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            Save();
        }

        private void Save()
        {
            List<WebPartData> data = parts.Select(p => new WebPartData
            {
                Type = p.GetType().AssemblyQualifiedName,
                Zone = p.ID,
                Properties = Properties(p).ToDictionary(d => d.Name, d => d.Converter.ConvertToInvariantString(d.GetValue(p)))
            }).ToList();
            web.Commit(w => w.WebParts[page] = data);
        }

        private static System.Web.UI.WebControls.WebParts.WebPart Create(WebPartData data)
        {
            var part = (System.Web.UI.WebControls.WebParts.WebPart)Activator.CreateInstance(Type.GetType(data.Type, true));
            part.ID = data.Zone;
            foreach (PropertyDescriptor property in Properties(part))
            {
                string value;
                if (data.Properties.TryGetValue(property.Name, out value) && value != null)
                    property.SetValue(part, property.Converter.ConvertFromInvariantString(value));
            }
            return part;
        }

        /// <summary>
        /// What a web part keeps: Hidden, Title and the part's own properties.
        /// </summary>
        private static IEnumerable<PropertyDescriptor> Properties(System.Web.UI.WebControls.WebParts.WebPart part)
        {
            return TypeDescriptor.GetProperties(part).Cast<PropertyDescriptor>()
                .Where(p => !p.IsReadOnly && (p.Name == "Hidden" || p.Name == "Title" || p.ComponentType == part.GetType()) && p.Converter.CanConvertFrom(typeof(string)));
        }

        public void Dispose() { }
    }
}
