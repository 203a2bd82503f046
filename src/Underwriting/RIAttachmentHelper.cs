/*
 * Finds, for an underwriting component, the first descendant at a lower level of the header,
 * section, section detail and coverage hierarchy, together with that descendant's ancestors. It
 * builds one LINQ query step by step. The first step filters the starting component's own table by
 * its ID and selects its children, and each later step extends that query to the next level's
 * children. A final projection turns the first result into an AttachmentHierarchy, filling only
 * the target level and the levels above it.
 */
namespace TeldeLix.Underwriting
{
    using System.Linq;
    using Enums = Xiap.Metadata.Data.Enums.StaticValues;
    using Xiap.Framework;
    using Xiap.UW.BusinessComponent;

    /// <summary>
    /// Represents the RI attachment helper class.
    /// </summary>
    internal static class RIAttachmentHelper
    {
        /// <summary>
        /// Finds the attachment component at level.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="componentLevel">The component level.</param>
        /// <param name="targetComponentLevel">The target component level.</param>
        /// <returns>AttachmentHierarchy.</returns>
        internal static AttachmentHierarchy FindAttachmentComponentAtLevel(IBusinessComponent component, Enums.PolicyLinkLevel componentLevel, Enums.PolicyLinkLevel targetComponentLevel)
        {
            // Stays null until the loop's first pass, so each case can tell whether to start from
            // the component itself or extend the earlier query.
            IQueryable query = null;

            // The query source is resolved once and used only in the first pass, which reads the
            // starting component's table.
            IUnderwritingQuery underWritingQueries = ObjectFactory.Resolve<IUnderwritingQuery>();

            // Each pass moves componentLevel one level down, from header to section to section
            // detail to coverage, until it reaches the target. The target must lie beyond the
            // starting level, or the query is still null when the projection below uses it.
            while (componentLevel < targetComponentLevel)
            {
                switch (componentLevel)
                {
                    case Enums.PolicyLinkLevel.Header:
                        // The component is cast to Header inside the filter, so it must be the
                        // type that matches componentLevel. For example, from a header towards a
                        // section detail, this pass gives the header's sections and the next pass
                        // gives their section details.
                        query = query == null ? underWritingQueries.QueryableHeaders.Where(s => s.HeaderID == ((Header)component).HeaderID).SelectMany(s => s.Section) : query.Cast<Header>().SelectMany(h => h.Section);
                        componentLevel = Enums.PolicyLinkLevel.Section;
                        break;
                    case Enums.PolicyLinkLevel.Section:
                        // When this is the first pass the component must be a Section; otherwise
                        // the sections already found are expanded to their section details.
                        query = query == null ? underWritingQueries.QueryableSections.Where(s => s.SectionID == ((Section)component).SectionID).SelectMany(s => s.SectionDetail) : query.Cast<Section>().SelectMany(s => s.SectionDetail);
                        componentLevel = Enums.PolicyLinkLevel.SectionDetail;
                        break;
                    case Enums.PolicyLinkLevel.SectionDetail:
                        query = query == null ? underWritingQueries.QueryableSectionDetails.Where(s => s.SectionDetailID == ((SectionDetail)component).SectionDetailID).SelectMany(s => s.Coverage) : query.Cast<SectionDetail>().SelectMany(s => s.Coverage);
                        componentLevel = Enums.PolicyLinkLevel.Coverage;
                        break;
                    default:
                        // Coverage has no child level here, so starting at coverage with a further
                        // target ends in this exception.
                        throw new System.InvalidOperationException();
                }
            }

            AttachmentHierarchy hierarchy;

            // By now componentLevel equals the target, so this chooses how to project the last
            // query.
            switch (componentLevel)
            {
                case Enums.PolicyLinkLevel.Coverage:
                    // FirstOrDefault yields only the first matching coverage, in no order this
                    // query fixes, with its section detail, section and header taken through the
                    // internal navigation properties; it yields null when the component has no
                    // coverage.
                    hierarchy = query.Cast<Coverage>().Select(c => new AttachmentHierarchy { Coverage = c, SectionDetail = c.InternalSectionDetail, Section = c.InternalSectionDetail.InternalSection, Header = c.InternalSectionDetail.InternalSection.InternalHeader }).FirstOrDefault();
                    break;
                case Enums.PolicyLinkLevel.SectionDetail:
                    hierarchy = query.Cast<SectionDetail>().Select(sd => new AttachmentHierarchy {SectionDetail = sd, Section = sd.InternalSection, Header = sd.InternalSection.InternalHeader }).FirstOrDefault();
                    break;
                case Enums.PolicyLinkLevel.Section:
                    hierarchy = query.Cast<Section>().Select(s => new AttachmentHierarchy {Section = s, Header = s.InternalHeader }).FirstOrDefault();
                    break;
                case Enums.PolicyLinkLevel.Header:
                    hierarchy = query.Cast<Header>().Select(h => new AttachmentHierarchy {Header = h }).FirstOrDefault();
                    break;
                default:
                    throw new System.InvalidOperationException();
            }

            // Levels below the target stay null in the result, and a null result means no
            // descendant was found at that level.
            return hierarchy;
        }

        /// <summary>
        /// Class used to represent hierarchy of attachementas part of RI
        /// </summary>
        internal class AttachmentHierarchy
        {
            /// <summary>
            /// Gets or sets Header.
            /// </summary>
            public Header Header { get; set; }

            /// <summary>
            /// Gets or sets Section.
            /// </summary>
            public Section Section { get; set; }

            /// <summary>
            /// Gets or sets SectionDetail.
            /// </summary>
            public SectionDetail SectionDetail { get; set; }

            /// <summary>
            /// Gets or sets Coverage.
            /// </summary>
            public Coverage Coverage { get; set; }
        }
    }
}
