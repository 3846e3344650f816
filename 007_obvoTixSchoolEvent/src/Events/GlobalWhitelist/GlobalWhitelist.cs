/*
 * Mirrors a SharePoint global whitelist list into the firewall directory service at Global scope.
 * Adding or editing an item calls CreateWhitelist with the event properties before the save, and
 * deleting calls RemoveWhitelist before the item is gone. Every handler acts only after matching
 * the event's list ID against the list found by URL. Service errors are not caught in this class.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using obvoTix.School.Event.Communication;
using obvoTix.School.Event.Configuration;
using obvoTix.School.Event.Enums;
using obvoTix.School.Event.Helper;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace obvoTix.School.Event.Events.GlobalWhitelist
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class GlobalWhitelist : SPItemEventReceiver
    {
        public override void ItemAdding(SPItemEventProperties properties)
        {
            base.ItemAdding(properties);

            var helper = new SPValueHelper();

            if (helper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.GlobalWhitelist).ToString().ToUpper())
            {
                var firewallService = new FirewallDirectoryService(FirewallObjectType.Global);
                firewallService.CreateWhitelist(properties);
            }
        }

        /// <summary>
        /// An edit is sent through CreateWhitelist as well, with the same properties object the add
        /// path uses.
        /// </summary>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            base.ItemUpdating(properties);

            var helper = new SPValueHelper();

            if (helper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.GlobalWhitelist).ToString().ToUpper())
            {
                var firewallService = new FirewallDirectoryService(FirewallObjectType.Global);
                firewallService.CreateWhitelist(properties);
            }
        }

        /// <summary>
        /// Runs before SharePoint deletes the item, so the entry leaves the directory first.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            base.ItemDeleting(properties);

            var helper = new SPValueHelper();

            if (helper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.GlobalWhitelist).ToString().ToUpper())
            {
                // delete whitelist here only

                var firewallService = new FirewallDirectoryService(FirewallObjectType.Global);
                firewallService.RemoveWhitelist(properties);
            }
        }

        /// <summary>
        /// These after-events pass straight to the base class and touch neither the list nor the
        /// directory.
        /// </summary>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            base.ItemAdded(properties);
        }

        public override void ItemUpdated(SPItemEventProperties properties)
        {
            base.ItemUpdated(properties);
        }

        public override void ItemDeleted(SPItemEventProperties properties)
        {
            base.ItemDeleted(properties);
        }
    }
}
