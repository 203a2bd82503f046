// Stand-in for the platform's earnings extract repository: the criteria of a total earnings batch
// are kept in the store under the batch, for the worker that runs it.
using System.Collections.Generic;
using System.Linq;
using Xiap.Framework;
using Xiap.StandIn;

namespace Xiap.UW.Data.Repository
{
    public class EarningsExtractCriterion
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class EarningsExtractControlLog
    {
        public long BatchControlLogID { get; set; }
        public List<EarningsExtractCriterion> Criteria { get; set; }
    }

    public interface IEarningsExtractRepository
    {
        void AddEarningsExtractControlLog(long batchControlLogId, Dictionary<string, string> criteria);
    }

    [StandInFor(typeof(IEarningsExtractRepository))]
    public class EarningsExtractRepository : IEarningsExtractRepository
    {
        public void AddEarningsExtractControlLog(long batchControlLogId, Dictionary<string, string> criteria)
        {
            var store = Store.Current;
            var log = new EarningsExtractControlLog
            {
                BatchControlLogID = batchControlLogId,
                Criteria = criteria.Select(c => new EarningsExtractCriterion { Name = c.Key, Value = c.Value }).ToList()
            };
            lock (store)
            {
                store.EarningsExtractControlLogs.Add(log);
            }

            StoreTransaction.OnRollback(() => store.EarningsExtractControlLogs.Remove(log));

            Store.Commit();
        }
    }
}
