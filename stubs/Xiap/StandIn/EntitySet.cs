// Stand-in for the platform's entity sets: a unit of work over one record list of the store. The set
// holds copies of the records taken when it is made; AddObject keeps the new object, and Save writes
// the copies back over the records (by key) and adds the new objects with IDs from the store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Xiap.StandIn
{
    public class EntitySet<T> : IQueryable<T> where T : class
    {
        private readonly List<T> records;
        private readonly Func<T, long?> key;
        private readonly Action<T, long> setKey;
        private readonly List<T> copies;
        private readonly List<T> added = new List<T>();
        private readonly IQueryable<T> query;

        public EntitySet(List<T> records, Func<T, long?> key, Action<T, long> setKey)
        {
            this.records = records;
            this.key = key;
            this.setKey = setKey;
            lock (Store.Current)
            {
                copies = records.Select(Copy).ToList();
            }

            query = copies.AsQueryable();
        }

        public Type ElementType => query.ElementType;

        public Expression Expression => query.Expression;

        public IQueryProvider Provider => query.Provider;

        public void AddObject(T entity)
        {
            added.Add(entity);
        }

        /// <summary>Writes the edits and the added objects to the store; returns how many were written.</summary>
        public int Save()
        {
            var store = Store.Current;
            lock (store)
            {
                foreach (var copy in copies)
                {
                    int index = records.FindIndex(r => key(r) == key(copy));
                    if (index >= 0)
                    {
                        records[index] = Copy(copy);
                    }
                }

                foreach (var entity in added)
                {
                    setKey(entity, store.NextId());
                    records.Add(Copy(entity));
                    copies.Add(entity);
                }
            }

            int count = copies.Count;
            added.Clear();
            return count;
        }

        public IEnumerator<T> GetEnumerator() => query.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static T Copy(T record)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, record);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
