/*
 * Looks up a named client endpoint in the application's system.serviceModel/client configuration
 * section and returns its address as a WCF EndpointAddress. Any failure is written to the
 * SharePoint trace log under the "obvoTix" category, the request is moved to the SharePoint error
 * page, and null is returned.
 */
using System;

namespace obvoTix.School.SPRibbon.Helper
{
    using System;
    using System.Configuration;
    using System.ServiceModel;
    using System.ServiceModel.Configuration;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.Workflow;

    public class ConfigurationHelper
    {
        public EndpointAddress GetServiceEndpointAdress(string endpointName)
        {
            try
            {
                var config = ConfigurationManager.GetSection("system.serviceModel/client") as ClientSection;

                string url = null;
                // The first endpoint whose Name equals endpointName (case-sensitive) wins, and any
                // later entries with the same name are ignored.
                foreach (ChannelEndpointElement endpoint in config.Endpoints)
                {
                    if (endpoint.Name == endpointName)
                    {
                        url = endpoint.Address.ToString();
                        break;
                    }
                }

                // When no endpoint matched, url is still null and new Uri(null) throws, so control
                // goes to the catch below.
                return new EndpointAddress(new Uri(url));
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diagSvc = SPDiagnosticsService.Local;
                diagSvc.WriteTrace(0,
                    new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error),
                    TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                SPUtility.TransferToErrorPage(ex.Message);
                return null;
            }
        }
    }
}
