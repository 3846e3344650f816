using obvoTix.Shared.Helper;
using obvoTix.ServiceReferences.UserDirectoryService;
using obvoTix.ServiceReferences.GroupDirectoryService;
using obvoTix.ServiceReferences.ClientWebService;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.ServiceReferences.FirewallDirectoryService;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace obvoTix.School.Exam.Configuration
{
    /// <summary>
    /// This class specifies the configuration of the different webservices depending on the application configuration.
    /// </summary>
    internal static class WebServicesConfiguration
    {
        private static ConfigurationHelper configurationHelper = new ConfigurationHelper();

        internal static UserDirectoryServiceClient UserDirectoryServiceClient
        {
            get
            {
                return new UserDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport),
                                                      configurationHelper.GetServiceEndpointAdress(
                                                          "WSHttpBinding_IUserDirectoryService"));
            }
        }

        internal static GroupDirectoryServiceClient GroupDirectoryServiceClient
        {
            get
            {
                return new GroupDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport),
                                                       configurationHelper.GetServiceEndpointAdress(
                                                           "WSHttpBinding_IGroupDirectoryService"));
            }
        }


        internal static ClientWebServiceClient ClientWebServiceClient
        {
            get
            {
                return new ClientWebServiceClient(new WSHttpBinding(SecurityMode.Transport),
                                                  configurationHelper.GetServiceEndpointAdress(
                                                      "WSHttpBinding_IClientWebService"));
            }
        }

        internal static CommonServiceClient CommonService
        {
            get
            {
                var binding = (Binding)SetWsHttpBinding();
                var endpointAdress =
                    new EndpointAddress("https://server.example:43123/Services/CommonService.svc");
                return new CommonServiceClient(binding, endpointAdress);
            }
        }

        internal static FirewallDirectoryServiceClient FirewallDirectoryServiceClient
        {
            get
            {
                return new FirewallDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport),
                                                          configurationHelper.GetServiceEndpointAdress(
                                                              "WSHttpBinding_IFirewallDirectoryService"));
            }
        }

        /// <summary>
        /// Sets the WS HTTP binding.
        /// </summary>
        /// <returns></returns>
        private static WSHttpBinding SetWsHttpBinding()
        {
            var wsHttpBinding = new WSHttpBinding(SecurityMode.Transport);
            wsHttpBinding.MaxReceivedMessageSize = 10000000;
            return wsHttpBinding;
        }
    }
}
