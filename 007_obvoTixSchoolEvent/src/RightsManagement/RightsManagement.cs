/*
 * Mirrors changes in two lists into the directory: before an item is added, updated or deleted in
 * the list found by FieldNames.RightsManagement or FieldNames.UsergroupMgmt, a new
 * DirectoryService is asked to add, update or delete a security group from the event properties.
 * Items in any other list pass through with only the base handler. The after-events call only
 * their base implementations.
 */
using Microsoft.SharePoint;
using obvoTix.School.Event.Communication;
using obvoTix.School.Event.Enums;
using obvoTix.School.Event.Helper;

namespace obvoTix.School.Event.RightsManagement
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class RightsManagement : SPItemEventReceiver
    {
         public override void ItemAdding(SPItemEventProperties properties)
        {
            // The base call runs first. The directory call below happens while the item change is
            // still pending, and this method catches nothing the service throws.
            base.ItemAdding(properties);
            var spValueHelper = new SPValueHelper();
            // The event's list id is matched against the upper-cased ids of both lists, looked up
            // by URL in the current web. The updating and deleting handlers repeat the same
            // two-list test.
            if ((spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.RightsManagement).ToString().ToUpper()) ||
                (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.UsergroupMgmt).ToString().ToUpper()))
            {
                var directoryService = new DirectoryService();
                
                directoryService.addSecurityGroup(properties);
            }
        }

        public override void ItemUpdating(SPItemEventProperties properties)
        {
            base.ItemUpdating(properties);
            var spValueHelper = new SPValueHelper();
            if ((spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.RightsManagement).ToString().ToUpper()) ||
                (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.UsergroupMgmt).ToString().ToUpper()))
            {
                var directoryService = new DirectoryService();
                
                // Only the event properties are passed, so the service works from the item values
                // carried by this event.
                directoryService.updateSecurityGroup(properties);
            }
        }

        public override void ItemDeleting(SPItemEventProperties properties)
        {
            base.ItemDeleting(properties);
            var spValueHelper = new SPValueHelper();
            if ((spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.RightsManagement).ToString().ToUpper()) ||
                (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.UsergroupMgmt).ToString().ToUpper()))
            {
                var directoryService = new DirectoryService();
                
                // The group is removed before the item itself is gone, while the item is still
                // readable through the properties.
                directoryService.deleteSecurityGroup(properties);
            }
        }

        /// <summary>
        /// An item was added.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            base.ItemAdded(properties);
        }

        /// <summary>
        /// An item was updated.
        /// </summary>
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            base.ItemUpdated(properties);
        }

        /// <summary>
        /// An item was deleted.
        /// </summary>
        public override void ItemDeleted(SPItemEventProperties properties)
        {
            base.ItemDeleted(properties);
        }
    }
}
