// Stand-in for the platform's batch control: a batch entry that comes with its error-log header.
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common
{
    public static partial class BatchControl
    {
        /// <summary>Adds an unprocessed batch control log entry with an empty error log; returns its BatchControlLogID.</summary>
        public static long AddBatchEntryWithErrorLog(short batchType, string description)
        {
            long batchControlLogId = AddBatchEntry((StaticValues.BatchType)batchType, description, null, StaticValues.BatchStatus.Unprocessed);
            ErrorLogHeader(batchControlLogId);
            Store.Commit();
            return batchControlLogId;
        }
    }
}
