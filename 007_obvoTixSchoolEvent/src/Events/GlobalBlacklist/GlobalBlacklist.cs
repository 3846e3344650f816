/*
 * Mirrors a SharePoint global blacklist list into the firewall directory service at Global scope.
 * Before an item is added or edited, CreateBlacklist is called with the event properties, and
 * before it is deleted, RemoveBlacklist is called. Each handler first checks that the event comes
 * from the list found by URL. No exceptions are caught here, so a failing service call leaves the
 * handler unhandled.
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
using System.Web.Security;

namespace obvoTix.School.Event.Events.GlobalBlacklist
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class GlobalBlacklist : SPItemEventReceiver
    {
        public override void ItemAdding(SPItemEventProperties properties)
        {
            base.ItemAdding(properties);

            var helper = new SPValueHelper();

            if (helper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.GlobalBlacklist).ToString().ToUpper())
            {
                var firewallService = new FirewallDirectoryService(FirewallObjectType.Global);
                firewallService.CreateBlacklist(properties);
            }
        }

        /// <summary>
        /// An edit reuses CreateBlacklist with the new event properties rather than a separate
        /// update call.
        /// </summary>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            base.ItemUpdating(properties);

            var helper = new SPValueHelper();

            if (helper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.GlobalBlacklist).ToString().ToUpper())
            {
                var firewallService = new FirewallDirectoryService(FirewallObjectType.Global);
                firewallService.CreateBlacklist(properties);
            }
        }

        /// <summary>
        /// The removal runs in the before-event, while the item being deleted is still present in
        /// the properties.
        /// </summary>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            base.ItemDeleting(properties);

            var helper = new SPValueHelper();

            if (helper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.GlobalBlacklist).ToString().ToUpper())
            {
                var firewallService = new FirewallDirectoryService(FirewallObjectType.Global);
                firewallService.RemoveBlacklist(properties);
            }
        }

        /// <summary>
        /// The after-events only call the base implementation and do no directory work.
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
