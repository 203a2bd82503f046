// Stand-in for the platform's database: metadata records (member companies, static value names).
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Metadata.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<InsuranceMarketMemberCompany> insuranceMarketMemberCompanies;
        [DataMember] private List<StaticValueName> staticValueNames;

        public List<InsuranceMarketMemberCompany> InsuranceMarketMemberCompanies => Records(ref insuranceMarketMemberCompanies);
        public List<StaticValueName> StaticValueNames => Records(ref staticValueNames);
    }
}
