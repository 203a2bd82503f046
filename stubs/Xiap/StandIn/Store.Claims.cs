// Stand-in for the platform's database: claims (headers, details, events), the claim
// transfer control log, write-back claim headers, write-back documents and their access parties.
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
        [DataMember] private List<WriteBackClaimHeader> writeBackClaimHeaders;
        [DataMember] private List<WriteBackDocument> writeBackDocuments;
        [DataMember] private List<WriteBackDocumentAccessParty> writeBackDocumentAccessParties;

        public List<ClaimHeader> ClaimHeaders => Records(ref claimHeaders);
        public List<ClaimDetail> ClaimDetails => Records(ref claimDetails);
        public List<ClaimEvent> ClaimEvents => Records(ref claimEvents);
        public List<ClaimTransferControlLog> ClaimTransferControlLogs => Records(ref claimTransferControlLogs);
        public List<WriteBackClaimHeader> WriteBackClaimHeaders => Records(ref writeBackClaimHeaders);
        public List<WriteBackDocument> WriteBackDocuments => Records(ref writeBackDocuments);
        public List<WriteBackDocumentAccessParty> WriteBackDocumentAccessParties => Records(ref writeBackDocumentAccessParties);
    }
}
