// Stand-in for the platform's instalment patterns: patterns with their details, linked to a
// header (or one of its section details) as lead or settlement patterns, each link with its
// versions; their data objects (DataContracts); and the conversion of a component to its data
// object. Records of the store; navigations are read from the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Framework;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;
using Xiap.UW.Data.Dto;

namespace Xiap.UW.BusinessComponent
{
    public class InstalmentPattern : IBusinessComponent
    {
        public long InstalmentPatternID { get; set; }
        public string InstalmentPatternCode { get; set; }
        public string Description { get; set; }

        [IgnoreDataMember]
        public IEnumerable<InstalmentPatternDetail> InstalmentPatternDetails => Store.Current.InstalmentPatternDetails.Where(d => d.InstalmentPatternID == InstalmentPatternID).ToList();
    }

    public class InstalmentPatternDetail : IBusinessComponent
    {
        public long InstalmentPatternDetailID { get; set; }
        public long InstalmentPatternID { get; set; }
        public short? InstalmentNumber { get; set; }
        public decimal? InstalmentPercentage { get; set; }
        public short? DueDays { get; set; }
    }

    /// <summary>A pattern's link to a header, or to one of its section details when SectionDetailID is set.</summary>
    public class InstalmentPatternLink
    {
        public long InstalmentPatternLinkID { get; set; }
        public long HeaderID { get; set; }
        public long? SectionDetailID { get; set; }
        public short? InstalmentPatternLinkType { get; set; }
    }

    public class InstalmentPatternLinkVersion
    {
        public long InstalmentPatternLinkID { get; set; }
        public long InstalmentPatternID { get; set; }
        public bool? IsLatestVersion { get; set; }

        public InstalmentPatternLink InstalmentPatternLink => Store.Current.InstalmentPatternLinks.FirstOrDefault(l => l.InstalmentPatternLinkID == InstalmentPatternLinkID);

        public InstalmentPattern InstalmentPattern => Store.Current.InstalmentPatterns.FirstOrDefault(p => p.InstalmentPatternID == InstalmentPatternID);
    }
}

namespace Xiap.UW.Data.Dto
{
    [DataContract]
    public class InstalmentPatternDto
    {
        [DataMember] public long InstalmentPatternID { get; set; }
        [DataMember] public string InstalmentPatternCode { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public List<InstalmentPatternDetailDto> InstalmentPatternDetails { get; set; }
    }

    [DataContract]
    public class InstalmentPatternDetailDto
    {
        [DataMember] public long InstalmentPatternDetailID { get; set; }
        [DataMember] public long InstalmentPatternID { get; set; }
        [DataMember] public short? InstalmentNumber { get; set; }
        [DataMember] public decimal? InstalmentPercentage { get; set; }
        [DataMember] public short? DueDays { get; set; }
    }
}

namespace Xiap.Framework.Entity
{
    public static class BusinessComponentConverter
    {
        /// <summary>
        /// The data object of the component. A Shallow retrieval leaves the child collections out
        /// (null); any other retrieval fills them. Throws for a component it has no data object for.
        /// </summary>
        public static object ToDto(IBusinessComponent component, RetrievalType retrievalType, bool includeVersionData, bool includeLookups)
        {
            switch (component)
            {
                case InstalmentPattern pattern:
                    return new InstalmentPatternDto
                    {
                        InstalmentPatternID = pattern.InstalmentPatternID,
                        InstalmentPatternCode = pattern.InstalmentPatternCode,
                        Description = pattern.Description,
                        InstalmentPatternDetails = retrievalType == RetrievalType.Shallow
                            ? null
                            : pattern.InstalmentPatternDetails.Select(d => (InstalmentPatternDetailDto)ToDto(d, retrievalType, includeVersionData, includeLookups)).ToList()
                    };
                case InstalmentPatternDetail detail:
                    return new InstalmentPatternDetailDto
                    {
                        InstalmentPatternDetailID = detail.InstalmentPatternDetailID,
                        InstalmentPatternID = detail.InstalmentPatternID,
                        InstalmentNumber = detail.InstalmentNumber,
                        InstalmentPercentage = detail.InstalmentPercentage,
                        DueDays = detail.DueDays
                    };
                default:
                    throw new NotSupportedException("No data object for " + (component == null ? "null" : component.GetType().Name));
            }
        }
    }
}
