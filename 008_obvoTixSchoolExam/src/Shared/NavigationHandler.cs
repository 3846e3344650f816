using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using obvoTix.School.Exam.Shared.Enums;

namespace obvoTix.School.Exam.Shared
{
    public class NavigationHandler
    {
        public class obvoTixNavSource
        {
            public string Title { get; set; }
            public string Url { get; set; }
            internal FieldNames.NavLevel Level { get; set; }
            internal FieldNames.NavType Type { get; set; }
            public bool isExternal { get; set; }
        }

        public void DeployNavigation(SPWeb oSPWeb, List<obvoTixNavSource> lstpaedMLNavSource)
        {
            try
            {
                SPNavigationNodeCollection spnavcoll = oSPWeb.Navigation.TopNavigationBar;
                SPNavigationNodeCollection spquicklcoll = oSPWeb.Navigation.QuickLaunch;

                DeleteNodesinCollection(spnavcoll);
                DeleteNodesinCollection(spquicklcoll);
                int Parentnodeid = 0;
                foreach (obvoTixNavSource obvoTixNav in lstpaedMLNavSource)
                {
                    var newNode = new SPNavigationNode(obvoTixNav.Title, obvoTixNav.Url, true);

                    switch (obvoTixNav.Type)
                    {
                            //Topnavigation
                        case FieldNames.NavType.TopNavigationBar:
                            spnavcoll.AddAsLast(newNode);
                            newNode.Update();
                            break;
                            //Quicklaunch
                        case FieldNames.NavType.QuickLaunch:
                            switch (obvoTixNav.Level)
                            {
                                    //Überschrift
                                case FieldNames.NavLevel.Header:
                                    spquicklcoll.AddAsLast(newNode);
                                    newNode.Update();

                                    Parentnodeid = newNode.Id;
                                    break;
                                    //Links unter der Überschrift
                                case FieldNames.NavLevel.Child:
                                    SPNavigationNode Parent = spquicklcoll.Navigation.GetNodeById(Parentnodeid);
                                    Parent.Children.AddAsLast(newNode);
                                    Parent.Update();
                                    break;
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        public void DeleteNodesinCollection(SPNavigationNodeCollection oSPNavigationNodeCollection)
        {
            try
            {
                SPNavigationNodeCollection spnavcoll = oSPNavigationNodeCollection;
                for (int i = spnavcoll.Count - 1; i >= 0; i--)
                {
                    if (spnavcoll[i].Title != FieldNames.Websiteinhalte)
                        spnavcoll[i].Delete();
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
