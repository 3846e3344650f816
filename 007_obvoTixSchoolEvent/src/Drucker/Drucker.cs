/*
 * Keeps an external printer directory in step with a SharePoint printer list. ItemUpdating detects
 * a change of the Room lookup, reads the new room's title from the classroom list and asks the
 * directory service to move the printer there. ItemDeleting makes deletion two-step: a first
 * delete only sets Disabled and cancels, and a second delete of a disabled printer removes it from
 * the directory and lets the delete proceed. In both handlers an exception is traced and cancels
 * the SharePoint operation.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using obvoTix.School.Event.Configuration;
using obvoTix.School.Event.Enums;
using obvoTix.School.Event.Helper;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;


namespace obvoTix.School.Event.Drucker
{
    /// <summary>
    /// Printer Event Receiver
    /// </summary>
    public class Drucker : SPItemEventReceiver
    {
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            

            // Traced on every call, before the list check, so each update event shows in the log
            // even for lists this receiver ignores.
            SPDiagnosticsService.Local.WriteTrace(0,
                new SPDiagnosticsCategory("obvoTix.School.Event.Drucker", TraceSeverity.Unexpected,
                    EventSeverity.Error), TraceSeverity.Unexpected, "Drucker Event Receiver");

            base.ItemUpdating(properties);

            try
            {
                var sphelper = new SPValueHelper();

                // Acts only when the event comes from the printer list found by URL; both sides
                // are compared as uppercase ID strings.
                if (sphelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Printer).ToString().ToUpper())
                {
                    var item = properties.ListItem;

                    // When AfterProperties carries no Room value, no move happens and only a trace
                    // is written.
                    if (properties.AfterProperties["Room"] != null)
                    {
                        // Expects a plain numeric ID. A value Convert.ToInt32 cannot parse throws,
                        // and the catch cancels the update. Example: stored "5;#Room A" and new
                        // "7" give 7 vs 5, so the printer is moved; a new "5" only traces.
                        int newRoomId = Convert.ToInt32(properties.AfterProperties["Room"]);
                        // The stored value is in the "id;#title" lookup form, so
                        // SPFieldLookupValue extracts the ID for comparison. A stored empty Room
                        // counts as ID 0, so any assigned room differs from it.
                        int locRoomId = item["Room"] == null ? 0 : new SPFieldLookupValue(item["Room"].ToString()).LookupId;
                        if (newRoomId != locRoomId)
                        {
                            var roomList = properties.Web.Lists.GetList(new Guid(ListItemId.GetListByUrl(properties.Web, FieldNames.ClassRoom).ToString()), true);

                            // An ID with no item in the classroom list makes GetItemById throw,
                            // which cancels the edit.
                            var newroom = roomList.Items.GetItemById(Convert.ToInt32(properties.AfterProperties["Room"]));

                            var printerDirectoryService =
                                WebServicesConfiguration.PrinterDirectoryServiceClient;
                            // The directory is addressed by the printer's current Title and the
                            // room's Title, not by SharePoint IDs.
                            printerDirectoryService.movePrinter(item["Title"].ToString(), newroom.Title);
                        }
                        else
                        {
                            SPDiagnosticsService.Local.WriteTrace(0,
                                new SPDiagnosticsCategory("obvoTix.School.Event.Drucker", TraceSeverity.Unexpected,
                                    EventSeverity.Error), TraceSeverity.Unexpected, "Räume sind gleich");
                        }
                    }
                    else
                    {
                        SPDiagnosticsService.Local.WriteTrace(0,
                            new SPDiagnosticsCategory("obvoTix.School.Event.Drucker", TraceSeverity.Unexpected,
                                EventSeverity.Error), TraceSeverity.Unexpected, "Raum ist null");
                    }
                }
                else
                {
                    SPDiagnosticsService.Local.WriteTrace(0,
                        new SPDiagnosticsCategory("obvoTix.School.Event.Drucker", TraceSeverity.Unexpected,
                            EventSeverity.Error), TraceSeverity.Unexpected, "Properties Guid: " + properties.ListId.ToString().ToUpper() + " -- ListByUrl Guid: " + ListItemId.GetListByUrl(properties.Web, FieldNames.Printer).ToString().ToUpper());
                }
            }
            catch (Exception e)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix.School.Event.Drucker", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, e.Message, e.StackTrace);
                // CancelWithError rejects the edit and shows e.Message, so the room change is not
                // saved when the lookup or the move fails.
                properties.ErrorMessage = e.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;
            }
        }

        public override void ItemDeleting(SPItemEventProperties properties)
        {
            base.ItemDeleting(properties);

            try
            {
                var sphelper = new SPValueHelper();

                if (sphelper.GetListId(properties) == ListItemId.GetListByUrl(properties.Web, FieldNames.Printer).ToString().ToUpper())
                {
                    var item = properties.ListItem;

                    // Convert.ToBoolean turns a null Disabled value into false, so a printer that
                    // was never disabled takes the disabling branch.
                    bool isDeleted = Convert.ToBoolean(item["Disabled"]);

                    if (isDeleted)
                    {
                        var printerDirectoryService =
                                WebServicesConfiguration.PrinterDirectoryServiceClient;
                        // Second step: the printer is removed from the directory by Title, and the
                        // delete then proceeds unless this call throws.
                        printerDirectoryService.deletePrinter(item["Title"].ToString(), "");
                    }
                    else
                    {
                        // Event firing is off while Disabled is saved, so this Update does not run
                        // ItemUpdating on this receiver again. It is switched back on right after
                        // the save.
                        base.EventFiringEnabled = false;

                        item.Web.AllowUnsafeUpdates = true;
                        item["Disabled"] = true;
                        item.Update();
                        item.Web.AllowUnsafeUpdates = false;

                        base.EventFiringEnabled = true;

                        properties.ErrorMessage = "Der Drucker wurde deaktiviert. Um den Drucker aus dem Verzeichnis zu löschen, löschen Sie diesen bitte noch einmal über \"Deaktivierte Drucker\".";
                        // Cancelling keeps the item in the list, now disabled, and tells the user
                        // to delete it once more from the disabled printers view.
                        properties.Status = SPEventReceiverStatus.CancelWithError;
                    }
                }
            }
            catch (Exception e)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix.School.Event.Drucker", TraceSeverity.Unexpected,
                        EventSeverity.Error), TraceSeverity.Unexpected, e.Message, e.StackTrace);
                properties.ErrorMessage = e.Message;
                properties.Status = SPEventReceiverStatus.CancelWithError;
            }
        }
    }
}
