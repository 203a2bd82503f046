// Stand-in for the platform's claims query: claim headers are records of the store.
using System.Linq;
using Xiap.Framework;
using Xiap.StandIn;

namespace Xiap.Claims.BusinessComponent
{
    public class ClaimHeader
    {
        public long ClaimHeaderID { get; set; }
        public string ClaimReference { get; set; }
    }

    public interface IClaimsQuery
    {
        /// <summary>The claim reference of the claim header, or null when there is none.</summary>
        string GetClaimHeaderReference(long claimHeaderID);
    }

    [StandInFor(typeof(IClaimsQuery))]
    public class ClaimsQuery : IClaimsQuery
    {
        public string GetClaimHeaderReference(long claimHeaderID)
        {
            return Store.Current.ClaimHeaders.Where(c => c.ClaimHeaderID == claimHeaderID).Select(c => c.ClaimReference).FirstOrDefault();
        }
    }
}
