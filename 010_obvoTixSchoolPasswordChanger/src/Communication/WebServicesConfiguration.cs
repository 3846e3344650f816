using obvoTix.Shared.Helper;
using obvoTix.ServiceReferences.UserDirectoryService;


namespace obvoTix.School.PasswordChanger.Communication
{
    using System.ServiceModel;

    internal static class WebServicesConfiguration
    {
        static ConfigurationHelper configurationHelper = new ConfigurationHelper();

        internal static UserDirectoryServiceClient UserDirectoryServiceClient
        {
            get
            {
                return new UserDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport), configurationHelper.GetServiceEndpointAdress("WSHttpBinding_IUserDirectoryService"));
            }
        }
    }
}
