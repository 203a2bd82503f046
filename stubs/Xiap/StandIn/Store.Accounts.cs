// Stand-in for the platform's database: the accounts records (ledger accounts, ledger items,
// statistics headers and their amount groups, exchange rates).
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework.Common.CurrencyService;
using Xiap.Framework.Common.Statistics;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<LedgerAccount> ledgerAccounts;
        [DataMember] private List<LedgerItem> ledgerItems;
        [DataMember] private List<StatisticsHeader> statisticsHeaders;
        [DataMember] private List<StatisticsAmountGroup> statisticsAmountGroups;
        [DataMember] private List<ExchangeRate> exchangeRates;

        public List<LedgerAccount> LedgerAccounts => Records(ref ledgerAccounts);
        public List<LedgerItem> LedgerItems => Records(ref ledgerItems);
        public List<StatisticsHeader> StatisticsHeaders => Records(ref statisticsHeaders);
        public List<StatisticsAmountGroup> StatisticsAmountGroups => Records(ref statisticsAmountGroups);
        public List<ExchangeRate> ExchangeRates => Records(ref exchangeRates);
    }
}
