// Stand-in for the platform's accounts records: accounting companies and their periods, ledger
// postings (to the ledger accounts beside the ledger items), account transactions, statement runs
// and headers, outward statement runs and groups, all records of the store. Periods are yyyymm.
using System;
using System.Collections.Generic;
using System.Linq;
using Xiap.StandIn;

namespace Xiap.Accounts.BusinessComponent
{
    public class AccCompany
    {
        public string AccCompanyCode { get; set; }
        public int CurrentPeriod { get; set; }
        public int? ReportingPeriod { get; set; }

        /// <summary>The period after yyyymm.</summary>
        public static int NextPeriod(int period)
        {
            return period % 100 >= 12 ? (period / 100 + 1) * 100 + 1 : period + 1;
        }

        /// <summary>The company; throws for an unknown code.</summary>
        public static AccCompany Find(string accCompanyCode)
        {
            var company = Store.Current.AccCompanies.FirstOrDefault(c => c.AccCompanyCode == accCompanyCode);
            if (company == null)
            {
                throw new ArgumentException(string.Format("No accounting company '{0}'", accCompanyCode));
            }

            return company;
        }

        public List<LedgerAccount> LedgerAccounts()
        {
            return Store.Current.LedgerAccounts.Where(a => a.AccCompanyCode == AccCompanyCode).ToList();
        }
    }

    public class LedgerPosting
    {
        public long LedgerPostingID { get; set; }
        public long LedgerAccountID { get; set; }
        public int Period { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>An item on an account: inwards items go on statements, outwards items on outward statements.</summary>
    public class AccountTransaction
    {
        public long AccountTransactionID { get; set; }
        public string AccountCode { get; set; }
        public DateTime TransactionDate { get; set; }
        public decimal Amount { get; set; }
        public bool IsOutwards { get; set; }
        public bool IsPayment { get; set; }
        public bool IsAllocated { get; set; }
        public long? StatementHeaderID { get; set; }
        public long? OutwardStatementGroupID { get; set; }
    }

    public class StatementRun
    {
        public long StatementRunID { get; set; }
        public long BatchControlLogID { get; set; }
        public string StatementTypeCode { get; set; }
        public DateTime StatementRunDate { get; set; }
        public short Status { get; set; }
        public short? ControlLogStatus { get; set; }
    }

    public class StatementHeader
    {
        public long StatementHeaderID { get; set; }
        public long? StatementRunID { get; set; }
        public string StatementTypeCode { get; set; }
        public DateTime StatementRunDate { get; set; }
        public string AccountCode { get; set; }
        public decimal Amount { get; set; }
        public bool IsAllocated { get; set; }

        public List<AccountTransaction> Items()
        {
            return Store.Current.AccountTransactions.Where(t => t.StatementHeaderID == StatementHeaderID).ToList();
        }
    }

    public class OutwardStatementRun
    {
        public long OutwardStatementRunID { get; set; }
        public long BatchControlLogID { get; set; }
        public string StatementTypeCode { get; set; }
        public DateTime RunDate { get; set; }
        public short Status { get; set; }
    }

    public class OutwardStatementGroup
    {
        public long OutwardStatementGroupID { get; set; }
        public long OutwardStatementRunID { get; set; }
        public string AccountCode { get; set; }
        public decimal Amount { get; set; }
        public long? StatementHeaderID { get; set; }
    }

    /// <summary>What an external ledger extract took: the postings of one company and period.</summary>
    public class ExternalGLExtractLog
    {
        public long BatchControlLogID { get; set; }
        public string AccCompanyCode { get; set; }
        public int AccountingPeriod { get; set; }
        public int LineCount { get; set; }
        public decimal Total { get; set; }
    }

    public class InvoiceHeader
    {
    }

    public class InvoiceDetail
    {
    }

    public interface ISettlementQuery
    {
    }
}
