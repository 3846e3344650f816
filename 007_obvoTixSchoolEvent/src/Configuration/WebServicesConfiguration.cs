using System;
using obvoTix.ServiceReferences.ClientWebService;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.ServiceReferences.ComputerDirectoryService;
using obvoTix.ServiceReferences.GroupDirectoryService;
using obvoTix.ServiceReferences.PrinterDirectoryService;
using obvoTix.ServiceReferences.RoomDirectoryService;
using obvoTix.ServiceReferences.UserDirectoryService;
using obvoTix.ServiceReferences.FirewallDirectoryService;
using obvoTix.Shared.Helper;
using System.ServiceModel;

namespace obvoTix.School.Event.Configuration
{
  
    /// <summary>
    /// Holds the service endpoints; every property builds a new WCF client over HTTPS transport
    /// security, so each read yields its own channel that the caller must close.
    /// </summary>
    internal static class WebServicesConfiguration
    {
        private static ConfigurationHelper configurationHelper = new ConfigurationHelper();

        /// <summary>
        /// Each get creates a fresh client, so closing the value from one read never closes a
        /// client obtained by an earlier read.
        /// </summary>
        internal static ClientWebServiceClient ClientWebServiceClient
        {
            get { return new ClientWebServiceClient(new WSHttpBinding(SecurityMode.Transport), new EndpointAddress(new Uri("https://services.example:43123/Services/ClientWebService.svc"))); }
        }

        internal static ComputerDirectoryServiceClient ComputerDirectoryServiceClient
        {
            get { return new ComputerDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport), new EndpointAddress(new Uri("https://services.example:43123/Services/ComputerDirectoryService.svc"))); }
        }

        internal static GroupDirectoryServiceClient GroupDirectoryServiceClient
        {
            get { return new GroupDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport), new EndpointAddress(new Uri("https://services.example:43123/Services/GroupDirectoryService.svc"))); }
        }

        internal static PrinterDirectoryServiceClient PrinterDirectoryServiceClient
        {
            get { return new PrinterDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport), new EndpointAddress(new Uri("https://services.example:43123/Services/PrinterDirectoryService.svc"))); }
        }

        internal static RoomDirectoryServiceClient RoomDirectoryServiceClient
        {
            get { return new RoomDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport), new EndpointAddress(new Uri("https://services.example:43123/Services/RoomDirectoryService.svc"))); }
        }

        internal static UserDirectoryServiceClient UserDirectoryServiceClient
        {
            get { return new UserDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport), new EndpointAddress(new Uri("https://services.example:43123/Services/UserDirectoryService.svc"))); }
        }
        
        internal static FirewallDirectoryServiceClient FirewallDirectoryServiceClient
        {
            get { return new FirewallDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport), new EndpointAddress(new Uri("https://services.example:43123/Services/FirewallDirectoryService.svc"))); }
        }

        /// <summary>
        /// Only this client uses the enlarged binding, so only its replies may exceed the default
        /// receive limit.
        /// </summary>
        internal static CommonServiceClient CommonService
        {
            get { return new CommonServiceClient(SetWsHttpBinding(), new EndpointAddress(new Uri("https://services.example:43123/Services/CommonService.svc"))); }
        }

        /// <summary>
        /// Raises the received message limit to 10,000,000 bytes (about 9.5 MiB); a larger reply
        /// still faults the call.
        /// </summary>
        private static WSHttpBinding SetWsHttpBinding()
        {
            WSHttpBinding binding = new WSHttpBinding(SecurityMode.Transport);
            binding.MaxReceivedMessageSize = 10000000;
            return binding;
        }
    }
}
