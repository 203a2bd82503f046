/*
 * Exposes trial balance processing as a service over one ITrialBalanceProcessor, resolved from
 * ObjectFactory when each service instance is created and reused by all its methods. Each method
 * passes its arguments straight through, unpacking the batch control log id and period-end flag
 * from a TrialBalanceRequest where one is given. If the processor resolved to null, calls do
 * nothing and return null or false. Any exception is logged in full and rethrown as a
 * FaultException carrying only its outer message.
 */
namespace TeldeLix.TrialBalanceProcessing
{
    using System;
    using System.ServiceModel;
    using Xiap.Framework;
    using Xiap.Framework.Common.TrialBalanceProcessing;
    using Xiap.Framework.Logging;

    /// <summary>
    /// TrialBalanceService
    /// </summary>
    public class TrialBalanceService : ITrialBalanceService
    {
        /// <summary>
        /// logger
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// trialBalanceProcessor
        /// </summary>
        private ITrialBalanceProcessor trialBalanceProcessor = ObjectFactory.Resolve<ITrialBalanceProcessor>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TrialBalanceService" /> class
        /// </summary>
        public TrialBalanceService()
        {
        }

        /// <summary>
        /// Submit Batch Request
        /// </summary>
        /// <param name="trialBalanceControlLogID">trialBalanceControlLogID parameter</param>
        public void SubmitBatchRequest(long trialBalanceControlLogID)
        {
            try
            {
                // With no processor the request is dropped without any error reaching the caller.
                if (this.trialBalanceProcessor != null)
                {
                    this.trialBalanceProcessor.SubmitBatchRequest(trialBalanceControlLogID);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Only the outer message reaches the client; inner exception detail survives only
                // in the log entry written above.
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Get LedgerAccounts For TrialBalance
        /// </summary>
        /// <param name="trialBalanceRequest">trialBalanceRequest parameter</param>
        /// <returns>trialBalanceResponse</returns>
        public TrialBalanceResponse GetLedgerAccountsForTrialBalance(TrialBalanceRequest trialBalanceRequest)
        {
            try
            {
                if (this.trialBalanceProcessor != null)
                {
                    // A null request fails on this dereference inside the try, so it reaches the
                    // caller as a FaultException, not as a null return.
                    return this.trialBalanceProcessor.GetLedgerAccountsForTrialBalance(trialBalanceRequest.BatchControlLogID, trialBalanceRequest.IsPeriodEndProcessing);
                }

                // Null here means no processor was available, not that no ledger accounts were
                // found.
                return null;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Create TrialBalanceExtractDetails
        /// </summary>
        /// <param name="ledgerAccountID">ledgerAccountID parameter</param> 
        /// <param name="isPeriodEndProcessing">isPeriodEndProcessing parameter</param>
        /// <returns>returns bool</returns>
        public bool CreateTrialBalanceExtractDetails(long ledgerAccountID, bool isPeriodEndProcessing)
        {
            try
            {
                if (this.trialBalanceProcessor != null)
                {
                    // The processor's result is returned as is, so true or false comes from it
                    // whenever a processor exists.
                    return this.trialBalanceProcessor.CreateTrialBalanceExtractDetails(ledgerAccountID, isPeriodEndProcessing);
                }

                // False is returned both when no processor exists and when the processor itself
                // returns false, so callers cannot tell these cases apart.
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Process TrialBalance
        /// </summary>
        /// <param name="trialBalanceRequest">trialBalanceRequest pram</param>
        /// <param name="isUpdateBatchControlOnly">if set to <c>true</c> [is update batch control only].</param>
        /// <param name="periodEndRunID">The periodEndRunID param</param>
        public bool ProcessTrialBalance(TrialBalanceRequest trialBalanceRequest, bool isUpdateBatchControlOnly, long? periodEndRunID = null)
        {
            try
            {
                if (this.trialBalanceProcessor != null)
                {
                    // The processor takes the period-end flag before the batch control log id, the
                    // reverse of the order used for ledger accounts above; periodEndRunID stays
                    // null unless the caller supplies it.
                    return this.trialBalanceProcessor.ProcessTrialBalance(trialBalanceRequest.IsPeriodEndProcessing, trialBalanceRequest.BatchControlLogID, isUpdateBatchControlOnly, periodEndRunID);
                }

                // As above, false covers both a missing processor and a false result from the
                // processor.
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // A null request also ends here, through the dereference above, as a fault with
                // the outer message.
                throw new FaultException(ex.Message);
            }
        }
    }
}
