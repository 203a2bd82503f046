// Stand-in for the platform's database: the accounting records (companies, ledger postings, statements,
// period ends, trial balances, earnings extracts, LDR logs).
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework.Common;
using Xiap.Framework.Common.PeriodEndProcessing;
using Xiap.Framework.Common.TrialBalanceProcessing;
using Xiap.LDR;
using Xiap.UW.Data.Repository;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<AccCompany> accCompanies;
        [DataMember] private List<LedgerPosting> ledgerPostings;
        [DataMember] private List<AccountTransaction> accountTransactions;
        [DataMember] private List<StatementRun> statementRuns;
        [DataMember] private List<StatementHeader> statementHeaders;
        [DataMember] private List<OutwardStatementRun> outwardStatementRuns;
        [DataMember] private List<OutwardStatementGroup> outwardStatementGroups;
        [DataMember] private List<ExternalGLExtractLog> externalGLExtractLogs;
        [DataMember] private List<TrialBalanceControlLog> trialBalanceControlLogs;
        [DataMember] private List<TrialBalanceExtractDetail> trialBalanceExtractDetails;
        [DataMember] private List<PeriodEndRun> periodEndRuns;
        [DataMember] private List<EarningsExtractControlLog> earningsExtractControlLogs;
        [DataMember] private List<LDRExcludedPolicyLog> ldrExcludedPolicyLogs;
        [DataMember] private List<LDRExtractControlLog> ldrExtractControlLogs;

        public List<AccCompany> AccCompanies => Records(ref accCompanies);
        public List<LedgerPosting> LedgerPostings => Records(ref ledgerPostings);
        public List<AccountTransaction> AccountTransactions => Records(ref accountTransactions);
        public List<StatementRun> StatementRuns => Records(ref statementRuns);
        public List<StatementHeader> StatementHeaders => Records(ref statementHeaders);
        public List<OutwardStatementRun> OutwardStatementRuns => Records(ref outwardStatementRuns);
        public List<OutwardStatementGroup> OutwardStatementGroups => Records(ref outwardStatementGroups);
        public List<ExternalGLExtractLog> ExternalGLExtractLogs => Records(ref externalGLExtractLogs);
        public List<TrialBalanceControlLog> TrialBalanceControlLogs => Records(ref trialBalanceControlLogs);
        public List<TrialBalanceExtractDetail> TrialBalanceExtractDetails => Records(ref trialBalanceExtractDetails);
        public List<PeriodEndRun> PeriodEndRuns => Records(ref periodEndRuns);
        public List<EarningsExtractControlLog> EarningsExtractControlLogs => Records(ref earningsExtractControlLogs);
        public List<LDRExcludedPolicyLog> LDRExcludedPolicyLogs => Records(ref ldrExcludedPolicyLogs);
        public List<LDRExtractControlLog> LDRExtractControlLogs => Records(ref ldrExtractControlLogs);
    }
}
