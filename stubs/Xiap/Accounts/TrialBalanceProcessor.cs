// Stand-in for the platform's trial balance processing. A submitted search request names the
// accounting company (AccCompanyCode); the batch's control log takes the company's current period.
// The worker then lists the company's ledger accounts, extracts each account's balance at that
// period, and totals the extract: the trial balance balances when debits equal credits.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Accounts.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common.TrialBalanceProcessing
{
    [DataContract]
    public class TrialBalanceRequest
    {
        [DataMember] public long BatchControlLogID { get; set; }
        [DataMember] public bool IsPeriodEndProcessing { get; set; }
    }

    [DataContract]
    public class TrialBalanceResponse
    {
        [DataMember] public List<long> LedgerAccountIDs { get; set; } = new List<long>();
    }

    [DataContract(Namespace = "")]
    public class TrialBalanceControlLog
    {
        [DataMember] public long TrialBalanceControlLogID { get; set; }
        [DataMember] public long BatchControlLogID { get; set; }
        [DataMember] public string AccCompanyCode { get; set; }
        [DataMember] public int Period { get; set; }
        [DataMember] public bool IsPeriodEnd { get; set; }
        [DataMember] public long? PeriodEndRunID { get; set; }
        [DataMember] public decimal TotalDebit { get; set; }
        [DataMember] public decimal TotalCredit { get; set; }
    }

    public class TrialBalanceExtractDetail
    {
        public long TrialBalanceControlLogID { get; set; }
        public long LedgerAccountID { get; set; }
        public decimal Balance { get; set; }
    }

    public interface ITrialBalanceProcessor
    {
        void SubmitBatchRequest(long searchRequestId);
        TrialBalanceResponse GetLedgerAccountsForTrialBalance(long batchControlLogID, bool isPeriodEnd);
        bool CreateTrialBalanceExtractDetails(long ledgerAccountID, bool isPeriodEnd);
        bool ProcessTrialBalance(bool isPeriodEnd, long batchControlLogID, bool isUpdateBatchControlOnly, long? periodEndRunID);
    }

    [StandInFor(typeof(ITrialBalanceProcessor))]
    public class TrialBalanceProcessor : ITrialBalanceProcessor
    {
        public void SubmitBatchRequest(long searchRequestId)
        {
            var request = Invocations.SearchRequest(searchRequestId);
            var company = AccCompany.Find(Invocations.Criterion(request, "AccCompanyCode"));
            long batchId = BatchControl.AddBatchEntry(StaticValues.BatchType.TrialBalance, request.SearchRequestDescription, searchRequestId.ToString(), StaticValues.BatchStatus.Submit);
            var store = Store.Current;
            lock (store)
            {
                store.TrialBalanceControlLogs.Add(new TrialBalanceControlLog { TrialBalanceControlLogID = store.NextId(), BatchControlLogID = batchId, AccCompanyCode = company.AccCompanyCode, Period = company.CurrentPeriod });
            }

            Invocations.Send("TrialBalance", new InvocationArg("BatchControlLogID", batchId), new InvocationArg("SearchRequestID", searchRequestId));
        }

        public TrialBalanceResponse GetLedgerAccountsForTrialBalance(long batchControlLogID, bool isPeriodEnd)
        {
            var log = ControlLog(batchControlLogID);
            log.IsPeriodEnd = isPeriodEnd;
            BatchControl.UpdateBatch(batchControlLogID, StaticValues.BatchStatus.InProgress, null, null);
            return new TrialBalanceResponse { LedgerAccountIDs = AccCompany.Find(log.AccCompanyCode).LedgerAccounts().Select(a => a.LedgerAccountID).ToList() };
        }

        /// <summary>Extracts the account's balance into the open trial balance of its company; false when there is none.</summary>
        public bool CreateTrialBalanceExtractDetails(long ledgerAccountID, bool isPeriodEnd)
        {
            var store = Store.Current;
            var account = store.LedgerAccounts.FirstOrDefault(a => a.LedgerAccountID == ledgerAccountID);
            var log = account == null ? null : store.TrialBalanceControlLogs.LastOrDefault(l => l.AccCompanyCode == account.AccCompanyCode && l.IsPeriodEnd == isPeriodEnd
                && BatchControl.Batch(l.BatchControlLogID).BatchStatus == (short)StaticValues.BatchStatus.InProgress);
            if (log == null)
            {
                return false;
            }

            lock (store)
            {
                store.TrialBalanceExtractDetails.RemoveAll(d => d.TrialBalanceControlLogID == log.TrialBalanceControlLogID && d.LedgerAccountID == ledgerAccountID);
                store.TrialBalanceExtractDetails.Add(new TrialBalanceExtractDetail { TrialBalanceControlLogID = log.TrialBalanceControlLogID, LedgerAccountID = ledgerAccountID, Balance = account.BalanceAt(log.Period) });
            }

            Store.Commit();
            return true;
        }

        /// <summary>Totals the extract (unless only the batch is to be updated) and completes the batch; true when it balances.</summary>
        public bool ProcessTrialBalance(bool isPeriodEnd, long batchControlLogID, bool isUpdateBatchControlOnly, long? periodEndRunID)
        {
            var log = ControlLog(batchControlLogID);
            log.PeriodEndRunID = periodEndRunID;
            if (!isUpdateBatchControlOnly)
            {
                var balances = Store.Current.TrialBalanceExtractDetails.Where(d => d.TrialBalanceControlLogID == log.TrialBalanceControlLogID).Select(d => d.Balance).ToList();
                log.IsPeriodEnd = isPeriodEnd;
                log.TotalDebit = balances.Where(b => b > 0).Sum();
                log.TotalCredit = -balances.Where(b => b < 0).Sum();
            }

            bool balanced = log.TotalDebit == log.TotalCredit;
            var completion = balanced ? StaticValues.CompletionStatus.Success : StaticValues.CompletionStatus.SucceededWithErrors;
            BatchControl.UpdateBatch(batchControlLogID, StaticValues.BatchStatus.Completed, (short)completion, balanced ? null : string.Format("Trial balance does not balance: debit {0}, credit {1}", log.TotalDebit, log.TotalCredit));
            return balanced;
        }

        private static TrialBalanceControlLog ControlLog(long batchControlLogID)
        {
            var log = Store.Current.TrialBalanceControlLogs.FirstOrDefault(l => l.BatchControlLogID == batchControlLogID);
            if (log == null)
            {
                throw new System.ArgumentException(string.Format("No trial balance for batch {0}", batchControlLogID));
            }

            return log;
        }
    }
}
