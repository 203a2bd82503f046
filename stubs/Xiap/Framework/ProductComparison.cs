// Stand-in for the platform's product comparison process: it runs a queued comparison batch or a
// modification batch (the batch ends completed, its completion status taken from what its error
// log holds) and keeps the report of a comparison batch.
using System;
using System.Linq;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common.ProductComparison
{
    /// <summary>The report of a comparison batch.</summary>
    public class ProductComparisonReport
    {
        public long BatchControlLogID { get; set; }
        public string Report { get; set; }
    }

    public interface IProductComparisonProcess
    {
        void RunProductComparison(long comparisonBatchControlLogId);
        void RunModificationEngine(long modificationBatchControlLogId);
        void UpdateReport(long comparisonBatchControlLogId, string report);
    }

    [StandInFor(typeof(IProductComparisonProcess))]
    public class ProductComparisonProcess : IProductComparisonProcess
    {
        public void RunProductComparison(long comparisonBatchControlLogId)
        {
            Run(Batch(comparisonBatchControlLogId, StaticValues.BatchType.ProductComparison));
        }

        public void RunModificationEngine(long modificationBatchControlLogId)
        {
            Run(Batch(modificationBatchControlLogId, StaticValues.BatchType.ProductModification));
        }

        /// <summary>Replaces the report of the comparison batch.</summary>
        public void UpdateReport(long comparisonBatchControlLogId, string report)
        {
            Batch(comparisonBatchControlLogId, StaticValues.BatchType.ProductComparison);
            var store = Store.Current;
            lock (store)
            {
                store.ProductComparisonReports.RemoveAll(r => r.BatchControlLogID == comparisonBatchControlLogId);
                store.ProductComparisonReports.Add(new ProductComparisonReport { BatchControlLogID = comparisonBatchControlLogId, Report = report });
            }

            Store.Commit();
        }

        private static BatchControlLog Batch(long batchControlLogId, StaticValues.BatchType batchType)
        {
            var log = Store.Current.BatchControlLogs.FirstOrDefault(b => b.BatchControlLogID == batchControlLogId);
            if (log == null || log.BatchType != (short)batchType)
            {
                throw new ArgumentException(string.Format("No {0} batch {1}", batchType, batchControlLogId));
            }

            return log;
        }

        private static void Run(BatchControlLog log)
        {
            short? level = log.BatchErrorLogHeader == null ? null : log.BatchErrorLogHeader.BatchErrorLogDetail.Max(d => d.MessageLevel);
            log.BatchStatus = (short)StaticValues.BatchStatus.Completed;
            log.CompletionStatus = (short)(level >= (short)StaticValues.MessageLevel.Error ? StaticValues.CompletionStatus.SucceededWithErrors
                : level >= (short)StaticValues.MessageLevel.Warning ? StaticValues.CompletionStatus.SucceededWithWarnings : StaticValues.CompletionStatus.Success);
            Store.Commit();
        }
    }
}
