// Stand-in for the platform's batch control: the renewal requests of a renewal batch, on the
// store's records.
using System;
using System.Linq;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common
{
    public static partial class BatchControl
    {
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

        public static void UpdateRenewalCompletionStatus(long renewalControlLogId, StaticValues.CompletionStatus completionStatus)
        {
            Renewal(renewalControlLogId).CompletionStatus = (short)completionStatus;
            Store.Commit();
        }

        public static void UpdateRenewalTargetHeader(long renewalControlLogId, StaticValues.UnderwritingStage targetType, long targetHeaderId)
        {
            var renewal = Renewal(renewalControlLogId);
            renewal.TargetUnderwritingStage = (short)targetType;
            renewal.TargetHeaderID = targetHeaderId;
            Store.Commit();
        }

        private static RenewalControlLog Renewal(long renewalControlLogId)
        {
            var renewal = Store.Current.RenewalControlLogs.FirstOrDefault(r => r.RenewalControlLogID == renewalControlLogId);
            if (renewal == null)
            {
                throw new InvalidOperationException(string.Format("No renewal control log {0}", renewalControlLogId));
            }

            return renewal;
        }
    }
}
