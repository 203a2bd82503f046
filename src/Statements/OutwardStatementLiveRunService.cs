/*
 * Exposes an outward statement live run as a service by handing each call to an
 * IOutwardStatementLiveRun resolved from ObjectFactory. All four methods share one error path. Any
 * exception is logged with its outer message when error logging is on. It is then replaced by a
 * FaultException whose reason is the inner exception's message if there is one, else the outer
 * message, and whose code names this class and method. The methods keep no state between calls, so
 * any order among them is left to the caller and the resolved implementation.
 */
namespace TeldeLix.Statements
{
    using System;
    using System.ServiceModel;
    using Xiap.Accounts.BusinessLogic;
    using Xiap.Framework;
    using Xiap.Framework.Logging;
    using Xiap.Metadata.Data.Enums;

    /// <summary>
    /// OutwardStatementLiveRun service
    /// </summary>
    public class OutwardStatementLiveRunService : IOutwardStatementLiveRunService
    {
        /// <summary>
        /// logger
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Updates the status of the outward statement run.
        /// </summary>
        /// <param name="outwardStatementRunID">outwardStatementRunID parameter</param>
        /// <param name="status">status parameter</param>
        public void UpdateOutwardStatementRunStatus(long outwardStatementRunID, StaticValues.StatementRunStatus status)
        {
            // Both resolving the implementation and the delegated update sit inside the try, so a
            // failure to resolve is reported as a fault in the same way as a failure of the
            // update.
            try
            {
                // The implementation is resolved on each call rather than held in a field, so this
                // class carries nothing from one service call to the next.
                IOutwardStatementLiveRun outwardStatementLiveRun = ObjectFactory.Resolve<IOutwardStatementLiveRun>();
                outwardStatementLiveRun.UpdateOutwardStatementRunStatus(outwardStatementRunID, status);
            }
            catch (Exception ex)
            {
                // This check only gates the log entry; the fault below is thrown whether or not
                // error logging is enabled.
                if (logger.IsErrorEnabled)
                {
                    logger.Error(string.Format("Update Outward Statement Run live failed with message {0}", ex.Message));
                }

                // Only one level is unwrapped. If an exception with message "Update failed" wraps
                // one with message "Row not found", the client sees "Row not found". An exception
                // with no inner one passes its own message, and deeper inner exceptions are never
                // read.
                string errorMessage = ex.Message;

                if (ex.InnerException != null)
                {
                    errorMessage = ex.InnerException.Message;
                }

                // The fault code carries the class and method name so the caller can tell which
                // operation failed; only the chosen message is sent, not the exception itself or
                // its stack trace.
                throw new FaultException(new FaultReason(errorMessage), new FaultCode("OutwardStatementLiveRunService.UpdateOutwardStatementRunStatus"));
            }
        }

        /// <summary>
        /// Process outwardstatement groups.
        /// </summary>
        /// <param name="outwardStatementRunID">outwardStatementRunID parameter</param>
        public void ProcessOutwardStatements(long outwardStatementRunID)
        {
            // Same resolve, delegate and translate pattern as the status update, applied to
            // processing the run's statements.
            try
            {
                IOutwardStatementLiveRun outwardStatementLiveRun = ObjectFactory.Resolve<IOutwardStatementLiveRun>();
                outwardStatementLiveRun.ProcessOutwardStatements(outwardStatementRunID);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    // The log records the outer message, which can differ from the inner message
                    // placed in the fault reason below.
                    logger.Error(string.Format("ProcessOutwardStatements failed with message {0}", ex.Message));
                }

                string errorMessage = ex.Message;

                if (ex.InnerException != null)
                {
                    errorMessage = ex.InnerException.Message;
                }

                // The code names this method, so a fault here is distinguishable from one raised
                // by the status update.
                throw new FaultException(new FaultReason(errorMessage), new FaultCode("OutwardStatementLiveRunService.ProcessOutwardStatements"));
            }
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
            try
            {
                // The nullable completion status is passed through unchanged, including null, and
                // errorText goes on without any check here.
                IOutwardStatementLiveRun outwardStatementLiveRun = ObjectFactory.Resolve<IOutwardStatementLiveRun>();
                outwardStatementLiveRun.UpdateBatchDetails(batchControlLogId, errorText, batchStatus, completionStatus);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error(string.Format("UpdateBatchDetails failed with message {0}", ex.Message));
                }

                string errorMessage = ex.Message;

                if (ex.InnerException != null)
                {
                    errorMessage = ex.InnerException.Message;
                }

                // Same single-level unwrapping as above: the inner message, if present, replaces
                // the outer one in the reason.
                throw new FaultException(new FaultReason(errorMessage), new FaultCode("OutwardStatementLiveRunService.UpdateBatchDetails"));
            }
        }

        /// <summary>
        /// Stop job
        /// </summary>
        /// <param name="batchControlLogId">The batch control log id</param>
        public void StopOutwardStatementLiveRunBatchProcess(long batchControlLogId)
        {
            try
            {
                IOutwardStatementLiveRun outwardStatementLiveRun = ObjectFactory.Resolve<IOutwardStatementLiveRun>();
                // Stopping is keyed by the batch control log id rather than by the statement run
                // id taken by the first two methods.
                outwardStatementLiveRun.StopOutwardStatementLiveRunBatchProcess(batchControlLogId);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error(string.Format("Stop Outward Statement Run live failed with message {0}", ex.Message));
                }

                string errorMessage = ex.Message;

                if (ex.InnerException != null)
                {
                    errorMessage = ex.InnerException.Message;
                }

                // The fault code names the stop operation, so a caller can tell a failed stop from
                // other failures.
                throw new FaultException(new FaultReason(errorMessage), new FaultCode("OutwardStatementLiveRunService.StopOutwardStatementLiveRunBatchProcess"));
            }
        }
    }
}
