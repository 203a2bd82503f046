// Stand-in for the platform's accounts entities: ledger accounts of member companies and the
// ledger items posted to them, records of the store, with the queries and the default ledger
// account process the underwriting policy service calls, and the statement runs.
using System;
using System.Collections.Generic;
using System.Linq;
using Xiap.Framework;
using Xiap.Framework.Common.Statements;
using Xiap.Framework.Common.Statistics;
using Xiap.Framework.ProcessHandling;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Accounts.BusinessComponent
{
    public class LedgerAccount
    {
        public long LedgerAccountID { get; set; }
        public string InsuranceMarketMemberCompany { get; set; }

        /// <summary>The member name the account is kept for; null for every name of the company.</summary>
        public string InsuranceMarketMemberName { get; set; }

        public string AccCompanyCode { get; set; }
        public bool IsRevenueAccount { get; set; }
        public bool IsRetainedEarningsAccount { get; set; }
        public int? BroughtForwardPeriod { get; set; }
        public decimal BroughtForwardBalance { get; set; }

        /// <summary>The sum of the account's ledger postings up to and including the period (yyyymm).</summary>
        public decimal BalanceAt(int period)
        {
            return Store.Current.LedgerPostings.Where(p => p.LedgerAccountID == LedgerAccountID && p.Period <= period).Sum(p => p.Amount);
        }
    }

    public class LedgerItem
    {
        public long LedgerItemID { get; set; }
        public long LedgerAccountID { get; set; }
        public bool? IsEstimate { get; set; }
        public string AccountingCurrencyCode { get; set; }
        public string OriginalCurrencyCode { get; set; }
        public long? HeaderVersionID { get; set; }
        public long? SectionVersionID { get; set; }
        public long? SectionDetailVersionID { get; set; }
        public long? CoverageVersionID { get; set; }

        /// <summary>The header version of the outwards (RI) policy the item is ceded to, if any.</summary>
        public long? OutwardsHeaderVersionID { get; set; }
        public short? TreatyAccountPeriodYear { get; set; }
        public short? TreatyAccountPeriodFrequency { get; set; }
        public short? TreatyAccountPeriodOrdinal { get; set; }
        public decimal? ClosedAmountOriginal { get; set; }
        public decimal? CurrentOpenAmountAccounting { get; set; }
        public DateTime? SettlementDueDate { get; set; }
        public long? StatisticsHeaderID { get; set; }

        public StatisticsHeader AccountStatisticsHeader => Store.Current.StatisticsHeaders.FirstOrDefault(h => h.StatisticsHeaderID == StatisticsHeaderID);
    }

    public interface IAccountEntities : IDisposable
    {
        /// <summary>
        /// The estimate items in the original currency posted at those section detail versions
        /// (at section detail level: without a coverage), ceded to one of the outwards header
        /// versions when they are given, due on one of the search dates.
        /// </summary>
        IEnumerable<LedgerItem> GetEstimateLedgerItems(StaticValues.PolicyLinkLevel level, List<long> sectionDetailVersionIds, List<long> outwardsHeaderVersionIds, string originalCurrencyCode, DateTime[] searchDates);

        /// <summary>
        /// The open items of the ledger account in those currencies, posted at that version of the
        /// policy for that treaty account period.
        /// </summary>
        IEnumerable<LedgerItem> GetLedgerItemsForStatisticsReversal(long ledgerAccountID, string accountingCurrencyCode, string originalCurrencyCode, string headerReference, short treatyAccountPeriodYear, short treatyAccountPeriodFrequency, short treatyAccountPeriodOrdinal, long headerVersionID);

        /// <summary>Every statement run, latest first.</summary>
        List<StatementRunItem> GetStatementRuns();
    }

    [StandInFor(typeof(IAccountEntities), "IAccountEntities")]
    public class StoreAccountEntities : IAccountEntities
    {
        public IEnumerable<LedgerItem> GetEstimateLedgerItems(StaticValues.PolicyLinkLevel level, List<long> sectionDetailVersionIds, List<long> outwardsHeaderVersionIds, string originalCurrencyCode, DateTime[] searchDates)
        {
            var dates = (searchDates ?? new DateTime[0]).Select(d => d.Date).ToList();
            return Store.Current.LedgerItems
                .Where(li => li.IsEstimate == true
                             && li.OriginalCurrencyCode == originalCurrencyCode
                             && li.SectionDetailVersionID.HasValue && sectionDetailVersionIds.Contains(li.SectionDetailVersionID.Value)
                             && (level != StaticValues.PolicyLinkLevel.SectionDetail || li.CoverageVersionID == null)
                             && (outwardsHeaderVersionIds == null || (li.OutwardsHeaderVersionID.HasValue && outwardsHeaderVersionIds.Contains(li.OutwardsHeaderVersionID.Value)))
                             && li.SettlementDueDate.HasValue && dates.Contains(li.SettlementDueDate.Value.Date))
                .ToList();
        }

        public IEnumerable<LedgerItem> GetLedgerItemsForStatisticsReversal(long ledgerAccountID, string accountingCurrencyCode, string originalCurrencyCode, string headerReference, short treatyAccountPeriodYear, short treatyAccountPeriodFrequency, short treatyAccountPeriodOrdinal, long headerVersionID)
        {
            var store = Store.Current;
            bool ofPolicy = store.HeaderVersions.Any(v => v.HeaderVersionID == headerVersionID && v.Header != null && v.Header.HeaderReference == headerReference);
            return store.LedgerItems
                .Where(li => ofPolicy
                             && li.LedgerAccountID == ledgerAccountID
                             && li.HeaderVersionID == headerVersionID
                             && li.AccountingCurrencyCode == accountingCurrencyCode
                             && li.OriginalCurrencyCode == originalCurrencyCode
                             && li.TreatyAccountPeriodYear == treatyAccountPeriodYear
                             && li.TreatyAccountPeriodFrequency == treatyAccountPeriodFrequency
                             && li.TreatyAccountPeriodOrdinal == treatyAccountPeriodOrdinal
                             && li.CurrentOpenAmountAccounting.GetValueOrDefault() != 0)
                .ToList();
        }

        public List<StatementRunItem> GetStatementRuns()
        {
            return Store.Current.StatementRuns.OrderByDescending(r => r.StatementRunDate).ThenByDescending(r => r.StatementRunID)
                .Select(r => new StatementRunItem { StatementRunID = r.StatementRunID, StatementTypeCode = r.StatementTypeCode, LastRunDate = r.StatementRunDate, Status = (StaticValues.StatementRunStatus)r.Status }).ToList();
        }

        public void Dispose()
        {
        }
    }

    public class DefaultLedgerAccountRequest
    {
        public IBusinessComponent Component { get; set; }
        public DateTime TransactionDate { get; set; }
        public long HeaderID { get; set; }
        public string InsuranceMarketMemberCompany { get; set; }
        public string InsuranceMarketMemberName { get; set; }
        public DateTime SettlementActualDate { get; set; }
    }

    /// <summary>Finds the ledger account of the request's member company (and member name).</summary>
    public class DefaultLedgerAccountFromMemberCompany
    {
        /// <summary>The account kept for the member name, else the company's account for every name; null (with a message) when there is none.</summary>
        public long? Process(DefaultLedgerAccountRequest request, ProcessResultsCollection processResults)
        {
            var accounts = Store.Current.LedgerAccounts.Where(a => a.InsuranceMarketMemberCompany == request.InsuranceMarketMemberCompany).ToList();
            var account = accounts.FirstOrDefault(a => a.InsuranceMarketMemberName != null && a.InsuranceMarketMemberName == request.InsuranceMarketMemberName)
                          ?? accounts.FirstOrDefault(a => a.InsuranceMarketMemberName == null);
            if (account == null)
            {
                processResults.Add(new ProcessResult("DefaultLedgerAccount", string.Format("No ledger account for member company '{0}' and member name '{1}'", request.InsuranceMarketMemberCompany, request.InsuranceMarketMemberName)));
                return null;
            }

            return account.LedgerAccountID;
        }
    }
}
