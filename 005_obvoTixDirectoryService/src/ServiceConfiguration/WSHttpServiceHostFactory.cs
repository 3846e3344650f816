using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;

namespace obvoTix.DirectoryService.ServiceConfiguration
{
    /// <summary>
    /// Hosts a .svc service with one endpoint per service contract on the WSHttpBinding its
    /// clients use (016 proxies: transport security, 500000 byte messages); on a plain http base
    /// address it binds without security. Clients may name the service by another host name than
    /// the request reaches it with. The binding is built here because Mono can't read a
    /// wsHttpBinding from the configuration.
    /// </summary>
    public class WSHttpServiceHostFactory : ServiceHostFactory
    {
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            Type serviceType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(constructorString)).First(t => t != null);
            return CreateServiceHost(serviceType, baseAddresses);
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            ServiceHost host = new ServiceHost(serviceType, baseAddresses);
            bool https = baseAddresses.Any(a => a.Scheme == Uri.UriSchemeHttps);
            WSHttpBinding binding = new WSHttpBinding(https ? SecurityMode.Transport : SecurityMode.None)
            {
                MaxReceivedMessageSize = 500000,
                ReaderQuotas = { MaxArrayLength = 500000 }
            };
            foreach (Type contract in serviceType.GetInterfaces().Where(i => i.IsDefined(typeof(ServiceContractAttribute), false)))
                host.AddServiceEndpoint(contract, binding, "");
            ServiceBehaviorAttribute behavior = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            behavior.AddressFilterMode = AddressFilterMode.Any;
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            return host;
        }
    }
}
