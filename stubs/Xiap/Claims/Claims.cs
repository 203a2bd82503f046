// Stand-in for the platform's claims: claim headers, their details and events, records of the
// store, and the query that reads them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Framework;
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
        public IEnumerable<ClaimEvent> ClaimEvents
        {
            get { return Store.Current.ClaimEvents.Where(e => e.ClaimHeaderID == ClaimHeaderID).ToList(); }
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
    }

    [StandInFor(typeof(IClaimsQuery))]
    public class ClaimsQuery : IClaimsQuery
    {
        public ClaimHeader GetClaimHeader(string claimReference)
        {
            return Store.Current.ClaimHeaders.FirstOrDefault(h => h.ClaimReference == claimReference);
        }
    }
}
