// Stand-in for the platform's statistics entities: statistics headers (one per posted
// transaction) with their amount groups, records of the store.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.StandIn;

namespace Xiap.Framework.Common.Statistics
{
    public class StatisticsHeader
    {
        public long StatisticsHeaderID { get; set; }
        public string TransactionTypeCode { get; set; }

        [IgnoreDataMember]
        public IEnumerable<StatisticsAmountGroup> StatisticsAmountGroups => Store.Current.StatisticsAmountGroups.Where(g => g.StatisticsHeaderID == StatisticsHeaderID).ToList();
    }

    public class StatisticsAmountGroup
    {
        public long StatisticsHeaderID { get; set; }

        /// <summary>A StaticValues.ExchangeRateOperand value: how the rate turns original into base amounts.</summary>
        public short? OriginalToBaseExchangeRateOperand { get; set; }
        public decimal? OriginalToBaseExchangeRate { get; set; }
    }

    public interface IStatsEntities
    {
        /// <summary>The statistics header, or null.</summary>
        StatisticsHeader GetStatisticsHeader(long statisticsHeaderID);
    }

    [StandInFor(typeof(IStatsEntities))]
    public class StatsEntities : IStatsEntities
    {
        public StatisticsHeader GetStatisticsHeader(long statisticsHeaderID)
        {
            return Store.Current.StatisticsHeaders.FirstOrDefault(h => h.StatisticsHeaderID == statisticsHeaderID);
        }
    }
}
