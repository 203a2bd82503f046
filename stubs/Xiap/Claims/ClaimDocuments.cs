// Stand-in for the platform's claims: claim headers and details, write-back (ECF) claim headers,
// documents and their access parties, claim documents, and the business transactions and query
// that create and read them. All are records of the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Claims.BusinessComponent;
using Xiap.Claims.Data;
using Xiap.Framework;
using Xiap.Framework.BusinessTransaction;
using Xiap.Framework.DPService;
using Xiap.Metadata.Data;
using Xiap.StandIn;

namespace Xiap.Claims.BusinessComponent
{
    [DataContract(Namespace = "")]
    public class ClaimHeader
    {
        [DataMember] public long ClaimHeaderID { get; set; }
        [DataMember] public string ClaimReference { get; set; }
        /// <summary>The unique claim reference (UCR).</summary>
        [DataMember] public string InsuranceMarketClaimHeaderReference { get; set; }

        public IEnumerable<WriteBackClaimHeader> WriteBackClaimHeaders => Store.Current.WriteBackClaimHeaders.Where(w => w.ClaimHeaderID == ClaimHeaderID).ToList();
    }

    [DataContract(Namespace = "")]
    public class ClaimDetail
    {
        [DataMember] public long ClaimDetailID { get; set; }
        [DataMember] public long ClaimHeaderID { get; set; }
        [DataMember] public string ClaimDetailReference { get; set; }
    }

    [DataContract(Namespace = "")]
    public class WriteBackClaimHeader
    {
        [DataMember] public long WriteBackClaimHeaderID { get; set; }
        [DataMember] public long ClaimHeaderID { get; set; }

        public IEnumerable<WriteBackDocument> WriteBackDocuments => Store.Current.WriteBackDocuments.Where(d => d.WriteBackClaimHeaderID == WriteBackClaimHeaderID).ToList();
    }

    [DataContract(Namespace = "")]
    public class WriteBackDocument
    {
        private List<WriteBackDocumentAccessParty> newAccessParties;

        [DataMember] public long WriteBackDocumentID { get; set; }
        [DataMember] public long? WriteBackClaimHeaderID { get; set; }
        /// <summary>The policy's unique market reference (UMR), for a policy document.</summary>
        [DataMember] public string UniqueMarketReference { get; set; }
        [DataMember] public string UniqueClaimReference { get; set; }
        [DataMember] public string TransactionReference { get; set; }
        [DataMember] public string ECFDocumentID { get; set; }
        [DataMember] public string DocumentReference { get; set; }
        [DataMember] public string DocumentName { get; set; }

        public IEnumerable<WriteBackDocumentAccessParty> WriteBackDocumentAccessParties => Store.Current.WriteBackDocumentAccessParties.Where(p => p.WriteBackDocumentID == WriteBackDocumentID).ToList();

        /// <summary>Access parties added in the current transaction, written when it completes.</summary>
        internal List<WriteBackDocumentAccessParty> NewAccessParties => newAccessParties ?? (newAccessParties = new List<WriteBackDocumentAccessParty>());

        public object AddNewWriteBackDocumentAccessParty()
        {
            var party = new WriteBackDocumentAccessParty { WriteBackDocumentAccessPartyID = Store.Current.NextId(), WriteBackDocumentID = WriteBackDocumentID };
            NewAccessParties.Add(party);
            return party;
        }
    }

    [DataContract(Namespace = "")]
    public class WriteBackDocumentAccessParty
    {
        [DataMember] public long WriteBackDocumentAccessPartyID { get; set; }
        [DataMember] public long WriteBackDocumentID { get; set; }
        [DataMember] public string PartyCode { get; set; }
        [DataMember] public string PartyRole { get; set; }

        public void UpdateData(WriteBackDocumentAccessPartyData data)
        {
            PartyCode = data.PartyCode;
            PartyRole = data.PartyRole;
        }
    }

    /// <summary>A new document of a claim.</summary>
    public class ClaimDocument : BusinessDocument
    {
        public ClaimDocument(Document record)
            : base(record)
        {
        }
    }

    public interface IClaimsQuery
    {
        string GetClaimDetailReference(long claimDetailID);

        /// <summary>The claim with that unique claim reference, or null.</summary>
        ClaimHeader GetClaimHeaderByUCR(string ucr);

        /// <summary>The control log of the claim's document for the write-back document, or null.</summary>
        DocumentControlLog LoadDocumentControlLogForWritebackDocument(long claimHeaderID, long writeBackDocumentID);

        /// <summary>The write-back documents of the policy with that unique market reference.</summary>
        IEnumerable<WriteBackDocument> GetWriteBackPolicyDocuments(string umr);
    }

    [StandInFor(typeof(IClaimsQuery))]
    public class ClaimsQuery : IClaimsQuery
    {
        public string GetClaimDetailReference(long claimDetailID)
        {
            var detail = Store.Current.ClaimDetails.FirstOrDefault(d => d.ClaimDetailID == claimDetailID);
            if (detail == null)
            {
                throw new InvalidOperationException(string.Format("No claim detail {0}", claimDetailID));
            }

            return detail.ClaimDetailReference;
        }

