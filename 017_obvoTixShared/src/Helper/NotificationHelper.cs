/*
 * Shows a message in the SharePoint status bar by writing a client script block into the HTTP
 * response. The script can be written through either an HttpContext or a Page. Both Notify
 * overloads return silently on a null target, and both build the script with prepareMessage.
 * prepareMessage encodes the text, can first clear existing statuses, adds the new status, and
 * colours it by message type.
 */
namespace obvoTix.Shared.Helper
{
    using Enums;

    using global::System;
    using global::System.Web;
    using global::System.Web.UI;

    /// <summary>
    ///     Benachrichtigungshelfer
    /// </summary>
    public static class NotificationHelper
    {
        /// <summary>
        ///     benachrichtigen des Benutzer per HttpContext.Current
        /// </summary>
        /// <param name="theContext"></param>
        /// <param name="resT"></param>
        /// <param name="Message"></param>
        /// <param name="removeBefore"></param>
        /// <param name="refreshPage"></param>
        public static void Notify(
            HttpContext theContext,
            DialogInternalMessageType resT,
            string Message,
            bool removeBefore = true,
            bool refreshPage = false)
        {
            // A null context writes nothing and throws nothing. The Page overload does the same.
            if (theContext == null)
            {
                return;
            }

            // die darzustellende Botschaft
            var theMessage = prepareMessage(resT, Message, removeBefore, refreshPage);

            // gib die Botschaft aus
            theContext.Response.Write(theMessage);
        }
        
        /// <summary>
        ///     benachrichtigen des Benutzer per Page
        /// </summary>
        /// <param name="thePage"></param>
        /// <param name="resT"></param>
        /// <param name="Message"></param>
        /// <param name="removeBefore"></param>
        /// <param name="refreshPage"></param>
        public static void Notify(
            Page thePage,
            DialogInternalMessageType resT,
            string Message,
            bool removeBefore = true,
            bool refreshPage = false)
        {
            if (thePage == null)
            {
                return;
            }

            // die darzustellende Botschaft
            var theMessage = prepareMessage(resT, Message, removeBefore, refreshPage);

            // gib die Botschaft aus
            thePage.Response.Write(theMessage);
        }
        
        /// <summary>
        ///     bereite die Botschaft vor
        /// </summary>
        /// <param name="resT"></param>
        /// <param name="Message"></param>
        /// <param name="removeBefore"></param>
        /// <param name="refreshPage"></param>
        private static string prepareMessage(
            DialogInternalMessageType resT,
            string Message,
            bool removeBefore = true,
            bool refreshPage = false)
        {
            // Interpolation turns a null message into an empty string. Double quotes are removed
            // and the rest is JavaScript-escaped for the double-quoted literal below, so ' Saved
            // "x" ' becomes Saved x.
            var theMessage = HttpUtility.JavaScriptStringEncode($"{Message}".Trim().Replace("\"", string.Empty));
            var theResult = new System.Text.StringBuilder();
            theResult.AppendLine("<script type=\"text/javascript\">");
            
            // When true, earlier status messages are cleared first, so they don't pile up with the
            // new one.
            if (removeBefore)
            {
                theResult.AppendLine("SP.UI.Status.removeAllStatus(true);");
            }

            // AppendFormat adds no line break, so this statement shares a line with the colour
            // call after it. The trailing semicolon keeps the two statements apart.
            theResult.AppendFormat("var statusId = SP.UI.Status.addStatus(\"{0}\");", theMessage);

            // statusId from the line above selects the status to colour: Error red, Warning
            // yellow, Success green, Hint blue.
            switch (resT)
            {
                case DialogInternalMessageType.Error:
                    theResult.AppendLine("SP.UI.Status.setStatusPriColor(statusId, 'red');");
                    break;
                case DialogInternalMessageType.Hint:
                    theResult.AppendLine("SP.UI.Status.setStatusPriColor(statusId, 'blue');");
                    break;
                case DialogInternalMessageType.Success:
                    theResult.AppendLine("SP.UI.Status.setStatusPriColor(statusId, 'green');");
                    break;
                case DialogInternalMessageType.Warning:
                    theResult.AppendLine("SP.UI.Status.setStatusPriColor(statusId, 'yellow');");
                    break;
                // Values outside the four declared members, such as a cast integer, get blue like
                // Hint.
                default:
                    theResult.AppendLine("SP.UI.Status.setStatusPriColor(statusId, 'blue');");
                    break;
            }
            theResult.AppendLine("</script>");
            return theResult.ToString();
        }
    }
}
