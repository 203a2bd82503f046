// Stand-in for the platform's underwriting query: reads the underwriting records of the store.
using System.Collections.Generic;
using System.Linq;
using Xiap.Framework;
using Xiap.Metadata.Data;
using Xiap.StandIn;

namespace Xiap.UW.BusinessComponent
{
    public interface IUnderwritingQuery
    {
        IQueryable<Header> QueryableHeaders { get; }
        IQueryable<Section> QueryableSections { get; }
        IQueryable<SectionDetail> QueryableSectionDetails { get; }

        /// <summary>The header with that reference, or null.</summary>
        Header GetHeader(string headerReference);

        /// <summary>The reference of the header, or null when there is none.</summary>
        string GetPolicyReference(long headerID);

        /// <summary>The stage of the header with the reference; 0 when there is none.</summary>
        short? GetUnderwritingStage(string headerReference);

        /// <summary>The RI attachments of the outwards policy (attached to any of its header versions).</summary>
        IEnumerable<RIAttachment> GetRiAttachmentForOutwardPolicy(long outwardsHeaderID);

        /// <summary>The section detail, or null.</summary>
        SectionDetail GetSectionDetail(long sectionDetailID);

        /// <summary>The IDs of all versions of the header.</summary>
        List<long> GetHeaderVersionIdsFromHeaderID(long headerID);

        /// <summary>The terms of the policy, or null.</summary>
        Terms GetPolicyTerms(long headerID);

        /// <summary>
        /// The latest versions of the instalment pattern links of the header, at header level when
        /// sectionDetailID is null, else those of that section detail.
        /// </summary>
        IEnumerable<InstalmentPatternLinkVersion> GetLatestInstalmentPatternLinks(long headerID, long? sectionDetailID);

        /// <summary>The latest version of the policy with that unique market reference; false when there is none.</summary>
        bool TryWriteBackFindPolicy(string umr, out HeaderVersion headerVersion);

        /// <summary>The control log of the policy document for the write-back document, or null.</summary>
        DocumentControlLog GetDocumentControlLogByWritebackDocumentID(long writeBackDocumentID);
    }

    [StandInFor(typeof(IUnderwritingQuery))]
    public class UnderwritingQuery : IUnderwritingQuery
    {
        public IQueryable<Header> QueryableHeaders => Store.Current.Headers.AsQueryable();

        public IQueryable<Section> QueryableSections => Store.Current.Sections.AsQueryable();

        public IQueryable<SectionDetail> QueryableSectionDetails => Store.Current.SectionDetails.AsQueryable();

        public Header GetHeader(string headerReference)
        {
            return Store.Current.Headers.FirstOrDefault(h => h.HeaderReference == headerReference);
        }

        public string GetPolicyReference(long headerID)
        {
            return Store.Current.Headers.Where(h => h.HeaderID == headerID).Select(h => h.HeaderReference).FirstOrDefault();
        }

        public short? GetUnderwritingStage(string headerReference)
        {
            var header = GetHeader(headerReference);
            return header == null ? (short)0 : header.UnderwritingStage;
        }

        public IEnumerable<RIAttachment> GetRiAttachmentForOutwardPolicy(long outwardsHeaderID)
        {
            return Store.Current.RIAttachments.Where(a => a.OutwardsHeader != null && a.OutwardsHeader.HeaderID == outwardsHeaderID).ToList();
        }

        public SectionDetail GetSectionDetail(long sectionDetailID)
        {
            return Store.Current.SectionDetails.FirstOrDefault(d => d.SectionDetailID == sectionDetailID);
        }

        public List<long> GetHeaderVersionIdsFromHeaderID(long headerID)
        {
            return Store.Current.HeaderVersions.Where(v => v.HeaderID == headerID).Select(v => v.HeaderVersionID).ToList();
        }

        public Terms GetPolicyTerms(long headerID)
        {
            return Store.Current.Terms.FirstOrDefault(t => t.HeaderID == headerID);
        }

        public IEnumerable<InstalmentPatternLinkVersion> GetLatestInstalmentPatternLinks(long headerID, long? sectionDetailID)
        {
            return Store.Current.InstalmentPatternLinkVersions
                .Where(v => v.IsLatestVersion == true && v.InstalmentPatternLink != null
                            && v.InstalmentPatternLink.HeaderID == headerID && v.InstalmentPatternLink.SectionDetailID == sectionDetailID)
                .ToList();
        }

        public bool TryWriteBackFindPolicy(string umr, out HeaderVersion headerVersion)
        {
            var header = Store.Current.Headers.FirstOrDefault(h => !string.IsNullOrEmpty(umr) && h.InsuranceMarketHeaderReference == umr);
            headerVersion = header?.HeaderVersions.OrderByDescending(v => v.IsLatestVersion == true).ThenByDescending(v => v.HeaderVersionID).FirstOrDefault();
            return headerVersion != null;
        }

        public DocumentControlLog GetDocumentControlLogByWritebackDocumentID(long writeBackDocumentID)
        {
            return Store.Current.DocumentControlLogs.FirstOrDefault(l => l.Document != null && l.Document.HeaderID != null && l.Document.WriteBackDocumentID == writeBackDocumentID);
        }
    }
}
