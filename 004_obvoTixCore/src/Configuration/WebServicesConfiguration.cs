using System.ServiceModel;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.Shared.Helper;

namespace obvoTix.Core.Configuration
{
    internal class WebServicesConfiguration
    {
        private static ConfigurationHelper configurationHelper = new ConfigurationHelper();

        internal static CommonServiceClient CommonService => new CommonServiceClient(SetWsHttpBinding(), configurationHelper.GetServiceEndpointAdress("WSHttpBinding_ICommonService"));

        //Methods

        private static WSHttpBinding SetWsHttpBinding()
        {
            var binding = new WSHttpBinding(SecurityMode.Transport);
            binding.MaxReceivedMessageSize = 10000000;
            return binding;
        }
    }
}
