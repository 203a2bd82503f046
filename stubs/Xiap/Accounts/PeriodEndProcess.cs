// Stand-in for the platform's period-end processing. A submitted search request names the
// accounting company (AccCompanyCode); the run closes the company's current period. Its steps:
// ledger reorganisation (each account's balance is brought forward), the year-end transfer of the
// revenue accounts into the retained earnings account (December only), advancing the periods, and
// the completion of the run and its batch. Steps without data of their own are logged on the run.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework.Data;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common.PeriodEndProcessing
{
    [DataContract]
    public class PeriodEndRequest
    {
        [DataMember] public long PeriodEndRunID { get; set; }
    }

    [DataContract]
    public class PeriodEndResponse
    {
        [DataMember] public long PeriodEndRunID { get; set; }
        [DataMember] public bool IsSuccess { get; set; }
    }

    public class PeriodEndRun
    {
        public long PeriodEndRunID { get; set; }
        public long BatchControlLogID { get; set; }
        public long SearchRequestID { get; set; }
        public string AccCompanyCode { get; set; }
        public int Period { get; set; }
        public short? AdvancePeriodBehaviour { get; set; }
        public short Status { get; set; }
        public string TransactionID { get; set; }
        public List<string> Steps { get; set; } = new List<string>();
    }

    public interface IPeriodEndProcess
    {
        void SubmitBatchRequest(long searchRequestId);
        void SubmitBatchRequest(long searchRequestId, StaticValues.AdvancePeriodBehaviour? periodBehaviour, StaticValues.BatchType? batchType);
        void ReSubmittPeriodEndRequest(long searchRequestId);
        PeriodEndResponse ProcessPeriodEndRequest(PeriodEndRequest request);
        void StopPeriodEndBatchProcess(long batchControlLogID);
        IEnumerable<long> InitialiseReorganisationProcess(PeriodEndRequest request);
        PeriodEndResponse Invoke(PeriodEndRequest request, long ledgerAccountID);
        bool FinishReorganisationProcess(PeriodEndRequest request);
        bool ProcessAutoAdvancePeriod(PeriodEndRequest request);
        bool ProcessPeriodEndProcessingReports(PeriodEndRequest request);
        bool ProcessYearEndRevenueAccountTransfer(PeriodEndRequest request);
        List<MessageData> AdvanceCurrentPeriod(string accCompanyCode, bool? isReportingPeriod, bool isAutoAdvance);
        bool ProcessCustomPeriodendProcess(string processReference, string accCompanyCode);
        void CompletePeriodEndBatchProcess(string accCompanyCode, string transactionID, long periodEndRunID, short periodEndFinalStatus, long batchControlLogID, short batchStatus, StaticValues.CompletionStatus? completionStatus);
        bool ProcessDeferredItems(PeriodEndRequest request);
        List<MessageData> PreValidatePeriodEndRun(string accCompanyCode, StaticValues.AdvancePeriodBehaviour? periodBehaviour);
    }

    [StandInFor(typeof(IPeriodEndProcess))]
    public class PeriodEndProcess : IPeriodEndProcess
    {
        private static readonly short[] Closed = { (short)StaticValues.BatchStatus.Completed, (short)StaticValues.BatchStatus.Cancelled };

        public void SubmitBatchRequest(long searchRequestId)
        {
            SubmitBatchRequest(searchRequestId, null, null);
        }

        public void SubmitBatchRequest(long searchRequestId, StaticValues.AdvancePeriodBehaviour? periodBehaviour, StaticValues.BatchType? batchType)
        {
            var request = Invocations.SearchRequest(searchRequestId);
            var company = AccCompany.Find(Invocations.Criterion(request, "AccCompanyCode"));
            long batchId = BatchControl.AddBatchEntry(batchType ?? StaticValues.BatchType.PeriodEnd, request.SearchRequestDescription, searchRequestId.ToString(), StaticValues.BatchStatus.Submit);
            var store = Store.Current;
            var run = new PeriodEndRun
            {
                PeriodEndRunID = store.NextId(),
                BatchControlLogID = batchId,
                SearchRequestID = searchRequestId,
                AccCompanyCode = company.AccCompanyCode,
                Period = company.CurrentPeriod,
                AdvancePeriodBehaviour = (short?)periodBehaviour,
                Status = (short)StaticValues.BatchStatus.Submit
            };
            lock (store)
            {
                store.PeriodEndRuns.Add(run);
            }

            Queue(run);
        }

        /// <summary>Queues the latest run of the search request again.</summary>
        public void ReSubmittPeriodEndRequest(long searchRequestId)
        {
            var run = Store.Current.PeriodEndRuns.LastOrDefault(r => r.SearchRequestID == searchRequestId);
            if (run == null)
            {
                throw new System.ArgumentException(string.Format("No period-end run for search request {0}", searchRequestId));
            }

            run.Status = (short)StaticValues.BatchStatus.Submit;
            BatchControl.UpdateBatch(run.BatchControlLogID, StaticValues.BatchStatus.Submit, null, null);
            Queue(run);
        }

        public PeriodEndResponse ProcessPeriodEndRequest(PeriodEndRequest request)
        {
            var run = Run(request);
            run.Status = (short)StaticValues.BatchStatus.InProgress;
            BatchControl.UpdateBatch(run.BatchControlLogID, StaticValues.BatchStatus.InProgress, null, null);
            return new PeriodEndResponse { PeriodEndRunID = run.PeriodEndRunID, IsSuccess = true };
        }

        public void StopPeriodEndBatchProcess(long batchControlLogID)
        {
            foreach (var run in Store.Current.PeriodEndRuns.Where(r => r.BatchControlLogID == batchControlLogID))
            {
                run.Status = (short)StaticValues.BatchStatus.Cancelled;
            }

            BatchControl.UpdateBatch(batchControlLogID, StaticValues.BatchStatus.Cancelled, null, null);
        }

        public IEnumerable<long> InitialiseReorganisationProcess(PeriodEndRequest request)
        {
            return AccCompany.Find(Run(request).AccCompanyCode).LedgerAccounts().Select(a => a.LedgerAccountID).ToList();
        }

        /// <summary>Brings the account's balance at the run's period forward.</summary>
        public PeriodEndResponse Invoke(PeriodEndRequest request, long ledgerAccountID)
        {
            var run = Run(request);
            var account = Store.Current.LedgerAccounts.FirstOrDefault(a => a.LedgerAccountID == ledgerAccountID && a.AccCompanyCode == run.AccCompanyCode);
            if (account != null)
            {
                account.BroughtForwardBalance = account.BalanceAt(run.Period);
                account.BroughtForwardPeriod = run.Period;
                Store.Commit();
            }

            return new PeriodEndResponse { PeriodEndRunID = run.PeriodEndRunID, IsSuccess = account != null };
        }

        /// <summary>True when every account of the company has been brought forward for the run's period.</summary>
        public bool FinishReorganisationProcess(PeriodEndRequest request)
        {
            var run = Run(request);
            bool done = AccCompany.Find(run.AccCompanyCode).LedgerAccounts().All(a => a.BroughtForwardPeriod == run.Period);
            return done && Step(run, "LedgerReorganisation");
        }

        public bool ProcessAutoAdvancePeriod(PeriodEndRequest request)
        {
            var run = Run(request);
            var behaviour = (StaticValues.AdvancePeriodBehaviour?)run.AdvancePeriodBehaviour;
            if (behaviour == null || behaviour == StaticValues.AdvancePeriodBehaviour.DoNotAdvance)
            {
                return false;
            }

            AdvanceCurrentPeriod(run.AccCompanyCode, behaviour == StaticValues.AdvancePeriodBehaviour.AdvanceAccountingAndReportingPeriod, true);
            return Step(run, "AutoAdvancePeriod");
        }

        public bool ProcessPeriodEndProcessingReports(PeriodEndRequest request)
        {
            return Step(Run(request), "Reports");
        }

        /// <summary>In December, posts each revenue account's balance to the retained earnings account.</summary>
        public bool ProcessYearEndRevenueAccountTransfer(PeriodEndRequest request)
        {
            var run = Run(request);
            var accounts = AccCompany.Find(run.AccCompanyCode).LedgerAccounts().ToList();
            var retained = accounts.FirstOrDefault(a => a.IsRetainedEarningsAccount);
            if (run.Period % 100 != 12 || retained == null)
            {
                return false;
            }

            var store = Store.Current;
            lock (store)
            {
                foreach (var account in accounts.Where(a => a.IsRevenueAccount))
                {
                    decimal balance = account.BalanceAt(run.Period);
                    store.LedgerPostings.Add(new LedgerPosting { LedgerPostingID = store.NextId(), LedgerAccountID = account.LedgerAccountID, Period = run.Period, Amount = -balance });
                    store.LedgerPostings.Add(new LedgerPosting { LedgerPostingID = store.NextId(), LedgerAccountID = retained.LedgerAccountID, Period = run.Period, Amount = balance });
                }
            }

            return Step(run, "YearEndRevenueAccountTransfer");
        }

        /// <summary>Advances the company's accounting period (and its reporting period when asked).</summary>
        public List<MessageData> AdvanceCurrentPeriod(string accCompanyCode, bool? isReportingPeriod, bool isAutoAdvance)
        {
            var company = Store.Current.AccCompanies.FirstOrDefault(c => c.AccCompanyCode == accCompanyCode);
            if (company == null)
            {
                return new List<MessageData> { Invocations.Message("PeriodEndCompanyNotFound", accCompanyCode) };
            }

            company.CurrentPeriod = AccCompany.NextPeriod(company.CurrentPeriod);
            if (isReportingPeriod == true)
            {
                company.ReportingPeriod = company.ReportingPeriod == null ? company.CurrentPeriod : AccCompany.NextPeriod(company.ReportingPeriod.Value);
            }

            Store.Commit();
            return new List<MessageData> { Invocations.Message(isAutoAdvance ? "PeriodAutoAdvanced" : "PeriodAdvanced", accCompanyCode, company.CurrentPeriod) };
        }

        /// <summary>Logs the custom process on the company's open run; false when there is none.</summary>
        public bool ProcessCustomPeriodendProcess(string processReference, string accCompanyCode)
        {
            var run = Store.Current.PeriodEndRuns.LastOrDefault(r => r.AccCompanyCode == accCompanyCode && !Closed.Contains(r.Status));
            return run != null && Step(run, "Custom:" + processReference);
        }

        public void CompletePeriodEndBatchProcess(string accCompanyCode, string transactionID, long periodEndRunID, short periodEndFinalStatus, long batchControlLogID, short batchStatus, StaticValues.CompletionStatus? completionStatus)
        {
            var run = Run(new PeriodEndRequest { PeriodEndRunID = periodEndRunID });
            run.Status = periodEndFinalStatus;
            run.TransactionID = transactionID;
            BatchControl.UpdateBatch(batchControlLogID, (StaticValues.BatchStatus)batchStatus, (short?)completionStatus, null);
        }

        public bool ProcessDeferredItems(PeriodEndRequest request)
        {
            return Step(Run(request), "DeferredItems");
        }

        /// <summary>Errors for an unknown company or one with a run still open; empty when the run may start.</summary>
        public List<MessageData> PreValidatePeriodEndRun(string accCompanyCode, StaticValues.AdvancePeriodBehaviour? periodBehaviour)
        {
            var messages = new List<MessageData>();
            if (!Store.Current.AccCompanies.Any(c => c.AccCompanyCode == accCompanyCode))
            {
                messages.Add(Invocations.Message("PeriodEndCompanyNotFound", accCompanyCode));
            }
            else if (Store.Current.PeriodEndRuns.Any(r => r.AccCompanyCode == accCompanyCode && !Closed.Contains(r.Status)))
            {
                messages.Add(Invocations.Message("PeriodEndRunInProgress", accCompanyCode));
            }

            return messages;
        }

        private static PeriodEndRun Run(PeriodEndRequest request)
        {
            var run = Store.Current.PeriodEndRuns.FirstOrDefault(r => r.PeriodEndRunID == request.PeriodEndRunID);
            if (run == null)
            {
                throw new System.ArgumentException(string.Format("No period-end run {0}", request.PeriodEndRunID));
            }

            return run;
        }

        private static bool Step(PeriodEndRun run, string step)
        {
            lock (Store.Current)
            {
                run.Steps.Add(step);
            }

            Store.Commit();
            return true;
        }

        private static void Queue(PeriodEndRun run)
        {
            Invocations.Send("PeriodEnd", new InvocationArg("BatchControlLogID", run.BatchControlLogID), new InvocationArg("SearchRequestID", run.SearchRequestID), new InvocationArg("PeriodEndRunID", run.PeriodEndRunID));
        }
    }
}
