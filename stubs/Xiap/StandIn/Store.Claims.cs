// Stand-in for the platform's database: claims (headers, details, events) and the claim
// transfer control log.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Claims.BusinessComponent;
using Xiap.Metadata.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<ClaimHeader> claimHeaders;
        [DataMember] private List<ClaimDetail> claimDetails;
        [DataMember] private List<ClaimEvent> claimEvents;
        [DataMember] private List<ClaimTransferControlLog> claimTransferControlLogs;

        public List<ClaimHeader> ClaimHeaders => Records(ref claimHeaders);
        public List<ClaimDetail> ClaimDetails => Records(ref claimDetails);
        public List<ClaimEvent> ClaimEvents => Records(ref claimEvents);
        public List<ClaimTransferControlLog> ClaimTransferControlLogs => Records(ref claimTransferControlLogs);
    }
}
