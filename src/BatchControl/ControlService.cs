using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Security.Claims;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Common.BatchUpload;
using Xiap.Framework.Configuration;
using Xiap.Framework.Extensions;
using Xiap.Framework.Logging;
using Xiap.Framework.Messages;
using Xiap.Framework.Security;
using Xiap.Framework.Security.Permissions;
using Xiap.Framework.Settings;
using Xiap.Framework.Utils;
using Xiap.Framework.Validation;
using Xiap.K2Integration.K2BPServices;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.Metadata.Settings;
using Xiap.UW.BusinessComponent;
using Xiap.UW.BusinessLogic.Renewals;

namespace TeldeLix.BatchControl
{
    /// <summary>
    /// Batch control operations. Most of them log failures and rethrow them as a FaultException
    /// that carries only the message.
    /// </summary>
    public class ControlService : IControlService
    {
        #region Declarations

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Security Schema value for "MD.SubmitBatchRequest."
        /// </summary>
        private const string MD_PROCESS_SUBMITBATCHREQUEST = "MD.SubmitBatchRequest.";

        /// <summary>
        /// Security Schema value for "MD.CancelBatchRequest."
        /// </summary>
        private const string MD_PROCESS_CANCELBATCHREQUEST = "MD.CancelBatchRequest.";

        /// <summary>
        /// Batch Process Folio for the renewal batch
        /// </summary>
        private const string BATCH_PROCESS_RENEWAL_FOLIO = "Batch Renewal ({0})";

        /// <summary>
        /// Batch Process Folio for the Document Processing batch
        /// </summary>
        private const string BATCH_PROCESS_DOCUMENT_FOLIO = "DocumentProcessBatch{0}";

        /// <summary>
        /// Batch Process Name for the Renewal Batch
        /// </summary>
        private const string BATCH_PROCESS_NAME_RENEWAL = @"Release3Workflow\PreRenewalProcess";

        /// <summary>
        /// Batch Process Name for the Document Processing Batch
        /// </summary>
        private const string BATCH_PROCESS_NAME_DOCUMENTPRODUCTION = @"Release3Workflow\DocumentProductionProcess";

        /// <summary>
        /// Batch type value of a document production batch run as a K2 process
        /// </summary>
        private const short K2_BATCH_TYPE_DOCUMENTPRODUCTION = 1;

        /// <summary>
        /// Batch type value of a renewal batch run as a K2 process
        /// </summary>
        private const short K2_BATCH_TYPE_RENEWAL = 2;

        #endregion

        #region Helpers

        /// <summary>
        /// Determine the outcome of a batch run by examining the constituent messages.
        /// </summary>
        /// <param name="batchControlLog"></param>
        /// <returns></returns>
        public static StaticValues.CompletionStatus ValidateCompletionStatus(BatchControlLog batchControlLog)
        {
            // If there are no details the batch must have succeeded without error
            if (batchControlLog.BatchErrorLogHeader == null || batchControlLog.BatchErrorLogHeader.BatchErrorLogDetail.IsNullOrEmpty())
            {
                return StaticValues.CompletionStatus.Success;
            }

            // Null means no detail with a level has been seen yet.
            short? highestMessageLevel = null;

            foreach (var detail in batchControlLog.BatchErrorLogHeader.BatchErrorLogDetail)
            {
                if (detail.MessageLevel.HasValue)
                {
                    // Comparing with a null short? gives false, so without the HasValue test the
                    // first level would never be taken and the result would always be Success.
                    if ((detail.MessageLevel > highestMessageLevel) || (!highestMessageLevel.HasValue))
                    {
                        highestMessageLevel = detail.MessageLevel.Value;
                    }
                }
            }

            // Details exist but none has a level, so the batch counts as a success.
            if (!highestMessageLevel.HasValue)
            {
                return StaticValues.CompletionStatus.Success;
            }

            // Only the highest numeric level decides the outcome. Lower levels are ignored once a
            // higher one is present.
            if (highestMessageLevel.Value == (short)StaticValues.MessageLevel.Warning)
            {
                return StaticValues.CompletionStatus.SucceededWithWarnings;
            }
            if (highestMessageLevel.Value == (short)StaticValues.MessageLevel.Error)
            {
                return StaticValues.CompletionStatus.SucceededWithErrors;
            }
            // If the highest level is neither Warning nor Error, this throws rather than guess an
            // outcome, and the status update does not happen.
            throw new InvalidOperationException(MessageServiceFactory.GetMessageBody("UNKNOWN_MESSAGE_LEVEL", highestMessageLevel.Value));
        }

        #endregion

        #region IControlService Members

