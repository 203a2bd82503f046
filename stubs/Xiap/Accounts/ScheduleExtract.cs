// Stand-in for the platform's schedule extract records and their repository: schedule P&T and
// schedule F runs and the control-log rows linking a batch to its run, all records of the store.
using System;
using System.Collections.Generic;
using System.Linq;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework;
using Xiap.StandIn;

namespace Xiap.Accounts.BusinessComponent
{
    public class SchedulePAndTRun
    {
        public long SchedulePAndTRunID { get; set; }
        public string SchedulePAndTRunReference { get; set; }
        public string AccCompanyCode { get; set; }
        public string SchedulePAndTTypeCode { get; set; }
        public int? ExtractPeriodFrom { get; set; }
        public int? ExtractPeriodTo { get; set; }
    }

    public class ScheduleFRun
    {
        public long ScheduleFRunID { get; set; }
        public string ScheduleFType { get; set; }
        public string AccCompanyCode { get; set; }
        public string ScheduleFRunReference { get; set; }
        public short? ScheduleFRunStatus { get; set; }
        public short? AgingDateBasis { get; set; }
        public DateTime? ScheduleFRunDate { get; set; }
        public int? ScheduleFPeriodStart { get; set; }
        public int? ScheduleFPeriodEnd { get; set; }
        public int? AgingGraceDaysQS { get; set; }
        public int? AgingGraceDaysXL { get; set; }
        public int? AgingGraceDaysFC { get; set; }
        public bool? IsScheduleFAssumedDataExtracted { get; set; }
        public bool? IsScheduleFCededDataExtracted { get; set; }
    }

    /// <summary>Links a batch control log to the schedule run it extracts (RunID is a P&amp;T or an F run by Kind).</summary>
    public class ScheduleRunControlLog
    {
        public long BatchControlLogID { get; set; }
        public string Kind { get; set; }
        public long RunID { get; set; }
    }
}

namespace Xiap.Accounts.BusinessLogic.Repository
{
    public interface IScheduleExtractRepository : IDisposable
    {
        SchedulePAndTRun GetSchedulePAndTRun(long schedulePAndTRunID);
        SchedulePAndTRun AddSchedulePAndTRun();
        void AddSchedulePAndTRunControlLog(long batchControlLogID, long schedulePAndTRunID);
        long GetSchedulePAndTRunIDFromControlLog(long batchControlLogID);
        ScheduleFRun GetScheduleFRun(long scheduleFRunID);
        long GetScheduleFRunIDFromControlLog(long batchControlLogID);
        int SaveChanges();
    }

    [StandInFor(typeof(IScheduleExtractRepository))]
    public class ScheduleExtractRepository : IScheduleExtractRepository
    {
        private const string PAndT = "SchedulePAndT", F = "ScheduleF";
        private readonly List<SchedulePAndTRun> added = new List<SchedulePAndTRun>();

        public SchedulePAndTRun GetSchedulePAndTRun(long schedulePAndTRunID)
        {
            return Store.Current.SchedulePAndTRuns.FirstOrDefault(r => r.SchedulePAndTRunID == schedulePAndTRunID);
        }

        /// <summary>A new run, written to the store (and given its ID) by SaveChanges.</summary>
        public SchedulePAndTRun AddSchedulePAndTRun()
        {
            var run = new SchedulePAndTRun();
            added.Add(run);
            return run;
        }

        /// <summary>Written at once: no SaveChanges follows it.</summary>
        public void AddSchedulePAndTRunControlLog(long batchControlLogID, long schedulePAndTRunID)
        {
            var store = Store.Current;
            lock (store)
            {
                store.ScheduleRunControlLogs.Add(new ScheduleRunControlLog { BatchControlLogID = batchControlLogID, Kind = PAndT, RunID = schedulePAndTRunID });
            }

            Store.Commit();
        }

        /// <summary>The run of the batch, 0 when the batch has none.</summary>
        public long GetSchedulePAndTRunIDFromControlLog(long batchControlLogID)
        {
            return RunID(PAndT, batchControlLogID);
        }

        public ScheduleFRun GetScheduleFRun(long scheduleFRunID)
        {
            return Store.Current.ScheduleFRuns.FirstOrDefault(r => r.ScheduleFRunID == scheduleFRunID);
        }

        /// <summary>The run of the batch, 0 when the batch has none.</summary>
        public long GetScheduleFRunIDFromControlLog(long batchControlLogID)
        {
            return RunID(F, batchControlLogID);
        }

        public int SaveChanges()
        {
            var store = Store.Current;
            int count = added.Count;
            lock (store)
            {
                foreach (var run in added)
                {
                    run.SchedulePAndTRunID = store.NextId();
                    store.SchedulePAndTRuns.Add(run);
                }
            }

            added.Clear();
            Store.Commit();
            return count;
        }

        public void Dispose()
        {
            added.Clear();
        }

        private static long RunID(string kind, long batchControlLogID)
        {
            var log = Store.Current.ScheduleRunControlLogs.FirstOrDefault(l => l.Kind == kind && l.BatchControlLogID == batchControlLogID);
            return log == null ? 0 : log.RunID;
        }
    }
}
