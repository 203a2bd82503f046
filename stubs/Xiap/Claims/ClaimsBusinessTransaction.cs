// Stand-in for the platform's claim business transactions: a new event on a claim, written to
// the store by Complete().
using System;
using System.Linq;
using Xiap.Claims.BusinessComponent;
using Xiap.StandIn;

namespace Xiap.Claims.BusinessTransaction
{
    public abstract class ClaimsBusinessTransaction
    {
        public abstract void Complete();
    }

    public class CreateEvent : ClaimsBusinessTransaction
    {
        private bool completed;

        internal CreateEvent(ClaimEvent claimEvent)
        {
            ClaimEvent = claimEvent;
        }

        public ClaimEvent ClaimEvent { get; }

        public override void Complete()
        {
            if (completed)
            {
                return;
            }

            var store = Store.Current;
            lock (store)
            {
                ClaimEvent.ClaimEventID = store.NextId();
                store.ClaimEvents.Add(ClaimEvent);
            }

            completed = true;
            Store.Commit();
        }
    }

    public static class ClaimsBusinessTransactionFactory
    {
        /// <summary>Opens a transaction holding a new event of the type on the claim with that reference.</summary>
        public static ClaimsBusinessTransaction CreateEvent(string claimReference, bool claimReferenceOnly, long? claimTransactionHeaderID, long? productPackVersionID, string eventTypeCode)
        {
            var header = Store.Current.ClaimHeaders.FirstOrDefault(h => h.ClaimReference == claimReference);
            if (header == null)
            {
                throw new InvalidOperationException(string.Format("Claim {0} does not exist", claimReference));
            }

            return new CreateEvent(new ClaimEvent
            {
                ClaimHeaderID = header.ClaimHeaderID,
                ClaimTransactionHeaderID = claimReferenceOnly ? null : claimTransactionHeaderID,
                EventTypeCode = eventTypeCode
            });
        }
    }
}
