namespace TeldeLix.Underwriting
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Statistics Retrieval Result
    /// </summary>
    [DataContract]
    public class StatisticsRetrievalResult
    {
        /// <summary>
        /// Gets or sets Statistics Header
        /// </summary>
        [DataMember]
        public List<long> StatisticsHeaders { get; set; }

        /// <summary>
        /// Gets or sets Criteria Total Open Amount In Accounting Currency.
        /// </summary>
        [DataMember]
        public decimal? CriteriaTotalOpenAmountInAccountingCurrency { get; set; }

        /// <summary>
        /// Gets or sets Criteria Accounting CurrencyCode.
        /// </summary>
        [DataMember]
        public string CriteriaAccountingCurrencyCode { get; set; }

        /// <summary>
        /// Gets or sets Account Period Frequency Mnemonic.
        /// </summary>
        [DataMember]
        public string CriteriaTreatyAccountPeriodFrequencyMnemonic { get; set; }
    }
}
