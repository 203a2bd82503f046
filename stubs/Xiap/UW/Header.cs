// Stand-in for the platform's underwriting entities: headers (submissions, quotes, policies) with
// their versions, terms, participation groups, header-to-header links and events. Records of the
// store; the navigation properties are read from the store (the collections are marked to stay
// out of the store file).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Framework;
using Xiap.Metadata.BusinessComponent;
using Xiap.StandIn;
using Xiap.UW.Data;

namespace Xiap.UW.BusinessComponent
{
    public class Header : IBusinessComponent
    {
        public long HeaderID { get; set; }
        public string HeaderReference { get; set; }
        public string InsuranceMarketHeaderReference { get; set; }
        public long? ProductVersionID { get; set; }
        public short? UnderwritingStage { get; set; }
        public short? ProductCategory { get; set; }
        public short? InwardsOutwards { get; set; }
        public short? HeaderAuthorisationStatus { get; set; }
        public short? HeaderAuthorisationType { get; set; }
        public short? HeaderSigningStatus { get; set; }
        public string HeaderStatusCode { get; set; }
        public short? RenewalStatus { get; set; }
        public short? RenewalProcessType { get; set; }
        public short? AutomaticRenewalStage { get; set; }

        [IgnoreDataMember]
        public IEnumerable<HeaderVersion> HeaderVersions => Store.Current.HeaderVersions.Where(v => v.HeaderID == HeaderID).ToList();

        /// <summary>The version marked latest, null when none is.</summary>
        public HeaderVersion LatestHeaderVersion => HeaderVersions.FirstOrDefault(v => v.IsLatestVersion == true);

        [IgnoreDataMember]
        public IEnumerable<Terms> Term => Store.Current.Terms.Where(t => t.HeaderID == HeaderID).ToList();

        [IgnoreDataMember]
        public IEnumerable<ParticipationGroup> ParticipationGroups => Store.Current.ParticipationGroups.Where(g => g.HeaderID == HeaderID).ToList();

        /// <summary>The links whose To end is this header.</summary>
        [IgnoreDataMember]
        public IEnumerable<HeaderToHeaderLink> HeaderToHeaderLinkTos => Store.Current.HeaderToHeaderLinks.Where(l => l.HeaderIDTo == HeaderID).ToList();

        /// <summary>The links whose From end is this header.</summary>
        [IgnoreDataMember]
        public IEnumerable<HeaderToHeaderLink> HeaderToHeaderLinkFroms => Store.Current.HeaderToHeaderLinks.Where(l => l.HeaderIDFrom == HeaderID).ToList();

        [IgnoreDataMember]
        public IEnumerable<Section> Section => Store.Current.Sections.Where(s => s.HeaderID == HeaderID).ToList();

        /// <summary>The product version of the header, null when it has none.</summary>
        public ProductVersion GetProduct()
        {
            return Store.Current.ProductVersions.FirstOrDefault(p => p.ProductVersionID == ProductVersionID);
        }

        public HeaderVersion GetLatestVersion()
        {
            return LatestHeaderVersion;
        }

        /// <summary>Adds an event of the product's event type to the header.</summary>
        public UwEvent AddNewUwEvent(long productUwEventId)
        {
            var store = Store.Current;
            var uwEvent = new UwEvent { UwEventID = store.NextId(), HeaderID = HeaderID, ProductUwEventID = productUwEventId };
            lock (store)
            {
                store.UwEvents.Add(uwEvent);
            }

            return uwEvent;
        }

        internal Header Copy()
        {
            return (Header)MemberwiseClone();
        }
    }

    public class HeaderVersion
    {
        public long HeaderVersionID { get; set; }
        public long HeaderID { get; set; }
        public bool? IsLatestVersion { get; set; }
        public DateTime? InceptionDate { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public short? UnderwritingYear { get; set; }
        public short? InwardsHeaderCategory { get; set; }
        public short? OutwardsHeaderCategory { get; set; }
        public short? LineslipBinderEarningMethod { get; set; }
        public string HeaderTitle { get; set; }
        public bool? IsLDRProcessingActive { get; set; }

        public Header Header => Store.Current.Headers.FirstOrDefault(h => h.HeaderID == HeaderID);

        public string HeaderReference => Header?.HeaderReference;
    }

    public class Terms
    {
        public long TermsID { get; set; }
        public long HeaderID { get; set; }
        public string PremiumProcessingTypeCode { get; set; }
        public short? StatisticsPostingFlag { get; set; }

        [IgnoreDataMember]
        public IEnumerable<TermsVersion> TermsVersions => Store.Current.TermsVersions.Where(v => v.TermsID == TermsID).ToList();
    }

    public class TermsVersion
    {
        public long TermsID { get; set; }
        public bool? IsLatestVersion { get; set; }
        public DateTime? FirstStatementDate { get; set; }
    }

    public class ParticipationGroup
    {
        public long ParticipationGroupID { get; set; }
        public long HeaderID { get; set; }

        public Header Header => Store.Current.Headers.FirstOrDefault(h => h.HeaderID == HeaderID);

        [IgnoreDataMember]
        public IEnumerable<ParticipationGroupVersion> ParticipationGroupVersions => Store.Current.ParticipationGroupVersions.Where(v => v.ParticipationGroupID == ParticipationGroupID).ToList();
    }

    public class ParticipationGroupVersion
    {
        public long ParticipationGroupVersionID { get; set; }
        public long ParticipationGroupID { get; set; }
        public bool? IsLatestVersion { get; set; }
        public DateTime? VersionStartDate { get; set; }
        public DateTime? VersionEndDate { get; set; }

        [IgnoreDataMember]
        public IEnumerable<Participation> Participations => Store.Current.Participations.Where(p => p.ParticipationGroupVersionID == ParticipationGroupVersionID).ToList();
    }

    public class Participation
    {
        public long ParticipationGroupVersionID { get; set; }
        public bool? IsTopTier { get; set; }
        public decimal? SignedLinePercent { get; set; }
        public decimal? SignedOrderPercent { get; set; }
    }

    public class HeaderToHeaderLink
    {
        public long HeaderToHeaderLinkID { get; set; }
        public long HeaderIDFrom { get; set; }
        public long HeaderIDTo { get; set; }
        public short? HeaderLinkType { get; set; }

        public Header HeaderFrom => Store.Current.Headers.FirstOrDefault(h => h.HeaderID == HeaderIDFrom);

        public Header HeaderTo => Store.Current.Headers.FirstOrDefault(h => h.HeaderID == HeaderIDTo);
    }

    public class UwEvent
    {
        public long UwEventID { get; set; }
        public long HeaderID { get; set; }
        public long? ProductUwEventID { get; set; }

        /// <summary>Copies the data's values onto the event.</summary>
        public void UpdateData(UwEventData data, bool includeProductEvent)
        {
            if (includeProductEvent)
            {
                ProductUwEventID = data.ProductUwEventID;
            }

            Store.Commit();
        }
    }
}
