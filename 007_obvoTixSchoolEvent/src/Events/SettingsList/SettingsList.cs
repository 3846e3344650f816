using Microsoft.SharePoint;
using obvoTix.School.Event.Configuration;


using obvoTix.ServiceReferences.CommonService;

namespace obvoTix.School.Event.Events.SettingsList
{
    /// <summary>
    /// Settings List event receiver
    /// </summary>
    public class SettingsList : SPItemEventReceiver
    {
        /// <summary>
        /// WCF Common Service client
        /// </summary>
        CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

        /// <summary>
        /// Adding to settings list
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            // The settings cache is cleared before the new item is saved, so a read in between can
            // cache the old values again.
            CommonService.RemoveCache("obvoTixSettingsCacheKey");

            base.ItemAdding(properties);
        }

        /// <summary>
        /// Updating settings in the list
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            // Any edit to the settings list clears the cached settings, whichever setting changed.
            CommonService.RemoveCache("obvoTixSettingsCacheKey");
            
            base.ItemUpdating(properties);
        }
    }
}
