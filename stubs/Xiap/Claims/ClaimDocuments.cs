// Stand-in for the platform's claims: write-back (ECF) claim headers, documents and their access
// parties, claim documents, and the business transactions that create them. Records of the store.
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

        /// <summary>Writes the access parties added since the last write to the store.</summary>
        internal void WriteNewAccessParties(Store store)
        {
            store.WriteBackDocumentAccessParties.AddRange(NewAccessParties);
            NewAccessParties.Clear();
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

        public void SaveChanges()
        {
            var store = Store.Current;
            lock (store)
            {
                store.WriteBackDocuments.AddRange(NewWriteBackDocuments);
                foreach (var document in NewWriteBackDocuments)
                {
                    document.WriteNewAccessParties(store);
                }
            }

            NewWriteBackDocuments.Clear();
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
                ((WriteBackDocumentAccessParty)document.AddNewWriteBackDocumentAccessParty()).UpdateData(partyData);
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
            document.WriteNewAccessParties(store);
        }

        protected override void Discard()
        {
            document.NewAccessParties.Clear();
        }
    }
}
