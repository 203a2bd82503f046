/*
 * Serialisable request for instalment patterns, keyed by a required header ID and an optional
 * section detail ID that may be left null.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace TeldeLix.Underwriting
{
    /// <summary>
    /// Summary description for GetInstalmentPatternsRequest
    /// </summary>
    [DataContract]
    public class GetInstalmentPatternsRequest
    {
        [DataMember]
        public long HeaderID { get; set; }

        [DataMember]
        public Nullable<long> SectionDetailID { get; set; }
    }
}
