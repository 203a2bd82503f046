// Stand-in for the platform's products: product versions, records of the store, and the helper
// that reads them.
using System;
using System.Linq;
using Xiap.StandIn;

namespace Xiap.Metadata.BusinessComponent
{
    public class ProductVersion
    {
        public long ProductVersionID { get; set; }
        public string ProductCode { get; set; }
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
