// Stand-in for the platform's underwriting data service: header and terms details read from the
// underwriting records of the store.
using System.Collections.Generic;
using System.Linq;
using Xiap.Framework;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;

namespace Xiap.Framework.Data.Underwriting
{
    /// <summary>A header's details with the categories of its latest version.</summary>
    public class HeaderData
    {
        public long HeaderID { get; set; }
        public string HeaderReference { get; set; }
        public short? InwardsOutwards { get; set; }
        public short? InwardsHeaderCategory { get; set; }
        public short? OutwardsHeaderCategory { get; set; }
    }

    public class HeaderVersionListDetail
    {
        public long HeaderID { get; set; }
        public string HeaderReference { get; set; }
        public string HeaderTitle { get; set; }
    }

    public interface IUnderwritingService
    {
        /// <summary>One row per known header: its reference and the title of its latest version.</summary>
        IEnumerable<HeaderVersionListDetail> GetLatestHeaderVersionListDetails(List<long> headerIds);

        /// <summary>The terms of the policy, or null.</summary>
        Terms GetPolicyTerms(long headerID);

        /// <summary>The header's details, or null when there is no such header.</summary>
        HeaderData GetHeaderByHeaderID(long headerID);

        /// <summary>The header's details, or null when there is no such header.</summary>
        HeaderData GetHeaderDetails(string headerReference);
    }

    [StandInFor(typeof(IUnderwritingService))]
    public class UnderwritingService : IUnderwritingService
    {
        public Terms GetPolicyTerms(long headerID)
        {
            return Store.Current.Terms.FirstOrDefault(t => t.HeaderID == headerID);
        }

        public HeaderData GetHeaderByHeaderID(long headerID)
        {
            return Details(Store.Current.Headers.FirstOrDefault(h => h.HeaderID == headerID));
        }

        public HeaderData GetHeaderDetails(string headerReference)
        {
            return Details(Store.Current.Headers.FirstOrDefault(h => h.HeaderReference == headerReference));
        }

        public IEnumerable<HeaderVersionListDetail> GetLatestHeaderVersionListDetails(List<long> headerIds)
        {
            return Store.Current.Headers.Where(h => headerIds.Contains(h.HeaderID))
                .Select(h => new HeaderVersionListDetail { HeaderID = h.HeaderID, HeaderReference = h.HeaderReference, HeaderTitle = h.LatestHeaderVersion?.HeaderTitle }).ToList();
        }

        private static HeaderData Details(Header header)
        {
            if (header == null)
            {
                return null;
            }

            var version = header.LatestHeaderVersion;
            return new HeaderData
            {
                HeaderID = header.HeaderID,
                HeaderReference = header.HeaderReference,
                InwardsOutwards = header.InwardsOutwards,
                InwardsHeaderCategory = version?.InwardsHeaderCategory,
                OutwardsHeaderCategory = version?.OutwardsHeaderCategory
            };
        }
    }
}
