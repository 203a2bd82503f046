// Stand-in for the platform's products: product versions with their instalment patterns, header
// statuses and premium transactions, records of the store, and the helper that reads them. Each
// version is in force from its start date to its end date (open when null); a claim product
// version also names the claim stage it defines, an underwriting (policy) product version has none.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.StandIn;

namespace Xiap.Metadata.BusinessComponent
{
    public class ProductVersion
    {
        public long ProductVersionID { get; set; }
        public string ProductCode { get; set; }
        public DateTime VersionStartDate { get; set; }
        public DateTime? VersionEndDate { get; set; }
        public short? ClaimStage { get; set; }

        [IgnoreDataMember]
        public IEnumerable<ProductInstalmentPattern> InstalmentPatterns => Store.Current.ProductInstalmentPatterns.Where(p => p.ProductVersionID == ProductVersionID).ToList();

        [IgnoreDataMember]
        public IEnumerable<ProductPremiumTransaction> ProductPremiumTransactions => Store.Current.ProductPremiumTransactions.Where(p => p.ProductVersionID == ProductVersionID).ToList();

        [IgnoreDataMember]
        public IEnumerable<ProductHeaderStatus> ProductHeaderStatuses => Store.Current.ProductHeaderStatuses.Where(s => s.ProductVersionID == ProductVersionID).ToList();

        [IgnoreDataMember]
        public IEnumerable<ProductHeaderStatusTransition> ProductHeaderStatusTransitions => Store.Current.ProductHeaderStatusTransitions.Where(t => t.ProductVersionID == ProductVersionID).ToList();
    }

    public class ProductInstalmentPattern
    {
        public long ProductInstalmentPatternID { get; set; }
        public long ProductVersionID { get; set; }
    }

    /// <summary>A premium transaction of a product, with the levels a manual premium attachment is allowed at.</summary>
    public class ProductPremiumTransaction
    {
        public long ProductVersionID { get; set; }
        public bool? IsManualPremiumAttachmentAtPolicyLevelAllowed { get; set; }
        public bool? IsManualPremiumAttachmentAtSectionLevelAllowed { get; set; }
        public bool? IsManualPremiumAttachmentAtSectionDetailLevelAllowed { get; set; }
        public bool? IsManualPremiumAttachmentAtCoverageLevelAllowed { get; set; }
    }

    public static class ProductHelper
    {
        /// <summary>The code of the product the version belongs to; throws for an unknown version.</summary>
        public static string GetProductCode(long productVersionID)
        {
            var version = Store.Current.ProductVersions.FirstOrDefault(v => v.ProductVersionID == productVersionID);
            if (version == null)
            {
                throw new InvalidOperationException(string.Format("Product version {0} does not exist", productVersionID));
            }

            return version.ProductCode;
        }

        /// <summary>The ID of the product's underwriting version in force at the date; throws when there is none.</summary>
        public static long GetProductVersionID(string productCode, DateTime date)
        {
            return InForce(productCode, date, null);
        }

        /// <summary>The ID of the product's claim version for the stage in force at the date; throws when there is none.</summary>
        public static long GetClaimProductVersionID(string productCode, DateTime date, short claimStage)
        {
            return InForce(productCode, date, claimStage);
        }

        private static long InForce(string productCode, DateTime date, short? claimStage)
        {
            var version = Store.Current.ProductVersions
                .Where(v => v.ProductCode == productCode && v.ClaimStage == claimStage && v.VersionStartDate <= date && (v.VersionEndDate == null || date <= v.VersionEndDate))
                .OrderByDescending(v => v.VersionStartDate)
                .FirstOrDefault();
            if (version == null)
            {
                throw new ArgumentException(string.Format("No version of product {0} in force on {1:yyyy-MM-dd}", productCode, date));
            }

            return version.ProductVersionID;
        }
    }
}
