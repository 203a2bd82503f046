/*
 * Data contract carrying the write-back response UUID that ClaimService uses to find the claim
 * behind a write-back transaction; a null or blank value is rejected.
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

namespace TeldeLix.Claims
{
    [DataContract]
    public class GetMatchingClaimIdentifierWritebackRequest
    {
        [DataMember]
        public string ClaimResponseUUId
        {
            get;
            set;
        }

    }

}
