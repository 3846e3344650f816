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
            try
            {
                return FarmStore.AddSite(Url, Title, Description, WebTemplate, OwnerLogin, OwnerName, OwnerEmail).ToString().TrimEnd('/');
            }
            catch (SPException e)
            {
                throw new SoapException(e.Message, SoapException.ClientFaultCode);
            }
        }
    }
}
