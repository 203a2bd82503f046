// Stand-in for the platform's underwriting entities: sections, section details and coverages of
// a header, each with its versions. Records of the store; navigations are read from the store.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Framework;
using Xiap.StandIn;

namespace Xiap.UW.BusinessComponent
{
    public class Section : IBusinessComponent
    {
        public long SectionID { get; set; }
        public long HeaderID { get; set; }
        public string SectionTypeCode { get; set; }
        public string SubSectionTypeCode { get; set; }

        public Header InternalHeader => Store.Current.Headers.FirstOrDefault(h => h.HeaderID == HeaderID);

        public SectionVersion LatestSectionVersion => Store.Current.SectionVersions.FirstOrDefault(v => v.SectionID == SectionID && v.IsLatestVersion == true);

        [IgnoreDataMember]
        public IEnumerable<SectionDetail> SectionDetail => Store.Current.SectionDetails.Where(d => d.SectionID == SectionID).ToList();
    }

    public class SectionVersion
    {
        public long SectionVersionID { get; set; }
        public long SectionID { get; set; }
        public bool? IsLatestVersion { get; set; }
    }

    public class SectionDetail : IBusinessComponent
    {
        public long SectionDetailID { get; set; }
        public long SectionID { get; set; }

        public Section InternalSection => Store.Current.Sections.FirstOrDefault(s => s.SectionID == SectionID);

        [IgnoreDataMember]
        public IEnumerable<SectionDetailVersion> SectionDetailVersions => Store.Current.SectionDetailVersions.Where(v => v.SectionDetailID == SectionDetailID).ToList();

        public SectionDetailVersion LatestSectionDetailVersion => SectionDetailVersions.FirstOrDefault(v => v.IsLatestVersion == true);

        [IgnoreDataMember]
        public IEnumerable<Coverage> Coverage => Store.Current.Coverages.Where(c => c.SectionDetailID == SectionDetailID).ToList();
    }

    public class SectionDetailVersion
    {
        public long SectionDetailVersionID { get; set; }
        public long SectionDetailID { get; set; }
        public bool? IsLatestVersion { get; set; }
    }

    public class Coverage : IBusinessComponent
    {
        public long CoverageID { get; set; }
        public long SectionDetailID { get; set; }

        public SectionDetail InternalSectionDetail => Store.Current.SectionDetails.FirstOrDefault(d => d.SectionDetailID == SectionDetailID);

        public CoverageVersion LatestCoverageVersion => Store.Current.CoverageVersions.FirstOrDefault(v => v.CoverageID == CoverageID && v.IsLatestVersion == true);
    }

    public class CoverageVersion
    {
        public long CoverageVersionID { get; set; }
        public long CoverageID { get; set; }
        public bool? IsLatestVersion { get; set; }
    }
}
