/*
 * Keeps the school SharePoint lists of computers and printers in step with DNS, the directory
 * (LDAP) and the client and common web services. ExecuteComputerSynchronization resolves each
 * computer title through DNS, normalises its fields and room lookup, then writes IP, MAC, gateway
 * and logged-on user from a client status report back onto the item. ImportNewComputers and
 * ExecutePrinterSynchronization first delete items whose directory object is gone, then search
 * every domain in the domains list and add missing entries; printers are also updated. These two
 * set the shared site, web and list fields and fill the propValues buffer that the private helpers
 * read, so those helpers work only inside the caller's open using block. SyncCacheComputers copies
 * IP, MAC and room from the common service onto computer items matched by name.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using obvoTix.School.Synchronization.Configuration;
using obvoTix.School.Synchronization.Enums;
using obvoTix.ServiceReferences.ClientWebService;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using System;
using System.Collections;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;

namespace obvoTix.School.Synchronization.Helper
{
    /// <summary>
    /// Instance fields carry state from a job method into its helpers, so two jobs running at once
    /// on one instance would overwrite each other's site, web, list and propValues state.
    /// </summary>
    internal class SynchronizationHelper
    {
        #region Private Members

        /// <summary>
        /// Shared result buffer that GetPropertyValues clears and refills for each search result;
        /// callers then read it by position in the order of the requested attribute names.
        /// </summary>
        ArrayList propValues = new ArrayList();
        string objectGuid = null;
        int flag = 0;

        /// <summary>
        /// Resolves a host name through DNS and returns the first address in the result; any
        /// failure is traced and yields an empty string, which callers treat as "skip this
        /// computer".
        /// </summary>
        private string GetComputerIpAdress(string computerName)
        {
            try
            {
                var computerEntry = Dns.GetHostEntry(computerName);

                var aIpAdresses = computerEntry.AddressList;

                // An empty AddressList throws here and ends up in the catch, so it also yields an
                // empty string rather than an exception.
                return aIpAdresses[0].ToString();
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                return string.Empty;
            }
        }

        private static SPList GetComputerList(SPWeb web)
        {
            return web.GetList(SPSchoolListItemId.Computer);
        }

        private static SPList GetPrinterList(SPWeb web)
        {
            return web.GetList(SPSchoolListItemId.Printer);
        }

        /// <summary>
        /// Returns true only for an IPStatus.Success reply; timeouts or other statuses fall through
        /// to false, and exceptions are traced and also give false.
        /// </summary>
        private bool PingClient(string ipAdress)
        {
            try
            {
                var pingSender = new Ping();

                var reply = pingSender.Send(ipAdress);

                if (reply.Status == IPStatus.Success)
                    return true;
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Builds the request for the client web service: the item title as name, the resolved
        /// address, and a GetStatus action.
        /// </summary>
        private static ComputerInfo SetComputerInfo(SPListItem item, string ipAdress)
        {
            return new ComputerInfo
            {
                Name = item.Title,
                IPAddress = ipAdress,
                ClientAction = ClientActionType.GetStatus
            };
        }

        /// <summary>
        /// Copies the status report onto the item and saves it with a single Update call at the
        /// end; null or empty strings become empty field values.
        /// </summary>
        private void UpdateComputerListValues(SPWeb web, SPListItem item, StatusReport statusReport)
        {
            ValidateAndUpdateFieldStringValue(item, SPFieldNames.IpAdress, statusReport.Client.IPAddress);
            ValidateAndUpdateFieldStringValue(item, SPFieldNames.MacAdress, statusReport.Client.MacAdress);
            ValidateAndUpdateFieldStringValue(item, SPFieldNames.StandardGateway, statusReport.Client.DefaultPingGateway);

            // With no logged-on user the User field is cleared; otherwise the name is resolved
            // with EnsureUser, which throws if it cannot resolve, and that exception reaches the
            // per-item catch of the caller.
            if (statusReport.Client.LoggedOnUser == null)
                ValidateAndUpdateFieldPeopleValue(item, web, SPFieldNames.User, string.Empty);
            else
                ValidateAndUpdateFieldPeopleValue(item, web, SPFieldNames.User,
                    statusReport.Client.LoggedOnUser.Name);
            item.Update();
        }

        /// <summary>
        /// An empty name clears the field; otherwise the stored value is the SPFieldUserValue
        /// string, e.g. user ID 5 named X is written as "5;#X".
        /// </summary>
        private static void ValidateAndUpdateFieldPeopleValue(SPListItem item, SPWeb web, string fieldName, string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                item[fieldName] = null;
                return;
            }

            var spUser = web.EnsureUser(userName);

            var userValue = new SPFieldUserValue(item.Web, spUser.ID, spUser.Name);
            item[fieldName] = userValue.ToString();
        }

        private static void ValidateAndUpdateFieldStringValue(SPListItem item, string fieldName, string value)
        {
            if (!string.IsNullOrEmpty(value))
                item[fieldName] = value;
            else
                item[fieldName] = string.Empty;
        }

        /// <summary>
        /// Rewrites a field as its own string form, or as an empty string when it is null or empty,
        /// so a null Room becomes "" before the item is saved.
        /// </summary>
        private static void ValidateAndUpdateFieldValueFromItem(SPListItem item, string fieldName)
        {
            if (item[fieldName] != null && !string.IsNullOrEmpty(item[fieldName].ToString()))
                item[fieldName] = item[fieldName].ToString();
            else
                item[fieldName] = string.Empty;
        }

        #endregion

        #region Internal Members

        /// <summary>
        /// For each titled computer, resolves its IP, normalises Title, Description and Room,
        /// clears User, sets the room lookup and saves; it then asks the client service for a
        /// status report and, if that has a client, writes the reported values.
        /// </summary>
        internal void ExecuteComputerSynchronization(Guid contentDbId)
        {
            // The client is closed in the finally block whatever happens inside the try.
            var clientServiceClient = WebServicesConfiguration.ClientWebServiceClient;
            try
            {
                using (var site = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (var web = site.OpenWeb())
                    {
                        // DisableHandleEventFiring is called before the list updates and
                        // EnableHandleEventFiring after the loop, so both calls bracket all item
                        // saves.
                        var eventFiring = new EventFiring();
                        eventFiring.DisableHandleEventFiring();
                        web.AllowUnsafeUpdates = true;
                        var computerList = GetComputerList(web);

                        foreach (SPListItem item in computerList.Items)
                        {
                            if (string.IsNullOrEmpty(item.Title))
                                continue;

                            var ipAddress = GetComputerIpAdress(item.Title);

                            // Computers whose name does not resolve are skipped entirely and keep
                            // their stored values.
                            if (string.IsNullOrEmpty(ipAddress))
                                continue;

                            ValidateAndUpdateFieldValueFromItem(item, SPFieldNames.Title);
                            ValidateAndUpdateFieldValueFromItem(item, SPFieldNames.Description);
                            ValidateAndUpdateFieldValueFromItem(item, SPFieldNames.Room);

                            // User is cleared before the service call, so when the call fails or
                            // returns no client the item is left with an empty User.
                            ValidateAndUpdateFieldPeopleValue(item, web, SPFieldNames.User, string.Empty);

                            var computerRoom = WebServicesConfiguration.ComputerDirectoryServiceClient.getComputerRoom(item["Title"].ToString());
                            // A null room leaves RaumLookup untouched; a room name is looked up or
                            // created by GetLookUpValue, which returns null only when the room
                            // list itself is missing.
                            if (computerRoom != null)
                            {
                                var roomJob = GetLookUpValue(computerRoom, web);
                                if (roomJob != null)
                                    item["RaumLookup"] = new SPFieldLookupValue(roomJob.ID, roomJob.Title);
                                else
                                    item["RaumLookup"] = null;
                            }

                            // The normalised values are saved here, before the service call, so
                            // they persist even when the status request below fails.
                            item.Update();

                            // This inner try keeps one failing client from stopping the loop; its
                            // exception is traced and the next item is processed.
                            try
                            {
                                var clientInfo = SetComputerInfo(item, ipAddress);

                                var statusReport = clientServiceClient.ClientWeb(clientInfo);

                                // The continue skips UpdateComputerListValues, leaving the values
                                // saved above and the cleared User in place.
                                if (statusReport.Client == null)
                                    continue;

                                UpdateComputerListValues(web, item, statusReport);

                            }
                            catch (Exception ex)
                            {
                                SPDiagnosticsService.Local.WriteTrace(0,
                                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message,
                                    ex.StackTrace);
                            }
                        }
                        web.AllowUnsafeUpdates = false;
                        eventFiring.EnableHandleEventFiring();
                    }
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
            finally
            {
                clientServiceClient.Close();
            }
        }

        /// <summary>
        /// Walks the student and teacher lists and calls CreateMySite for each entry whose
        /// Netzlaufwerk field is empty, passing 1 for students and 2 for teachers.
        /// </summary>
        internal void CheckAndCreateMySites(Guid contentDbId)
        {
            try
            {
                // Assigns the shared site and web fields; any exception, such as a null
                // Benutzername, is traced and ends the whole run.
                using (site = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (web = site.OpenWeb())
                    {
                        web.AllowUnsafeUpdates = true;

                        var studentsList = web.Lists[SPSchoolUrlEnums.StudentListName];

                        var teachersList = web.Lists[SPSchoolUrlEnums.TeacherListName];

                        foreach (SPListItem item in studentsList.Items)
                        {
                            if (item["Netzlaufwerk"] == null || item["Netzlaufwerk"] == string.Empty)
                                CreateMySite(item["Benutzername"].ToString(), 1);
                        }

                        foreach (SPListItem item in teachersList.Items)
                        {
                            if (item["Netzlaufwerk"] == null || item["Netzlaufwerk"] == string.Empty)
                                CreateMySite(item["Benutzername"].ToString(), 2);
                        }
                        web.AllowUnsafeUpdates = false;
                    }
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        internal void CreateMySite(string UserName, int SiteType)
        {

        }

        /// <summary>
        /// Copies IP, MAC and room from the common service onto SharePoint computer items; this
        /// method has no try block, so service or list errors reach the caller.
        /// </summary>
        internal void SyncCacheComputers(Guid contentDbId)
        {
            var commonServiceClient = WebServicesConfiguration.CommonService;

            using (var site = new SPSite(commonServiceClient.GetSchoolUrl()))
            {
                using (var web = site.OpenWeb())
                {
                    // The computer list is opened here by server-relative URL rather than through
                    // GetComputerList.
                    var spComputers = web.GetList("/schulkonsole/Lists/Computer").Items;

                    var computers = commonServiceClient.GetComputer();

                    foreach (var computer in computers)
                    {
                        var testId = computer.RoomId;

                        // GetRooms is called again for every computer, and the first room whose ID
                        // equals RoomId is used; computers with no matching room are skipped.
                        var room = commonServiceClient.GetRooms().FirstOrDefault(p => p.ID.Equals(computer.RoomId));

                        if (room == null)
                            continue;

                        // Names are compared after trimming and lowercasing, so " PC01 " in the
                        // list matches "pc01" from the service; computers with no matching item
                        // are skipped.
                        var spComputer = spComputers.Cast<SPListItem>().Where(spComputer => spComputer.Title.Trim().ToLower() == computer.Name.Trim().ToLower()).FirstOrDefault();

                        if (spComputer == null)
                            continue;

                        // IP and MAC are written only when the service supplies them, so null
                        // values keep the existing item values.
                        if (computer.IP != null)
                        {
                            spComputer["IpAdresse"] = computer.IP;
                        }

                        if (computer.MAC != null)
                        {
                            spComputer["MACAdresse"] = computer.MAC;
                        }

                        if (room != null)
                        {
                            spComputer["RaumLookup"] = new SPFieldLookupValue(room.ID, room.Name);
                        }

                        spComputer.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Removes computer items that no longer exist in the directory, then adds every computer
        /// found under OU=Computer of each listed domain whose cn has no item yet.
        /// </summary>
        internal void ImportNewComputers(Guid contentDbId)
        {
            try
            {
                using (site = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (web = site.OpenWeb())
                    {
                        web.AllowUnsafeUpdates = true;
                        // computerList is stored in the shared property because
                        // InsertComputersToList and getComputerItemByTitle read it from there.
                        computerList = web.Lists[SPSchoolUrlEnums.ComputerListName];
                        domainList = web.Lists[SPSchoolUrlEnums.DomainsListName];

                        // Deletion runs before any search, so computers added by the loop below
                        // are not rechecked in this run.
                        DeleteNonExistentComputers(computerList.Items);

                        foreach (SPListItem domainEntry in domainList.Items)
                        {
                            var connectionString = CreateComputerLDAPConnectionString(domainEntry["Title"].ToString());

                            var root = new DirectoryEntry(connectionString);
                            var search = new DirectorySearcher(root) { Filter = "(objectCategory=computer)" };

                            InsertComputersToList(computerList.Items, search.FindAll());
                        }

                        web.AllowUnsafeUpdates = false;
                    }
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        internal string CreateLDAPConnectionString(string sDomainName)
        {
            string result = string.Empty;
            var arrayValues = sDomainName.Split('.');

            if (arrayValues.Length == 0)
                return result;

            var sCNBase = "LDAP://DC=" + arrayValues[0];

            for (int i = 1; i < arrayValues.Length; i++)
            {
                sCNBase = sCNBase + ",DC=" + arrayValues[i];
            }

            result = sCNBase;

            return result;
        }

        internal string CreateComputerLDAPConnectionString(string sDomainName)
        {
            string result = string.Empty;
            var arrayValues = sDomainName.Split('.');

            if (arrayValues.Length == 0)
                return result;

            var sCNBase = "LDAP://OU=Computer,DC=" + arrayValues[0];

            for (int i = 1; i < arrayValues.Length; i++)
            {
                sCNBase = sCNBase + ",DC=" + arrayValues[i];
            }

            result = sCNBase;

            return result;
        }

        /// <summary>
        /// Deletes printer items whose directory object is gone, then searches each listed domain's
        /// whole tree for printQueue objects and adds or updates items matched by objectGUID.
        /// </summary>
        internal void ExecutePrinterSynchronization(Guid contentDbId)
        {
            try
            {
                // Assigns the shared site and web fields; InsertPrintersToList and AddNewPrinter
                // pass the web field to GetLookUpValue, so they rely on it being open here.
                using (site = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (web = site.OpenWeb())
                    {
                        var eventFiring = new EventFiring();
                        eventFiring.DisableHandleEventFiring();
                        web.AllowUnsafeUpdates = true;
                        printersList = web.Lists[SPSchoolUrlEnums.PrintersListName];
                        domainList = web.Lists[SPSchoolUrlEnums.DomainsListName];

                        DeleteNonExistentPrinters(printersList.Items);

                        foreach (SPListItem domainEntry in domainList.Items)
                        {
                            var connectionString = CreateLDAPConnectionString(domainEntry["Title"].ToString());

                            var root = new DirectoryEntry(connectionString);
                            var search = new DirectorySearcher(root) { Filter = "(objectCategory=printQueue)" };

                            InsertPrintersToList(printersList.Items, search.FindAll());
                        }
                        web.AllowUnsafeUpdates = false;
                        eventFiring.EnableHandleEventFiring();
                    }
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// For each search result, fills propValues from wantedProps, where index 0 is the GUID
        /// string and index 1 the printername; a new GUID adds an item, otherwise Title and Room
        /// are refreshed.
        /// </summary>
        private void InsertPrintersToList(SPListItemCollection spListItemCollection,
            SearchResultCollection searchResultCollection)
        {
            // One try covers the whole loop, so an exception on one result, such as a missing
            // objectGUID making propValues[0] null, is traced and skips every remaining result.
            try
            {
                foreach (SearchResult entry in searchResultCollection)
                {
                    var fields = entry.Properties;
                    GetPropertyValues(wantedProps, fields);

                    var printerCollection = getPrinterItemByGuid(printersList, propValues[0].ToString());
                    if (printerCollection.Count == 0)
                    {
                        AddNewPrinter(printersList, propValues);
                    }
                    else
                    {
                        var printerItem = printerCollection[0];
                        bool isUpdated = false;

                        if (propValues[1].ToString() != printerItem["Title"].ToString())
                        {
                            printerItem["Title"] = propValues[1].ToString();
                            isUpdated = true;
                        }

                        // The room is looked up by the possibly updated Title; a null room leaves
                        // Room unchanged.
                        var printerRoom = WebServicesConfiguration.PrinterDirectoryServiceClient.getPrinterRoom(printerItem["Title"].ToString());
                        if (printerRoom != null)
                        {
                            var roomJob = GetLookUpValue(printerRoom, web);
                            if (roomJob != null)
                                printerItem["Room"] = new SPFieldLookupValue(roomJob.ID, roomJob.Title);
                            else
                                printerItem["Room"] = null;
                        }

                        // The item is saved whether or not anything changed.
                        printerItem.Update();
                    }
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory(Constants.PRINTER_JOB_TITLE, TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds a list item for each directory computer whose cn has no item with that Title;
        /// existing items are not changed. Exceptions other than those inside AddNewComputer reach
        /// the caller's catch.
        /// </summary>
        private void InsertComputersToList(SPListItemCollection spListItemCollection, SearchResultCollection searchResultCollection)
        {
            foreach (SearchResult entry in searchResultCollection)
            {
                var fields = entry.Properties;
                string[] values = { "cn" };
                GetPropertyValues(values, fields);

                var computerCollection = getComputerItemByTitle(computerList, propValues[0].ToString());
                if (computerCollection.Count == 0)
                {
                    AddNewComputer(computerList, propValues);
                    continue;
                }
            }
        }

        private SPListItemCollection getPrinterItemByGuid(SPList printersList, string sPrinterGUID)
        {
            SPQuery qry = new SPQuery();
            // SecurityElement.Escape turns XML special characters in the value into entities so
            // the value cannot alter the CAML markup.
            qry.Query = "<Where><Eq><FieldRef Name='objectGUID'/><Value Type='Text'>" + SecurityElement.Escape(sPrinterGUID) + "</Value></Eq></Where>";
            qry.ViewFieldsOnly = true;

            var sPListItemCollection = printersList.GetItems(qry);

            return sPListItemCollection;
        }

        private SPListItemCollection getComputerItemByTitle(SPList computerList, string sComputerTitle)
        {
            SPQuery qry = new SPQuery();
            qry.Query = "<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>" + SecurityElement.Escape(sComputerTitle) + "</Value></Eq></Where>";
            qry.ViewFieldsOnly = true;

            var sPListItemCollection = computerList.GetItems(qry);

            return sPListItemCollection;
        }

        /// <summary>
        /// Creates a printer item from propValues (GUID at index 0, printername at index 1) and
        /// sets its room lookup when the printer-room service returns one; errors are traced, not
        /// rethrown.
        /// </summary>
        private void AddNewPrinter(SPList printersList, ArrayList propValues)
        {
            try
            {
                var newPrinter = printersList.Items.Add();
                newPrinter["objectGUID"] = propValues[0].ToString();
                newPrinter["Title"] = propValues[1].ToString();

                var printerRoom = WebServicesConfiguration.PrinterDirectoryServiceClient.getPrinterRoom(newPrinter["Title"].ToString());
                if (printerRoom != null)
                {
                    var roomJob = GetLookUpValue(printerRoom, web);
                    if (roomJob != null)
                        newPrinter["Room"] = new SPFieldLookupValue(roomJob.ID, roomJob.Title);
                    else
                        newPrinter["Room"] = null;
                }

                newPrinter.Update();
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory(Constants.PRINTER_JOB_TITLE, TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Creates a computer item titled with the cn, stores its DNS address, or an empty string
        /// if resolution fails, and sets RaumLookup when the computer-room service returns a room.
        /// </summary>
        private void AddNewComputer(SPList computerList, ArrayList propValues)
        {
            try
            {
                var newComputer = computerList.Items.Add();
                newComputer["Title"] = propValues[0].ToString();

                var ipAdress = GetComputerIpAdress(propValues[0].ToString());
                newComputer[SPFieldNames.IpAdress] = ipAdress;

                var computerRoom = WebServicesConfiguration.ComputerDirectoryServiceClient.getComputerRoom(newComputer["Title"].ToString());
                if (computerRoom != null)
                {
                    var roomJob = GetLookUpValue(computerRoom, web);
                    if (roomJob != null)
                        newComputer["RaumLookup"] = new SPFieldLookupValue(roomJob.ID, roomJob.Title);
                    else
                        newComputer["RaumLookup"] = null;
                }

                newComputer.Update();
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory(Constants.PRINTER_JOB_TITLE, TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Finds the room item whose Title equals the name, or creates and saves one if none
        /// exists; it returns null only when the room list is missing, and rethrows any exception
        /// to the caller.
        /// </summary>
        private SPListItem GetLookUpValue(string room, SPWeb oWeb)
        {
            try
            {
                SPListItem roomListItem = null;
                var roomList = oWeb.Lists.TryGetList(SPSchoolUrlEnums.RaumeListName);

                if (roomList != null)
                {
                    var qry = new SPQuery();
                    qry.Query = @"<Where>
                                    <Eq>
                                        <FieldRef Name='Title' />
                                        <Value Type='Text'>" + SecurityElement.Escape(room) + @"</Value>
                                    </Eq>
                                </Where>";
                    var listItems = roomList.GetItems(qry);

                    if (listItems.Count > 0)
                    {
                        roomListItem = listItems[0];
                    }
                    else
                    {
                        // Adding through the query's result collection creates the new item in the
                        // room list itself.
                        SPListItem listItem = listItems.Add();
                        listItem["Title"] = room;
                        listItem.Update();
                        return listItem;
                    }
                }

                return roomListItem;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Binds each printer's stored objectGUID as an LDAP GUID path and deletes the item when no
        /// such object exists.
        /// </summary>
        private void DeleteNonExistentPrinters(SPListItemCollection printerListItems)
        {
            try
            {
                // ToList takes a snapshot first so deleting items does not disturb the
                // enumeration; an exception, e.g. a null objectGUID, is traced and stops the
                // remaining checks.
                foreach (SPListItem currentPrinter in printerListItems.Cast<SPListItem>().ToList())
                {
                    if (!DirectoryEntry.Exists("LDAP://<GUID=" + currentPrinter["objectGUID"].ToString() + ">"))
                    {
                        currentPrinter.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory(Constants.PRINTER_JOB_TITLE, TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Searches the default directory root for a computer whose cn equals the item Title and
        /// deletes the item when none is found.
        /// </summary>
        private void DeleteNonExistentComputers(SPListItemCollection computerListItems)
        {
            try
            {
                foreach (SPListItem currentComputer in computerListItems.Cast<SPListItem>().ToList())
                {
                    if (new DirectorySearcher("(&(objectCategory=computer)(cn=" + currentComputer["Title"].ToString() + "))").FindOne() == null)
                    {
                        currentComputer.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory(Constants.PRINTER_JOB_TITLE, TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills propValues with every value of each requested attribute, in order, and adds a null
        /// for an attribute with no values, so that with single-valued attributes position i
        /// matches wantedProps[i]. Example: a GUID, printername "P1" and no location give [GUID
        /// string, "P1", null].
        /// </summary>
        private void GetPropertyValues(string[] wantedProps, ResultPropertyCollection fields)
        {
            try
            {
                propValues.Clear();
                foreach (string PWM_Field in wantedProps)
                {
                    if (fields[PWM_Field].Count > 0)
                    {
                        // A multi-valued attribute adds one entry per value, which shifts the
                        // positions of all later attributes.
                        foreach (object collection in fields[PWM_Field])
                        {
                            if (PWM_Field == "objectGUID")
                            {
                                // objectGUID arrives as a byte array and is converted to its Guid
                                // string form so it matches the text stored in the list.
                                var objectGuid = new Guid((Byte[])collection);
                                propValues.Add(objectGuid.ToString());
                            }
                            else
                            {
                                propValues.Add(collection);
                            }
                        }
                    }
                    else
                    {
                        propValues.Add(null);
                    }
                }
            }
            catch (Exception ex)
            {

                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory(Constants.PRINTER_JOB_TITLE, TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Set by ImportNewComputers and read by the computer insert helpers.
        /// </summary>
        public SPList computerList { get; set; }

        #endregion

        #region ServiceReferences
        /// <summary>
        /// The order here fixes the propValues positions that the printer code reads: 0 is the GUID
        /// and 1 is printername.
        /// </summary>
        string[] wantedProps = { "objectGUID", "printername", "location" };
        /// <summary>
        /// Used by the job methods to get the school site URL.
        /// </summary>
        CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

        private SPList printersList;
        private SPList domainList;
        /// <summary>
        /// Set by the using blocks in the job methods; once a block ends they refer to disposed
        /// objects, so the helpers that read them must run inside those blocks.
        /// </summary>
        private SPSite site;
        private SPWeb web;
        #endregion

    }
}
