using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace obvoTix.Shared.Helper
{
    public class ConfigurationHelper
    {

        /// <summary>
        /// Ermittelt die Endpunktadresse aus der app.config
        /// </summary>
        /// <param name="endpointName"></param>
        /// <returns></returns>
        public EndpointAddress GetServiceEndpointAdress(string endpointName)
        {
            try
            {
                ClientSection clientSection = ConfigurationManager.GetSection("system.serviceModel/client") as ClientSection;
                string endpointAddress = null;

                // now iterate over the endpoints and look for the one
                // with the name we've passed in
                foreach (ChannelEndpointElement endpoint in clientSection.Endpoints)
                {
                    // Name comparison is case-sensitive; if no endpoint matches, endpointAddress
                    // stays null and new Uri throws ArgumentNullException, which the catch below
                    // does not handle.
                    if (endpoint.Name == endpointName)
                    {
                        endpointAddress = endpoint.Address.ToString();
                        break;
                    }
                }

                return new EndpointAddress(new Uri(endpointAddress), new AddressHeader[0]);
            }
            catch (ConfigurationException ex)
            {
                // Rethrowing this way resets the stack trace to this line.
                throw ex;
            }
        }

        /// <summary>
        /// Ermittelt den WS Http Binding der der Kommunikation zugrunde liegt
        /// </summary>
        /// <returns></returns>
        public WSHttpBinding GetWsHttpBinding()
        {
            // Transport security requires an https endpoint; both limits are 500000, so larger
            // messages or arrays are rejected.
            return new WSHttpBinding(SecurityMode.Transport)
            {
                MaxReceivedMessageSize = 500000,
                ReaderQuotas = { MaxArrayLength = 500000 }
            };
        }

    }
}
