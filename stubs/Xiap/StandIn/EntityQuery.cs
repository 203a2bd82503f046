// Stand-in for the platform's entity sets: a queryable view of a record list of the store.
// Include only names related records to load; the records' navigation properties always read
// the store, so it returns the same query.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Xiap.StandIn
{
    public class EntityQuery<T> : IQueryable<T>
    {
        private readonly IQueryable<T> records;

        public EntityQuery(IEnumerable<T> records)
        {
            this.records = records.ToList().AsQueryable();
        }

        public EntityQuery<T> Include(string path)
        {
            return this;
        }

        public Type ElementType => records.ElementType;
        public Expression Expression => records.Expression;
        public IQueryProvider Provider => records.Provider;
        public IEnumerator<T> GetEnumerator() => records.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
