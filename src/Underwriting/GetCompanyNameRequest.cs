/*
 * Serialisable request holding an optional policy header ID for a company-name lookup.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TeldeLix.Underwriting
{
    [DataContract]
    public class GetCompanyNameRequest
    {
            [DataMember]
            public Nullable<long> PolicyHeaderID { get; set; }
    }
}
