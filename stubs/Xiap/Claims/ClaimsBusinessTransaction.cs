// Stand-in for the platform's claim business transactions: a new event on a claim, written to
// the store by Complete(), and the factory of these and of the claim document transactions.
using System;
using System.Linq;
using Xiap.Claims.BusinessComponent;
using Xiap.Framework.BusinessTransaction;
using Xiap.Framework.DPService;
using Xiap.Metadata.Data;
using Xiap.StandIn;

namespace Xiap.Claims.BusinessTransaction
{
    public class CreateEvent
    {
        private bool completed;

        internal CreateEvent(ClaimEvent claimEvent)
        {
            ClaimEvent = claimEvent;
        }

        public ClaimEvent ClaimEvent { get; }

        public void Complete()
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
        public static CreateEvent CreateEvent(string claimReference, bool claimReferenceOnly, long? claimTransactionHeaderID, long? productPackVersionID, string eventTypeCode)
        {
            return new CreateEvent(new ClaimEvent
            {
                ClaimHeaderID = Claim(claimReference).ClaimHeaderID,
                ClaimTransactionHeaderID = claimReferenceOnly ? null : claimTransactionHeaderID,
                EventTypeCode = eventTypeCode
            });
        }

        /// <summary>A transaction creating a document of the claim from the product document.</summary>
        public static IBusinessTransaction CreateDocument(string claimReference, bool isProduced, string productDocumentReference)
        {
            var claim = Claim(claimReference);
            var record = new Document { DocumentID = Store.Current.NextId(), ClaimHeaderID = claim.ClaimHeaderID, ProductDocumentID = ProductDocuments.Find(productDocumentReference) };
            return new DocumentTransaction(new ClaimDocument(record));
        }

        public static IBusinessTransaction CreateWritebackDocumentAccessParties(long writeBackDocumentID)
        {
            var document = Store.Current.WriteBackDocuments.FirstOrDefault(d => d.WriteBackDocumentID == writeBackDocumentID);
            if (document == null)
            {
                throw new InvalidOperationException(string.Format("No write-back document {0}", writeBackDocumentID));
            }

            return new CreateWritebackDocumentAccessParties(document);
        }

        /// <summary>The claim with that reference; throws when there is none.</summary>
        private static ClaimHeader Claim(string claimReference)
        {
            var header = new ClaimsQuery().GetClaimHeader(claimReference);
            if (header == null)
            {
                throw new InvalidOperationException(string.Format("Claim {0} does not exist", claimReference));
            }

            return header;
        }
    }
}
