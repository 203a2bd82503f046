/*
 * Serialisable request pairing a bureau reference with a syndicate line number.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TeldeLix.Underwriting
{
    [DataContract]
    public class MatchingBureauReferenceRequest
    {
        [DataMember]
        public string BureauReference { get; set; }

        /// <summary>
        /// Unsigned, so a negative line number cannot be carried.
        /// </summary>
        [DataMember]
        public uint SyndicateLineNumber { get; set; }
    }
}
