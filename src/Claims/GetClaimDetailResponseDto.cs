/*
 * Serialisable result of ClaimService.GetClaimDetailInformation. ClaimExists tells a found claim
 * from the not-exists response, which sets only empty strings, a zero product version and
 * defaults. The loss dates and product stage travel as strings. ClaimDetailID is 0, with an empty
 * reference, when no single detail matched.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using Xiap.Framework;
using Xiap.Framework.DataMapping;
using Xiap.Framework.DataMapping.ComponentPath;
using Xiap.Framework.Logging;
using Xiap.Framework.Utils;
using Xiap.Metadata.BusinessComponent;
using TeldeLix.Claims;

namespace TeldeLix.Claims
{
    [DataContract]
    public class GetClaimDetailResponseDto
    {
        [DataMember]
        public bool ClaimExists { get; set; }

        [DataMember]
        public string ClaimReference { get; set; }

        [DataMember]
        public long ClaimHeaderID { get; set; }

        [DataMember]
        public string InsuranceMarketClaimHeaderReference { get; set; }

        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public long ProductVersionID { get; set; }
        
        [DataMember]
        public string ProductStage { get; set; }

        [DataMember]
        public string DateOfLossFrom { get; set; }

        [DataMember]
        public string DateOfLossTo { get; set; }

        [DataMember]
        public long ClaimDetailID { get; set; }

        [DataMember]
        public string ClaimDetailReference { get; set; }
        
    }
}
