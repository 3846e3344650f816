using Microsoft.SharePoint;
using obvoTix.DirectoryService.Enums;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Helper;

namespace obvoTix.DirectoryService.Helper
{
    /// <summary>
    /// Provides methods and instruments to interact with the sharepoint
    /// </summary>
    internal class SPHelper
    {
        /// <summary>
        /// Determines whether only Sch端ler.aspx access is allowed.
        /// </summary>
        /// <param name="computerInfo">The computer information.</param>
        /// <returns>
        /// 	<c>true</c> if [is client class mode] [the specified computer info]; otherwise, <c>false</c>.
        /// </returns>
        private bool ClientClassMode(ComputerInfo computerInfo)
        {
            // Forwards to CheckClassMode, which always returns false, so this is always false as
            // well.
            return CheckClassMode(computerInfo);
        }

        /// <summary>
        /// Gets the list item.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="listItem">The list item.</param>
        /// <param name="listName">Name of the list.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns></returns>
        private SPListItem GetListItem(SPWeb web, SPListItem listItem, string listName, string fieldName)
        {
            // A lookup field value has the form "id;#text"; only the id part is used to fetch the
            // related item.
            var lookUpId = GetLookUpId(listItem, fieldName);

            // GetList takes a server-relative list URL, such as the values in ListItemId, not a
            // list title.
            return web.GetList(listName).GetItemById(lookUpId);
        }

        /// <summary>
        /// Determines whether only Sch端ler.aspx access is allowed.
        /// </summary>
        /// <param name="computerInfo">The computer information.</param>
        /// <returns>
        /// 	<c>true</c> if [is client class mode] [the specified computer info]; otherwise, <c>false</c>.
        /// </returns>
        internal bool CheckClassMode(ComputerInfo computerInfo)
        {
            return false;
        }

        /// <summary>
        /// Gets the look up id.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns></returns>
        internal int GetLookUpId(SPListItem listItem, string fieldName)
        {
            // The as cast yields null when the field value is not a string, for example when the
            // field is empty.
            return new SPFieldLookupValue(listItem[fieldName] as string).LookupId;
        }

        /// <summary>
        /// Sets the client information.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="computerInfo">The computer information.</param>
        internal void SetClientInformation(SPListItem item, ComputerInfo computerInfo)
        {
            // The fields are only assigned here; nothing is stored until the caller updates the
            // item.
            item[FieldNames.SubnetMask] = computerInfo.SubnetMask;
            item[FieldNames.DefaultiPingGateway] = computerInfo.DefaultPingGateway;
            item[FieldNames.HostName] = computerInfo.HostName;
        }
    }
}
