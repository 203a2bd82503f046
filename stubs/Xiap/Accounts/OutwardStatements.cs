// Stand-in for the platform's outward statements. A run (a record of the store, with its batch,
// statement type and date) groups the open outwards items dated up to the run date, one group per
// account; the live run then puts each group on a statement header of the run's type.
using System;
using System.Linq;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Accounts.BusinessLogic
{
    public interface IOutwardStatementProcess
    {
        void CreateOutwardStatementGroups(long outwardStatementRunID);
        void UpdateOutwardStatementRunStatus(long outwardStatementRunID, StaticValues.StatementRunStatus status);
        void UpdateBatchDetails(long batchControlLogId, string errorText, StaticValues.BatchStatus batchStatus, StaticValues.CompletionStatus? completionStatus);
        void StopOutwardStatementRunBatchProcess(long batchControlLogId);
    }

    public interface IOutwardStatementLiveRun
    {
        void UpdateOutwardStatementRunStatus(long outwardStatementRunID, StaticValues.StatementRunStatus status);
        void ProcessOutwardStatements(long outwardStatementRunID);
        void UpdateBatchDetails(long batchControlLogId, string errorText, StaticValues.BatchStatus batchStatus, StaticValues.CompletionStatus? completionStatus);
        void StopOutwardStatementLiveRunBatchProcess(long batchControlLogId);
    }

    /// <summary>What both outward statement processes do to a run and its batch.</summary>
    public abstract class OutwardStatementRuns
    {
        public void UpdateOutwardStatementRunStatus(long outwardStatementRunID, StaticValues.StatementRunStatus status)
        {
            Run(outwardStatementRunID).Status = (short)status;
            Store.Commit();
        }

        public void UpdateBatchDetails(long batchControlLogId, string errorText, StaticValues.BatchStatus batchStatus, StaticValues.CompletionStatus? completionStatus)
        {
            BatchControl.UpdateBatch(batchControlLogId, batchStatus, (short?)completionStatus, errorText);
        }

        protected static void Stop(long batchControlLogId)
        {
            foreach (var run in Store.Current.OutwardStatementRuns.Where(r => r.BatchControlLogID == batchControlLogId))
            {
                run.Status = (short)StaticValues.StatementRunStatus.Stopped;
            }

            BatchControl.UpdateBatch(batchControlLogId, StaticValues.BatchStatus.Cancelled, null, null);
        }

        protected static OutwardStatementRun Run(long outwardStatementRunID)
        {
            var run = Store.Current.OutwardStatementRuns.FirstOrDefault(r => r.OutwardStatementRunID == outwardStatementRunID);
            if (run == null)
            {
                throw new ArgumentException(string.Format("No outward statement run {0}", outwardStatementRunID));
            }

            return run;
        }
    }

    [StandInFor(typeof(IOutwardStatementProcess))]
    public class OutwardStatementProcess : OutwardStatementRuns, IOutwardStatementProcess
    {
        public void CreateOutwardStatementGroups(long outwardStatementRunID)
        {
            var run = Run(outwardStatementRunID);
            var store = Store.Current;
            lock (store)
            {
                var open = store.AccountTransactions.Where(t => t.IsOutwards && t.OutwardStatementGroupID == null && t.StatementHeaderID == null && t.TransactionDate <= run.RunDate).ToList();
                foreach (var items in open.GroupBy(t => t.AccountCode))
                {
                    var group = new OutwardStatementGroup { OutwardStatementGroupID = store.NextId(), OutwardStatementRunID = run.OutwardStatementRunID, AccountCode = items.Key, Amount = items.Sum(t => t.Amount) };
                    store.OutwardStatementGroups.Add(group);
                    foreach (var item in items)
                    {
                        item.OutwardStatementGroupID = group.OutwardStatementGroupID;
                    }
                }

                run.Status = (short)StaticValues.StatementRunStatus.InProgress;
            }

            Store.Commit();
        }

        public void StopOutwardStatementRunBatchProcess(long batchControlLogId)
        {
            Stop(batchControlLogId);
        }
    }

    [StandInFor(typeof(IOutwardStatementLiveRun))]
    public class OutwardStatementLiveRun : OutwardStatementRuns, IOutwardStatementLiveRun
    {
        public void ProcessOutwardStatements(long outwardStatementRunID)
        {
            var run = Run(outwardStatementRunID);
            var store = Store.Current;
            lock (store)
            {
                foreach (var group in store.OutwardStatementGroups.Where(g => g.OutwardStatementRunID == run.OutwardStatementRunID && g.StatementHeaderID == null).ToList())
                {
                    var header = new StatementHeader { StatementHeaderID = store.NextId(), StatementTypeCode = run.StatementTypeCode, StatementRunDate = run.RunDate, AccountCode = group.AccountCode, Amount = group.Amount };
                    store.StatementHeaders.Add(header);
                    group.StatementHeaderID = header.StatementHeaderID;
                    foreach (var item in store.AccountTransactions.Where(t => t.OutwardStatementGroupID == group.OutwardStatementGroupID))
                    {
                        item.StatementHeaderID = header.StatementHeaderID;
                    }
                }

                run.Status = (short)StaticValues.StatementRunStatus.Completed;
            }

            Store.Commit();
        }

        public void StopOutwardStatementLiveRunBatchProcess(long batchControlLogId)
        {
            Stop(batchControlLogId);
        }
    }
}
