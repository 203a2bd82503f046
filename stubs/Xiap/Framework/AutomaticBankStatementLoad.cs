// Stand-in for the platform's automatic bank statement load: submitting adds the batch for a saved
// search and queues it for the platform's loader; stopping cancels the batch.
using System;
using System.Linq;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common
{
    public interface IAutomaticBankStatementLoadProcess
    {
        void SubmitBatchRequest(long searchRequestId);
        void StopBatchProcess(long batchControlLogId);
    }

    [StandInFor(typeof(IAutomaticBankStatementLoadProcess))]
    public class AutomaticBankStatementLoadProcess : IAutomaticBankStatementLoadProcess
    {
        private const string Receiver = "AutomaticBankStatementLoad";

        public void SubmitBatchRequest(long searchRequestId)
        {
            var searchRequest = Invocations.SearchRequest(searchRequestId);
            long batchControlLogId = BatchControl.AddBatchEntryWithErrorLog((short)BatchTypeEnum.AutomaticBankStatementLoad, searchRequest.SearchRequestDescription);
            Invocations.Send(Receiver, new InvocationArg("BatchControlLogID", batchControlLogId.ToString()), new InvocationArg("SearchRequestID", searchRequestId.ToString()));
        }

        /// <summary>Cancels the load batch; throws for an unknown batch or one of another type.</summary>
        public void StopBatchProcess(long batchControlLogId)
        {
            var log = Store.Current.BatchControlLogs.FirstOrDefault(b => b.BatchControlLogID == batchControlLogId);
            if (log == null || log.BatchType != (short)BatchTypeEnum.AutomaticBankStatementLoad)
            {
                throw new ArgumentException(string.Format("No automatic bank statement load batch {0}", batchControlLogId));
            }

            log.BatchStatus = (short)StaticValues.BatchStatus.Cancelled;
            Store.Commit();
        }
    }
}
