// Stand-in for the platform's database: the metadata records (product versions with their
// instalment patterns and premium transactions, static value names, premium processing types,
// transaction types).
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
        [DataMember] private List<StaticValueName> staticValueNames;
        [DataMember] private List<PremiumProcessingType> premiumProcessingTypes;
        [DataMember] private List<TransactionType> transactionTypes;

        public List<ProductVersion> ProductVersions => Records(ref productVersions);
        public List<ProductInstalmentPattern> ProductInstalmentPatterns => Records(ref productInstalmentPatterns);
        public List<ProductPremiumTransaction> ProductPremiumTransactions => Records(ref productPremiumTransactions);
        public List<StaticValueName> StaticValueNames => Records(ref staticValueNames);
        public List<PremiumProcessingType> PremiumProcessingTypes => Records(ref premiumProcessingTypes);
        public List<TransactionType> TransactionTypes => Records(ref transactionTypes);
    }
}
