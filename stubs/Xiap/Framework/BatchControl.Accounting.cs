// Stand-in for the platform's batch control, accounting part: completion of a batch, the LDR
// extract control log (which links LDR extract and return batches to an extract header UUID), and
// the batch detail updates the statement and period-end processes make.
using System;
using System.Linq;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common
{
    public class LDRExtractControlLog
    {
        public long LDRExtractControlLogID { get; set; }
        public long BatchControlLogID { get; set; }
        public string LDRExtractHeaderUUID { get; set; }
        public string FileName { get; set; }
        public string AccCompanyCode { get; set; }
        public string InsuranceMarketMemberCompanyCode { get; set; }
        public string ProductCode { get; set; }
    }

    public static partial class BatchControl
    {
        /// <summary>True when the batch has completed; throws for an unknown batch.</summary>
        public static bool IsBatchCompletedForExtract(long batchControlLogId)
        {
            return Batch(batchControlLogId).BatchStatus == (short)StaticValues.BatchStatus.Completed;
        }

        /// <summary>The control log entry of the UUID whose batch is of the given type, or null.</summary>
        public static LDRExtractControlLog GetLDRExtractControlLogEntry(Guid ldrExtractHeaderUUID, StaticValues.BatchType batchType)
        {
            var store = Store.Current;
            return store.LDRExtractControlLogs.FirstOrDefault(e => Guid.TryParse(e.LDRExtractHeaderUUID, out Guid uuid) && uuid == ldrExtractHeaderUUID
                && store.BatchControlLogs.Any(b => b.BatchControlLogID == e.BatchControlLogID && b.BatchType == (short)batchType));
        }

        public static void AddLDRExtractControlLogEntry(long batchControlLogId, string ldrExtractHeaderUUID, string fileName, string accCompanyCode, string insuranceMarketMemberCompanyCode, string productCode)
        {
            var store = Store.Current;
            var entry = new LDRExtractControlLog
            {
                LDRExtractControlLogID = store.NextId(),
                BatchControlLogID = batchControlLogId,
                LDRExtractHeaderUUID = ldrExtractHeaderUUID,
                FileName = fileName,
                AccCompanyCode = accCompanyCode,
                InsuranceMarketMemberCompanyCode = insuranceMarketMemberCompanyCode,
                ProductCode = productCode
            };
            lock (store)
            {
                store.LDRExtractControlLogs.Add(entry);
            }

            StoreTransaction.OnRollback(() => store.LDRExtractControlLogs.Remove(entry));
            Store.Commit();
        }

        /// <summary>Sets the batch's status (and completion status when given) and logs the error text, if any.</summary>
        internal static void UpdateBatch(long batchControlLogId, StaticValues.BatchStatus batchStatus, short? completionStatus, string errorText)
        {
            var batch = Batch(batchControlLogId);
            lock (Store.Current)
            {
                batch.BatchStatus = (short)batchStatus;
                batch.CompletionStatus = completionStatus ?? batch.CompletionStatus;
            }

            if (!string.IsNullOrEmpty(errorText))
            {
                AddErrorLogDetail(ErrorLogHeader(batchControlLogId).BatchErrorLogHeaderID, StaticValues.MessageLevel.Error, errorText, null);
            }

            Store.Commit();
        }
    }
}
