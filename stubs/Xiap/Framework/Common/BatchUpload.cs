// Stand-in for the platform's uploaded-file batches: the claim batch upload opens a batch for
// the file, keeps each transaction of it as a record of the store and closes the batch with the
// completion status. The contexts carry the batch's state to the caller and back.
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common
{
    public enum ScheduledTaskResult
    {
        ExecutedSuccessfully
    }
}

namespace Xiap.Framework.Common.BatchUpload
{
    [DataContract]
    public class BatchUploadContext
    {
        [DataMember] public long BatchControlLogID { get; set; }
        [DataMember] public string FileName { get; set; }
        [DataMember] public string FileUniqueIdentifier { get; set; }
        [DataMember] public string ProcessingDetailsCode { get; set; }
    }

    [DataContract]
    public class BatchUploadTransactionContext
    {
        [DataMember] public long BatchUploadTransactionID { get; set; }
    }

    public class BatchUploadTransaction
    {
        public long BatchUploadTransactionID { get; set; }
        public long BatchControlLogID { get; set; }
        public string Transaction { get; set; }
        public bool Completed { get; set; }
    }

    public interface IBatchUploadControl
    {
        BatchUploadContext StartBatchProcessing(string fileName, bool validFile, string description, string fileUniqueIdentifier, string processingDetailsCode);
        BatchUploadTransactionContext StartTransactionProcessing(BatchUploadContext batchUploadContext, string transaction);
        void EndTransactionProcessing(BatchUploadContext batchUploadContext, BatchUploadTransactionContext batchUploadTransactionContext);
        void EndBatchProcessing(BatchUploadContext batchUploadContext, StaticValues.CompletionStatus completionStatus);
    }

    [StandInFor(typeof(IBatchUploadControl), "ClaimBatchUpload")]
    public class ClaimBatchUploadControl : IBatchUploadControl
    {
        /// <summary>Opens an in-progress batch for the file; an invalid file is logged as an error of the batch.</summary>
        public BatchUploadContext StartBatchProcessing(string fileName, bool validFile, string description, string fileUniqueIdentifier, string processingDetailsCode)
        {
            long batchControlLogId = BatchControl.AddBatchEntryWithErrorLog((short)StaticValues.BatchType.ClaimBatchUpload, description);
            Store.Current.BatchControlLogs.Single(b => b.BatchControlLogID == batchControlLogId).BatchParameters = fileName;
            BatchControl.UpdateBatchStatus(batchControlLogId, StaticValues.BatchStatus.InProgress, null, false);
            if (!validFile)
            {
                BatchControl.AddErrorLogDetail(BatchControl.GetBatchErrorLogHeaderID(batchControlLogId), StaticValues.MessageLevel.Error, "Invalid file " + fileName, null);
            }

            return new BatchUploadContext { BatchControlLogID = batchControlLogId, FileName = fileName, FileUniqueIdentifier = fileUniqueIdentifier, ProcessingDetailsCode = processingDetailsCode };
        }

        public BatchUploadTransactionContext StartTransactionProcessing(BatchUploadContext batchUploadContext, string transaction)
        {
            var store = Store.Current;
            var record = new BatchUploadTransaction { BatchUploadTransactionID = store.NextId(), BatchControlLogID = batchUploadContext.BatchControlLogID, Transaction = transaction };
            lock (store)
            {
                store.BatchUploadTransactions.Add(record);
            }

            Store.Commit();
            return new BatchUploadTransactionContext { BatchUploadTransactionID = record.BatchUploadTransactionID };
        }

        public void EndTransactionProcessing(BatchUploadContext batchUploadContext, BatchUploadTransactionContext batchUploadTransactionContext)
        {
            Store.Current.BatchUploadTransactions.Single(t => t.BatchUploadTransactionID == batchUploadTransactionContext.BatchUploadTransactionID && t.BatchControlLogID == batchUploadContext.BatchControlLogID).Completed = true;
            Store.Commit();
        }

        public void EndBatchProcessing(BatchUploadContext batchUploadContext, StaticValues.CompletionStatus completionStatus)
        {
            BatchControl.UpdateBatchStatus(batchUploadContext.BatchControlLogID, StaticValues.BatchStatus.Completed, completionStatus, true);
        }
    }
}
