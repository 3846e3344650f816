using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using obvoTix.Shared.Classes;

namespace obvoTix.School.PasswordChanger.Communication
{
    using obvoTix.Shared.Helper;
    using obvoTix.ServiceReferences.UserDirectoryService;

    internal class DirectoryService
    {
        internal static StatusReport SetPassword(string Username, string Password)
        {
            return WebServicesConfiguration.UserDirectoryServiceClient.setPassword(Username, Password);
        }
        internal static void SetSharePointPassword(string Username, string Password)
        {
            SecureString securePassword = new SecureString();
            foreach (char c in Password)
            {

                securePassword.AppendChar(c);
            }

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                SPFarmManagedAccountCollection col = new SPFarmManagedAccountCollection(SPFarm.Local);
                foreach (SPManagedAccount ma in col)
                {

                    if (ma.Username.ToLower() == "musterschule\\" + Username.ToLower())
                        ma.ChangePassword(securePassword, SPManagedAccount.EventProcessingOptions.None);
                }
            }
            );
        }

        internal static void SetClientPasswords(string Password)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {

                string script = "net user administrator " + EscapeForBatch(QuoteArgument(Password));

                string path = "\\\\DC01\\netlogon\\obvoTix_3.0\\Skripte\\Lokaler_Administrator\\Kennwort_lokaler_Administrator.cmd";

                File.WriteAllText(path, script, Encoding.Default);
                File.WriteAllText(@"D:\obvoTix\_api\opsi.administrator.txt", Password, Encoding.Default);
            }
            );
        }

        internal static void SetOpsiAdmin(string Password)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                File.WriteAllText(@"D:\obvoTix\_api\opsi.adminuser.txt", Password, Encoding.Default);
            }
            );
        }

        internal static void SetLocalAdminPassword(string Password)
        {
            ProcessStartInfo info = new ProcessStartInfo("net", "user administrator " + QuoteArgument(Password));
            info.CreateNoWindow = false;
            info.UseShellExecute = true;

            Process p = Process.Start(info);

            p.WaitForExit(5000);
            p.Close();
        }

        private static string QuoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        private static string EscapeForBatch(string argument)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in argument)
            {
                if (c == '%')
                {
                    sb.Append("%%");
                    continue;
                }
                if ("^&|<>()\"".IndexOf(c) >= 0)
                    sb.Append('^');
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
