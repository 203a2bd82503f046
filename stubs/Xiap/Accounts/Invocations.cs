// Stand-in for the platform: what the accounting processes share. They queue their batches as the
// project's services do, read criteria from saved search requests, and report message data.
using System;
using System.Linq;
using System.Xml.Linq;
using Xiap.Framework.Data;
using Xiap.Framework.Messages;
using Xiap.Framework.Utils;
using Xiap.Metadata.BusinessComponent;

namespace Xiap.Framework.Common
{
    internal static class Invocations
    {
        public static void Send(string receiver, params InvocationArg[] args)
        {
            using (var writer = ObjectFactory.Resolve<IMessageWriter>())
            {
                writer.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);
                writer.Send(MessageQueueSettings.MessageType, new AsynchronousInvocationMessage(receiver, args).ToXmlString());
            }
        }

        public static MessageData Message(string alias, params object[] args)
        {
            return new MessageData { MessageAlias = alias, MessageText = MessageServiceFactory.GetMessageBody(alias, args) };
        }

        /// <summary>The saved search request; throws for an unknown one.</summary>
        public static SearchRequest SearchRequest(long searchRequestId)
        {
            var request = new MetadataQuery().GetSearchRequest(searchRequestId);
            if (request == null)
            {
                throw new ArgumentException(string.Format("No search request {0}", searchRequestId));
            }

            return request;
        }

        /// <summary>The text of the first criteria element of that name at any depth, or null.</summary>
        public static string Criterion(SearchRequest request, string name)
        {
            var element = XDocument.Parse(request.SearchCriteria).Descendants(name).FirstOrDefault();
            return element == null || string.IsNullOrWhiteSpace(element.Value) ? null : element.Value;
        }
    }
}
