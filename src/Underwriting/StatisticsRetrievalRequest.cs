namespace TeldeLix.Underwriting
{
    using System;
    using System.Runtime.Serialization;
    using Xiap.Metadata.Data.Enums;

    /// <summary>
    /// Statistics Retrieval Request
    /// </summary>
    [DataContract]
    public class StatisticsRetrievalRequest
    {
        /// <summary>
        /// Gets or sets Header Reference.
        /// </summary>
        [DataMember]
        public string HeaderReference { get; set; }

        /// <summary>
        /// Gets or sets Accounting Currency Amount.
        /// </summary>
        [DataMember]
        public decimal AccountingCurrencyAmount { get; set; }

        /// <summary>
        /// Gets or sets Accounting Currency Code.
        /// </summary>
        [DataMember]
        public string AccountingCurrencyCode { get; set; }

        /// <summary>
        /// Gets or sets Original Currency Code.
        /// </summary>
        [DataMember]
        public string OriginalCurrencyCode { get; set; }

        /// <summary>
        /// Gets or sets Treaty Account Period Frequency.
        /// </summary>
        [DataMember]
        public short TreatyAccountPeriodFrequency { get; set; }

        /// <summary>
        /// Gets or sets Treaty Account Period Year.
        /// </summary>
        [DataMember]
        public short TreatyAccountPeriodYear { get; set; }

        /// <summary>
        /// Gets or sets Treaty Account Period Ordinal.
        /// </summary>
        [DataMember]
        public short TreatyAccountPeriodOrdinal { get; set; }

        /// <summary>
        /// Gets or sets Insurance Market Member Company.
        /// </summary>
        [DataMember]
        public string InsuranceMarketMemberCompany { get; set; }

        /// <summary>
        /// Gets or sets Insurance Market Member Name.
        /// </summary>
        [DataMember]
        public string InsuranceMarketMemberName { get; set; }

        /// <summary>
        /// Gets or sets Transaction Date.
        /// </summary>
        [DataMember]
        public DateTime TransactionDate { get; set; }

        /// <summary>
        /// Gets or sets Attachment Level.
        /// </summary>
        [DataMember]
        public StaticValues.PolicyLinkLevel AttachmentLevel { get; set; }

        /// <summary>
        /// Gets or sets Header Version Id.
        /// </summary>
        [DataMember]
        public long HeaderVersionID { get; set; }

        /// <summary>
        /// Gets or sets Section Version Id.
        /// </summary>
        [DataMember]
        public long SectionVersionID { get; set; }

        /// <summary>
        /// Gets or sets Section Detail Version Id.
        /// </summary>
        [DataMember]
        public long SectionDetailVersionID { get; set; }

        /// <summary>
        /// Gets or sets Converage Version Id.
        /// </summary>
        [DataMember]
        public long ConverageVersionID { get; set; }

        /// <summary>
        /// Gets or sets Settlement Actual Date.
        /// </summary>
        [DataMember]
        public DateTime SettlementActualDate { get; set; }
    }
}
