using System.Linq;
using System.Runtime.Serialization;
using Xiap.Claims.BusinessComponent;
using Xiap.Claims.BusinessLogic;
using Xiap.Framework;
using Xiap.Framework.Messages;
using Xiap.Framework.Validation;
using Xiap.Metadata.BusinessComponent;
using Xiap.UW.BusinessComponent;
using Xiap.UW.BusinessLogic;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.Claims
{
    /// <summary>
    /// WCF Data Contract class used to represent a matching claim identifier.
    /// </summary>
    [DataContract]
    public class MatchingClaimIdentifier
    {
        /// <value>
        /// Gets or sets the claim reference.
        /// </value>
        [DataMember]
        public string ClaimReference { get; set; }

        /// <value>
        /// Gets or sets the claim header ID.
        /// </value>
        [DataMember]
        public long ClaimHeaderID { get; set; }

        /// <value>
        /// Gets or sets the claim detail ID.
        /// </value>
        [DataMember]
        public long? ClaimDetailID { get; set; }

        /// <value>
        /// Gets or sets the claim detail reference.
        /// </value>
        [DataMember]
        public string ClaimDetailReference { get; set; }

        /// <value>
        /// Gets or sets the unique claim reference.
        /// </value>
        [DataMember]
        public string UniqueClaimReference { get; set; }
    }

    /// <summary>
    /// WCF Data Contract class used to pass criteria to the GetMatchingClaimIdentifier service operation.
    /// </summary>
    [DataContract]
    public class GetMatchingClaimIdentifierRequest
    {
        /// <value>
        /// Gets or sets the primary key of the policy with which claims are compared in the process of finding matching claim identifiers.
        /// </value>
        [DataMember]
        public long? PolicyHeaderID { get; set; }

        /// <value>
        /// Gets or sets a <see cref="bool" /> flag that indicates that the claim is already attached to the policy referenced by <see cref="PolicyHeaderID"/> and so should be excluded from the checking process.
        /// </value>
        [DataMember]
        public bool ClaimIsAttachedToPolicy { get; set; }

        /// <value>
        /// Gets or sets the claim reference of the claim whose matching claim identifiers are required.
        /// </value>
        [DataMember]
        public string ClaimReference { get; set; }

        /// <value>
        /// Gets or sets the insurance market claim header reference defined by the insurance market for the claim whose matching claim identifiers are required.
        /// </value>
        [DataMember]
        public string InsuranceMarketClaimHeaderReference { get; set; }

        /// <value>
        /// Gets or sets the insurance market claim sub-reference defined by the insurance market for the claim whose matching claim identifiers are required.
        /// </value>
        [DataMember]
        public string InsuranceMarketClaimDetailReference { get; set; }

        /// <value>
        /// Gets or sets the syndicate line number issued by the managing agent of the syndicate for the claim whose matching claim identifiers are required.
        /// </value>
        [DataMember]
        public string SyndicateLineNumber { get; set; }

        /// <value>
        /// Gets or sets a <see cref="bool" /> flag that indicates that the checking process should take account of the FGU Processing setting of the policy if the policy is an IBNR policy as well as taking account of the FGU Processing setting of the claims.
        /// </value>
        [DataMember]
        public bool? IsFGUProcessingAllowed { get; set; }
    }

    /// <summary>
    /// WCF Data Contract class used to return the result of a request for matching claim identifiers.
    /// </summary>
    [DataContract]
    public class GetMatchingClaimIdentifierResponse
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="GetMatchingClaimIdentifierResponse" /> class.
        /// </summary>
        public GetMatchingClaimIdentifierResponse()
        {
            // Starts as an empty array so that a server response with no matches carries an empty
            // list rather than null. DataContractSerializer does not run this constructor when it
            // deserialises, so a client receiving a message without Result still sees null.
            Result = new MatchingClaimIdentifier[0];
        }

        /// <value>
        /// Gets or sets the matching claim identifiers.
        /// </value>
        [DataMember]
        public MatchingClaimIdentifier[] Result { get; set; }
    }
  
    
    /// <summary>
    /// WCF Data Contract class used to return the result of a request for policy keys related to a claim.
    /// </summary>
    [DataContract]
    public class GetPolicyKeysFromClaimResponse
    {
        /// <summary>
        /// Result starts empty so that a response with no keys sends an empty list. This
        /// constructor does not run on deserialisation.
        /// </summary>
        public GetPolicyKeysFromClaimResponse()
        {
            Result = new string[0];
        }

        /// <summary>
        /// Clients should still allow for null, since a message missing this member leaves it
        /// unset.
        /// </summary>
        [DataMember]
        public string[] Result { get; set; }
    }

}
