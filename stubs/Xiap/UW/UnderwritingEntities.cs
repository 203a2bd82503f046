// Stand-in for the platform's underwriting entity context: its sets are the store's records.
using System;
using System.Linq;
using Xiap.StandIn;

namespace Xiap.UW.BusinessComponent
{
    public class UnderwritingEntities : IDisposable
    {
        public IQueryable<Header> Header => Store.Current.Headers.ToList().AsQueryable();

        public IQueryable<UwTransactionProcessorRequest> UwTransactionProcessorRequest => Store.Current.UwTransactionProcessorRequests.AsQueryable();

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
