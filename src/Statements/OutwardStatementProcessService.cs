namespace TeldeLix.Statements
{
    using System;
    using System.ServiceModel;
    using Xiap.Accounts.BusinessLogic;
    using Xiap.Framework;
    using Xiap.Framework.Logging;
    using Xiap.Metadata.Data.Enums;

    /// <summary>
    /// OutwardStatementProcess service.
    /// </summary>
    public class OutwardStatementProcessService : IOutwardStatementProcessService
    {
        /// <summary>
        /// logger
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Creates the outward statement groups.
        /// </summary>
        /// <param name="outwardStatementRunID">outwardStatementRunID parameter</param>
        public void CreateOutwardStatementGroups(long outwardStatementRunID)
        {
            // Resolves a new process instance per call; failures are reported with the inner
            // exception's message when one exists.
            try
            {
                IOutwardStatementProcess outStatementProcess = ObjectFactory.Resolve<IOutwardStatementProcess>();
                outStatementProcess.CreateOutwardStatementGroups(outwardStatementRunID);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error(string.Format("CreateOutwardStatementGroups failed with message {0}", ex.Message));
                }

                string errorMessage = ex.Message;

                if (ex.InnerException != null)
                {
                    errorMessage = ex.InnerException.Message;
                }

                // The fault code carries the service and method name so the caller can identify
                // the failing step.
                throw new FaultException(new FaultReason(errorMessage), new FaultCode("OutwardStatementProcessService.CreateOutwardStatementGroups"));
            }
        }

        /// <summary>
        /// Updates the status of the outward statement run.
        /// </summary>
        /// <param name="outwardStatementRunID">outwardStatementRunID parameter</param>
        /// <param name="status">status parameter</param>
        public void UpdateOutwardStatementRunStatus(long outwardStatementRunID, StaticValues.StatementRunStatus status)
        {
            // No try block here, so any exception reaches WCF unwrapped and is not logged by this
            // service.
            IOutwardStatementProcess outStatementProcess = ObjectFactory.Resolve<IOutwardStatementProcess>();
            outStatementProcess.UpdateOutwardStatementRunStatus(outwardStatementRunID, status);
        }

        /// <summary>
        /// Updates the batch unhandled failure details.
        /// </summary>
        /// <param name="batchControlLogId">The batch control log id</param>
        /// <param name="errorText">The error text</param>
        /// <param name="batchStatus">The batch status</param>
        /// <param name="completionStatus">The completion status</param>
        public void UpdateBatchDetails(long batchControlLogId, string errorText, StaticValues.BatchStatus batchStatus, StaticValues.CompletionStatus? completionStatus)
        {
            // Same as the status update: no logging or fault conversion around this call.
            IOutwardStatementProcess outStatementProcess = ObjectFactory.Resolve<IOutwardStatementProcess>();
            outStatementProcess.UpdateBatchDetails(batchControlLogId, errorText, batchStatus, completionStatus);
        }

        /// <summary>
        /// Stop job
        /// </summary>
        /// <param name="batchControlLogId">The batch control log id</param>
        public void StopOutwardStatementRunBatchProcess(long batchControlLogId)
        {
            // Unlike the group creation path, this fault uses the outer message only and carries
            // no method-specific fault code.
            try
            {
                IOutwardStatementProcess outStatementProcess = ObjectFactory.Resolve<IOutwardStatementProcess>();
                outStatementProcess.StopOutwardStatementRunBatchProcess(batchControlLogId);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }
    }
}
