/*
 * WCF contract for trial balance processing. A batch is submitted by search request ID. Ledger
 * accounts are fetched through a request and response pair, extract details are created per ledger
 * account ID, and a request is processed in full, each step reporting success as a bool.
 */
using System.ServiceModel;

using Xiap.Framework.Service;
using Xiap.Metadata.BusinessComponent;
using Xiap.Framework.Common.TrialBalanceProcessing;
using Xiap.Framework.Data;

namespace TeldeLix.TrialBalanceProcessing
{
    /// <summary>
    /// Known types let the request, response and TrialBalanceControlLog types be serialized where
    /// the contract carries them.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(TrialBalanceRequest))]
    [ServiceKnownType(typeof(TrialBalanceResponse))]
    [ServiceKnownType(typeof(TrialBalanceControlLog))]
    [XiapContractBehaviorAttribute]
    public interface ITrialBalanceService
    {
        [OperationContract]
        void SubmitBatchRequest(long searchRequestId);

        [OperationContract]
        TrialBalanceResponse GetLedgerAccountsForTrialBalance(TrialBalanceRequest trialBalanceRequest);

        [OperationContract]
        bool CreateTrialBalanceExtractDetails(long ledgerAccountID, bool isPeriodEndProcessing);

        /// <summary>
        /// The null default for periodEndRunID applies only when C# code compiled against this
        /// interface omits the argument.
        /// </summary>
        [OperationContract]
        bool ProcessTrialBalance(TrialBalanceRequest trialBalanceRequest, bool isUpdateBatchControlOnly, long? periodEndRunID = null);
    }
}