        public ClaimHeader GetClaimHeaderByUCR(string ucr)
        {
            return Store.Current.ClaimHeaders.FirstOrDefault(c => c.InsuranceMarketClaimHeaderReference == ucr);
        }

        public DocumentControlLog LoadDocumentControlLogForWritebackDocument(long claimHeaderID, long writeBackDocumentID)
        {
            return Store.Current.DocumentControlLogs.FirstOrDefault(l => l.Document != null && l.Document.ClaimHeaderID == claimHeaderID && l.Document.WriteBackDocumentID == writeBackDocumentID);
        }

        public IEnumerable<WriteBackDocument> GetWriteBackPolicyDocuments(string umr)
        {
            return Store.Current.WriteBackDocuments.Where(d => d.UniqueMarketReference == umr).ToList();
        }
    }
}

namespace Xiap.Claims.Data
{
    [DataContract]
    public class WriteBackDocumentAccessPartyData
    {
        [DataMember] public string PartyCode { get; set; }
        [DataMember] public string PartyRole { get; set; }
    }

    [DataContract]
    public class WriteBackDocumentData
    {
        [DataMember] public long? WriteBackDocumentID { get; set; }
        [DataMember] public string ECFDocumentID { get; set; }
        [DataMember] public string DocumentReference { get; set; }
        [DataMember] public string DocumentName { get; set; }
        [DataMember] public string UniqueMarketReference { get; set; }
        [DataMember] public List<WriteBackDocumentAccessPartyData> WriteBackDocumentAccessParties { get; set; }
    }

    /// <summary>The claims entity context: write-back records added to it are written by SaveChanges().</summary>
    public class ClaimsEntities : IDisposable
    {
        internal List<WriteBackDocument> NewWriteBackDocuments { get; } = new List<WriteBackDocument>();

        internal List<WriteBackDocumentAccessParty> NewWriteBackDocumentAccessParties { get; } = new List<WriteBackDocumentAccessParty>();

        public void SaveChanges()
        {
            var store = Store.Current;
            lock (store)
            {
                store.WriteBackDocuments.AddRange(NewWriteBackDocuments);
                store.WriteBackDocumentAccessParties.AddRange(NewWriteBackDocumentAccessParties);
            }

            NewWriteBackDocuments.Clear();
            NewWriteBackDocumentAccessParties.Clear();
            Store.Commit();
        }

        public void Dispose()
        {
        }
    }

    public static class ClaimsEntitiesFactory
    {
        public static ClaimsEntities GetClaimsEntities()
        {
            return new ClaimsEntities();
        }
    }
}

namespace Xiap.Claims.BusinessLogic.WriteBack
{
    public class WriteBackPolicyDocumentCreationUtils
    {
        private readonly ClaimsEntities context;

        public WriteBackPolicyDocumentCreationUtils(ClaimsEntities context)
        {
            this.context = context;
        }

        /// <summary>Saves a write-back policy document with its access parties; the data gets its new ID.</summary>
        public void CreateWriteBackDocument(WriteBackDocumentData data, string ucr, string transactionReference)
        {
            var document = new WriteBackDocument
            {
                WriteBackDocumentID = Store.Current.NextId(),
                UniqueMarketReference = data.UniqueMarketReference,
                UniqueClaimReference = ucr,
                TransactionReference = transactionReference,
                ECFDocumentID = data.ECFDocumentID,
                DocumentReference = data.DocumentReference,
                DocumentName = data.DocumentName
            };
            context.NewWriteBackDocuments.Add(document);
            foreach (var partyData in data.WriteBackDocumentAccessParties ?? new List<WriteBackDocumentAccessPartyData>())
            {
                var party = new WriteBackDocumentAccessParty { WriteBackDocumentAccessPartyID = Store.Current.NextId(), WriteBackDocumentID = document.WriteBackDocumentID };
                party.UpdateData(partyData);
                context.NewWriteBackDocumentAccessParties.Add(party);
            }

            context.SaveChanges();
            data.WriteBackDocumentID = document.WriteBackDocumentID;
        }
    }
}

namespace Xiap.Claims.BusinessTransaction
{
    /// <summary>Adds access parties to a write-back document; Complete() writes them.</summary>
    public class CreateWritebackDocumentAccessParties : StandInTransaction
    {
        private readonly WriteBackDocument document;

        public CreateWritebackDocumentAccessParties(WriteBackDocument document)
            : base(NewReference())
        {
            this.document = document;
        }

        public override object Component => document;

        protected override void Write(Store store)
        {
            store.WriteBackDocumentAccessParties.AddRange(document.NewAccessParties);
            document.NewAccessParties.Clear();
        }

        protected override void Discard()
        {
            document.NewAccessParties.Clear();
        }
    }

    public static class ClaimsBusinessTransactionFactory
    {
        /// <summary>A transaction creating a document of the claim from the product document.</summary>
        public static IBusinessTransaction CreateDocument(string claimReference, bool isProduced, string productDocumentReference)
        {
            var claim = Store.Current.ClaimHeaders.FirstOrDefault(c => c.ClaimReference == claimReference);
            if (claim == null)
            {
                throw new InvalidOperationException(string.Format("No claim {0}", claimReference));
            }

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
    }
}