        /// <summary>
        /// Request the next renewal control log ID for the supplied batch control log.
        /// </summary>
        public long GetNextRenewalControlLogID(long batchControlLogId)
        {
            try
            {
                return Xiap.Framework.Common.BatchControl.GetNextRenewalControlLogID(batchControlLogId);
            }
            catch (Exception e)
            {
                _Logger.Error(e);
                // The inner exception is logged separately because the fault keeps only the outer
                // message.
                _Logger.Error(e.InnerException);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Update the status of a renewal batch job
        /// </summary>
        /// <param name="request"></param>
        public void UpdateRenewalStatus(RenewalStatusRequest request)
        {
            try
            {
                // Once a completion status is supplied, only the completion is recorded. The
                // renewal status, target type and target header id are then ignored.
                if (request.CompletionStatus != null)
                {
                    Xiap.Framework.Common.BatchControl.UpdateRenewalCompletionStatus(request.RenewalControlLogId, request.CompletionStatus.Value);
                }
                else
                {
                    // CompletionStatus is always null on this branch.
                    Xiap.Framework.Common.BatchControl.UpdateRenewalStatus(request.RenewalControlLogId, request.AutomaticRenewalStatus, request.CompletionStatus, request.TargetType, request.TargetHeaderID);
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e);
                _Logger.Error(e.InnerException);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Update the status of a batch job
        /// </summary>
        /// <param name="request"></param>
        public void UpdateBatchStatus(BatchStatusRequest request)
        {
            try
            {
                // This is set when the log is already cancelled or being cancelled, so a repeated
                // cancel writes nothing.
                bool wasCancelled = false;

                // For Document Production and Interim Extension cancellation must be done in k2
                var currentBatchType = GetBatchType(request.BatchControlLogId);
                // Both Cancelled and CancellationInProgress count as a cancellation request.
                bool isCancellation = request.BatchStatus == StaticValues.BatchStatus.Cancelled || request.BatchStatus == StaticValues.BatchStatus.CancellationInProgress;
                if (isCancellation && (currentBatchType == (int) StaticValues.BatchType.DocumentProduction ||
                    currentBatchType == (int) StaticValues.BatchType.InterimExtension))
                {
                    // These types go straight to Cancelled with Success. Their existing state and
                    // error log are not examined.
                    request.BatchStatus = StaticValues.BatchStatus.Cancelled;
                    request.CompletionStatus = StaticValues.CompletionStatus.Success;
                }
                else if (isCancellation)
                {
                    // This throws InvalidOperationException when no log row exists, and the catch
                    // below returns it as a fault.
                    var batchControlLog = LoadBatchControlLog(request.BatchControlLogId);

                    // If the batch was already cancelled stop here
                    if (batchControlLog.BatchStatus != null && (batchControlLog.BatchStatus == (short)StaticValues.BatchStatus.Cancelled || batchControlLog.BatchStatus == (short)StaticValues.BatchStatus.CancellationInProgress))
                    {
                        wasCancelled = true;
                    }
                    else
                    {
                        // The completion comes from the logged messages, not from the caller. The
                        // requested BatchStatus is kept as sent.
                        request.CompletionStatus = ValidateCompletionStatus(batchControlLog);
                    }
                }
                if (!wasCancelled)
                {
                    Xiap.Framework.Common.BatchControl.UpdateBatchStatus(request.BatchControlLogId, request.BatchStatus, request.CompletionStatus, true);
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e);
                _Logger.Error(e.InnerException);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Using the batch process ID, try and cancel the batch
        /// </summary>
        /// <param name="batchControlLogId"></param>
        public void StopBatchProcess(long batchControlLogId)
        {
            // This throws when the batch type is missing or the K2 process cannot be found. There
            // is no catch here, so the status is then left unchanged.
            var batchProcessId = GetBatchProcessId(batchControlLogId);
            if (batchProcessId.HasValue)
            {
                var processManagement = new ProcessManagement();
                var terminateRequest = new TerminateProcessRequest
                {
                    UserName = XiapIdentity.GetCurrentIdentity().Name,
                    ProcessId = batchProcessId.Value
                };
                processManagement.Terminate(terminateRequest);
            }
            // This runs even when there is no process id, so a batch type with no K2 process still
            // moves to a cancellation status.
            UpdateBatchStatus(new BatchStatusRequest
            {
                BatchControlLogId = batchControlLogId,
                BatchStatus = StaticValues.BatchStatus.CancellationInProgress
            });
        }

        /// <summary>
        /// Gets the Batch process ID based off the processname and batch logID.
        /// If none is found go throw an exception
        /// </summary>
        /// <param name="batchControlLogId"></param>
        /// <returns></returns>
        private static int? GetBatchProcessId(long batchControlLogId)
        {
            // determine the k2 batch type
            var batchType = GetBatchType(batchControlLogId);
            var processName = string.Empty;
            var processFolio = string.Empty;

            // Null means no log row has this id, or the row has no batch type.
            if (!batchType.HasValue)
            {
                _Logger.Error("StopBatchProcess() => Invalid batch type for BatchControlLog: " + batchControlLogId);
                throw new FaultException("StopBatchProcess() => Invalid batch type for BatchControlLog: " + batchControlLogId);
            }
            if (batchType == K2_BATCH_TYPE_DOCUMENTPRODUCTION)
            {
                processName = BATCH_PROCESS_NAME_DOCUMENTPRODUCTION;
                processFolio = BATCH_PROCESS_DOCUMENT_FOLIO;
            }
            else if (batchType == K2_BATCH_TYPE_RENEWAL)
            {
                processName = BATCH_PROCESS_NAME_RENEWAL;
                processFolio = BATCH_PROCESS_RENEWAL_FOLIO;
            }


            // Batch types other than the two K2 types have no process to terminate. Returning null
            // skips termination.
            if (processName == string.Empty || processFolio == string.Empty)
            {
                return null;
            }

            var processManagement = new ProcessManagement();

            // The folio embeds the log id. For id 42 it gives "DocumentProcessBatch42" or "Batch
            // Renewal (42)".
            var processRequest = new ProcessRequest
            {
                Criteria = new ProcessCriteria
                {
                    ProcessName = processName,
                    Folio = string.Format(processFolio, batchControlLogId)
                }
            };

            // If several processes share the folio, only the first one found is terminated.
            var processItem = processManagement.Retrieve(processRequest).ToList().FirstOrDefault();

            // A K2 batch type with no process for its folio is treated as an error, not as nothing
            // to stop.
            if (processItem == null)
            {
                _Logger.Error("StopBatchProcess() => Could not find folio: " + string.Format(processFolio, batchControlLogId));
                throw new FaultException("StopBatchProcess() => Could not find folio: " + string.Format(processFolio, batchControlLogId));
            }

            return processItem.Id;
        }

        private static short? GetBatchType(long batchControlLogId)
        {
            using (var entities = new MetadataEntities())
            {
                // Returns null when no row matches, because the projection is nullable.
                return entities.BatchControlLog.Where(log => log.BatchControlLogID == batchControlLogId).Select(log => log.BatchType).FirstOrDefault();
            }
        }

        private static BatchControlLog LoadBatchControlLog(long batchControlLogId)
        {
            using (var entities = MetadataEntitiesFactory.GetMetadataEntities())
            {
                // Both Includes are needed because the context is disposed on return.
                // ValidateCompletionStatus reads the header and its details afterwards.
                var result = entities.BatchControlLog
                    .Include("BatchErrorLogHeader")
                    .Include("BatchErrorLogHeader.BatchErrorLogDetail")
                    .Where(log => log.BatchControlLogID == batchControlLogId)
                    .FirstOrDefault();

                if (result == null)
                {
                    throw new InvalidOperationException(
                        MessageServiceFactory.GetMessageBody(
                            "NO_BATCH_LOG_FOR_ID",
                            batchControlLogId));
                }

                return result;
            }
        }

        /// <summary>
        /// Adds a batch log and the associated error log.
        /// </summary>
        /// <param name="batchType">Batch type</param>
        /// <param name="batchDescription">Batch description string</param>
        /// <returns>Batch error log primary key</returns>
        public long AddBatchEntryWithErrorLog(short batchType, string batchDescription)
        {
            return Xiap.Framework.Common.BatchControl.AddBatchEntryWithErrorLog(batchType, batchDescription);
        }

        /// <summary>
        /// Adds an error log detail item to the specified batch error log.
        /// </summary>
        /// <param name="batchErrorLogHeaderId">Batch error log header table primary key</param>
        /// <param name="messageLevel">Message level</param>
        /// <param name="message">Message text</param>
        /// <param name="messageAlias">Message alias</param>
        /// <returns>Batch error log detail table primary key</returns>
        public long AddErrorLogDetail(long batchErrorLogHeaderId, StaticValues.MessageLevel messageLevel, string message, string messageAlias)
        {
            return Xiap.Framework.Common.BatchControl.AddErrorLogDetail(batchErrorLogHeaderId, messageLevel, message, messageAlias);
        }

        /// <summary>
        /// Determines if a batch is currently in progress.
        /// </summary>
        /// <param name="batchType">Batch type</param>
        /// <returns>Is a batch currently in progress</returns>
        public bool IsBatchInProgress(short batchType)
        {
            return Xiap.Framework.Common.BatchControl.IsBatchInProgress(batchType);
        }

        /// <summary>
        /// Clears the transfer messages for the supplied contract, services and queue.
        /// </summary>
        /// <param name="contract"></param>
        /// <param name="fromService"></param>
        /// <param name="toService"></param>
        /// <param name="msgQueue"></param>
        public void ClearTransferMessages(string contract, string fromService, string toService, string msgQueue)
        {
            Xiap.Framework.Common.BatchControl.ClearTransferMessages(contract, fromService, toService, msgQueue);
        }

        /// <summary>
        /// Retrieve the batch error log header id from the batch control log of the supplied batch type.
        /// </summary>
        /// <param name="batchControlLogId">Batch control log table primary key</param>
        /// <returns>Batch error log header primary key</returns>
        public long GetBatchErrorLogHeaderID(long batchControlLogId)
        {
            return Xiap.Framework.Common.BatchControl.GetBatchErrorLogHeaderID(batchControlLogId);
        }

        /// <summary>
        /// Submits a batch request for the supplied search request.
        /// </summary>
        /// <param name="searchRequestId"></param>
        /// <param name="batchType"></param>
        public void SubmitBatchRequest(long searchRequestId, StaticValues.BatchType batchType)
        {
            try
            {
                _Logger.Info(String.Format("Starting batch process for searchrequest {0}",searchRequestId));
                ArgumentCheck.ArgumentNullCheck(searchRequestId, "searchRequestId");
                ArgumentCheck.ArgumentNullCheck(batchType, "batchType");

                // The permission name is the prefix plus the enum name, so each batch type needs
                // its own permission. For a type named X it is "MD.SubmitBatchRequest.X".
                XiapSecurity.Assert(MD_PROCESS_SUBMITBATCHREQUEST + batchType);

                SearchRequest request = ObjectFactory.Resolve<IMetadataQuery>().GetSearchRequest(searchRequestId);
                var invocationArgs = new System.Collections.Generic.List<InvocationArg>();

                // An unknown search request is only logged at Info level. The caller gets no
                // error, and "complete" is logged either way.
                if (request != null)
                {
                    // The log row is written before the message is queued. If queuing fails, the
                    // row remains and the caller gets a fault.
                    long batchControlLogId = Xiap.Framework.Common.BatchControl.AddBatchEntryWithErrorLog((short)batchType, request.SearchRequestDescription);
                    invocationArgs.Add(new InvocationArg("BatchControlLogID", batchControlLogId.ToString()));
                    invocationArgs.Add(new InvocationArg("SearchRequestID", request.SearchRequestID.ToString()));
                    using (IMessageWriter messageWriter = ObjectFactory.Resolve<IMessageWriter>())
                    {
                        _Logger.Info(String.Format("Batch proccesing of searchrequest {0} - Adding in queue", searchRequestId));
                        messageWriter.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);
                        // The message is named after the batch type enum, and both ids are sent as
                        // strings.
                        messageWriter.Send(MessageQueueSettings.MessageType, SerialisationUtils.ToXmlString(new AsynchronousInvocationMessage(batchType.ToString(), invocationArgs.ToArray())));
                    }
                }
                else
                {
                    _Logger.Info(String.Format("No record found for batch proccesing of searchrequest {0}", searchRequestId));
                }

                _Logger.Info(String.Format("Batch process for searchrequest {0} complete", searchRequestId));

            }
            catch (System.Exception e)
            {
                _Logger.Error(e);
                throw new FaultException(e.Message);
            }
        }

        

        /// <summary>
        /// Submits a cancellation request for the batch.
        /// </summary>
        /// <param name="batchControlLogId"></param>
        /// <param name="batchType"></param>
        public void CancelBatchProcess(long batchControlLogId, StaticValues.BatchType batchType)
        {
            ArgumentCheck.ArgumentNullCheck(batchControlLogId, "batchControlLogId");
            ArgumentCheck.ArgumentNullCheck(batchType, "batchType");
            // Failures here are not converted into a FaultException by this method.
            XiapSecurity.Assert(MD_PROCESS_CANCELBATCHREQUEST + batchType);

            // Only records CancellationInProgress. Unlike StopBatchProcess, it never terminates a
            // K2 process.
            UpdateBatchStatus(new BatchStatusRequest {BatchControlLogId = batchControlLogId, BatchStatus = StaticValues.BatchStatus.CancellationInProgress});
        }

        #endregion IControlService Members

    }
}
