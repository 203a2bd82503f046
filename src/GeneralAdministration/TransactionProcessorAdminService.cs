/*
 * Administers underwriting transaction processor requests that are identified by a batch control
 * log ID. Each method first resolves the underwriting request ID through a new
 * TransactionProcessorControl, then loads the request as data, resubmits it by posting an
 * asynchronous invocation message to a queue, or reports the control log's error level. Failures
 * surface to callers as FaultException carrying only the exception message.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Common.TransactionProcessor;
using Xiap.Framework.Logging;
using Xiap.Metadata.Data.Enums;
using Xiap.UW.BusinessComponent;
using Xiap.UW.Data;
using Xiap.Framework.Utils;

namespace TeldeLix.GeneralAdministration
{
    public class TransactionProcessorAdminService : ITransactionProcessorAdminService
    {
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The app settings key whose value names the step sequence that a resubmitted message asks
        /// to run.
        /// </summary>
        private const string TPStepSequenceNameConfigurationName = "TPStepSequenceName";

        #region ITransactionProcessorAdminService Members

        public UwTransactionProcessorRequestData LoadUwTransactionProcessorRequest(long batchControlLogID)
        {
            try
            {
                var transactionProcessorControl = new TransactionProcessorControl();
                // The caller supplies a batch control log ID, and this call maps it to the
                // underwriting request ID used by the lookup below.
                long requestID = transactionProcessorControl.ResolveUwTransactionProcessorRequestID(batchControlLogID);

                using (UnderwritingEntities entities = UnderwritingEntitiesFactory.GetUnderwritingEntities())
                {
                    UwTransactionProcessorRequest request =
                        entities.UwTransactionProcessorRequest.Single(
                            e => e.UwTransactionProcessorRequestID == requestID);
                    var data = new UwTransactionProcessorRequestData();
                    // Both updates are applied to the same loaded request, in this order, while
                    // the context is still open.
                    data.UpdateData(request);
                    data.UpdateFromBusinessComponent(request);
                    return data;
                }
                
            }
            catch (Exception exc)
            {
                throw new FaultException(exc.Message);
            }
        }

        public void ResubmitUwTransactionProcessorRequest(long batchControlLogID)
        {
            try
            {
                var transactionProcessorControl = new TransactionProcessorControl();
                // The batch is marked as resubmitted before the request is looked up or queued,
                // and nothing here clears the mark if a later step fails.
                transactionProcessorControl.SetResubmitted(batchControlLogID);
                long requestID = transactionProcessorControl.ResolveUwTransactionProcessorRequestID(batchControlLogID);

                // If the setting is missing, AppSettings returns null and that null is passed on
                // as the sequence name.
                string sequenceName = ConfigurationManager.AppSettings[TPStepSequenceNameConfigurationName];

                using (UnderwritingEntities entities = UnderwritingEntitiesFactory.GetUnderwritingEntities())
                {
                    // If no single request matches, this throws before a message writer is opened,
                    // so no message is sent.
                    UwTransactionProcessorRequest request =
                        entities.UwTransactionProcessorRequest.Single(
                            e => e.UwTransactionProcessorRequestID == requestID);

                    // The writer is opened on the configured queue contract and services, and
                    // disposed once the one message has been sent.
                    using (IMessageWriter messageWriter = ObjectFactory.Resolve<IMessageWriter>())
                    {
                        messageWriter.Open(MessageQueueSettings.Contract, MessageQueueSettings.SendService, MessageQueueSettings.ReceiveService);

                        // The RequestID argument is given the batch control log ID as text, not
                        // the resolved request ID.
                        var invocationArg = new InvocationArg{Name = "RequestID", Value = batchControlLogID.ToString()};

                        var asynchronousInvocationMessage = new AsynchronousInvocationMessage(sequenceName, new[] { invocationArg }); 

                        messageWriter.Send(MessageQueueSettings.MessageType, asynchronousInvocationMessage.ToXmlString());
                    }
                }
            }
            catch (Exception exc)
            {
                throw new FaultException(exc.Message);
            }
        }

        /// <summary>
        /// The inner catch logs the exception and its inner exception and throws a FaultException.
        /// The outer catch then wraps that fault again in a new FaultException with the same
        /// message.
        /// </summary>
        public short GetControlLogErrorLevel(long batchControlLogID)
        {
            try
            {
                try
                {
                    var transactionProcessorControl = new TransactionProcessorControl();
                    return transactionProcessorControl.GetControlLogErrorLevel(batchControlLogID);
                }
                catch (Exception e)
                {
                    _Logger.Error(e);
                    _Logger.Error(e.InnerException);
                    throw new FaultException(e.Message);
                }
            }
            catch (Exception exc)
            {
                throw new FaultException(exc.Message);
            }
        }

        #endregion
    }
}
