/*
 * Runs a computer command chosen in a dialog against one or more SharePoint list items, then
 * closes the dialog with a summary. Page_Load parses TARGETACTION and rejects unknown,
 * parameterless or unsupported commands. It then sends internet-access commands to
 * HandleMultiInternetAccess or HandleRoomInternetAccess, room computer-access commands to
 * HandleRoomComputerAccess, and all other commands to HandleMultiComputer. Per-computer work goes
 * through HandleSingleComputer, which reads the name and IP from the computer list, sends a
 * ComputerInfo to the client web service and may record the lock state back on the item. Each
 * handler loops over IDPARAMS, counts successes and closes with Ok only when every counted command
 * succeeded.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using obvoTix.School.SystemWebPart.Communication;
using obvoTix.School.SystemWebPart.Configuration;
using obvoTix.ServiceReferences.ClientWebService;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using System.Text;

namespace obvoTix.School.SystemWebPart.Layouts
{
  public class ComputerAction : obvoTixDialogPageBage
  {
    /// <summary>
    /// Allow-list of commands this page accepts. A command that parses as a ClientActionType but is
    /// not listed here is cancelled in Page_Load. The routing below handles the access commands
    /// itself and sends every other listed command to HandleMultiComputer.
    /// </summary>
    private readonly ClientActionType[] wellKnownComputerActions =
	{
		ClientActionType.KillExplorer,
	    ClientActionType.LockWorkstation,
	    ClientActionType.PingMachine,
	    ClientActionType.Reboot,
	    ClientActionType.Remote,
	    ClientActionType.ResetPassword,
	    ClientActionType.SchoolLoginCheck,
	    ClientActionType.SchoolLoginSet,
	    ClientActionType.SchoolLogoutCheck,
	    ClientActionType.SchoolLogoutSet,
	    ClientActionType.Shutdown,
	    ClientActionType.Status,
	    ClientActionType.LockNetworkDrive,
	    ClientActionType.NetworkDriveLockCheck,
	    ClientActionType.NetworkDriveLockSet,
	    ClientActionType.MultiShutdown,
	    ClientActionType.MultiReboot,
	    ClientActionType.MultiWakeUp,
	    ClientActionType.WakeUp,
	    ClientActionType.MultiInternetAccessLock,
	    ClientActionType.MultiInternetAccessUnlock,
	    ClientActionType.RoomInternetAccessLock,
	    ClientActionType.RoomInternetAccessUnlock,
	    ClientActionType.LockSystemSettings,
        ClientActionType.RoomComputerAccessLock,
        ClientActionType.RoomComputerAccessUnlock
	};

    /// <summary>
    /// Commands that are still rejected. This check runs after the allow-list check, so an entry
    /// here must also be in the allow-list to reach its own message.
    /// </summary>
    private readonly ClientActionType[] currentlyUnsupportedComputerActions = new[]
                                                                                      {
                                                                                        ClientActionType.Remote
                                                                                      };

    /// <summary>
    /// Supplies the school site URL that HandleSingleComputer and HandleRoomComputerAccess open
    /// under elevation.
    /// </summary>
    private readonly global::obvoTix.ServiceReferences.CommonService.CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

    protected Microsoft.SharePoint.WebPartPages.AllowFraming AllowFraming1;
    
    protected void Page_Load(object sender, EventArgs e)
    {
      // All work happens on the first request. A postback returns without doing anything.
      if (!IsPostBack)
      {
        // Prüfung, ob Command vorhanden und bekannt ist
        ClientActionType clientAction;
        // The parse ignores case. Enum.TryParse also accepts numeric strings, and these must still
        // pass the allow-list check below.
        var bOk = Enum.TryParse(TARGETACTION, true, out clientAction);

        // Unbekanntes Command ?
        if (!bOk)
        {
            CloseWithMessage(ModalDialogResult.Error, string.Format("Command [{0}] not known as valid ComputerAction",TARGETACTION));
            return;
        }

        // Festellen, ob IDParameter vorhanden
        if (!HasValidParameters)
        {
            // The parameter check comes before the allow-list check. A known command without
            // parameters therefore closes with Cancel, while an unparseable one closes with Error.
            CloseWithMessage(ModalDialogResult.Cancel, string.Format("no parameters for computer action [{0}]",TARGETACTION));
            return;
        }

        // Prüfen, ob Command im Menu verwendet wird
        if (!wellKnownComputerActions.Any(a => a.Equals(clientAction)))
        {
          CloseWithMessage(ModalDialogResult.Cancel, string.Format("Command [{0}] not yet handled by ComputerAction", TARGETACTION));
          return;
        }

        // Prüfen, auf nicht unterstützte COmmands
        if (currentlyUnsupportedComputerActions.Any(a => a.Equals(clientAction)))
        {
          CloseWithMessage(ModalDialogResult.Cancel, string.Format("Implementation for command [{0}] not yet available", TARGETACTION));
          return;
        }

          //
          // MultiAccessCommands
          // 

        if (ClientActionType.MultiInternetAccessLock.Equals(clientAction))
        {
            // Each branch returns right after its handler, so only one CloseWithMessage is issued
            // per request.
            this.HandleMultiInternetAccess(InternetAccessLockType.Locked);
            return;
        }
        else if (ClientActionType.MultiInternetAccessUnlock.Equals(clientAction))
        {
            this.HandleMultiInternetAccess(InternetAccessLockType.Unlocked);
            return;
        }

          //
          // RoomAccessCommands
          // 
        if (ClientActionType.RoomInternetAccessLock.Equals(clientAction))
        {
            this.HandleRoomInternetAccess(InternetAccessLockType.Locked);
            return;
        }

        if (ClientActionType.RoomInternetAccessUnlock.Equals(clientAction))
        {
            this.HandleRoomInternetAccess(InternetAccessLockType.Unlocked);
            return;
        }

        // RoomComputerAccess
        //
        if (ClientActionType.RoomComputerAccessLock.Equals(clientAction))
        {
            // Here the ids in IDPARAMS are room item ids, not computer ids. The handler acts on
            // the qualifying computers inside those rooms.
            this .HandleRoomComputerAccess( InternetAccessLockType.Locked);
            return;
        }

        if (ClientActionType.RoomComputerAccessUnlock.Equals(clientAction))
        {
            this.HandleRoomComputerAccess(InternetAccessLockType.Unlocked);
            return;
        }

    // Mehrfachaktionen an Computern behandeln
    this.HandleMultiComputer(clientAction);

    

    }
    }

    private void StandardNotImplemented()
    {
        CloseWithMessage(ModalDialogResult.Cancel, string.Format("CommandHandling [{0}] not yet implemented. Got computer ids as parameters [{1}]",TARGETACTION,FriendlyParameterList));
    }

    /// <summary>
    /// Runs actionType on every id in IDPARAMS in turn and gathers one log line per computer.
    /// Example: with three ids and two successes, all three lines are shown and the dialog closes
    /// with Cancel.
    /// </summary>
    private void HandleMultiComputer(ClientActionType actionType)
    {
          var sb = new StringBuilder();
          string logMessage = "";

          // Gesamtkommandoszahl
          var cmdCnt = IDPARAMS.Count;

          // Erfolgreiche Kommandos
          int cmdOkCnt = 0;

          foreach (var id in IDPARAMS)
          {
              bool bOk = HandleSingleComputer(actionType, id, out logMessage);
              if (bOk)
              {
                  cmdOkCnt++;
              }
              sb.AppendLine(logMessage);

          }

        // Drops the shared cache entry once, after all computers are processed, however many
        // succeeded.
        WebServicesConfiguration.CommonService.RemoveCache(
            "obvoTixComputerCacheKey");


        // The counts are also equal when IDPARAMS is empty (0 == 0), and that case closes with Ok.
        if (cmdCnt == cmdOkCnt)
        {
            CloseWithMessage(ModalDialogResult.Ok, sb.ToString());
        }
        else
        {
            CloseWithMessage(ModalDialogResult.Cancel, sb.ToString());
        }
    }
    /// <summary>
    /// Returns true only when the client service reports success. message then holds one of: the
    /// report's success or cancel text, a German reason from the local checks, or an exception
    /// message. Exceptions are written to the SharePoint diagnostics trace and returned as false,
    /// so callers never receive them.
    /// </summary>
    private bool HandleSingleComputer(ClientActionType actionType, int itemId, out string message)
    {
        bool bOk = true;

        string logmessage = string.Empty;
        message = string.Empty;

        // Hinweis: Prinzipuell besteht nicht die Notwendigkeit einer Elevation,
        // da das das gerade angemeldete Schulkonsolekonto bereits ausreichende Berechtigungen
        // für den Zugriff auf die verwendeten Informationen hat.
        // Da aber die Aktion von einem "foreign commandthread" ausgeführt wird,
        // wird dennoch eine eigene Windows-identität benötigt.
        // D.h. die verwendteten Identitäten wären:
        // Process (SP-Farm): site.Web.CurrentUser
        // Thread (Client-Web-Dienst): site.RootWeb.SiteUserToken

        var clientWebService = WebServicesConfiguration.ClientWebServiceClient;
        try
        {
            // SPSecrurity.Run
            SPSecurity.RunWithElevatedPrivileges(
                delegate
                {
                    // The site is opened inside the elevated delegate, so the list reads and the
                    // item update run under the elevated identity. Disposing the SPSite and SPWeb
                    // on leaving frees them.
                    using (var site = new SPSite(CommonService.GetSchoolUrl()))
                    using (var web = site.OpenWeb())
                    {
                        // Needed so the item update further down can happen during a GET request.
                        web.AllowUnsafeUpdates = true;

                        // zu bearbeitendes Computeritem
                        var listComputers = web.Lists[Helper.ListItemId.GetListByUrl(web, Helper.FieldNames.Computer)];
                        var itemsComputers = listComputers.Items;
                        // GetItemById fails for an unknown id. The outer catch handles that and
                        // reports it as this computer's failure.
                        var computer = itemsComputers.GetItemById(itemId);


                        // ClientAction zusammenstellen
                        var clientAction = new ComputerInfo();
                        clientAction.Name = computer.GetFormattedValue(Helper.FieldNames.en_Title);
                        clientAction.IPAddress = computer.GetFormattedValue(Helper.FieldNames.IpAdress);
                        clientAction.ClientAction = actionType;

                        // Testen, ob gerade angemeldet user betroffen ist, dann NICHT Actions ausführen
                        try
                        {
                            // Any failure while reading the user is swallowed, and the computer is
                            // then treated as not used by the caller. For example, an empty
                            // Benutzer field makes ToString throw.
                            var userValue =
                                new SPFieldUserValue(web,
                                                     computer["Benutzer"].ToString());
                            if (SPContext.Current.Web.CurrentUser.LoginName.ToLower()
                                == userValue.User.LoginName.ToLower())
                            {
                                logmessage = "Sie sind an Computer " + clientAction.Name +
                                             " angemeldet. Aktion kann nicht durchgeführt werden!";
                                bOk = false;
                            }
                        }
                        catch
                        {
                        }

                        // IP-Adresse gefüllt ?

                        if (bOk)
                        {
                            // This check comes after the user test. A computer the caller is
                            // logged on to therefore reports that reason even if its IP is also
                            // missing.
                            if (string.IsNullOrEmpty(clientAction.Name) ||
                                string.IsNullOrEmpty(clientAction.IPAddress))
                            {
                                bOk = false;
                                logmessage =
                                    "Der Computername/IP-Adresse ist nicht vorhanden. Dadurch kann die Aktion nicht durchgeführt werden!";
                            }
                        }


                        if (bOk)
                        {
                            StatusReport report;
                            // Kommunikation mit ClientAction, falls Client an
                            try
                            {
                                // Any transport error is replaced by a fixed message. The throw
                                // leaves the elevated delegate and reaches the outer catch, which
                                // sets message from it.
                                report = clientWebService.ClientWeb(clientAction);
                            }
                            catch
                            {
                                throw new Exception(
                                    "Der Dienst steht aktuell nicht zur Verfügung. Entweder ist der Computer nicht erreichbar oder kein Benutzer am Computer angemeldet.");
                            }

                            if (report.SuccessStatus)
                            {
                                bOk = true;
                                logmessage = report.SuccessMessage;
                            }
                            else
                            {
                                bOk = false;
                                logmessage = report.CancelMessage;
                            }
                        }

                        // Status direkt in SharePoint setzen
                        // nur wenn Sperre auf jeden Fall durchgeführt werden sollte an der BenutzerSperre
                        if (actionType == ClientActionType.LockWorkstation)
                        {
                            // Runs whenever actionType matches, even if an earlier check or the
                            // report failed. Only an exception, such as an unreachable service,
                            // skips it. LockWorkstation sets Benutzersperre and Shutdown clears
                            // it.
                            computer["Benutzersperre"] = true;
                            computer.Update();
                        }
                        else if (actionType == ClientActionType.Shutdown)
                        {
                            computer["Benutzersperre"] = false;
                            computer.Update();
                        }
                    }
                });
            // Assigned only when the delegate finished without throwing. Otherwise the catch below
            // supplies the text.
            message = logmessage;
        }
        catch (Exception ex)
        {
            // Logged under an "obvoTix" category at Unexpected severity, with the stack trace,
            // before the failure becomes the false return value.
            SPDiagnosticsService.Local.WriteTrace(0,
                                                  new SPDiagnosticsCategory("obvoTix",
                                                                            TraceSeverity.
                                                                                Unexpected,
                                                                            EventSeverity.Error), TraceSeverity.Unexpected,
                                                  ex.Message,
                                                  ex.
                                                      StackTrace);

            bOk = false;
            message = ex.Message;
        }
        finally
        {
            // Runs on every outcome, so the client is closed even after a failure.
            clientWebService.Close();
        }
        return bOk;
    }

    /// <summary>
    /// Sends the lock or unlock for each id to SPRibbonHelper.ManageComputerInternetAccess. Only
    /// counts are reported, for example 2 of 3 updated. The dialog closes with Cancel unless every
    /// call returned true.
    /// </summary>
    private void HandleMultiInternetAccess(InternetAccessLockType accessType)
    {
        StringBuilder sb = new StringBuilder();

        var cmdCnt = IDPARAMS.Count;
        var cmdOkCnt = 0;
        var rh = new Helper.SPRibbonHelper();

        foreach (var id in IDPARAMS)
        {
            // Kommando auswerten
            if (rh.ManageComputerInternetAccess(accessType, id))
            {
                cmdOkCnt+= 1;
            }
        }

        WebServicesConfiguration.CommonService.RemoveCache(
            "obvoTixComputerCacheKey");

        sb.AppendFormat("{0} von {1} Internetzugiffen wurden aktualisiert", cmdOkCnt, cmdCnt).AppendLine();

        if (cmdCnt == cmdOkCnt)
        {
            CloseWithMessage(ModalDialogResult.Ok, sb.ToString());
        }
        else
        {
            CloseWithMessage(ModalDialogResult.Cancel, sb.ToString());
        }
    }

      /// <summary>
      /// Same pattern as HandleMultiInternetAccess, but through ManageRoomInternetAccess. This
      /// handler does not clear the computer cache.
      /// </summary>
      private void HandleRoomInternetAccess(InternetAccessLockType accessType)
      {
          StringBuilder sb = new StringBuilder();

          var cmdCnt = IDPARAMS.Count;
          var cmdOkCnt = 0;
          var rh = new Helper.SPRibbonHelper();

          foreach (var id in IDPARAMS)
          {
              // Kommando auswerten
              if (rh.ManageRoomInternetAccess(accessType, id))
              {
                  cmdOkCnt += 1;
              }
          }

          
          sb.AppendFormat("{0} von {1} Internetzugiffen wurden aktualisiert", cmdOkCnt, cmdCnt).AppendLine();

          if (cmdCnt == cmdOkCnt)
          {
              CloseWithMessage(ModalDialogResult.Ok, sb.ToString());
          }
          else
          {
              CloseWithMessage(ModalDialogResult.Cancel, sb.ToString());
          }
      }

      /// <summary>
      /// Treats IDPARAMS as room item ids and walks every item of the computer list for each room.
      /// A computer is skipped if it has no room, has no IP, does not answer a ping, has no
      /// logged-on user, or is used by the caller. Computers whose room lookup matches the room get
      /// HandleSingleComputer. Only those computers are counted, so if no computer qualifies the
      /// dialog closes with Ok (0 of 0).
      /// </summary>
      private void HandleRoomComputerAccess(InternetAccessLockType accessType)
      {
          StringBuilder sb = new StringBuilder();

          // Starts at zero and grows once per computer acted on, unlike the other handlers, which
          // use IDPARAMS.Count.
          var cmdCnt = 0;
          var okCnt = 0;
          string message = "";
          var rh = new Helper.SPRibbonHelper();

          foreach (var id in IDPARAMS)
          {
              // Computer eines Raumes enumerieren, Computer ermitteln

              SPSecurity.RunWithElevatedPrivileges(
                  delegate
                  {
                      using (var site = new SPSite(CommonService.GetSchoolUrl()))
                      using (var web = site.OpenWeb())
                      {
                          web.AllowUnsafeUpdates = true;

                          // zu bearbeitendes Computeritem
                          var listRooms = web.Lists["Räume"];
                          
                          // Only the room's ID is used below, as the value each computer's room
                          // lookup is compared with.
                          var itemRoom = listRooms.GetItemById(id);

                          // zu bearbeitendes Computeritem
                          var listComputers = web.Lists[Helper.ListItemId.GetListByUrl(web, Helper.FieldNames.Computer)];
                          var itemsComputers = listComputers.Items;
                          // The whole computer list is walked once per room id. The ping runs
                          // before the room filter, so every computer with an IP is pinged again
                          // for each room.
                          foreach (SPListItem computer in itemsComputers)
                          {
                              // keine Computer, die keinen Raumbezug haben, beschränken
                              if (computer[Helper.FieldNames.RoomLookup] == null)
                              {
                                  continue;
                              }

                              // keine Computer ohne Adresse beschränken
                              if (computer[Helper.FieldNames.IpAdress] == null)
                              {
                                  continue;
                              }

                              // keine "nicht pingbaren" Computer beschränken
                              if (!ClientService.PingClient(computer[Helper.FieldNames.IpAdress].ToString()))
                              {
                                  continue;
                              }

                              // keine Computer bei "offenem" Login beschränken
                              if (computer["Benutzer"] == null)
                              {
                                  continue;
                              }

                              // keine Computer an denen man angemeldet ist beschränken
                              var userValue =
                                  new SPFieldUserValue(web,
                                                       computer["Benutzer"].ToString());
                              // Same case-insensitive login comparison as in HandleSingleComputer.
                              // Here the computer is just skipped and not counted.
                              if (SPContext.Current.Web.CurrentUser.LoginName.ToLower() ==
                                  userValue.User.LoginName.ToLower())
                              {
                                  continue;
                              }
                              
                              
                              // Annahme hier:
                              // Computer ist nicht deaktiviert 

                              // jetzt Raum-Filter
                              var foo = new SPFieldLookupValue(computer[Helper.FieldNames.RoomLookup].ToString());
                              // SPFieldLookupValue parses the stored lookup text. A computer
                              // belongs to this room only when its lookup id equals the room
                              // item's ID.
                              if(!(foo.LookupId == itemRoom.ID))
                              {
                                  // anderer Raum, bzw. keine Lookup-Referenz auf den Raum
                                  continue;
                              }

                              // ab jetzt Aktion durchführen

                              cmdCnt += 1;
                              var actionOk = false;
                              // The message from HandleSingleComputer is overwritten for each
                              // computer and never added to the summary, which shows only counts.
                              try
                              {
                                  if (accessType == InternetAccessLockType.Locked)
                                      actionOk = HandleSingleComputer(ClientActionType.Shutdown, computer.ID,
                                                           out message);
                                  else if (accessType == InternetAccessLockType.Unlocked)
                                      actionOk = HandleSingleComputer(ClientActionType.LockWorkstation, computer.ID, out message);
                              }
                              catch
                              {
                              }

                            if (actionOk)
                            {
                                okCnt += 1;
                            }
                          }
                      }
                  });
          }

          // Cleared once after all rooms, whether or not any computer was acted on.
          WebServicesConfiguration.CommonService.RemoveCache(
              "obvoTixComputerCacheKey");

          sb.AppendFormat("{0} von {1} Computerzugriffen wurden aktualisiert", okCnt, cmdCnt).AppendLine();

          if (cmdCnt == okCnt)
          {
              CloseWithMessage(ModalDialogResult.Ok, sb.ToString());
          }
          else
          {
              CloseWithMessage(ModalDialogResult.Cancel, sb.ToString());
          }
      }


  }
}
