// Stand-in for the platform's reinsurance attachments: an inwards component (header, section,
// section detail or coverage, down to AttachmentLevel) attached to an outwards (RI) policy's
// versions (header, section, section detail, down to OutwardAttachmentLevel). Records of the
// store; navigations are read from the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.StandIn;

namespace Xiap.UW.BusinessComponent
{
    public class RIAttachment
    {
        public long RIAttachmentID { get; set; }

        /// <summary>The inwards level, a StaticValues.PolicyLinkLevel value.</summary>
        public short AttachmentLevel { get; set; }
        public long? InwardsHeaderID { get; set; }
        public long? InwardsSectionID { get; set; }
        public long? InwardsSectionDetailID { get; set; }
        public long? InwardsCoverageID { get; set; }

        /// <summary>The outwards level, a StaticValues.RIAttachmentLevel value.</summary>
        public short? OutwardAttachmentLevel { get; set; }
        public long? OutwardsHeaderVersionID { get; set; }
        public long? OutwardsSectionVersionID { get; set; }
        public long? OutwardsSectionDetailVersionID { get; set; }

        [IgnoreDataMember]
        public IEnumerable<RIAttachmentVersion> RIAttachmentVersions => Store.Current.RIAttachmentVersions.Where(v => v.RIAttachmentID == RIAttachmentID).ToList();

        public RIAttachmentVersion LatestRIAttachmentVersion => RIAttachmentVersions.FirstOrDefault(v => v.IsLatestVersion == true);

        public Header InwardsHeader => Store.Current.Headers.FirstOrDefault(h => h.HeaderID == InwardsHeaderID);

        public Section InwardsSection => Store.Current.Sections.FirstOrDefault(s => s.SectionID == InwardsSectionID);

        public SectionDetail InwardsSectionDetail => Store.Current.SectionDetails.FirstOrDefault(d => d.SectionDetailID == InwardsSectionDetailID);

        public Coverage InwardsCoverage => Store.Current.Coverages.FirstOrDefault(c => c.CoverageID == InwardsCoverageID);

        public HeaderVersion OutwardsHeader => Store.Current.HeaderVersions.FirstOrDefault(v => v.HeaderVersionID == OutwardsHeaderVersionID);

        public SectionVersion OutwardsSection => Store.Current.SectionVersions.FirstOrDefault(v => v.SectionVersionID == OutwardsSectionVersionID);

        public SectionDetailVersion OutwardsSectionDetail => Store.Current.SectionDetailVersions.FirstOrDefault(v => v.SectionDetailVersionID == OutwardsSectionDetailVersionID);
    }

    public class RIAttachmentVersion
    {
        public long RIAttachmentVersionID { get; set; }
        public long RIAttachmentID { get; set; }
        public bool? IsLatestVersion { get; set; }
        public DateTime? VersionStartDate { get; set; }
        public DateTime? VersionEndDate { get; set; }
        public DateTime? RIAttachmentStartDate { get; set; }
        public DateTime? RIAttachmentEndDate { get; set; }
    }
}
