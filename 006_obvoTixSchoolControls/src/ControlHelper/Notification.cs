/*
 * Writes a user-scoped status-bar message onto a list's default view page, or adds a page-status
 * control to a form. Both AddStatusBarNotification overloads obtain a limited web part manager for
 * the list's DefaultViewUrl and pass it to AddWebPart. AddWebPart maps the message type to a
 * prefix and colour, then updates the first StatusBarWebpart on the page or adds a new one. The
 * chosen part is held in a thread-static field that SetStatusBarWebPartProperties writes to, so
 * AddWebPart must assign it first.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using obvoTix.School.Controls.WebParts.StatusBarWebpart;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;

namespace obvoTix.School.Controls.ControlHelper
{
    public static class Notification
    {
        public enum DisplayMessageType
        {
            Success,
            Warning,
            Error,
            // Plain messages (blue), and the other spellings the receivers use.
            Information,
            /// <summary>
            /// The aliases share the underlying values of their targets, so Warn, ERROR, Info and
            /// INFO reach the same switch cases as Warning, Error and Information.
            /// </summary>
            Info = Information,
            INFO = Information,
            Warn = Warning,
            ERROR = Error
        }

        /// <summary>
        /// Shared only between AddWebPart and SetStatusBarWebPartProperties within one call; being
        /// thread-static, concurrent calls on other threads do not overwrite each other's part.
        /// </summary>
        [ThreadStatic]
        private static StatusBarWebpart statusBarWebPart;

        /// <summary>
        /// Statusbarmeldung zum Eventproperties-Webpart hinzufügen
        /// </summary>
        public static void AddStatusBarNotification(this SPItemEventProperties properties, string message, DisplayMessageType notificationType)
        {
            try
            {
                // PersonalizationScope.User means the message is stored as personalization of the
                // current user, not as a shared change to the page.
                using (SPLimitedWebPartManager oWeb = properties.Web.GetLimitedWebPartManager(properties.List.DefaultViewUrl, PersonalizationScope.User))
                {
                    try
                    {
                        AddWebPart(message, notificationType, oWeb);
                    }
                    finally
                    {
                        // Runs whether AddWebPart succeeds or throws; any exception from the
                        // lookup, AddWebPart or this Dispose falls through to the elevated retry
                        // below.
                        oWeb.Web.Dispose();
                    }
                }
            }
            catch
            {
                // The retry reopens the site by SiteId under elevated privileges and repeats the
                // same AddWebPart call against a fresh web.
                SPSecurity.RunWithElevatedPrivileges(
                    delegate()
                    {
                        using (SPSite sSite = new SPSite(properties.SiteId))
                        {
                            using (SPWeb ssWeb = sSite.OpenWeb())
                            {
                                SPLimitedWebPartManager limitWebpartManager = ssWeb.GetLimitedWebPartManager(properties.List.DefaultViewUrl, PersonalizationScope.User);
                                AddWebPart(message, notificationType, limitWebpartManager);
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Statusbarmeldung zum Webpart des aktuellen Kontexts hinzufügen
        /// </summary>
        public static void AddStatusBarNotification(SPContext context, string message, DisplayMessageType notificationType)
        {
            using (SPLimitedWebPartManager oWeb = context.Web.GetLimitedWebPartManager(context.List.DefaultViewUrl, PersonalizationScope.User))
            {
                AddWebPart(message, notificationType, oWeb);
            }
        }

        /// <summary>
        /// Webpart bearbeiten oder erstellen
        /// </summary>
        private static void AddWebPart(string message, DisplayMessageType notificationType, SPLimitedWebPartManager spLimitedWebPartManager)
        {
            // Reset so that a non-null value after the loop means a StatusBarWebpart was found on
            // this page.
            statusBarWebPart = null;
            string strAction = string.Empty;
            SPPageStatusColor targetColor = SetTargetPageStatusColor(notificationType, ref strAction);
            for (var oWebpart = 0; oWebpart < spLimitedWebPartManager.WebParts.Count; oWebpart++)
            {
                WebPart oWebpartCheck = spLimitedWebPartManager.WebParts[oWebpart];
                // Matches on the simple type name only, so any part whose class is named
                // StatusBarWebpart is then cast to StatusBarWebpart.
                if (!oWebpartCheck.GetType().Name.Equals("StatusBarWebpart"))
                {
                    continue;
                }

                statusBarWebPart = (StatusBarWebpart)oWebpartCheck;
                SetStatusBarWebPartProperties(message, strAction, targetColor);
                // Only the first matching part is updated and persisted; the break leaves any
                // further ones untouched.
                spLimitedWebPartManager.SaveChanges(statusBarWebPart);
                break;
            }

            if (statusBarWebPart != null)
            {
                return;
            }

            statusBarWebPart = new StatusBarWebpart();
            SetStatusBarWebPartProperties(message, strAction, targetColor);
            // With no existing part, a new one is placed at index 0 of the zone with ID "Haupt".
            spLimitedWebPartManager.AddWebPart(statusBarWebPart, "Haupt", 0);
        }

        private static void SetStatusBarWebPartProperties(string message, string strAction, SPPageStatusColor targetColor)
        {
            // Hidden is cleared so that a part hidden earlier becomes visible again with the new
            // text.
            statusBarWebPart.Hidden = false;
            statusBarWebPart.Action = strAction;
            statusBarWebPart.StatusColor = targetColor;
            statusBarWebPart.Message = message;
        }

        /// <summary>
        /// Zielfarbe für die StatusbarWebpart-Nachricht herausfinden
        /// </summary>
        private static SPPageStatusColor SetTargetPageStatusColor(DisplayMessageType notificationType, ref string strAction)
        {
            SPPageStatusColor targetColor;

            // Example: Warn has the same value as Warning, so it sets the prefix "Warnmeldung: "
            // and returns Yellow.
            switch (notificationType)
            {
                case DisplayMessageType.Success:
                    strAction = "Erfolgsmeldung: ";
                    targetColor = SPPageStatusColor.Green;
                    break;
                case DisplayMessageType.Warning:
                    strAction = "Warnmeldung: ";
                    targetColor = SPPageStatusColor.Yellow;
                    break;
                case DisplayMessageType.Error:
                    strAction = "Fehler: ";
                    targetColor = SPPageStatusColor.Red;
                    break;
                // Information, its aliases and any undefined cast value all fall here and get the
                // "Meldung: " prefix with Blue.
                default:
                    strAction = "Meldung: ";
                    targetColor = SPPageStatusColor.Blue;
                    break;
            }
            return targetColor;
        }

        #region SetStatus(System.Web.UI.HtmlControls.HtmlForm form, string title, string message, SPPageStatusColor color)
        public static void SetStatus(HtmlForm form, string title, string message, SPPageStatusColor color)
        {
            SPPageStatusSetter setter = new SPPageStatusSetter { Visible = true };
            // A colon is appended to the title, so "Fehler" is shown as "Fehler:"; the setter is
            // added as the form's last control.
            setter.AddStatus(title + ":", message, color);
            form.Controls.Add(setter);
        }
        #endregion
    }
}
