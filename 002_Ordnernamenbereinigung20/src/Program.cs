/*
 * Starts the Windows Forms application only when the current Windows user is in the built-in
 * Administrators role. Otherwise it shows a message box and returns without opening the main form.
 */
using System;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Ordnernamenbereinigung_2._0 {
    static class Program {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main() {

            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            // The check runs before any form is created, so the main form is never shown to a user
            // who lacks the role.
            bool hasElevate = principal.IsInRole(WindowsBuiltInRole.Administrator);
            if (!hasElevate) {
                MessageBox.Show(@"Melden Sie sich mit einem Administrator-Benutzer an, um diese Anwendung auszuführen.","Keine Berechtigung");
                Application.Exit();
            } else {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
        }
    }
}
