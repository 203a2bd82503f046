// Stand-in for the platform's database: product comparison reports.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Framework.Common.ProductComparison;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<ProductComparisonReport> productComparisonReports;

        public List<ProductComparisonReport> ProductComparisonReports => Records(ref productComparisonReports);
    }
}
