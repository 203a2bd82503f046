/*
 * Dispatches payment-extract service calls to an IPaymentExtractProcess that is picked on each
 * call by a named ObjectFactory registration. For calls keyed by a batch control log, the name is
 * the log's BatchType enum name. For calls keyed by a search request, it is the root element name
 * of the request's SearchCriteria XML with the "SearchCriteria" suffix removed. RunPaymentExtract
 * chains the create, process and external-extract steps inside one transaction scope. Exceptions
 * are logged and rethrown as a FaultException holding only the message.
 */
using System;
using System.ServiceModel;
using System.Xml;
using System.Collections.Generic;
using System.Transactions;
using System.Reflection;
using Xiap.Framework;
using Xiap.Framework.Logging;
using Xiap.Framework.Common;
using Xiap.Framework.Data;
using Xiap.Accounts.BusinessLogic;
using Xiap.Framework.Extensions;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.PaymentExtract
{
    public class PaymentExtractService : IPaymentExtractService
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Finds the batch control log through IMetadataQuery and throws a plain Exception when it
        /// is missing; callers turn that into a fault.
        /// </summary>
        private IPaymentExtractProcess GetPaymentExtractProcessFromBatchControlLog(long batchControlLogId)
        {
            // hook into batch control log to get BatchType
            BatchControlLog batchControlLog = ObjectFactory.Resolve<IMetadataQuery>().GetBatchControlLog(batchControlLogId);

            if (batchControlLog == null)
            {
                throw new Exception("Batch Control Log " + batchControlLogId.ToString() +" does not exist");
            }

            // hook into ObjectFactory using BatchType to get IPaymentExtractProcess
            StaticValues.BatchType batchType = (StaticValues.BatchType)batchControlLog.BatchType.Value;

            // The BatchType value is cast to StaticValues.BatchType and its enum name becomes the
            // registration key. A value with no named member gives its number as text through
            // ToString, so it resolves under a numeric key. A log whose BatchType has no value
            // makes .Value throw InvalidOperationException.
            return ObjectFactory.Resolve<IPaymentExtractProcess>(batchType.ToString());
        }

        /// <summary>
        /// Used by calls that have only a search request id. The process key comes from the XML
        /// criteria instead of a batch log.
        /// </summary>
        private IPaymentExtractProcess GetPaymentExtractProcessFromSearchRequest(long searchRequestId)
        {
            // hook into SearchRequest to get PageRef
            SearchRequest searchRequest = ObjectFactory.Resolve<IMetadataQuery>().GetSearchRequest(searchRequestId);

            if (searchRequest == null)
            {
                throw new Exception("Search Request " + searchRequestId.ToString() + " does not exist");
            }

            XmlDocument xmlSearchRequest = new XmlDocument();
            // LoadXml throws XmlException when SearchCriteria is not well-formed XML. That
            // exception travels to the calling method's catch and becomes a fault.
            xmlSearchRequest.LoadXml(searchRequest.SearchCriteria);

            // the root node name is always the batchType with the word SearchCriteria after it e.g. PayToScheduleSearchCriteria
            string rootNodeName = xmlSearchRequest.DocumentElement.Name;

            // make sure the root node name ends with the word SearchCriteria
            if (String.IsNullOrEmpty(rootNodeName) || !rootNodeName.EndsWith("SearchCriteria"))
            {
                // This check guards the Substring in the next statement, which would otherwise get
                // a negative length for short names. Example: PayToScheduleSearchCriteria has 27
                // characters; removing the 14-character suffix gives Substring(0, 13) =
                // PayToSchedule. A root named exactly SearchCriteria passes the check and yields
                // an empty key.
                throw new Exception("SearchRequest " + searchRequestId.ToString() + " must end with the word SearchCriteria");
            }

            // hook into ObjectFactory using the root node name to find the IPaymentExtractProcess
            return ObjectFactory.Resolve<IPaymentExtractProcess>(rootNodeName.Substring(0, rootNodeName.Length - "SearchCriteria".Length));
        }

        /// <summary>
        /// First step of RunPaymentExtract. It throws its own FaultException, which
        /// RunPaymentExtract catches and wraps again.
        /// </summary>
        private void CreatePaymentExtracts(long batchControlLogId, long searchRequestId)
        {
            try
            {
                // hook into batch control log to get BatchType
                IPaymentExtractProcess process = GetPaymentExtractProcessFromBatchControlLog(batchControlLogId);

                // If no process is resolved, the step is skipped without a fault.
                if (process != null)
                {
                    process.CreatePaymentExtracts(batchControlLogId, searchRequestId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Second step of RunPaymentExtract. It looks the batch log up and resolves the process
        /// again instead of reusing the one from CreatePaymentExtracts.
        /// </summary>
        private void ProcessPaymentExtracts(long batchControlLogId)
        {
            try
            {
                // hook into batch control log to get BatchType
                IPaymentExtractProcess process = GetPaymentExtractProcessFromBatchControlLog(batchControlLogId);

                if (process != null)
                {
                    process.ProcessPaymentExtracts(batchControlLogId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        public void SubmitBatchRequest(long searchRequestId)
        {
            try
            {
                IPaymentExtractProcess process = GetPaymentExtractProcessFromSearchRequest(searchRequestId);

                if (process != null)
                {
                    process.SubmitBatchRequest(searchRequestId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        public void UpdateBatchStatus(long batchControlLogId, StaticValues.BatchStatus batchStatus)
        {
            try
            {
                IPaymentExtractProcess process = GetPaymentExtractProcessFromBatchControlLog(batchControlLogId);

                if (process != null)
                {
                    process.UpdateBatchStatus(batchControlLogId, batchStatus);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        public void RunExternalExtractProcess(long batchControlLogId)
        {
            try
            {
                IPaymentExtractProcess process = GetPaymentExtractProcessFromBatchControlLog(batchControlLogId);

                if (process != null)
                {
                    process.RunExternalExtractProcess(batchControlLogId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Returns a list of Names of all plugins registered to download Payment Extract Data.
        /// </summary>
        /// <returns>List of strings representing Plugin Names. </returns>
        public IEnumerable<string> GetRegisteredUploadPlugins()
        {
            try
            {
                List<string> pluginNames = new List<string>();
                // ResolveAll gathers every registered IPaymentExtractUpload. When none is
                // registered the result is an empty list, and the names come in the order
                // ResolveAll yields the plugins.
                IEnumerable<IPaymentExtractUpload> allPlugins = ObjectFactory.ResolveAll<IPaymentExtractUpload>();
                allPlugins.ForEach(plugin => pluginNames.Add(plugin.PluginName));
                return pluginNames;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        public void SubmitUpdateBatchRequest(long searchRequestId)
        {
            try
            {
                IPaymentExtractProcess process = GetPaymentExtractProcessFromSearchRequest(searchRequestId);

                if (process != null)
                {
                    process.SubmitUpdateBatchRequest(searchRequestId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// The process is chosen from the batch log; the search request id is only passed through
        /// to the process.
        /// </summary>
        public void RunUploadPlugin(long batchControlLogId, long searchRequestId)
        {
            try
            {
                IPaymentExtractProcess process = GetPaymentExtractProcessFromBatchControlLog(batchControlLogId);

                if (process != null)
                {
                    process.RunUploadPlugin(batchControlLogId, searchRequestId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }

        }

        public void RunPaymentExtract(long batchControlLogId, long searchRequestId)
        {
            // when a payment extract is started through this service, run the whole thing in a new transaction
            TransactionOptions transactionOptions = new TransactionOptions();
            // ReadUncommitted lets the three steps read rows that other transactions have not yet
            // committed.
            transactionOptions.IsolationLevel = IsolationLevel.ReadUncommitted;

            // TransactionScopeOption.Required joins an ambient transaction when one exists and
            // creates a new one only when none does.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
            {
                try
                {
                    // The steps run in this order: extracts are created, then processed, then
                    // handed to the external extract process, all against the same batch log and
                    // inside the same scope.
                    CreatePaymentExtracts(batchControlLogId, searchRequestId);
                    ProcessPaymentExtracts(batchControlLogId);
                    RunExternalExtractProcess(batchControlLogId);

                    // Complete is reached only when all three steps succeed. Otherwise, disposing
                    // the scope rolls back the work done in it.
                    scope.Complete();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    // The inner steps already log and throw FaultException, so a failure there is
                    // logged twice and rewrapped with the same message.
                    throw new FaultException(ex.Message);
                }
            }
        }
    }
}
