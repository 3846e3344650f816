namespace obvoTix.School.Import.Configuration
{
    using System.ServiceModel;
    using CommonService = obvoTix.ServiceReferences.CommonService;
    using obvoTix.Shared.Helper;

    internal class WebServicesConfiguration
    {
        private static ConfigurationHelper configurationHelper = new ConfigurationHelper();

        internal static CommonService.CommonServiceClient CommonService
        {
            get
            {
                var wsHttpBinding = SetWsHttpBinding();
                return new CommonService.CommonServiceClient(
                    wsHttpBinding,
                    configurationHelper.GetServiceEndpointAdress("WSHttpBinding_ICommonService"));
            }
        }

        private static WSHttpBinding SetWsHttpBinding()
        {
            var wsHttpBinding = new WSHttpBinding(SecurityMode.Transport);
            wsHttpBinding.MaxReceivedMessageSize = 10000000;
            return wsHttpBinding;
        }
    }
}
