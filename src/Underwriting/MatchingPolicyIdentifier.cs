/*
 * Serialisable description of one matching policy: its reference, header ID and IMHR value, plus
 * flags for standard, master, declaration and master earning. It is the element type of the
 * matching policy identifier response.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TeldeLix.Underwriting
{
    [DataContract]
    public class MatchingPolicyIdentifier
    {
        [DataMember]
        public string PolicyReference { get; set; }

        [DataMember]
        public long PolicyHeaderID { get; set; }

        [DataMember]
        public string IMHR { get; set; }

        [DataMember]
        public bool IsStandardPolicy { get; set; }

        [DataMember]
        public bool IsMaster { get; set; }

        [DataMember]
        public bool IsDeclaration { get; set; }

        [DataMember]
        public bool MasterEarning { get; set; }
    }
}
