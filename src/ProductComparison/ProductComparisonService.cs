/*
 * Only the two batch requests write to the message queue: each asserts the permission named by the
 * constant, and a submit first adds a batch control entry for the saved search and queues that
 * entry's ID with the search request's ID and description. The queued message is XML addressed to
 * "ProductComparison", built by SendAsynchronousInvocationMessage. The report, comparison and
 * modification calls go through Process, which resolves the comparison process on every call and
 * hands it the ID. GetControlLogErrorLevel only reads the batch's error log. The class keeps no
 * state besides the static logger and the permission name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Common.ProductComparison;
using Xiap.Framework.Logging;
using Xiap.Framework.Security;
using Xiap.Framework.Utils;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.ProductComparison
{
    /// <summary>
    /// Queues product comparison batches for a saved search, and hands the queued comparison and
    /// modification runs and the comparison report to the resolved IProductComparisonProcess.
    /// Every failure is logged and rethrown as a FaultException carrying the message text.
    /// </summary>
    public class ProductComparisonService : IProductComparisonService
    {
        /// <summary>
        /// The run and report methods that go through Process do not check this permission here;
        /// only the two batch requests do.
        /// </summary>
        private const string UW_EP_PRODUCTCOMPARISONPROCESS = "UW.EP.ProductComparisonProcess";

        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IProductComparisonService Members

        public void SubmitBatchRequest(long searchRequestId)
        {
            try
            {
                // The check comes first, so no search request is read and no batch entry is added
                // before it has been made.
                XiapSecurity.Assert(UW_EP_PRODUCTCOMPARISONPROCESS);

                var searchRequest = ObjectFactory.Resolve<IMetadataQuery>().GetSearchRequest(searchRequestId);
                if (searchRequest == null)
                {
                    // An unknown ID stops the call before any batch entry exists. The catch below
                    // turns this into a fault carrying this text.
                    throw new ArgumentException(string.Format("No search request {0}", searchRequestId));
                }

                // The entry starts Unprocessed, and its new ID is what the message carries. The
                // entry is written before the message is sent, so if the send then fails, the
                // entry remains and the caller still gets a fault.
                var controlLogId = Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.ProductComparison, searchRequest.SearchRequestDescription,
                    searchRequestId.ToString(), StaticValues.BatchStatus.Unprocessed);
                // Every value is sent as a string. For example, search request 42 with batch entry
                // 7 gives "7" and "42".
                SendAsynchronousInvocationMessage(new Dictionary<string, object>()
                {
                    {"BatchControlLogID", controlLogId.ToString()},
                    {"SearchRequestID", searchRequestId.ToString()},
                    {"Description", searchRequest.SearchRequestDescription}
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// A resubmit reuses the existing batch entry, so it sends only the control log ID.
        /// </summary>
        public void ResubmitBatchRequest(long batchControlLogId)
        {
            try
            {
                XiapSecurity.Assert(UW_EP_PRODUCTCOMPARISONPROCESS);

                SendAsynchronousInvocationMessage(new Dictionary<string, object>()
                {
                    {"BatchControlLogID", batchControlLogId.ToString()}
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        public void UpdateReport(long comparisonBatchControlLogId, string report)
        {
            // These three calls differ only in the method they pass, so resolution, logging and
            // fault handling are shared in Process.
            Process(process => process.UpdateReport(comparisonBatchControlLogId, report));
        }

        public void RunProductComparison(long comparisonBatchControlLogId)
        {
            Process(process => process.RunProductComparison(comparisonBatchControlLogId));
        }

        public void RunModificationEngine(long modificationBatchControlLogId)
        {
            Process(process => process.RunModificationEngine(modificationBatchControlLogId));
        }

        /// <summary>
        /// The highest message level in the batch's error log; null when the batch, its error log
        /// or any entry in it is missing.
        /// </summary>
        public short? GetControlLogErrorLevel(long batchControlLogId)
        {
            try
            {
                var batchControlLog = ObjectFactory.Resolve<IMetadataQuery>().GetBatchControlLog(batchControlLogId);
                if (batchControlLog == null || batchControlLog.BatchErrorLogHeader == null)
                {
                    return null;
                }

                // The result is the largest level among the details. For example, detail levels 1,
                // 3 and 2 give 3.
                return batchControlLog.BatchErrorLogHeader.BatchErrorLogDetail.Max(detail => detail.MessageLevel);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // The inner exception is logged on its own as well, since the fault below carries
                // only the outer message.
                logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// When nothing is registered for IProductComparisonProcess, the call does nothing.
        /// </summary>
        private static void Process(Action<IProductComparisonProcess> call)
        {
            try
            {
                // The process is resolved afresh on every call and not cached.
                IProductComparisonProcess productComparisonProcess = ObjectFactory.Resolve<IProductComparisonProcess>();

                // No fault is raised when the resolution is null, so the caller cannot tell a
                // skipped call from one that ran.
                if (productComparisonProcess != null)
                {
                    call(productComparisonProcess);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the resolution and from the delegated call both end up here.
                // Unlike GetControlLogErrorLevel, the inner exception is not logged.
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        private static void SendAsynchronousInvocationMessage(IDictionary<string, object> arguments)
        {
            // Each dictionary entry becomes one InvocationArg, in the dictionary's enumeration
            // order.
            var invocationArgs = arguments.Select(arg => new InvocationArg(arg.Key, arg.Value)).ToArray();

            // The receiver name "ProductComparison" is the same for a first submit and a resubmit;
            // only the arguments differ.
            var asyncMessageString = SerialisationUtils.ToXmlString(new AsynchronousInvocationMessage("ProductComparison", invocationArgs));

            // The writer is disposed when the block ends, even if Open or Send throws. This method
            // has no catch of its own, so its exceptions reach the caller's handler.
            using (var messageWriter = ObjectFactory.Resolve<IMessageWriter>())
            {
                // The writer must be opened with the queue settings before Send is called on it.
                messageWriter.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);

                messageWriter.Send(MessageQueueSettings.MessageType, asyncMessageString);
            }
        }
    }
}
