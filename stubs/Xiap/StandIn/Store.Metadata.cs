// Stand-in for the platform's database: product versions (with their instalment patterns,
// premium transactions and claim definitions), market member companies, accounting company
// versions and their currencies, static value names, premium processing and transaction types.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Metadata.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<ProductVersion> productVersions;
        [DataMember] private List<ProductInstalmentPattern> productInstalmentPatterns;
        [DataMember] private List<ProductPremiumTransaction> productPremiumTransactions;
        [DataMember] private List<ProductClaimDefinition> productClaimDefinitions;
        [DataMember] private List<InsuranceMarketMemberCompany> insuranceMarketMemberCompanies;
        [DataMember] private List<AccCompanyVersion> accCompanyVersions;
        [DataMember] private List<AccCompanyCurrency> accCompanyCurrencies;
        [DataMember] private List<StaticValueName> staticValueNames;
        [DataMember] private List<PremiumProcessingType> premiumProcessingTypes;
        [DataMember] private List<TransactionType> transactionTypes;

        public List<ProductVersion> ProductVersions => Records(ref productVersions);
        public List<ProductInstalmentPattern> ProductInstalmentPatterns => Records(ref productInstalmentPatterns);
        public List<ProductPremiumTransaction> ProductPremiumTransactions => Records(ref productPremiumTransactions);
        public List<ProductClaimDefinition> ProductClaimDefinitions => Records(ref productClaimDefinitions);
        public List<InsuranceMarketMemberCompany> InsuranceMarketMemberCompanies => Records(ref insuranceMarketMemberCompanies);
        public List<AccCompanyVersion> AccCompanyVersions => Records(ref accCompanyVersions);
        public List<AccCompanyCurrency> AccCompanyCurrencies => Records(ref accCompanyCurrencies);
        public List<StaticValueName> StaticValueNames => Records(ref staticValueNames);
        public List<PremiumProcessingType> PremiumProcessingTypes => Records(ref premiumProcessingTypes);
        public List<TransactionType> TransactionTypes => Records(ref transactionTypes);
    }
}
