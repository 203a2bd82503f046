// Stand-in for the platform's product metadata: product versions are records of the store, each
// in force from its start date to its end date (open when null). A claim product version also
// names the claim stage it defines; an underwriting (policy) product version has none.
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
        public IEnumerable<ProductHeaderStatus> ProductHeaderStatuses => Store.Current.ProductHeaderStatuses.Where(s => s.ProductVersionID == ProductVersionID).ToList();

        [IgnoreDataMember]
        public IEnumerable<ProductHeaderStatusTransition> ProductHeaderStatusTransitions => Store.Current.ProductHeaderStatusTransitions.Where(t => t.ProductVersionID == ProductVersionID).ToList();
    }

    public static class ProductHelper
    {
        /// <summary>The product code of the version; throws for an unknown version.</summary>
        public static string GetProductCode(long productVersionId)
        {
            var version = Store.Current.ProductVersions.FirstOrDefault(v => v.ProductVersionID == productVersionId);
            if (version == null)
            {
                throw new ArgumentException(string.Format("No product version {0}", productVersionId));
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
