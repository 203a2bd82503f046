// Stand-in for the platform's underwriting service: reads the headers and versions of the store.
using System.Collections.Generic;
using System.Linq;
using Xiap.Framework;
using Xiap.StandIn;

namespace Xiap.UW.BusinessLogic
{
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
    }

    [StandInFor(typeof(IUnderwritingService))]
    public class UnderwritingService : IUnderwritingService
    {
        public IEnumerable<HeaderVersionListDetail> GetLatestHeaderVersionListDetails(List<long> headerIds)
        {
            var store = Store.Current;
            return (from header in store.Headers
                    where headerIds.Contains(header.HeaderID)
                    let latest = header.HeaderVersions.FirstOrDefault(v => v.IsLatestVersion == true)
                    select new HeaderVersionListDetail { HeaderID = header.HeaderID, HeaderReference = header.HeaderReference, HeaderTitle = latest?.HeaderTitle }).ToList();
        }
    }
}
