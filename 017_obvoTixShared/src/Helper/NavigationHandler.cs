/*
 * Rebuilds a SharePoint web's top navigation bar and quick launch from an ordered list of
 * obvoTixNavSource entries. DeployNavigation first clears both collections through
 * DeleteNodesinCollection, which keeps nodes titled Websiteinhalte. It then adds each entry in
 * list order: top-bar entries as top-level nodes, quick-launch headers as top-level nodes, and
 * quick-launch children under the most recently added header. The order of the source list
 * therefore decides the quick-launch nesting.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using System;
using System.Collections.Generic;
using obvoTix.Shared.Enums;


namespace obvoTix.Shared.Helper
{ 
    public class NavigationHandler
    {

        /// <summary>
        /// Erstellt die Navigation in SharePoint 2013 --> wird genutzt um die Zieldomäne mit einer passenden Navigation zu versehen
        /// </summary>
        /// <param name="oSPWeb"></param>
        /// <param name="lstpaedMLNavSource"></param>
        public void DeployNavigation(SPWeb oSPWeb, List<obvoTixNavSource> lstpaedMLNavSource)
        {
            try
            {
                SPNavigationNodeCollection topNavigationBarNodes = oSPWeb.Navigation.TopNavigationBar;
                SPNavigationNodeCollection quickLaunchNodes = oSPWeb.Navigation.QuickLaunch;
                this.DeleteNodesinCollection(topNavigationBarNodes);
                this.DeleteNodesinCollection(quickLaunchNodes);
                // Holds the ID of the last quick-launch header added, so each following Child
                // entry attaches to it.
                int headerNavNodeId = 0;

                foreach (obvoTixNavSource nativeNavSource in lstpaedMLNavSource)
                {
                    var spnn = new SPNavigationNode(nativeNavSource.Title, nativeNavSource.Url, true);
                    // TopNavigationBar entries ignore Level, and every top-bar node is added at
                    // the top level.
                    switch (nativeNavSource.Type)
                    {
                        case SPFieldNames.NavType.TopNavigationBar:
                            topNavigationBarNodes.AddAsLast(spnn);
                            spnn.Update();
                            break;
                        case SPFieldNames.NavType.QuickLaunch:
                            switch (nativeNavSource.Level)
                            {
                                case SPFieldNames.NavLevel.Header:
                                    quickLaunchNodes.AddAsLast(spnn);
                                    spnn.Update();
                                    // The ID is known only after Update has saved the node, which
                                    // is why it is read after that call.
                                    headerNavNodeId = spnn.Id;
                                    break;
                                case SPFieldNames.NavLevel.Child:
                                    // If a child comes before any header, the id is 0, no node is
                                    // found and the resulting exception ends the whole run
                                    // and is passed on to the caller.
                                    SPNavigationNode hnn = quickLaunchNodes.Navigation.GetNodeById(headerNavNodeId);
                                    hnn.Children.AddAsLast(spnn);
                                    // The header is updated after the child is added, so the new
                                    // child is saved with it.
                                    hnn.Update();
                                    break;
                            }
                            break;

                    }

                }
            }
            catch
            {
                // Rethrows unchanged, so the caller sees the original exception and stack trace.
                throw;
            }
        }

        /// <summary>
        /// Löscht die Knoten in der Navigation 
        /// </summary>
        /// <param name="oSPNavigationNodeCollection"></param>
        public void DeleteNodesinCollection(SPNavigationNodeCollection oSPNavigationNodeCollection)
        {
            try
            {
                var nodeCollection = oSPNavigationNodeCollection;
                // Runs from the last index down, so deleting a node does not shift the indexes
                // still to be visited.
                for (int i = nodeCollection.Count - 1; i >= 0; i--)
                {
                    if (nodeCollection[i].Title != SPFieldNames.Websiteinhalte)
                        nodeCollection[i].Delete();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// One navigation entry: Type picks the collection, and Level matters only for QuickLaunch
        /// entries.
        /// </summary>
        public class obvoTixNavSource
        {
            public string Title { get; set; }

            public string Url { get; set; }

            public SPFieldNames.NavLevel Level { get; set; }

            public SPFieldNames.NavType Type { get; set; }

            public bool isExternal { get; set; }
        }
    }
}
