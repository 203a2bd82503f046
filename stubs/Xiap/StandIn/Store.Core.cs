// Stand-in for the platform's database: the core records (users and rights, message texts,
// queued messages, search requests, batch control logs and their error logs).
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Framework.Common;
using Xiap.Framework.Messages;
using Xiap.Framework.Security;
using Xiap.Metadata.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<XiapUser> users;
        [DataMember] private List<MessageText> messageTexts;
        [DataMember] private List<QueuedMessage> queuedMessages;
        [DataMember] private List<SearchRequest> searchRequests;
        [DataMember] private List<BatchControlLog> batchControlLogs;
        [DataMember] private List<BatchErrorLogHeader> batchErrorLogHeaders;
        [DataMember] private List<BatchErrorLogDetail> batchErrorLogDetails;

        public List<XiapUser> Users => Records(ref users);
        public List<MessageText> MessageTexts => Records(ref messageTexts);
        public List<QueuedMessage> QueuedMessages => Records(ref queuedMessages);
        public List<SearchRequest> SearchRequests => Records(ref searchRequests);
        public List<BatchControlLog> BatchControlLogs => Records(ref batchControlLogs);
        public List<BatchErrorLogHeader> BatchErrorLogHeaders => Records(ref batchErrorLogHeaders);
        public List<BatchErrorLogDetail> BatchErrorLogDetails => Records(ref batchErrorLogDetails);
    }
}
