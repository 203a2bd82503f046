// Stand-in for the platform's batch control: batch control logs and their error logs, records
// of the store that IMetadataQuery and the metadata entities read. An entry added inside a
// transaction scope that does not complete is taken out again.
using System;
using System.Linq;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common
{
    public static partial class BatchControl
    {
        /// <summary>Adds a batch control log entry and returns its BatchControlLogID.</summary>
        public static long AddBatchEntry(StaticValues.BatchType batchType, string description, string batchParameters, StaticValues.BatchStatus batchStatus)
        {
            var store = Store.Current;
            var log = new BatchControlLog
            {
                BatchControlLogID = store.NextId(),
                BatchType = (short)batchType,
                BatchStatus = (short)batchStatus,
                Description = description,
                BatchParameters = batchParameters
            };
            lock (store)
            {
                store.BatchControlLogs.Add(log);
            }

            StoreTransaction.OnRollback(() => store.BatchControlLogs.Remove(log));

            Store.Commit();
            return log.BatchControlLogID;
        }

        /// <summary>Adds an unprocessed batch for the saved search request (its description, the request's ID as the parameters); throws when there is no such request.</summary>
        internal static long AddSearchRequestBatchEntry(StaticValues.BatchType batchType, long searchRequestId)
        {
            var search = new MetadataQuery().GetSearchRequest(searchRequestId);
            if (search == null)
            {
                throw new InvalidOperationException(string.Format("No search request {0}", searchRequestId));
            }

            return AddBatchEntry(batchType, search.SearchRequestDescription, searchRequestId.ToString(), StaticValues.BatchStatus.Unprocessed);
        }
    }
}
