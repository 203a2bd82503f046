/*
 * Data contract pairing one parent request with child requests, serialized in member order, plus a
 * boolean transaction-reference flag.
 */
using System.Runtime.Serialization;

namespace TeldeLix.ComponentPath
{
    [DataContract]
    public class CompositeComponentPathRequest
    {
        [DataMember(Order = 0)]
        public ComponentPathRequest ParentRequest { get; set; }

        [DataMember(Order = 1)]
        public ComponentPathRequest[] ChildRequests { get; set; }

        [DataMember(Order = 2)]
        public bool UseParentTransactionReference { get; set; }
    }
}
