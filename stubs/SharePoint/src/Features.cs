// Stand-in for the SharePoint 2013 server object model (not part of the product).
// Activating a feature as SharePoint does: the receivers of its Elements.xml are registered on
// their lists, then its feature receiver's FeatureActivated is called.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Farm;

namespace Microsoft.SharePoint
{
    public class SPFeature
    {
        internal SPFeature(Guid id, object parent)
        {
            DefinitionId = id;
            Parent = parent;
        }

        public Guid DefinitionId { get; }

        /// <summary>The SPWeb or SPSite the feature is activated on.</summary>
        public object Parent { get; }
    }

    public class SPFeatureReceiverProperties
    {
        internal SPFeatureReceiverProperties(SPFeature feature, string folder = null)
        {
            Feature = feature;
            Definition = new SPFeatureDefinition { RootDirectory = folder };
        }

        public SPFeature Feature { get; }

        public SPFeatureDefinition Definition { get; }
    }

    public class SPFeatureDefinition
    {
        /// <summary>The feature's folder.</summary>
        public string RootDirectory { get; internal set; }
    }

    public class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
    }
}

namespace Microsoft.SharePoint.Farm
{
    public static class Features
    {
        private static XElement Child(XElement e, string name) => e.Elements().FirstOrDefault(c => c.Name.LocalName == name);

        /// <summary>
        /// Activates the feature whose Feature.xml lies in the folder on the web at webUrl.
        /// </summary>
        public static void Activate(string featureFolder, string webUrl)
        {
            XElement feature = XElement.Load(Path.Combine(featureFolder, "Feature.xml"));
            Guid id = Guid.Parse((string)feature.Attribute("Id"));
            using (SPSite site = new SPSite(webUrl))
            using (SPWeb web = site.OpenWeb())
            {
                var manifests = feature.Descendants().Where(e => e.Name.LocalName == "ElementManifest").Select(e => (string)e.Attribute("Location"));
                foreach (string manifest in manifests)
                {
                    XElement elements = XElement.Load(Path.Combine(featureFolder, manifest));
                    foreach (XElement receivers in elements.Elements().Where(e => e.Name.LocalName == "Receivers"))
                    {
                        string listUrl = ((string)receivers.Attribute("ListUrl")).Trim('/');
                        ListData list = web.Data.Lists.FirstOrDefault(l => string.Equals(l.Url, listUrl, StringComparison.OrdinalIgnoreCase))
                            ?? throw new SPException("No list at " + listUrl + " in " + web.Url);
                        var registered = receivers.Elements().Where(e => e.Name.LocalName == "Receiver").Select(r => new ReceiverData
                        {
                            Feature = id.ToString(),
                            Name = (string)Child(r, "Name"),
                            Type = (string)Child(r, "Type"),
                            Assembly = (string)Child(r, "Assembly"),
                            Class = (string)Child(r, "Class"),
                            SequenceNumber = (int?)Child(r, "SequenceNumber") ?? 10000
                        }).ToList();
                        web.Commit(w =>
                        {
                            ListData fresh = w.Lists.First(l => l.Id == list.Id);
                            fresh.Receivers.RemoveAll(r => r.Feature == id.ToString());
                            fresh.Receivers.AddRange(registered);
                        });
                    }
                }
                web.Commit(w => { if (!w.Features.Contains(id.ToString())) w.Features.Add(id.ToString()); });

                Receiver(feature, site, web)?.FeatureActivated(new SPFeatureReceiverProperties(new SPFeature(id, Parent(feature, site, web)), Path.GetFullPath(featureFolder)));
            }
        }

        /// <summary>
        /// Calls the feature receiver's FeatureDeactivating, then takes the feature's list receivers away.
        /// </summary>
        public static void Deactivate(string featureFolder, string webUrl)
        {
            XElement feature = XElement.Load(Path.Combine(featureFolder, "Feature.xml"));
            string id = Guid.Parse((string)feature.Attribute("Id")).ToString();
            using (SPSite site = new SPSite(webUrl))
            using (SPWeb web = site.OpenWeb())
            {
                Receiver(feature, site, web)?.FeatureDeactivating(new SPFeatureReceiverProperties(new SPFeature(Guid.Parse(id), Parent(feature, site, web))));
                web.Commit(w =>
                {
                    w.Features.Remove(id);
                    foreach (ListData list in w.Lists) list.Receivers.RemoveAll(r => r.Feature == id);
                });
            }
        }

        private static object Parent(XElement feature, SPSite site, SPWeb web) => (string)feature.Attribute("Scope") == "Site" ? (object)site : web;

        private static SPFeatureReceiver Receiver(XElement feature, SPSite site, SPWeb web)
        {
            string receiverClass = (string)feature.Attribute("ReceiverClass");
            return receiverClass == null ? null
                : (SPFeatureReceiver)Activator.CreateInstance(Type.GetType(receiverClass + ", " + (string)feature.Attribute("ReceiverAssembly"), true));
        }
    }
}
