// Stand-in for the platform's database: the underwriting records (headers and their versions,
// terms, participations, links, sections, section details, coverages, RI attachments,
// instalment patterns and their links, messaging accounting currencies, events).
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.UW.BusinessComponent;
using Xiap.UW.BusinessLogic;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<Header> headers;
        [DataMember] private List<HeaderVersion> headerVersions;
        [DataMember] private List<Terms> terms;
        [DataMember] private List<TermsVersion> termsVersions;
        [DataMember] private List<ParticipationGroup> participationGroups;
        [DataMember] private List<ParticipationGroupVersion> participationGroupVersions;
        [DataMember] private List<Participation> participations;
        [DataMember] private List<HeaderToHeaderLink> headerToHeaderLinks;
        [DataMember] private List<Section> sections;
        [DataMember] private List<SectionVersion> sectionVersions;
        [DataMember] private List<SectionDetail> sectionDetails;
        [DataMember] private List<SectionDetailVersion> sectionDetailVersions;
        [DataMember] private List<Coverage> coverages;
        [DataMember] private List<CoverageVersion> coverageVersions;
        [DataMember] private List<RIAttachment> rIAttachments;
        [DataMember] private List<RIAttachmentVersion> rIAttachmentVersions;
        [DataMember] private List<InstalmentPattern> instalmentPatterns;
        [DataMember] private List<InstalmentPatternDetail> instalmentPatternDetails;
        [DataMember] private List<InstalmentPatternLink> instalmentPatternLinks;
        [DataMember] private List<InstalmentPatternLinkVersion> instalmentPatternLinkVersions;
        [DataMember] private List<MessagingAccountingCurrency> messagingAccountingCurrencies;
        [DataMember] private List<UwEvent> uwEvents;

        public List<Header> Headers => Records(ref headers);
        public List<HeaderVersion> HeaderVersions => Records(ref headerVersions);
        public List<Terms> Terms => Records(ref terms);
        public List<TermsVersion> TermsVersions => Records(ref termsVersions);
        public List<ParticipationGroup> ParticipationGroups => Records(ref participationGroups);
        public List<ParticipationGroupVersion> ParticipationGroupVersions => Records(ref participationGroupVersions);
        public List<Participation> Participations => Records(ref participations);
        public List<HeaderToHeaderLink> HeaderToHeaderLinks => Records(ref headerToHeaderLinks);
        public List<Section> Sections => Records(ref sections);
        public List<SectionVersion> SectionVersions => Records(ref sectionVersions);
        public List<SectionDetail> SectionDetails => Records(ref sectionDetails);
        public List<SectionDetailVersion> SectionDetailVersions => Records(ref sectionDetailVersions);
        public List<Coverage> Coverages => Records(ref coverages);
        public List<CoverageVersion> CoverageVersions => Records(ref coverageVersions);
        public List<RIAttachment> RIAttachments => Records(ref rIAttachments);
        public List<RIAttachmentVersion> RIAttachmentVersions => Records(ref rIAttachmentVersions);
        public List<InstalmentPattern> InstalmentPatterns => Records(ref instalmentPatterns);
        public List<InstalmentPatternDetail> InstalmentPatternDetails => Records(ref instalmentPatternDetails);
        public List<InstalmentPatternLink> InstalmentPatternLinks => Records(ref instalmentPatternLinks);
        public List<InstalmentPatternLinkVersion> InstalmentPatternLinkVersions => Records(ref instalmentPatternLinkVersions);
        public List<MessagingAccountingCurrency> MessagingAccountingCurrencies => Records(ref messagingAccountingCurrencies);
        public List<UwEvent> UwEvents => Records(ref uwEvents);
    }
}
