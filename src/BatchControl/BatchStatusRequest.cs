/*
 * WCF data contract for a batch status update that carries a batch control log id, the new batch
 * status and an optional completion status.
 */
using System.Runtime.Serialization;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.BatchControl
{
    [DataContract]
    public class BatchStatusRequest
    {
        [DataMember]
        public long BatchControlLogId { get; set; }

        [DataMember]
        public StaticValues.BatchStatus BatchStatus { get; set; }

        [DataMember]
        public StaticValues.CompletionStatus? CompletionStatus { get; set; }
    }
}
