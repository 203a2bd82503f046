// Stand-in for the platform's database: policy headers and their versions.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.UW.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<Header> headers;
        [DataMember] private List<HeaderVersion> headerVersions;

        public List<Header> Headers => Records(ref headers);
        public List<HeaderVersion> HeaderVersions => Records(ref headerVersions);
    }
}
