using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Common.BatchUpload;
using Xiap.Framework.Configuration;
using Xiap.Framework.Messages;
using Xiap.Framework.Security;
using Xiap.Framework.Utils;
using Xiap.Framework.Validation;
using Xiap.Metadata.Data.Enums;
using Xiap.Metadata.Settings;
using Xiap.Framework.Logging;

namespace TeldeLix.BatchUpload
{
    /// <summary>
    /// Each step resolves the IBatchUploadControl registered under the batch type's enum name.
    /// Renaming an enum member breaks that lookup, and an unregistered name comes back as a fault.
    /// </summary>
    public class BatchUploadProcessorService : IBatchUploadProcessorService
    {
        /// <summary>
        /// Security Schema value for "MD.SubmitBatchRequest.ClaimBatchUpload"
        /// </summary>
        private const string MD_PROCESS_SUBMITCLAIMBATCHUPLOADREQUEST = "MD.SubmitBatchRequest.ClaimBatchUpload";

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Step 1 of the transfer process to initiate the upload.  Sends an invocation message for the batch type to the message queue.
        /// </summary>
        /// <param name="batchType"></param>
        /// <param name="processDetailsCode"></param>
        /// <param name="filename"></param>
        /// <param name="uploadDescription"></param>
        /// <returns>Null on success, otherwise the error message</returns>
        public string InitiateUpload(StaticValues.BatchType batchType, string processDetailsCode, string filename, string uploadDescription)
        {
            // Unlike the other steps, every failure here, including a failed permission check, is
            // returned as the message string instead of being thrown.
            try
            {
                // The permission is always the claim batch upload one, whatever batchType is
                // passed.
                XiapSecurity.Assert(MD_PROCESS_SUBMITCLAIMBATCHUPLOADREQUEST);

                // Inside the message, BatchType is sent as its integer value, while the message
                // name uses the enum name.
                using (IMessageWriter messageWriter = ObjectFactory.Resolve<IMessageWriter>())
                {
                    // Open the message writer
                    messageWriter.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);

                    // Construct the arguments for the invokation of the batch upload processor service
                    InvocationArg[] invocationArgs = new InvocationArg[] {
                        new InvocationArg() { Name = "BatchType", Value = ((int)batchType) },
                        new InvocationArg() { Name = "ProcessDetailsCode", Value = processDetailsCode },
                        new InvocationArg() { Name = "Filename", Value = filename },
                        new InvocationArg() { Name = "UploadDescription", Value = uploadDescription }
                    };

                    // Construct the invokation message
                    AsynchronousInvocationMessage message = new AsynchronousInvocationMessage(batchType.ToString(), invocationArgs);

                    // Send the message
                    messageWriter.Send(MessageQueueSettings.MessageType, SerialisationUtils.ToXmlString(message));
                }
            }
            catch (Exception ex)
            {
                // When error logging is disabled, the failure is visible only in the returned
                // string.
                if (logger.IsErrorEnabled)
                {
                    logger.Error(ex);
                }
                return ex.Message;
            }

            // Null means success, so callers must test for null rather than for an empty string.
            return null;
        }

        /// <summary>
        /// Step 2 of the transfer process. Starts the batch processing.
        /// </summary>
        /// <param name="batchType"></param>
        /// <param name="fileName"></param>
        /// <param name="validFile"></param>
        /// <param name="description"></param>
        /// <param name="fileUniqueIdentifier"></param>
        /// <param name="processingDetailsCode"></param>
        /// <returns></returns>
        public BatchUploadContext StartBatchProcessing(StaticValues.BatchType batchType, string fileName, bool validFile, string description, string fileUniqueIdentifier, string processingDetailsCode)
        {
            try
            {
                // The context returned here is what steps 3 and 4 must be given for the same
                // batch.
                return ObjectFactory.Resolve<IBatchUploadControl>(batchType.ToString())
                    .StartBatchProcessing(fileName, validFile, description, fileUniqueIdentifier, processingDetailsCode);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Step 4 of the transfer process. Ends the batch processing.
        /// </summary>
        /// <param name="batchType"></param>
        /// <param name="BatchUploadContext"></param>
        /// <param name="completionStatus"></param>
        public void EndBatchProcessing(StaticValues.BatchType batchType, BatchUploadContext BatchUploadContext, StaticValues.CompletionStatus completionStatus)
        {
            try
            {
                // Lookup the correct IBatchUploadControl type (for the supplied BatchType), ending batch processing
                ObjectFactory.Resolve<IBatchUploadControl>(batchType.ToString())
                    .EndBatchProcessing(BatchUploadContext, completionStatus);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Step 3 of the the transfer process.  Deals with an individual transaction (claim) at a time.
        /// </summary>
        /// <param name="batchType"></param>
        /// <param name="BatchUploadContext"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public BatchUploadTransactionContext StartTransactionProcessing(StaticValues.BatchType batchType, BatchUploadContext BatchUploadContext, string transaction)
        {

            try
            {
                return ObjectFactory.Resolve<IBatchUploadControl>(batchType.ToString())
                    .StartTransactionProcessing(BatchUploadContext, transaction);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Closes a transaction opened by StartTransactionProcessing, using the batch context and
        /// the transaction context that step returned.
        /// </summary>
        public void EndTransactionProcessing(StaticValues.BatchType batchType, BatchUploadContext BatchUploadContext, BatchUploadTransactionContext batchUploadTransactionContext)
        {
            try
            {
                ObjectFactory.Resolve<IBatchUploadControl>(batchType.ToString())
                    .EndTransactionProcessing(BatchUploadContext, batchUploadTransactionContext);
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw new FaultException(e.Message);
            }
        }

    }
}
