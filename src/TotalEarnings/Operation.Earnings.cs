/*
 * Queues a Total Earnings batch run from a stored search request after checking the TotalEarnings
 * permission. Inside one transaction it copies every child element of the request's
 * TotalEarningsSearchCriteria XML into a name-to-text dictionary and records a batch entry. It
 * stores that dictionary against the batch through the earnings extract repository, then sends an
 * asynchronous TotalEarnings message that carries only the search request id and batch id.
 */
using Xiap.Framework;
using Xiap.Framework.Logging;
using Xiap.Framework.Security;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using Xiap.UW.BusinessLogic;
using Xiap.UW.BusinessLogic.Repository;
using System.IdentityModel;
using System.Transactions;
using Xiap.Framework.Common;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.Framework.Utils;
using System.Xml;
using Xiap.Framework.Data;
using Xiap.UW.Data;
using System.Data;
using Xiap.UW.Data.Repository;

namespace TeldeLix.TotalEarnings
{
    public class TotalEarningsService : ITotalEarningsService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string UW_EP_TOTALEARNINGSPROCESS = "UW.EP.TotalEarningsProcess";

        #region ITotalEarningsService Members

        /// <summary>
        /// Submit the batch in the asychronous queue for processing.
        /// </summary>
        /// <param name="searchRequestId"></param>
        public void SubmitBatchRequest(Int64 searchRequestId)
        {
            try
            {
                // The permission check precedes any read or write.
                XiapSecurity.Assert(UW_EP_TOTALEARNINGSPROCESS);
                IMetadataQuery metadataQuery = ObjectFactory.Resolve<IMetadataQuery>();

                SearchRequest searchRequest = metadataQuery.GetSearchRequest(searchRequestId);

                // An unknown id does nothing and raises no error.
                if (searchRequest != null)
                {
                    // The transaction uses ReadUncommitted isolation. Complete is called only
                    // after the message has been sent, so an exception in any earlier step
                    // disposes the scope uncompleted, and the work enlisted in the transaction is
                    // rolled back.
                    using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted }))
                    {
                        Dictionary<string, string> parameters = LoadEarningsExtractControlLogValues(searchRequest);

                        long batchNo = Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.TotalEarnings, searchRequest.SearchRequestDescription, searchRequestId.ToString(), StaticValues.BatchStatus.Submit);

                        ObjectFactory.Resolve<IEarningsExtractRepository>().AddEarningsExtractControlLog(batchNo, parameters);

                        using (IMessageWriter messageWriter = ObjectFactory.Resolve<IMessageWriter>())
                        {
                            messageWriter.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);
                            // Unlike the GLExtract message, this one holds only the two ids, both
                            // as strings; the criteria themselves are stored with the batch number
                            // by AddEarningsExtractControlLog above.
                            InvocationArg[] invocationArgs = new InvocationArg[]{
                        new InvocationArg{ Name = "SearchRequestID", Value = Convert.ToString(searchRequest.SearchRequestID)},
                        new InvocationArg{ Name = "BatchControlLogID", Value = Convert.ToString(batchNo)}};

                            messageWriter.Send(MessageQueueSettings.MessageType, SerialisationUtils.ToXmlString<AsynchronousInvocationMessage>(new AsynchronousInvocationMessage("TotalEarnings", invocationArgs)));
                        }


                        scope.Complete();
                        if (logger.IsDebugEnabled)
                            logger.Debug("EarningsExtractControlLog Created and Batch Submit");
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                // The original exception is rethrown with its stack trace instead of being wrapped
                // in a FaultException.
                throw;
            }
        }

        #endregion

        #region Private methods

        private static Dictionary<string, string> LoadEarningsExtractControlLogValues(SearchRequest searchRequest)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            XmlDocument xmlParameters = new XmlDocument();
            xmlParameters.LoadXml(searchRequest.SearchCriteria);

            // The root element must be TotalEarningsSearchCriteria; otherwise teNode is null and
            // the loop throws a NullReferenceException.
            XmlNode teNode = xmlParameters.SelectSingleNode("/TotalEarningsSearchCriteria");

            foreach (XmlNode node in teNode.ChildNodes)
            {
                // Keys are element names and values their text, so <A>1</A> adds A mapped to 1. A
                // repeated element name makes Dictionary.Add throw an ArgumentException.
                parameters.Add(node.Name, node.InnerText);
            }

            return parameters;
        }

        #endregion
    }
}
