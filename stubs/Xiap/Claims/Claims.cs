// Stand-in for the platform's claims: claim headers, their details and events, records of the
// store, and the query that reads them (with the claims' write-back and document records).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Framework;
using Xiap.Metadata.Data;
using Xiap.StandIn;

namespace Xiap.Claims.BusinessComponent
{
    public class ClaimHeader
    {
        public long ClaimHeaderID { get; set; }
        public string ClaimReference { get; set; }
        public string InsuranceMarketClaimHeaderReference { get; set; }
        public long? ClaimProductVersionID { get; set; }
        public short? ClaimStage { get; set; }
        public DateTime? DateOfLossFrom { get; set; }
        public DateTime? DateOfLossTo { get; set; }

        [IgnoreDataMember]
        public IEnumerable<ClaimDetail> ClaimDetails
        {
            get { return Store.Current.ClaimDetails.Where(d => d.ClaimHeaderID == ClaimHeaderID).ToList(); }
        }

        [IgnoreDataMember]
        public IEnumerable<WriteBackClaimHeader> WriteBackClaimHeaders
        {
            get { return Store.Current.WriteBackClaimHeaders.Where(w => w.ClaimHeaderID == ClaimHeaderID).ToList(); }
        }
    }

    public class ClaimDetail
    {
        public long ClaimDetailID { get; set; }
        public long ClaimHeaderID { get; set; }
        public string ClaimDetailReference { get; set; }
        public string InsuranceMarketClaimDetailReference { get; set; }
        public string CustomReference10 { get; set; }
    }

    public class ClaimEvent
    {
        public long ClaimEventID { get; set; }
        public long ClaimHeaderID { get; set; }
        public long? ClaimTransactionHeaderID { get; set; }
        public string EventTypeCode { get; set; }
        public string CustomText01 { get; set; }
    }

    public interface IClaimsQuery
    {
        /// <summary>The claim header with that reference, or null when there is none.</summary>
        ClaimHeader GetClaimHeader(string claimReference);

        /// <summary>The reference of the claim detail; throws when there is none.</summary>
        string GetClaimDetailReference(long claimDetailID);

        /// <summary>The claim with that unique claim reference, or null.</summary>
        ClaimHeader GetClaimHeaderByUCR(string ucr);

        /// <summary>The control log of the claim's document for the write-back document, or null.</summary>
        DocumentControlLog LoadDocumentControlLogForWritebackDocument(long claimHeaderID, long writeBackDocumentID);

        /// <summary>The write-back documents of the policy with that unique market reference.</summary>
        IEnumerable<WriteBackDocument> GetWriteBackPolicyDocuments(string umr);

        /// <summary>The claim reference of the claim header, or null when there is none.</summary>
        string GetClaimHeaderReference(long claimHeaderID);
    }

    [StandInFor(typeof(IClaimsQuery))]
    public class ClaimsQuery : IClaimsQuery
    {
        public ClaimHeader GetClaimHeader(string claimReference)
        {
            return Store.Current.ClaimHeaders.FirstOrDefault(h => h.ClaimReference == claimReference);
        }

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

        public string GetClaimHeaderReference(long claimHeaderID)
        {
            return Store.Current.ClaimHeaders.Where(h => h.ClaimHeaderID == claimHeaderID).Select(h => h.ClaimReference).FirstOrDefault();
        }
    }
}
