using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using obvoTix.School.Event.Helper;
using obvoTix.Shared.Classes;
using obvoTix.School.Event.Communication;
using obvoTix.School.Controls.ControlHelper;
using obvoTix.ServiceReferences.ComputerDirectoryService;
using obvoTix.ServiceReferences.GroupDirectoryService;
using obvoTix.ServiceReferences.PrinterDirectoryService;
using obvoTix.ServiceReferences.RoomDirectoryService;
using obvoTix.ServiceReferences.UserDirectoryService;
using obvoTix.School.Event.Enums;

using System.ServiceModel;
using obvoTix.School.Event.Configuration;


namespace obvoTix.School.Event.Computer
{
    /// <summary>
    /// Item event receiver for the computer list; every handler first compares the list id with the
    /// computer list's id, so other lists bound to it are ignored.
    /// </summary>
    public class Computer : SPItemEventReceiver
    {
        private static readonly SPValueHelper spValueHelper = new SPValueHelper();

        private StatusReport statusReport = new StatusReport();

        public override void ItemAdded(SPItemEventProperties properties)
        {
            try
            {
                // The id from GetListByUrl is upper-cased before comparing, so GetListId is
                // expected to return the upper-case form.
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Computer).ToString().ToUpper())
                {

                    base.ItemAdded(properties);

                    StatusHelper statusHelper = new StatusHelper();

                    statusReport = new StatusReport();

                    // ToString throws when the address field is missing; that lands in the catch
                    // and cancels without an error.
                    if (!String.IsNullOrEmpty(properties.AfterProperties[FieldNames.IpAdress].ToString()))
                    {
                        ClientService clientService = new ClientService();
                        
                        // Firing is turned off because GetComputerInfo calls SystemUpdate on the
                        // item, which would otherwise raise further events on this list. If
                        // GetComputerInfo throws, firing stays off for this thread.
                        base.EventFiringEnabled = false;
                        clientService.GetComputerInfo(properties);
                        base.EventFiringEnabled = true;
                    }

                  

                    
                    

                    // statusReport is still the new empty report here, as nothing above assigns
                    // it.
                    statusHelper.HandleStatusReport(properties, statusReport);
                }
            }
            catch (Exception ex)
            {
                // CancelNoError with ErrorMessage set stops the operation and shows the message
                // instead of an error page.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }
        }

