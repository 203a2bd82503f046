// Stand-in for the platform's products: product versions with their instalment patterns,
// premium transactions and header statuses, records of the store, and the helper that reads them.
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
        public string InstalmentPatternCode { get; set; }
    }

    /// <summary>A premium transaction of a product, with the levels a manual premium attachment is allowed at.</summary>
    public class ProductPremiumTransaction
    {
        public long ProductPremiumTransactionID { get; set; }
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
    }
}
