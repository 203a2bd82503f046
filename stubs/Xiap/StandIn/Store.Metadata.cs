// Stand-in for the platform's database: product versions and claim definitions, market member
// companies, accounting company versions and their currencies.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Metadata.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<ProductVersion> productVersions;
        [DataMember] private List<ProductClaimDefinition> productClaimDefinitions;
        [DataMember] private List<InsuranceMarketMemberCompany> insuranceMarketMemberCompanies;
        [DataMember] private List<AccCompanyVersion> accCompanyVersions;
        [DataMember] private List<AccCompanyCurrency> accCompanyCurrencies;

        public List<ProductVersion> ProductVersions => Records(ref productVersions);
        public List<ProductClaimDefinition> ProductClaimDefinitions => Records(ref productClaimDefinitions);
        public List<InsuranceMarketMemberCompany> InsuranceMarketMemberCompanies => Records(ref insuranceMarketMemberCompanies);
        public List<AccCompanyVersion> AccCompanyVersions => Records(ref accCompanyVersions);
        public List<AccCompanyCurrency> AccCompanyCurrencies => Records(ref accCompanyCurrencies);
    }
}
