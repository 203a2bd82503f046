namespace TeldeLix.Underwriting
{
    using System;
    using System.Runtime.Serialization;
    using Xiap.Metadata.Data.Enums;

    /// <summary>
    /// Manual Premium Attachments
    /// </summary>
    [DataContract]
    public class ManualPremiumAttachments
    {
        /// <summary>
        /// Gets or sets a value indicating whether is Valid.
        /// </summary>
        [DataMember]
        public bool IsValid { get; set; }

        /// <summary>
        /// Gets or sets Inwards Header Product Code
        /// </summary>
        [DataMember]
        public string InwardsHeaderProductCode { get; set; }

        /// <summary>
        /// Gets or sets Inwards Header Product Version Id
        /// </summary>
        [DataMember]
        public long InwardsHeaderProductVersionId { get; set; }

        /// <summary>
        /// Gets or sets Inwards Header Reference
        /// </summary>
        [DataMember]
        public string InwardsHeaderReference { get; set; }

        /// <summary>
        /// Gets or sets Inwards Header Id
        /// </summary>
        [DataMember]
        public long InwardsHeaderID { get; set; }

        /// <summary>
        /// Gets or sets Inwards Header Version Id
        /// </summary>
        [DataMember]
        public long InwardsHeaderVersionID { get; set; }

        /// <summary>
        /// Gets or sets Inwards Section Type Code
        /// </summary>
        [DataMember]
        public string InwardsSectionTypeCode { get; set; }

        /// <summary>
        /// Gets or sets Inwards Sub Section Type Code
        /// </summary>
        [DataMember]
        public string InwardsSubSectionTypeCode { get; set; }

        /// <summary>
        /// Gets or sets Inwards Section Version Id
        /// </summary>
        [DataMember]
        public long InwardsSectionVersionID { get; set; }

        /// <summary>
        /// Gets or sets Inwards Section Detail Id
        /// </summary>
        [DataMember]
        public long InwardsSectionDetailID { get; set; }

        /// <summary>
        /// Gets or sets Inwards Section Detail Version Id
        /// </summary>
        [DataMember]
        public long InwardsSectionDetailVersionID { get; set; }

        /// <summary>
        /// Gets or sets Inwards Coverage Version Id
        /// </summary>
        [DataMember]
        public long InwardsCoverageVersionID { get; set; }

        /// <summary>
        /// Gets or sets Inwards Product Instalment Pattern Id
        /// </summary>
        [DataMember]
        public long InwardsProductInstalmentPatternID { get; set; }

        /// <summary>
        /// Gets or sets Inwards Premium Attachment Level
        /// </summary>
        [DataMember]
        public StaticValues.PolicyLinkLevel InwardsPremiumAttachmentLevel { get; set; }

        /// <summary>
        /// Gets or sets RI Attachment Version Id
        /// </summary>
        [DataMember]
        public long RIAttachmentVersionID { get; set; }

        /// <summary>
        /// Gets or sets Outwards Header Version Id
        /// </summary>
        [DataMember]
        public long OutwardsHeaderVersionID { get; set; }

        /// <summary>
        /// Gets or sets Outwards Section Version Id
        /// </summary>
        [DataMember]
        public long OutwardsSectionVersionID { get; set; }

        /// <summary>
        /// Gets or sets Outwards Section Detail Version Id
        /// </summary>
        [DataMember]
        public long OutwardsSectionDetailVersionID { get; set; }

        /// <summary>
        /// Gets or sets Outwards Participation Group Version Id
        /// </summary>
        [DataMember]
        public long OutwardsParticipationGroupVersionID { get; set; }

        /// <summary>
        /// Gets or sets Outwards RI Attachment Link Level
        /// </summary>
        [DataMember]
        public StaticValues.RIAttachmentLevel OutwardsRIAttachmentLinkLevel { get; set; }
    }
}
