using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.ServiceModel.Channels;
using Microsoft.SharePoint.Utilities;

namespace obvoTix.School.SystemWebPart.Helper
{
    // Konfigurationshilfsklassen
    // für Zugriff auf Konfigurationseinstellungen
    // von der SharePoint-Farmsolutionanwendung
    public class ConfigurationHelper
    {

        // Rückgabe der Service-Endpoints
        public EndpointAddress GetServiceEndpointAdress(string endpointName)
        {
            // Every failure ends in the catch below, including a name that matches no endpoint:
            // the address stays null and new Uri(null) throws. The caller then gets null after the
            // redirect to the error page.
            try
            {
                // Config-Daten von der globalen Config auslesen
                // aka letzte veränderte Config

                var section = ConfigurationManager.GetSection("system.serviceModel/client") as
                              ClientSection;

                string strEndPointAdress = null;

                // The client endpoints are read from the active configuration at every call.
                // Nothing is cached here.
                foreach (ChannelEndpointElement ep in section.Endpoints)
                {
                    // The comparison is case-sensitive, and the first endpoint with a matching
                    // name wins.
                    if (ep.Name == endpointName)
                    {
                        strEndPointAdress = ep.Address.ToString();
                        break;
                    }
                }

                // The address is built without any address headers.
                return new EndpointAddress(new Uri(strEndPointAdress), new AddressHeader[] {});
            }
            catch (System.Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                                                      new SPDiagnosticsCategory("obvoTix",
                                                                                TraceSeverity.
                                                                                    Unexpected,
                                                                                EventSeverity.Error), TraceSeverity.Unexpected,
                                                      ex.Message,
                                                      ex.
                                                          StackTrace);
                SPUtility.TransferToErrorPage(ex.Message);
                return null;
            }
        }
    }
}
