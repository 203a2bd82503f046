// Stand-in for the platform's batch control: the error-log details, batch status, renewal requests of
// a renewal batch and the queue housekeeping, all on the store's records.
using System;
using System.Linq;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common
{
    public static partial class BatchControl
    {
        /// <summary>The batch's error-log header ID; throws when the batch has none.</summary>
        public static long GetBatchErrorLogHeaderID(long batchControlLogId)
        {
            var header = Store.Current.BatchErrorLogHeaders.FirstOrDefault(h => h.BatchControlLogID == batchControlLogId);
            if (header == null)
            {
                throw new InvalidOperationException(string.Format("No error log for batch control log {0}", batchControlLogId));
            }

            return header.BatchErrorLogHeaderID;
        }

        /// <summary>The batch's error-log header, added when the batch has none yet.</summary>
        internal static BatchErrorLogHeader ErrorLogHeader(long batchControlLogId)
        {
            var store = Store.Current;
            lock (store)
            {
                var header = store.BatchErrorLogHeaders.FirstOrDefault(h => h.BatchControlLogID == batchControlLogId);
                if (header == null)
                {
                    header = new BatchErrorLogHeader { BatchErrorLogHeaderID = store.NextId(), BatchControlLogID = batchControlLogId };
                    store.BatchErrorLogHeaders.Add(header);
                }

                return header;
            }
        }

        /// <summary>Adds a message to an error log; returns the detail's ID.</summary>
        public static long AddErrorLogDetail(long batchErrorLogHeaderId, StaticValues.MessageLevel messageLevel, string message, string messageAlias)
        {
            var store = Store.Current;
            if (!store.BatchErrorLogHeaders.Any(h => h.BatchErrorLogHeaderID == batchErrorLogHeaderId))
            {
                throw new InvalidOperationException(string.Format("No batch error log header {0}", batchErrorLogHeaderId));
            }

            var detail = new BatchErrorLogDetail { BatchErrorLogDetailID = store.NextId(), BatchErrorLogHeaderID = batchErrorLogHeaderId, MessageLevel = (short)messageLevel, Message = message, MessageAlias = messageAlias };
            lock (store)
            {
                store.BatchErrorLogDetails.Add(detail);
            }

            Store.Commit();
            return detail.BatchErrorLogDetailID;
        }

        /// <summary>Writes the batch status and, when asked, its completion status.</summary>
        public static void UpdateBatchStatus(long batchControlLogId, StaticValues.BatchStatus batchStatus, StaticValues.CompletionStatus? completionStatus, bool updateCompletionStatus)
        {
            var log = Batch(batchControlLogId);
            log.BatchStatus = (short)batchStatus;
            if (updateCompletionStatus)
            {
                log.CompletionStatus = (short?)completionStatus;
            }

            Store.Commit();
        }

        /// <summary>True when a batch of the type is in progress.</summary>
        public static bool IsBatchInProgress(short batchType)
        {
            return Store.Current.BatchControlLogs.Any(b => b.BatchType == batchType && b.BatchStatus == (short)StaticValues.BatchStatus.InProgress);
        }

        /// <summary>Removes the queued messages of the contract sent from one service to the other under the message type (the queue).</summary>
        public static void ClearTransferMessages(string contract, string fromService, string toService, string msgQueue)
        {
            var store = Store.Current;
            lock (store)
            {
                store.QueuedMessages.RemoveAll(m => m.Contract == contract && m.SendService == fromService && m.ReceiveService == toService && m.MessageType == msgQueue);
            }

            Store.Commit();
        }

        /// <summary>Adds a renewal request for the header to the renewal batch.</summary>
        public static void AddRenewalRequest(long batchControlLogId, StaticValues.UnderwritingStage underwritingStage, long headerId)
        {
            var store = Store.Current;
            lock (store)
            {
                store.RenewalControlLogs.Add(new RenewalControlLog { RenewalControlLogID = store.NextId(), BatchControlLogID = batchControlLogId, SourceUnderwritingStage = (short)underwritingStage, SourceHeaderID = headerId });
            }

            Store.Commit();
        }

        /// <summary>The ID of the batch's first renewal request not completed yet; 0 when none is left.</summary>
        public static long GetNextRenewalControlLogID(long batchControlLogId)
        {
            Batch(batchControlLogId);
            var next = Store.Current.RenewalControlLogs.Where(r => r.BatchControlLogID == batchControlLogId && r.CompletionStatus == null).OrderBy(r => r.RenewalControlLogID).FirstOrDefault();
            return next == null ? 0 : next.RenewalControlLogID;
        }

        public static void UpdateRenewalCompletionStatus(long renewalControlLogId, StaticValues.CompletionStatus completionStatus)
        {
            Renewal(renewalControlLogId).CompletionStatus = (short)completionStatus;
            Store.Commit();
        }

        public static void UpdateRenewalStatus(long renewalControlLogId, StaticValues.AutomaticRenewalStatus automaticRenewalStatus, StaticValues.CompletionStatus? completionStatus, StaticValues.UnderwritingStage? targetType, long? targetHeaderId)
        {
            var renewal = Renewal(renewalControlLogId);
            renewal.AutomaticRenewalStatus = (short)automaticRenewalStatus;
            renewal.CompletionStatus = (short?)completionStatus;
            renewal.TargetUnderwritingStage = (short?)targetType;
            renewal.TargetHeaderID = targetHeaderId;
            Store.Commit();
        }

        public static void UpdateRenewalTargetHeader(long renewalControlLogId, StaticValues.UnderwritingStage targetType, long targetHeaderId)
        {
            var renewal = Renewal(renewalControlLogId);
            renewal.TargetUnderwritingStage = (short)targetType;
            renewal.TargetHeaderID = targetHeaderId;
            Store.Commit();
        }

        internal static BatchControlLog Batch(long batchControlLogId)
        {
            var log = Store.Current.BatchControlLogs.FirstOrDefault(b => b.BatchControlLogID == batchControlLogId);
            if (log == null)
            {
                throw new InvalidOperationException(string.Format("No batch control log {0}", batchControlLogId));
            }

            return log;
        }

        /// <summary>The renewal request; a detached one when there is none, so an update of an unknown ID changes nothing.</summary>
        private static RenewalControlLog Renewal(long renewalControlLogId)
        {
            return Store.Current.RenewalControlLogs.FirstOrDefault(r => r.RenewalControlLogID == renewalControlLogId) ?? new RenewalControlLog();
        }
    }
}
