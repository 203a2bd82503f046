// Stand-in for the platform's database: the product metadata records.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Metadata.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<ProductVersion> productVersions;

        public List<ProductVersion> ProductVersions => Records(ref productVersions);
    }
}
