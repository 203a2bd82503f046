using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Dispatcher;

namespace TeldeLix
{
    /// <summary>
    /// Hosts a service that is reached over both HTTP and HTTPS (the web server in front ends TLS):
    /// the host's base address is the plain HTTP one whichever scheme and port the first request
    /// used, and messages are taken whatever address they were sent to, so the configured
    /// basicHttpBinding endpoint serves both.
    /// </summary>
    public class SchemeFreeServiceHostFactory : ServiceHostFactory
    {
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            return CreateServiceHost(typeof(SchemeFreeServiceHostFactory).Assembly.GetType(constructorString, true), baseAddresses);
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            var host = base.CreateServiceHost(serviceType, baseAddresses.Select(a => new UriBuilder(a) { Scheme = Uri.UriSchemeHttp, Port = a.Port }.Uri).ToArray());
            host.Opened += (sender, e) =>
            {
                foreach (var endpoint in host.ChannelDispatchers.OfType<ChannelDispatcher>().SelectMany(d => d.Endpoints))
                {
                    endpoint.AddressFilter = new MatchAllMessageFilter();
                }
            };
            return host;
        }
    }
}
