/*
 * Serialisable result holding an optional ledger item ID, an estimate amount in original currency
 * and a difference amount in base currency.
 */
using System.Runtime.Serialization;
using System.Web;

namespace TeldeLix.Underwriting
{
    /// <summary>
    /// Summary description for GetEstimateDetailsResult
    /// </summary>
    [DataContract]
    public class GetEstimateDetailsResult
    {
        /// <summary>
        /// Null when no ledger item is set.
        /// </summary>
        [DataMember]
        public long? LedgerItemId { get; set; }

        [DataMember]
        public decimal EstimateAmountOriginalCcy { get; set; }

        [DataMember]
        public decimal DifferenceAmountBaseCcy { get; set; }
    }
}
