/*
 * Queues aged-debt extract batches for background processing instead of running them during the
 * call. SubmitBatchRequest checks the extract permission and loads the saved search request. It
 * then parses the request's criteria XML, writes a batch control entry as Unprocessed, and posts
 * an asynchronous invocation message to the "AgedDebt" receiver with that entry's ID and the
 * ageing values. ResubmitBatchRequest posts only an existing entry ID. Both methods use the static
 * logger and the private sender, and they log any exception before rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Xml;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Logging;
using Xiap.Framework.Security;
using Xiap.Framework.Service;
using Xiap.Framework.Utils;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.AgedDebt
{
    public class AgedDebtService : IAgedDebtService
    {
        #region Private Properties

        /// <summary>
        /// Permission key that both submit methods check before they touch the search request, the
        /// batch log or the queue.
        /// </summary>
        private const string AGEDDEBT_EP_EXTRACTPROCESS = "ACC.EP.AgedDebtExtract";

        #endregion

        #region IAgedDebtService Members

        public void SubmitBatchRequest(long searchRequestID)
        {
            try
            {
                XiapSecurity.Assert(AGEDDEBT_EP_EXTRACTPROCESS);

                var searchRequest = GetSearchRequest(searchRequestID);
                var searchCriteria = new XmlDocument();
                // The XML is parsed before the batch entry is written, so criteria that are not
                // well-formed XML throw here and leave no entry behind.
                searchCriteria.LoadXml(searchRequest.SearchCriteria);
                var controlLogId = Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.AgedDebtExtract, searchRequest.SearchRequestDescription,
                    searchRequestID.ToString(), StaticValues.BatchStatus.Unprocessed);
                // Every value is a string or null. Both ageing values are null when their element
                // is missing or blank, and they are still sent under their keys.
                SendAsynchronousInvocationMessage("AgedDebt", new Dictionary<string, object>()
                {
                    {"BatchControlLogID", controlLogId.ToString()},
                    {"SearchRequestID", searchRequestID.ToString()},
                    {"Description", searchRequest.SearchRequestDescription},
                    {"AgeingDateBasis", GetNodeInnerText(searchCriteria, "AgeingDateBasis")},
                    {"AgeingDate", GetNodeInnerText(searchCriteria, "AgeingDate")}
                });
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("AgedDebt Batch Submitted");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // A bare throw keeps the original stack trace for the caller after the error has
                // been logged.
                throw;
            }
        }
        /// <summary>
        /// Reuses an existing batch control entry: there is no search lookup and no new entry, and
        /// the message carries only BatchControlLogID.
        /// </summary>
        public void ResubmitBatchRequest(long batchControlLogID)
        {
            try
            {
                XiapSecurity.Assert(AGEDDEBT_EP_EXTRACTPROCESS);

                SendAsynchronousInvocationMessage("AgedDebt", new Dictionary<string, object>()
                {
                    {"BatchControlLogID", batchControlLogID.ToString()}
                });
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
            return ObjectFactory.Resolve<IMetadataQuery>().GetSearchRequest(searchRequestId);
        }

        private static void SendAsynchronousInvocationMessage(string receiver, IDictionary<string, object> arguments)
        {
            var invocationArgs = arguments.Select(arg => new InvocationArg(arg.Key, arg.Value)).ToArray();

            var asyncMessageString = SerialisationUtils.ToXmlString(new AsynchronousInvocationMessage(receiver, invocationArgs));

            // The using block disposes the writer even when Open or Send throws.
            using (var messageWriter = ObjectFactory.Resolve<IMessageWriter>())
            {
                messageWriter.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);

                messageWriter.Send(MessageQueueSettings.MessageType, asyncMessageString);
            }
        }

        /// <summary>
        /// Finds the first element with this name at any depth (XPath //name). For example,
        /// &lt;AgeingDate&gt; &lt;/AgeingDate&gt; yields null, not a space.
        /// </summary>
        private string GetNodeInnerText(XmlDocument xmlDocument, string nodeName)
        {
            var node = xmlDocument.SelectSingleNode($"//{nodeName}");
            if (node != null && !string.IsNullOrWhiteSpace(node.InnerText))
            {
                return node.InnerText;
            }
            
            return null;
        }
    }
}
