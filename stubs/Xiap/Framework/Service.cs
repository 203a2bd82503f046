// Stand-in for the platform's WCF contract behaviour: it lets the platform's data objects travel.
// The known types the contract declares ([ServiceKnownType]) reach the serializers of each of its
// operations, which Mono's WCF does not do by itself.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Xiap.Framework.Service
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class XiapContractBehaviorAttribute : Attribute, IContractBehavior
    {
        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            KnownTypes.Apply(contractDescription, dispatchRuntime);
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }
    }

    /// <summary>
    /// Gives each operation's serializers the known types its contract declares: Mono's WCF builds
    /// the formatter of a synchronous operation without them (and does not apply contract
    /// behaviours given as attributes). Configured as the service behaviour "xiapKnownTypes".
    /// </summary>
    public sealed class XiapKnownTypesBehavior : IServiceBehavior
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                {
                    var contract = serviceDescription.Endpoints.Select(e => e.Contract).FirstOrDefault(c => c.Name == endpointDispatcher.ContractName && c.Namespace == endpointDispatcher.ContractNamespace);
                    if (contract != null)
                    {
                        KnownTypes.Apply(contract, endpointDispatcher.DispatchRuntime);
                    }
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    public sealed class XiapKnownTypesElement : BehaviorExtensionElement
    {
        public override Type BehaviorType => typeof(XiapKnownTypesBehavior);

        protected override object CreateBehavior()
        {
            return new XiapKnownTypesBehavior();
        }
    }

    internal static class KnownTypes
    {
        public static void Apply(ContractDescription contract, DispatchRuntime dispatchRuntime)
        {
            const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
            foreach (var operation in dispatchRuntime.Operations)
            {
                var description = contract.Operations.FirstOrDefault(o => o.Name == operation.Name);
                object formatter = operation.Formatter;
                object impl = formatter?.GetType().GetField("impl", Private)?.GetValue(formatter);
                var knownTypes = impl?.GetType().BaseType?.GetField("operation_known_types", Private)?.GetValue(impl) as List<Type>;
                if (description != null && knownTypes != null)
                {
                    knownTypes.AddRange(description.KnownTypes.Where(t => !knownTypes.Contains(t)));
                }
            }
        }
    }
}
