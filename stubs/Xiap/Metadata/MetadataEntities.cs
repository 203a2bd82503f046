// Stand-in for the platform's metadata entity context: query sets over the store's records.
// Include(path) is accepted for any path: navigation properties are always computed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Xiap.Metadata.Data;
using Xiap.StandIn;

namespace Xiap.Metadata.BusinessComponent
{
    public class EntitySet<T> : IQueryable<T>
    {
        private readonly IQueryable<T> records;

        public EntitySet(IEnumerable<T> records)
        {
            this.records = records.AsQueryable();
        }

        public EntitySet<T> Include(string path)
        {
            return this;
        }

        public Type ElementType => records.ElementType;
        public Expression Expression => records.Expression;
        public IQueryProvider Provider => records.Provider;
        public IEnumerator<T> GetEnumerator() => records.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MetadataEntities : IDisposable
    {
        public EntitySet<DocumentControlLog> DocumentControlLog => new EntitySet<DocumentControlLog>(Store.Current.DocumentControlLogs);

        public EntitySet<LedgerAccountDocumentAttachment> LedgerAccountDocumentAttachment => new EntitySet<LedgerAccountDocumentAttachment>(Store.Current.LedgerAccountDocumentAttachments);

        public void Dispose()
        {
        }
    }

    public static class MetadataEntitiesFactory
    {
        public static MetadataEntities GetMetadataEntities()
        {
            return new MetadataEntities();
        }
    }
}
