using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace obvoTix.DirectoryService.ServiceConfiguration
{
    /// <summary>
    /// Hosts a REST .svc service (Core.svc) on WebHttpBinding with its UriTemplates; on an https
    /// base address with transport security. Built in code, as WSHttpServiceHostFactory is.
    /// </summary>
    public class WebHttpServiceHostFactory : WSHttpServiceHostFactory
    {
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            ServiceHost host = new ServiceHost(serviceType, baseAddresses);
            bool https = baseAddresses.Any(a => a.Scheme == Uri.UriSchemeHttps);
            WebHttpBinding binding = new WebHttpBinding(https ? WebHttpSecurityMode.Transport : WebHttpSecurityMode.None) { MaxReceivedMessageSize = 5000000 };
            foreach (Type contract in serviceType.GetInterfaces().Where(i => i.IsDefined(typeof(ServiceContractAttribute), false)))
                host.AddServiceEndpoint(contract, binding, "").Behaviors.Add(new JsonErrorBehavior());
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().AddressFilterMode = AddressFilterMode.Any;
            return host;
        }
    }

    /// <summary>
    /// An operation's exception is answered with status 500 and its message as JSON (Mono's
    /// WebHttpBinding can't write a SOAP fault and would end the process).
    /// </summary>
    internal class JsonErrorBehavior : WebHttpBehavior, IErrorHandler
    {
        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Clear();
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(this);
        }

        /// <summary>
        /// Mono leaves the parameters of a wrapped request unset: they are read here.
        /// </summary>
        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operation, ServiceEndpoint endpoint)
        {
            WebInvokeAttribute invoke = operation.Behaviors.Find<WebInvokeAttribute>();
            if (invoke != null && (invoke.BodyStyle == WebMessageBodyStyle.WrappedRequest || invoke.BodyStyle == WebMessageBodyStyle.Wrapped))
                return new WrappedJsonRequestFormatter(operation);
            return base.GetRequestDispatchFormatter(operation, endpoint);
        }

        public bool HandleError(Exception error) => true;

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, "", error.Message, new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(string)));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            fault.Properties.Add(HttpResponseMessageProperty.Name, new HttpResponseMessageProperty { StatusCode = System.Net.HttpStatusCode.InternalServerError });
        }
    }

    internal class WrappedJsonRequestFormatter : IDispatchMessageFormatter
    {
        private readonly OperationDescription operation;

        internal WrappedJsonRequestFormatter(OperationDescription operation)
        {
            this.operation = operation;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            var parts = operation.Messages[0].Body.Parts;
            System.Xml.XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            reader.ReadStartElement();
            while (reader.IsStartElement())
            {
                MessagePartDescription part = parts.FirstOrDefault(p => p.Name == reader.LocalName);
                if (part == null) { reader.Skip(); continue; }
                parameters[part.Index] = new System.Runtime.Serialization.Json.DataContractJsonSerializer(part.Type).ReadObject(reader, false);
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            throw new NotSupportedException();
        }
    }
}
