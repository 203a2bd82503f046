// Stand-in for the platform's database: underwriting transaction-processor requests and the
// control logs linking batches to them.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Framework.Common.TransactionProcessor;
using Xiap.UW.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<UwTransactionProcessorRequest> uwTransactionProcessorRequests;
        [DataMember] private List<TransactionProcessorControlLog> transactionProcessorControlLogs;

        public List<UwTransactionProcessorRequest> UwTransactionProcessorRequests => Records(ref uwTransactionProcessorRequests);
        public List<TransactionProcessorControlLog> TransactionProcessorControlLogs => Records(ref transactionProcessorControlLogs);
    }
}
