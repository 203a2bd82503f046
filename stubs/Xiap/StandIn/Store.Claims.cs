// Stand-in for the platform's database: claim headers and details, write-back claim headers,
// write-back documents and their access parties.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Claims.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<ClaimHeader> claimHeaders;
        [DataMember] private List<ClaimDetail> claimDetails;
        [DataMember] private List<WriteBackClaimHeader> writeBackClaimHeaders;
        [DataMember] private List<WriteBackDocument> writeBackDocuments;
        [DataMember] private List<WriteBackDocumentAccessParty> writeBackDocumentAccessParties;

        public List<ClaimHeader> ClaimHeaders => Records(ref claimHeaders);
        public List<ClaimDetail> ClaimDetails => Records(ref claimDetails);
        public List<WriteBackClaimHeader> WriteBackClaimHeaders => Records(ref writeBackClaimHeaders);
        public List<WriteBackDocument> WriteBackDocuments => Records(ref writeBackDocuments);
        public List<WriteBackDocumentAccessParty> WriteBackDocumentAccessParties => Records(ref writeBackDocumentAccessParties);
    }
}
