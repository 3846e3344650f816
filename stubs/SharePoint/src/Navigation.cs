// Stand-in for the SharePoint 2013 server object model (not part of the product).
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Farm;

namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigation
    {
        internal readonly SPWeb Web;

        internal SPNavigation(SPWeb web)
        {
            Web = web;
        }

        public SPNavigationNodeCollection TopNavigationBar => new SPNavigationNodeCollection(this, null, Web.Data.TopNavigationBar);

        public SPNavigationNodeCollection QuickLaunch => new SPNavigationNodeCollection(this, null, Web.Data.QuickLaunch);

        public SPNavigationNode GetNodeById(int id)
        {
            foreach (var top in new[] { Web.Data.TopNavigationBar, Web.Data.QuickLaunch })
            {
                SPNavigationNode found = Find(top, id);
                if (found != null) return found;
            }
            return null;
        }

        private SPNavigationNode Find(List<NodeData> nodes, int id)
        {
            foreach (NodeData node in nodes)
            {
                if (node.Id == id) return new SPNavigationNode(this, nodes, node);
                SPNavigationNode child = Find(node.Children, id);
                if (child != null) return child;
            }
            return null;
        }
    }

    /// <summary>
    /// A navigation node; its changes reach the farm when it is added or deleted, or on Update().
    /// </summary>
    public class SPNavigationNode
    {
        internal SPNavigation Navigation;
        internal List<NodeData> Siblings;
        internal readonly NodeData Data;

        public SPNavigationNode(string title, string url) : this(title, url, false) { }

        public SPNavigationNode(string title, string url, bool isExternal)
        {
            Data = new NodeData { Title = title, Url = url };
        }

        internal SPNavigationNode(SPNavigation navigation, List<NodeData> siblings, NodeData data)
        {
            Navigation = navigation;
            Siblings = siblings;
            Data = data;
        }

        public int Id => Data.Id;

        public string Title
        {
            get { return Data.Title; }
            set { Data.Title = value; }
        }

        public string Url => Data.Url;

        public SPNavigationNodeCollection Children => new SPNavigationNodeCollection(Navigation, this, Data.Children);

        public void Update()
        {
            Navigation?.Web.Update();
        }

        public void Delete()
        {
            Siblings.Remove(Data);
            Navigation.Web.Update();
        }
    }

    public class SPNavigationNodeCollection : IEnumerable<SPNavigationNode>
    {
        private readonly List<NodeData> nodes;

        internal SPNavigationNodeCollection(SPNavigation navigation, SPNavigationNode parent, List<NodeData> nodes)
        {
            Navigation = navigation;
            this.nodes = nodes;
        }

        public SPNavigation Navigation { get; }

        public int Count => nodes.Count;

        public SPNavigationNode this[int index] => new SPNavigationNode(Navigation, nodes, nodes[index]);

        public SPNavigationNode AddAsFirst(SPNavigationNode node)
        {
            AddAsLast(node);
            nodes.Remove(node.Data);
            nodes.Insert(0, node.Data);
            Navigation.Web.Update();
            return node;
        }

        public SPNavigationNode Add(SPNavigationNode node, SPNavigationNode previousNode)
        {
            AddAsLast(node);
            nodes.Remove(node.Data);
            nodes.Insert(nodes.IndexOf(previousNode.Data) + 1, node.Data);
            Navigation.Web.Update();
            return node;
        }

        public IEnumerator<SPNavigationNode> GetEnumerator() => nodes.ToList().Select(n => new SPNavigationNode(Navigation, nodes, n)).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public SPNavigationNode AddAsLast(SPNavigationNode node)
        {
            node.Data.Id = Navigation.Web.Data.NextNodeId++;
            node.Navigation = Navigation;
            node.Siblings = nodes;
            nodes.Add(node.Data);
            Navigation.Web.Update();
            return node;
        }
    }
}
