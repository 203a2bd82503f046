// Stand-in for the platform's metadata records and their query: saved search requests and batch
// control logs with their error logs, all records of the store.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Framework;
using Xiap.StandIn;

namespace Xiap.Metadata.BusinessComponent
{
    [DataContract]
    public class SearchRequest
    {
        [DataMember] public long SearchRequestID { get; set; }
        [DataMember] public string SearchRequestDescription { get; set; }
        [DataMember] public string SearchCriteria { get; set; }
    }

    public class BatchControlLog
    {
        public long BatchControlLogID { get; set; }
        public short? BatchType { get; set; }
        public short? BatchStatus { get; set; }
        public short? CompletionStatus { get; set; }
        public string Description { get; set; }
        public string BatchParameters { get; set; }

        /// <summary>The batch's error-log header, null when it has none.</summary>
        public BatchErrorLogHeader BatchErrorLogHeader
        {
            get { return Store.Current.BatchErrorLogHeaders.FirstOrDefault(h => h.BatchControlLogID == BatchControlLogID); }
        }
    }

    /// <summary>A data contract, so that the store file holds the IDs only and not the details (a get-only collection).</summary>
    [DataContract]
    public class BatchErrorLogHeader
    {
        [DataMember] public long BatchErrorLogHeaderID { get; set; }
        [DataMember] public long BatchControlLogID { get; set; }

        /// <summary>Computed from the store, so not written to the store file.</summary>
        [IgnoreDataMember]
        public IEnumerable<BatchErrorLogDetail> BatchErrorLogDetail
        {
            get { return Store.Current.BatchErrorLogDetails.Where(d => d.BatchErrorLogHeaderID == BatchErrorLogHeaderID).ToList(); }
        }
    }

    public class BatchErrorLogDetail
    {
        public long BatchErrorLogDetailID { get; set; }
        public long BatchErrorLogHeaderID { get; set; }
        public short? MessageLevel { get; set; }
        public string Message { get; set; }
        public string MessageAlias { get; set; }
    }

    public interface IMetadataQuery
    {
        /// <summary>The search request, or null when it does not exist.</summary>
        SearchRequest GetSearchRequest(long searchRequestId);

        /// <summary>The batch control log, or null when it does not exist.</summary>
        BatchControlLog GetBatchControlLog(long batchControlLogId);

        /// <summary>The premium processing type, or null when it does not exist.</summary>
        PremiumProcessingType GetPremiumProcessingType(string code);

        /// <summary>The transaction type, or null when it does not exist.</summary>
        TransactionType GetTransactionType(string code);

        /// <summary>The member company whose code is the syndicate, or null.</summary>
        InsuranceMarketMemberCompany GetInsuranceMarketMemberCompany(string syndicate);
    }

    [StandInFor(typeof(IMetadataQuery))]
    public class MetadataQuery : IMetadataQuery
    {
        public SearchRequest GetSearchRequest(long searchRequestId)
        {
            return Store.Current.SearchRequests.FirstOrDefault(s => s.SearchRequestID == searchRequestId);
        }

        public BatchControlLog GetBatchControlLog(long batchControlLogId)
        {
            return Store.Current.BatchControlLogs.FirstOrDefault(b => b.BatchControlLogID == batchControlLogId);
        }

        public PremiumProcessingType GetPremiumProcessingType(string code)
        {
            return Store.Current.PremiumProcessingTypes.FirstOrDefault(p => p.Code == code);
        }

        public TransactionType GetTransactionType(string code)
        {
            return Store.Current.TransactionTypes.FirstOrDefault(t => t.Code == code);
        }

        public InsuranceMarketMemberCompany GetInsuranceMarketMemberCompany(string syndicate)
        {
            return Store.Current.InsuranceMarketMemberCompanies.FirstOrDefault(c => c.Code == syndicate);
        }
    }
}
