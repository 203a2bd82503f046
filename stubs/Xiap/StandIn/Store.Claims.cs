// Stand-in for the platform's database: the claims records.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Claims.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<ClaimHeader> claimHeaders;

        public List<ClaimHeader> ClaimHeaders => Records(ref claimHeaders);
    }
}
