// Stand-in for the platform's underwriting records: headers and their versions, records of the
// store, read through IUnderwritingQuery, the underwriting entities and IUnderwritingService.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.StandIn;

namespace Xiap.UW.BusinessComponent
{
    [DataContract]
    public class Header
    {
        [DataMember] public long HeaderID { get; set; }
        [DataMember] public string HeaderReference { get; set; }
        [DataMember] public short? UnderwritingStage { get; set; }
        [DataMember] public short? HeaderAuthorisationStatus { get; set; }
        [DataMember] public short? InwardsOutwards { get; set; }

        public IEnumerable<HeaderVersion> HeaderVersions
        {
            get { return Store.Current.HeaderVersions.Where(v => v.HeaderID == HeaderID).ToList(); }
        }
    }

    public class HeaderVersion
    {
        public long HeaderVersionID { get; set; }
        public long HeaderID { get; set; }
        public bool? IsLatestVersion { get; set; }
        public string HeaderTitle { get; set; }
        public bool? IsLDRProcessingActive { get; set; }
    }

    public interface IUnderwritingQuery
    {
        /// <summary>The header with that reference, or null.</summary>
        Header GetHeader(string headerReference);

        /// <summary>The reference of the header, or null when there is none.</summary>
        string GetPolicyReference(long headerID);
    }

    [Xiap.Framework.StandInFor(typeof(IUnderwritingQuery))]
    public class UnderwritingQuery : IUnderwritingQuery
    {
        public Header GetHeader(string headerReference)
        {
            return Store.Current.Headers.FirstOrDefault(h => h.HeaderReference == headerReference);
        }

        public string GetPolicyReference(long headerID)
        {
            return Store.Current.Headers.Where(h => h.HeaderID == headerID).Select(h => h.HeaderReference).FirstOrDefault();
        }
    }

    public class UnderwritingEntities : IDisposable
    {
        public IQueryable<Header> Header => Store.Current.Headers.AsQueryable();

        public void Dispose()
        {
        }
    }

    public static class UnderwritingEntitiesFactory
    {
        public static UnderwritingEntities GetUnderwritingEntities()
        {
            return new UnderwritingEntities();
        }
    }
}
