using System;
using System.Linq;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.SharePoint.Farm;

namespace Microsoft.SharePoint.SoapServer
{
    /// <summary>
    /// Stand-in for SharePoint's central administration web service (_vti_adm/Admin.asmx), served from
    /// site/ by run.sh: CreateSite adds a site collection with its root web to the farm, owned by the
    /// given login; a site that exists already is a SOAP fault, as in SharePoint.
    /// </summary>
    [WebService(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Admin : WebService
    {
        [WebMethod]
        public string CreateSite(string Url, string Title, string Description, int Lcid, string WebTemplate, string OwnerLogin, string OwnerName, string OwnerEmail, string PortalUrl, string PortalName)
        {
            string url = Url.TrimEnd('/');
            FarmStore.Change(farm =>
            {
                if (farm.Sites.Any(s => string.Equals(s.Url.TrimEnd('/'), url, StringComparison.OrdinalIgnoreCase)))
                    throw new SoapException("A site collection already exists at " + url + ".", SoapException.ClientFaultCode);
                var site = new SiteData { Url = url, NextPrincipalId = 2 };
                site.Users.Add(new PrincipalData { Id = 1, Name = OwnerName, LoginName = OwnerLogin, Email = OwnerEmail, IsSiteAdmin = true });
                site.Webs.Add(new WebData { Url = "/", Title = Title, Properties = { ["Description"] = Description, ["WebTemplate"] = WebTemplate } });
                farm.Sites.Add(site);
            });
            return url;
        }
    }
}
