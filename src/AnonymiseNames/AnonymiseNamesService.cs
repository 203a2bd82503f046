/*
 * Queues a name-anonymisation batch for background processing. SubmitBatchRequest checks the
 * anonymise permission and loads the saved search request. It then writes a batch control entry as
 * Unprocessed and posts an asynchronous invocation message to the "AnonymiseNames" receiver. The
 * message carries that entry's ID, the submitting user's ID, the search request ID and its
 * description. Failures are logged and then rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Logging;
using Xiap.Framework.Security;
using Xiap.Framework.Service;
using Xiap.Framework.Utils;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.AnonymiseNames
{
    public class AnonymiseNamesService : IAnonymiseNamesService
    {
        #region Private Properties

        /// <summary>
        /// Permission key asserted before any lookup, batch entry or message.
        /// </summary>
        private const string ANONYMISENAMES_EP_BATCHPROCESS = "IDS.EP.AnonymiseNames";

        #endregion

        #region IAnonymiseNamesService Members

        public void SubmitBatchRequest(long searchRequestID)
        {
            try
            {
                XiapSecurity.Assert(ANONYMISENAMES_EP_BATCHPROCESS);

                var searchRequest = GetSearchRequest(searchRequestID);

                // The user ID is captured here, during the call. It travels in the message as
                // BatchUserID because the message is handled asynchronously, after this call
                // returns.
                var userId = XiapSecurity.GetUser().UserID;
                // Unlike the aged-debt submit, this method does not parse the search criteria. It
                // uses only the search request's ID and description.
                var anonymiseNameControlLogId = Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.AnonymiseNames, searchRequest.SearchRequestDescription,
                    searchRequestID.ToString(), StaticValues.BatchStatus.Unprocessed);
                SendAsynchronousInvocationMessage("AnonymiseNames", new Dictionary<string, object>()
                {
                    {"BatchControlLogID", anonymiseNameControlLogId.ToString()},
                    {"BatchUserID", userId.ToString()},
                    {"SearchRequestID", searchRequestID.ToString()},
                    { "Description", searchRequest.SearchRequestDescription}
                });

                if (logger.IsDebugEnabled)
                {
                    logger.Debug("AnonymiseNames Batch Submitted");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }
        #endregion

        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SearchRequest GetSearchRequest(long searchRequestId)
        {
            var querySvc = ObjectFactory.Resolve<IMetadataQuery>();
            return querySvc.GetSearchRequest(searchRequestId);
        }

        /// <summary>
        /// Builds InvocationArg entries in dictionary enumeration order and serialises the message
        /// to an XML string. It then opens a writer, sends the string, and lets the using block
        /// dispose the writer.
        /// </summary>
        private static void SendAsynchronousInvocationMessage(string receiver, IDictionary<string, object> arguments)
        {
            var invocationArgs = arguments.Select(arg => new InvocationArg(arg.Key, arg.Value)).ToArray();

            var asyncMessageString = SerialisationUtils.ToXmlString(new AsynchronousInvocationMessage(receiver, invocationArgs));

            using (var messageWriter = ObjectFactory.Resolve<IMessageWriter>())
            {
                messageWriter.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);

                messageWriter.Send(MessageQueueSettings.MessageType, asyncMessageString);
            }
        }
    }
}
