using obvoTix.School.Synchronization.Enums;
using System.Configuration;
using System.ServiceModel;

namespace obvoTix.School.Synchronization.Configuration
{
    // DO NOT CHANGE!!!
    internal static class WebServicesConfiguration
    {
        static Shared.Helper.ConfigurationHelper configurationHelper = new Shared.Helper.ConfigurationHelper();

        internal static ServiceReferences.ClientWebService.ClientWebServiceClient ClientWebServiceClient
        {
            get
            {
                return new ServiceReferences.ClientWebService.ClientWebServiceClient(new WSHttpBinding(SecurityMode.Transport),
                      new EndpointAddress("https://services.example:43123/Services/ClientWebService.svc"));
            }
        }

        internal static ServiceReferences.ComputerDirectoryService.ComputerDirectoryServiceClient ComputerDirectoryServiceClient
        {
            get
            {
                return new ServiceReferences.ComputerDirectoryService.ComputerDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport),
                      new EndpointAddress("https://services.example:43123/Services/ComputerDirectoryService.svc"));
            }
        }

        internal static ServiceReferences.PrinterDirectoryService.PrinterDirectoryServiceClient PrinterDirectoryServiceClient
        {
            get
            {
                return new ServiceReferences.PrinterDirectoryService.PrinterDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport),
                      new EndpointAddress("https://services.example:43123/Services/PrinterDirectoryService.svc"));
            }
        }

        internal static ServiceReferences.CommonService.CommonServiceClient CommonService
        {
            get { return new ServiceReferences.CommonService.CommonServiceClient(SetWsHttpBinding(), configurationHelper.GetServiceEndpointAdress("WSHttpBinding_ICommonService")); }
        }

        private static WSHttpBinding SetWsHttpBinding()
        {
            WSHttpBinding wsHttpBinding = new WSHttpBinding(SecurityMode.Transport);
            wsHttpBinding.MaxReceivedMessageSize = 10000000;
            return wsHttpBinding;
        }
    }
}
