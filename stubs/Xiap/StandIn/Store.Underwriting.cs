// Stand-in for the platform's database: the underwriting records (headers, their versions and
// links, events).
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.UW.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<Header> headers;
        [DataMember] private List<HeaderVersion> headerVersions;
        [DataMember] private List<HeaderToHeaderLink> headerToHeaderLinks;
        [DataMember] private List<UwEvent> uwEvents;

        public List<Header> Headers => Records(ref headers);
        public List<HeaderVersion> HeaderVersions => Records(ref headerVersions);
        public List<HeaderToHeaderLink> HeaderToHeaderLinks => Records(ref headerToHeaderLinks);
        public List<UwEvent> UwEvents => Records(ref uwEvents);
    }
}
