using System;
using System.Runtime.InteropServices;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;

namespace obvoTix.Core.Features.obvoTix.Core.PeoplePicker
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("aba14b2b-6456-44dc-8cda-fb4444e2f02e")]
    public class obvoTixCoreEventReceiver : SPFeatureReceiver
    {

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPSite parentSite = properties.Feature.Parent as SPSite;
            using (SPWeb site = parentSite.OpenWeb())
            {
                foreach (SPList list in parentSite.RootWeb.Lists)
                {
                    try
                    {
                        if (list.DefaultNewFormUrl == null)
                            continue;

                        using (SPLimitedWebPartManager wpManager = site.GetLimitedWebPartManager(list.DefaultNewFormUrl, PersonalizationScope.Shared))
                        {

                            WebParts.PeoplePicker.PeoplePicker peoplePickerWebPart = new WebParts.PeoplePicker.PeoplePicker();
                            peoplePickerWebPart.Title = "obvoTix PeoplePicker";
                            wpManager.AddWebPart(peoplePickerWebPart, "Top", 0);
                        }

                        if (list.DefaultEditFormUrl == null)
                            continue;

                        using (SPLimitedWebPartManager wpManager = site.GetLimitedWebPartManager(list.DefaultEditFormUrl, PersonalizationScope.Shared))
                        {

                            WebParts.PeoplePicker.PeoplePicker peoplePickerWebPart = new WebParts.PeoplePicker.PeoplePicker();
                            peoplePickerWebPart.Title = "obvoTix PeoplePicker";
                            wpManager.AddWebPart(peoplePickerWebPart, "Top", 0);
                        }
                    }
                    catch { }
                }
            }
        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPSite parentSite = properties.Feature.Parent as SPSite;
            using (SPWeb site = parentSite.OpenWeb())
            {
                foreach (SPList list in parentSite.RootWeb.Lists)
                {
                    try
                    {
                        try
                        {
                            if (list.DefaultNewFormUrl == null)
                                continue;

                            using (SPLimitedWebPartManager wpManager = site.GetLimitedWebPartManager(list.DefaultNewFormUrl, PersonalizationScope.Shared))
                            {
                                for (int wpCount = 0; wpCount < wpManager.WebParts.Count; wpCount++)
                                {
                                    if (wpManager.WebParts[wpCount].GetType() == typeof(WebParts.PeoplePicker.PeoplePicker))
                                        wpManager.DeleteWebPart((WebParts.PeoplePicker.PeoplePicker)wpManager.WebParts[wpCount]);

                                }
                            }
                        }
                        catch { }

                        try
                        {
                            if (list.DefaultEditFormUrl == null)
                                continue;

                            using (SPLimitedWebPartManager wpManager = site.GetLimitedWebPartManager(list.DefaultEditFormUrl, PersonalizationScope.Shared))
                            {
                                for (int wpCount = 0; wpCount < wpManager.WebParts.Count; wpCount++)
                                {
                                    if (wpManager.WebParts[wpCount].GetType() == typeof(WebParts.PeoplePicker.PeoplePicker))
                                        wpManager.DeleteWebPart((WebParts.PeoplePicker.PeoplePicker)wpManager.WebParts[wpCount]);

                                }
                            }
                        }
                        catch { }

                    }
                    catch { }
                }
            }
        }
    }
}
