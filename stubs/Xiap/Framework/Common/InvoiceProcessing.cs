// Stand-in for the platform's invoice extract: a submitted extract is a batch of the store, each
// invoice request is recorded against its batch, and stopping cancels the batch.
using System.Runtime.Serialization;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common.InvoiceProcessing
{
    [DataContract]
    public class InvoiceExtractRequest
    {
        [DataMember] public long InvoiceExtractRequestID { get; set; }
        [DataMember] public long BatchControlLogID { get; set; }
        [DataMember] public string InvoiceReference { get; set; }
    }

    public interface IInvoiceExtractProcess
    {
        void SubmitBatchRequest(long searchRequestId);
        void ProcessInvoiceRequest(InvoiceExtractRequest request);
        void StopBatchProcess(long batchControlLogId);
    }

    [StandInFor(typeof(IInvoiceExtractProcess))]
    public class InvoiceExtractProcess : IInvoiceExtractProcess
    {
        public void SubmitBatchRequest(long searchRequestId)
        {
            BatchControl.AddSearchRequestBatchEntry(StaticValues.BatchType.InvoiceExtract, searchRequestId);
        }

        /// <summary>Records the request against its batch.</summary>
        public void ProcessInvoiceRequest(InvoiceExtractRequest request)
        {
            BatchControl.Batch(request.BatchControlLogID);
            var store = Store.Current;
            lock (store)
            {
                request.InvoiceExtractRequestID = store.NextId();
                store.InvoiceExtractRequests.Add(request);
            }

            Store.Commit();
        }

        public void StopBatchProcess(long batchControlLogId)
        {
            BatchControl.UpdateBatchStatus(batchControlLogId, StaticValues.BatchStatus.Cancelled, null, false);
        }
    }
}
