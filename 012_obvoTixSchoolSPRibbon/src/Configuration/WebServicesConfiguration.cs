using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using obvoTix.School.SPRibbon.Helper;
using obvoTix.ServiceReferences.ClientWebService;
using obvoTix.ServiceReferences.ComputerDirectoryService;
using obvoTix.ServiceReferences.InternetService;
using obvoTix.ServiceReferences.NetworkInventoryService;
using obvoTix.ServiceReferences.UserDirectoryService;
using obvoTix.ServiceReferences.CommonService;

namespace obvoTix.School.SPRibbon.Configuration
{
    /// <summary>
    /// hier wird der Dienstekonfigurator abgerufen.
    /// </summary>
    internal class WebServicesConfiguration
    {
        static ConfigurationHelper configurationHelper = new ConfigurationHelper();

        internal static ClientWebServiceClient ClientWebServiceClient
        {
            get
            {
                return new ClientWebServiceClient(new WSHttpBinding(SecurityMode.Transport), new EndpointAddress("https://server.example:43123/Services/ClientWebService.svc"));
            }
        }

   

        internal static ComputerDirectoryServiceClient ComputerDirectoryServiceClient
        {
            get
            {
                return new ComputerDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport), new EndpointAddress("https://server.example:43123/Services/ComputerDirectoryService.svc"));
            }
        }
        internal static InternetServiceClient InternetService
        {
            get
            {
                var endpointAddress = configurationHelper.GetServiceEndpointAdress("WSHttpBinding_IInternetService");

                return new InternetServiceClient(new WSHttpBinding(SecurityMode.Transport), endpointAddress);
            }
        }

        internal static NetworkInventoryClient NetworkInventoryServiceClient
        {
            get
            {
                var endpointAddress = configurationHelper.GetServiceEndpointAdress("WSHttpBinding_INetworkInventory");

                return new NetworkInventoryClient(new WSHttpBinding(SecurityMode.Transport), endpointAddress);
            }
        }

        internal static UserDirectoryServiceClient UserDirectoryServiceClient
        {
            get
            {
                var endpointAddress = configurationHelper.GetServiceEndpointAdress("WSHttpBinding_IUserDirectoryService");

                return new UserDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport), endpointAddress);
            }
        }

        internal static CommonServiceClient CommonService
        {
            get
            {
                var endpointAddress = configurationHelper.GetServiceEndpointAdress("WSHttpBinding_ICommonService");
                var binding = SetWsHttpBinding();

                return new CommonServiceClient(binding, endpointAddress);
            }
        }

        private static WSHttpBinding SetWsHttpBinding()
        {
            return new WSHttpBinding(SecurityMode.Transport)
            {
                MaxReceivedMessageSize = 1000000,
                ReaderQuotas = { MaxArrayLength = 500000 }
            };
        }

    }
}
