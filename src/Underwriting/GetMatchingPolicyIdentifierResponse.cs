/*
 * Serialisable response wrapping matching policy identifiers.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TeldeLix.Underwriting
{
    [DataContract]
    public class GetMatchingPolicyIdentifierResponse
    {
        public GetMatchingPolicyIdentifierResponse()
        {
            // Empty by default, so no matches gives an empty result rather than null.
            Result = new MatchingPolicyIdentifier[0];
        }

        [DataMember]
        public MatchingPolicyIdentifier[] Result { get; set; }
    }
}