        public override void ItemAdding(SPItemEventProperties properties)
        {
            try
            {
				if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Computer).ToString().ToUpper())
                {
	                DirectoryService directoryService = new DirectoryService();
	
	                StatusHelper statusHelper = new StatusHelper();
	
	                statusReport = new StatusReport();
	
	                // The directory entry is created before the list item exists; if a later step
	                // throws, the add is cancelled but the directory entry stays.
	                directoryService.addComputer(properties);
	
	             
	
	                directoryService.Close();

                    ClientService clientService = new ClientService();
                    // Resolved through DNS by title; an empty result keeps whatever address the
                    // user typed.
                    var computerIP = clientService.GetComputerIpAdress(properties.AfterProperties[FieldNames.Title].ToString());
                    ;
                    if (!string.IsNullOrEmpty(computerIP))
                    {
                        properties.AfterProperties[FieldNames.IpAdress] = computerIP;
                    }
                    
                    statusHelper.HandleStatusReport(properties, statusReport);


                    Notification.AddStatusBarNotification(properties, "Computer wurde hinzugefügt.", Notification.DisplayMessageType.Success);

                  

                    base.ItemAdding(properties);
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;

                // A cancel message from the status report takes priority over the generic warning.
                if (statusReport != null && !String.IsNullOrEmpty(statusReport.CancelMessage))
                    Notification.AddStatusBarNotification(properties, statusReport.CancelMessage, Notification.DisplayMessageType.Warning);
                else
                {
					if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Computer).ToString().ToUpper())
                    {
                        Notification.AddStatusBarNotification(properties, "Beim Hinzufügen eines Computers ist ein Fehler aufgetreten.", Notification.DisplayMessageType.Warning);                        
                    }
                }
            }
            finally
            {
                // Each property read creates a new client, so these calls close fresh clients and
                // not the one DirectoryService used.
                WebServicesConfiguration.ComputerDirectoryServiceClient.Close();
                WebServicesConfiguration.GroupDirectoryServiceClient.Close();
                WebServicesConfiguration.PrinterDirectoryServiceClient.Close();
                WebServicesConfiguration.RoomDirectoryServiceClient.Close();
                WebServicesConfiguration.UserDirectoryServiceClient.Close();
            }
        }

        /// <summary>
        /// Deletion from the directory happens in ItemDeleting; the after-event only resets the
        /// report.
        /// </summary>
        public override void ItemDeleted(SPItemEventProperties properties)
        {
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Computer).ToString().ToUpper())
                {
                    statusReport = new StatusReport();

                    base.ItemDeleted(properties);
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }
        }

        public override void ItemDeleting(SPItemEventProperties properties)
        {
            try
            {
                SPValueHelper spValueHelper = new SPValueHelper();
				if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Computer).ToString().ToUpper())
                {

                    DirectoryService directoryService = new DirectoryService();

                    StatusHelper statusHelper = new StatusHelper();

                    statusReport = new StatusReport();

                    // The directory entry is removed first, so a failure in it cancels the list
                    // deletion and both stay in place.
                    directoryService.deleteComputer(properties);

                    directoryService.Close();

                    statusHelper.HandleStatusReport(properties, statusReport);

                    Notification.AddStatusBarNotification(properties, "Computer wurde gelöscht.", Notification.DisplayMessageType.Success);

                    base.ItemDeleting(properties);
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;

                if (statusReport != null && !String.IsNullOrEmpty(statusReport.CancelMessage))
                    Notification.AddStatusBarNotification(properties, statusReport.CancelMessage, Notification.DisplayMessageType.Warning);
                else
                {
					if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Computer).ToString().ToUpper())
                    {
                        Notification.AddStatusBarNotification(properties, "Beim Entfernen eines Computers ist ein Fehler aufgetreten.", Notification.DisplayMessageType.Warning);                        
                    }
                }
            }
            finally
            {
                WebServicesConfiguration.ComputerDirectoryServiceClient.Close();
                WebServicesConfiguration.GroupDirectoryServiceClient.Close();
                WebServicesConfiguration.PrinterDirectoryServiceClient.Close();
                WebServicesConfiguration.RoomDirectoryServiceClient.Close();
                WebServicesConfiguration.UserDirectoryServiceClient.Close();
            }
        }

        public override void ItemUpdated(SPItemEventProperties properties)
        {
            try
            {
                if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Computer).ToString().ToUpper())
                {
                    statusReport = new StatusReport();

                    base.ItemUpdated(properties);
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;
            }
        }

        public override void ItemUpdating(SPItemEventProperties properties)
        {
            try
            {
                SPValueHelper spValueHelper = new SPValueHelper();
				if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Computer).ToString().ToUpper())
                {
                    DirectoryService directoryService = new DirectoryService();

                    StatusHelper statusHelper = new StatusHelper();

                    statusReport = new StatusReport();

                    directoryService.updateComputer(properties);

                    // ListItem holds the stored values, not the incoming ones; an empty stored
                    // address is replaced with the fixed value 10.1.10.11.
                    if (String.IsNullOrEmpty(properties.ListItem[FieldNames.IpAdress].ToString())) properties.ListItem[FieldNames.IpAdress] = "10.1.10.11";

                    directoryService.Close();

                    statusHelper.HandleStatusReport(properties, statusReport);

                    Notification.AddStatusBarNotification(properties, "Computer wurde aktualisiert.", Notification.DisplayMessageType.Success);

            

                    base.ItemUpdating(properties);
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                properties.ErrorMessage = ex.Message;
                properties.Status = SPEventReceiverStatus.CancelNoError;

                if (statusReport != null && !String.IsNullOrEmpty(statusReport.CancelMessage))
                    Notification.AddStatusBarNotification(properties, statusReport.CancelMessage, Notification.DisplayMessageType.Warning);
                else
                {
					if (spValueHelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Computer).ToString().ToUpper())
                    {
                        Notification.AddStatusBarNotification(properties, "Beim Aktualisieren eines Computers ist ein Fehler aufgetreten.", Notification.DisplayMessageType.Warning);                        
                    }
                }
            }
            finally
            {
                WebServicesConfiguration.ComputerDirectoryServiceClient.Close();
                WebServicesConfiguration.GroupDirectoryServiceClient.Close();
                WebServicesConfiguration.PrinterDirectoryServiceClient.Close();
                WebServicesConfiguration.RoomDirectoryServiceClient.Close();
                WebServicesConfiguration.UserDirectoryServiceClient.Close();
            }
        }
    }
}
