/*
 * Serialisable request that locates a policy position by header, section, section detail and
 * coverage IDs and an attachment level. It also carries an optional outwards header ID, an actual
 * amount with its currency code and transaction type, search dates and an exchange-rate mode.
 */
using System;
using System.Runtime.Serialization;
using System.Web;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.Underwriting
{
    /// <summary>
    /// Summary description for GetEstimateDetailsRequest
    /// </summary>
    [DataContract]
    public class GetEstimateDetailsRequest
    {
        [DataMember]
        public long HeaderId { get; set; }

        [DataMember]
        public long SectionId { get; set; }

        [DataMember]
        public long SectionDetailId { get; set; }

        [DataMember]
        public long CoverageId { get; set; }

        [DataMember]
        public StaticValues.PolicyLinkLevel PolicyAttachmentLevel { get; set; }

        /// <summary>
        /// Nullable, so the request can be sent with no outwards header.
        /// </summary>
        [DataMember]
        public Nullable<long> OutwardsHeaderId { get; set; }

        [DataMember]
        public string OriginalCurrencyCode { get; set; }

        [DataMember]
        public decimal ActualAmountOriginalCcy { get; set; }

        [DataMember]
        public DateTime[] SearchDates { get; set; }

        [DataMember]
        public string ActualTransactionTypeCode { get; set; }

        [DataMember]
        public GetEstimateExchangeRateMode ExchangeRateMode { get; set; }
    }
}
