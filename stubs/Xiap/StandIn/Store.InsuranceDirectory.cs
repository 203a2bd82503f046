// Stand-in for the platform's database: the insurance directory records.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.InsuranceDirectory.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<CompanyDetailVersion> companyDetailVersions;

        public List<CompanyDetailVersion> CompanyDetailVersions => Records(ref companyDetailVersions);
    }
}
