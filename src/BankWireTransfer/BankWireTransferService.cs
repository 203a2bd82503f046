/*
 * Queues a bank wire transfer batch run after a permission check. It looks up the search request
 * and creates a batch control log entry with its error log. It then sends an asynchronous
 * invocation message named BankWireTransfer, carrying both ids, to the configured message queue.
 * This code only records and queues the run; it does not process it here. A failure at any step is
 * logged and surfaced as a FaultException with the exception message.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Logging;
using Xiap.Framework.Messages;
using Xiap.Framework.Security;
using Xiap.Framework.Settings;
using Xiap.Framework.Utils;
using Xiap.Framework.Validation;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.Metadata.Settings;
using System.Collections.Generic;
using System.Xml;
namespace TeldeLix.BankWireTransfer
{
    public class BankWireTransferService: IBankWireTransferService
    {
        #region Private Members

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Permission name passed to XiapSecurity.Assert as the first step of SubmitBatchRequest.
        /// </summary>
        public const string ACC_EP_BANKWIRETRANSFERPROCESS = "ACC.EP.BankWireTransferProcess";

        #endregion Private Members

        public void SubmitBatchRequest(long searchRequestId)
        {
            try
            {

                XiapSecurity.Assert(ACC_EP_BANKWIRETRANSFERPROCESS);

                SearchRequest request = ObjectFactory.Resolve<IMetadataQuery>().GetSearchRequest(searchRequestId);

                // When no search request is returned, nothing is recorded or queued and the call
                // returns normally.
                if (request != null)
                {
                    // The log entry is created before the send so that its id can go in the
                    // message, which means an entry can exist even when the send then fails.
                    long batchControlLogId = Xiap.Framework.Common.BatchControl.AddBatchEntryWithErrorLog(58, request.SearchRequestDescription);
                    List<InvocationArg> invocationArgs = new List<InvocationArg>();
                    invocationArgs.Add(new InvocationArg("BatchControlLogID", batchControlLogId.ToString()));
                    invocationArgs.Add(new InvocationArg("SearchRequestID", request.SearchRequestID.ToString()));

                    using (IMessageWriter messageWriter = ObjectFactory.Resolve<IMessageWriter>())
                    {
                        // Open the message writer
                        messageWriter.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);

                        // The invocation is serialised to XML and named BankWireTransfer before it
                        // is put on the queue.
                        messageWriter.Send(MessageQueueSettings.MessageType, SerialisationUtils.ToXmlString(new AsynchronousInvocationMessage("BankWireTransfer", invocationArgs.ToArray())));
                    }
                }
               
              
            }
            catch (System.Exception e)
            {
                logger.Error(e);
                throw new FaultException(e.Message);
            }
        }

        private static string GetNodeInnerText(string name, XmlDocument xmlParameters)
        {
            string xpathBase = "BankWireTransferSearchCriteria";
            string xpath = String.Format("/{0}/{1}", xpathBase, name);
            if (xmlParameters.SelectSingleNode(xpath) != null)
            {
                return xmlParameters.SelectSingleNode(xpath).InnerText;
            }

            return string.Empty;
        }
    }
}
