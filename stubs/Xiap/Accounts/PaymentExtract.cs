// Stand-in for the platform's payment extract: the pay-to-schedule process submits extract
// batches for a search request, creates the batch's extract as a record of the store and takes
// it through processing, the external extract and the upload plugins. A record created inside an
// uncompleted TransactionScope is taken out again.
using System;
using System.Collections.Generic;
using System.Linq;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Accounts.BusinessLogic
{
    public class PaymentExtract
    {
        public long PaymentExtractID { get; set; }
        public long BatchControlLogID { get; set; }
        public long SearchRequestID { get; set; }
        public string Status { get; set; }
        public string UploadedBy { get; set; }
    }

    public interface IPaymentExtractProcess
    {
        void SubmitBatchRequest(long searchRequestId);
        void SubmitUpdateBatchRequest(long searchRequestId);
        void CreatePaymentExtracts(long batchControlLogId, long searchRequestId);
        void ProcessPaymentExtracts(long batchControlLogId);
        void RunExternalExtractProcess(long batchControlLogId);
        void RunUploadPlugin(long batchControlLogId, long searchRequestId);
        void UpdateBatchStatus(long batchControlLogId, StaticValues.BatchStatus batchStatus);
    }

    public interface IPaymentExtractUpload
    {
        string PluginName { get; }
    }

    [StandInFor(typeof(IPaymentExtractUpload))]
    public class PaymentFileUpload : IPaymentExtractUpload
    {
        public string PluginName => "PaymentFileUpload";
    }

    [StandInFor(typeof(IPaymentExtractProcess), "PayToSchedule")]
    public class PayToScheduleExtractProcess : IPaymentExtractProcess
    {
        public void SubmitBatchRequest(long searchRequestId)
        {
            Submit(searchRequestId, string.Empty);
        }

        public void SubmitUpdateBatchRequest(long searchRequestId)
        {
            Submit(searchRequestId, " (update)");
        }

        public void CreatePaymentExtracts(long batchControlLogId, long searchRequestId)
        {
            BatchControl.Batch(batchControlLogId);
            Invocations.SearchRequest(searchRequestId);
            var store = Store.Current;
            var extract = new PaymentExtract { PaymentExtractID = store.NextId(), BatchControlLogID = batchControlLogId, SearchRequestID = searchRequestId, Status = "Created" };
            lock (store)
            {
                store.PaymentExtracts.Add(extract);
            }

            StoreTransaction.OnRollback(() => store.PaymentExtracts.Remove(extract));
            Store.Commit();
        }

        public void ProcessPaymentExtracts(long batchControlLogId)
        {
            Move(batchControlLogId, "Created", "Processed");
        }

        public void RunExternalExtractProcess(long batchControlLogId)
        {
            Move(batchControlLogId, "Processed", "Extracted");
        }

        /// <summary>Hands the batch's extracted payments to every registered upload plugin.</summary>
        public void RunUploadPlugin(long batchControlLogId, long searchRequestId)
        {
            var plugins = string.Join(",", ObjectFactory.ResolveAll<IPaymentExtractUpload>().Select(p => p.PluginName));
            Extracts(batchControlLogId, "Extracted").Where(e => e.SearchRequestID == searchRequestId).ToList().ForEach(e => e.UploadedBy = plugins);
            Store.Commit();
        }

        public void UpdateBatchStatus(long batchControlLogId, StaticValues.BatchStatus batchStatus)
        {
            BatchControl.UpdateBatchStatus(batchControlLogId, batchStatus, null, false);
        }

        private static void Submit(long searchRequestId, string kind)
        {
            var search = Invocations.SearchRequest(searchRequestId);
            BatchControl.AddBatchEntry(StaticValues.BatchType.PayToSchedule, search.SearchRequestDescription + kind, searchRequestId.ToString(), StaticValues.BatchStatus.Unprocessed);
        }

        private static List<PaymentExtract> Extracts(long batchControlLogId, string status)
        {
            var extracts = Store.Current.PaymentExtracts.Where(e => e.BatchControlLogID == batchControlLogId && e.Status == status).ToList();
            if (extracts.Count == 0)
            {
                throw new InvalidOperationException(string.Format("No {0} payment extract in batch {1}", status.ToLower(), batchControlLogId));
            }

            return extracts;
        }

        private static void Move(long batchControlLogId, string from, string to)
        {
            foreach (var extract in Extracts(batchControlLogId, from))
            {
                extract.Status = to;
                StoreTransaction.OnRollback(() => extract.Status = from);
            }

            Store.Commit();
        }
    }
}
