/*
 * Serialisable request carrying a policy reference and a UMR value used to look up matching
 * policies.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TeldeLix.Underwriting
{
    [DataContract]
    public class GetMatchingPolicyIdentifierRequest
    {
        [DataMember]
        public string PolicyReference { get; set; }

        [DataMember]
        public string UMR { get; set; }
    }
}
