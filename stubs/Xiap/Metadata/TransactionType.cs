// Stand-in for the platform's premium processing types and transaction types, records of the
// store that IMetadataQuery reads.
namespace Xiap.Metadata.BusinessComponent
{
    public class PremiumProcessingType
    {
        public string Code { get; set; }

        /// <summary>The name involvement type premium is accounted to, if any.</summary>
        public short? PremiumAccountToName { get; set; }
    }

    public class TransactionType
    {
        public string Code { get; set; }

        /// <summary>Transaction types of one group erode each other's estimates.</summary>
        public string PremiumEstimateErosionGroupCodeValue { get; set; }
    }
}
