// Stand-in for the platform's database: the insurance directory records (names and the
// versions of their company details).
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Framework.Data.InsuranceDirectory;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<Name> names;
        [DataMember] private List<CompanyDetailVersion> companyDetailVersions;

        public List<Name> Names => Records(ref names);
        public List<CompanyDetailVersion> CompanyDetailVersions => Records(ref companyDetailVersions);
    }
}
