using obvoTix.Shared.Helper;
using obvoTix.ServiceReferences.CommonService;
using System.ServiceModel;


namespace obvoTix.School.Sharing.Configuration
{
    class WebServicesConfiguration
    {
        static ConfigurationHelper configurationHelper = new ConfigurationHelper();

        internal static CommonServiceClient CommonService
        {
            get
            {
                return new CommonServiceClient(SetWsHttpBinding(), configurationHelper.GetServiceEndpointAdress("WSHttpBinding_ICommonService"));
            }
        }

        static WSHttpBinding SetWsHttpBinding()
        {
            var result = new WSHttpBinding(SecurityMode.Transport);
            result.MaxReceivedMessageSize = 1000000;

            return result;
        }
    }
}
