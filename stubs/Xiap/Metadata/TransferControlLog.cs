// Stand-in for the platform's claim and name transfer control logs: one entry per claim or name
// change logged for transfer, taken into batches (BatchControlLogID) and marked as it is
// processed. Entries are records of the store; PrepareBatch hands them out as transfer requests.
using System.Runtime.Serialization;

namespace Xiap.Metadata.BusinessComponent
{
    public class TransferControlLog
    {
        public long ControlLogID { get; set; }
        public string Reference { get; set; }
        public short TransferStatus { get; set; }
        public short? CompletionStatus { get; set; }
        public long? BatchControlLogID { get; set; }
    }

    public class ClaimTransferControlLog : TransferControlLog
    {
        public short ClaimTransferType { get; set; }
        public string ClaimHeaderStatus { get; set; }
        public long? ClaimTransactionHeaderID { get; set; }
        public long? ClaimDetailID { get; set; }
    }

    public class NameTransferControlLog : TransferControlLog
    {
        public long UserID { get; set; }
        public string TransactionID { get; set; }
    }

    [DataContract]
    public class ClaimTransferRequest
    {
        [DataMember] public long ClaimTransferControlLogID { get; set; }
        [DataMember] public short ClaimTransferType { get; set; }
        [DataMember] public string ClaimReference { get; set; }
        [DataMember] public string ClaimHeaderStatus { get; set; }
        [DataMember] public long? ClaimTransactionHeaderID { get; set; }
        [DataMember] public long? ClaimDetailID { get; set; }
    }

    [DataContract]
    public class NameTransferRequest
    {
        [DataMember] public long NameTransferControlLogID { get; set; }
        [DataMember] public string NameReference { get; set; }
        [DataMember] public long UserID { get; set; }
    }
}
