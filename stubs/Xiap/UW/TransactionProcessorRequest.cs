// Stand-in for the platform's underwriting transaction-processor requests: the request records,
// their data object, and the control that maps a batch control log to its request.
using System;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;

namespace Xiap.UW.BusinessComponent
{
    public class UwTransactionProcessorRequest
    {
        public long UwTransactionProcessorRequestID { get; set; }

        /// <summary>The request the processor runs, as received.</summary>
        public string RequestData { get; set; }

        public bool IsResubmitted { get; set; }
    }
}

namespace Xiap.UW.Data
{
    [DataContract]
    public class UwTransactionProcessorRequestData
    {
        [DataMember] public long UwTransactionProcessorRequestID { get; set; }
        [DataMember] public string RequestData { get; set; }
        [DataMember] public bool IsResubmitted { get; set; }

        /// <summary>Copies the request's stored data.</summary>
        public void UpdateData(UwTransactionProcessorRequest request)
        {
            UwTransactionProcessorRequestID = request.UwTransactionProcessorRequestID;
            RequestData = request.RequestData;
        }

        /// <summary>Copies the request's processing state.</summary>
        public void UpdateFromBusinessComponent(UwTransactionProcessorRequest request)
        {
            IsResubmitted = request.IsResubmitted;
        }
    }
}

namespace Xiap.Framework.Common.TransactionProcessor
{
    /// <summary>Links a batch control log to the transaction-processor request it runs.</summary>
    public class TransactionProcessorControlLog
    {
        public long BatchControlLogID { get; set; }
        public long UwTransactionProcessorRequestID { get; set; }
    }

    public class TransactionProcessorControl
    {
        /// <summary>The request run by the batch; throws when the batch runs none.</summary>
        public long ResolveUwTransactionProcessorRequestID(long batchControlLogID)
        {
            var log = Store.Current.TransactionProcessorControlLogs.FirstOrDefault(l => l.BatchControlLogID == batchControlLogID);
            if (log == null)
            {
                throw new ArgumentException(string.Format("No transaction processor request for batch {0}", batchControlLogID));
            }

            return log.UwTransactionProcessorRequestID;
        }

        public void SetResubmitted(long batchControlLogID)
        {
            long requestID = ResolveUwTransactionProcessorRequestID(batchControlLogID);
            var request = Store.Current.UwTransactionProcessorRequests.FirstOrDefault(r => r.UwTransactionProcessorRequestID == requestID);
            if (request != null)
            {
                request.IsResubmitted = true;
                Store.Commit();
            }
        }

        /// <summary>The highest message level in the batch's error log, 0 when nothing is logged.</summary>
        public short GetControlLogErrorLevel(long batchControlLogID)
        {
            ResolveUwTransactionProcessorRequestID(batchControlLogID);
            var header = Store.Current.BatchErrorLogHeaders.FirstOrDefault(h => h.BatchControlLogID == batchControlLogID);
            return (short)((header == null ? null : header.BatchErrorLogDetail.Max(d => d.MessageLevel)) ?? 0);
        }
    }
}
