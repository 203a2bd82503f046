/*
 * WCF contract for period end processing per accounting company. It covers submitting,
 * resubmitting, stopping and completing batch runs, and processing a request. It also exposes
 * individual steps: ledger reorganisation, automatic period advance, the year end revenue account
 * transfer, reports, deferred items, and custom processes named by reference. Most steps take the
 * same PeriodEndRequest and report success as a bool. Validation and period advance return lists
 * of MessageData instead.
 */
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.Framework.Common.PeriodEndProcessing;
using Xiap.Metadata.Data.Enums;
using System.Collections.Generic;
using Xiap.Framework.Data;

namespace TeldeLix.PeriodEndProcessing
{
    /// <summary>
    /// These known type registrations let PeriodEndRequest and PeriodEndResponse be serialized
    /// wherever the contract carries them.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(PeriodEndRequest))]
    [ServiceKnownType(typeof(PeriodEndResponse))]
    [XiapContractBehaviorAttribute]
    public interface IPeriodEndProcessService
    {
        [OperationContract]
        void SubmitBatchRequest(long searchRequestID);

        [OperationContract]
        void ReSubmitBatchRequest(long searchRequestID);

        [OperationContract]
        PeriodEndResponse ProcessPeriodEndRequest(PeriodEndRequest request);

        [OperationContract]
        void StopPeriodEndBatchProcess(long batchControlLogID);

        /// <summary>
        /// Run and batch status travel as plain short values, while completionStatus is a nullable
        /// enum and may be left null.
        /// </summary>
        [OperationContract]
        void CompletePeriodEndBatchProcess(string accComapnyCode, string transactionID, long periodEndRunID, short periodEndFinalStatus, long batchControlLogID, short batchStatus, StaticValues.CompletionStatus? completionStatus);

        /// <summary>
        /// WCF needs a distinct name for each operation in a contract, so this overload of
        /// SubmitBatchRequest is published as SubmitPeriodEndBatchRequest. Both behaviour arguments
        /// may be null.
        /// </summary>
        [OperationContract(Name = "SubmitPeriodEndBatchRequest")]
        void SubmitBatchRequest(long searchRequestId, StaticValues.AdvancePeriodBehaviour? periodBehaviour, StaticValues.BatchType? batchType);

        /// <summary>
        /// Returns ledger account IDs, and Invoke takes one such ID alongside a request, so each
        /// account can be handled in a separate call.
        /// </summary>
        [OperationContract]
        IEnumerable<long> InitialiseLedgerReorganisation(PeriodEndRequest request);

        [OperationContract]
        PeriodEndResponse Invoke(PeriodEndRequest request, long ledgerAccountID);

        [OperationContract]
        bool FinishLedgerReorganisation(PeriodEndRequest request);

        [OperationContract]
        bool ProcessAutoAdvancePeriod(PeriodEndRequest request);

        [OperationContract]
        bool ProcessYearEndRevenueAccountTransfer(PeriodEndRequest request);

        [OperationContract]
        bool ProcessCustomPeriodendProcess(string processRefereence, string accCompanyCode);

        /// <summary>
        /// The isReportingPeriod argument is nullable, while isAutoAdvance must always be given.
        /// </summary>
        [OperationContract]
        List<MessageData> AdvanceCurrentPeriod(string AccCompanyCode, bool? isReportingPeriod, bool isAutoAdvance);

        [OperationContract]
        bool ProcessReports(PeriodEndRequest request);

        [OperationContract]
        bool ProcessDeferredItems(PeriodEndRequest request);

        [OperationContract]
        List<MessageData> PreValidatePeriodEndRun(string accCompanyCode, StaticValues.AdvancePeriodBehaviour? periodBehaviour);
    }
}
