// Stand-in for the Windows sign-in that IIS did for the sites (not part of the product; see README).
// A request that names an account of the directory in a Basic Authorization header runs as
// DOMAIN\account, the way Windows authentication hands the signed-in user to the code; the
// password is not checked. Other requests stay anonymous.
using System;
using System.Configuration;
using System.Security.Principal;
using System.Text;
using System.Web;

namespace SignIn
{
    public class SignInModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) =>
            {
                HttpContext context = ((HttpApplication)sender).Context;
                string header = context.Request.Headers["Authorization"];
                if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return;
                string account = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':')[0];
                account = account.Substring(account.IndexOf('\\') + 1);
                if (new System.DirectoryServices.DirectorySearcher("(sAMAccountName=" + account + ")").FindOne() == null) return;
                var identity = new GenericIdentity(ConfigurationManager.AppSettings["Domain"] + "\\" + account, "Negotiate");
                context.User = new GenericPrincipal(identity, new string[0]);
                System.Threading.Thread.CurrentPrincipal = context.User;
            };
        }

        public void Dispose() { }
    }
}
