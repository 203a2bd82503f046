/*
 * Defines the WCF contract for name transfer batching. Entries are added one name at a time
 * through AddControlLogRequest, which returns an ID. Entries are then grouped into batches, given
 * statuses, checked for error level and completion, and can be reset, removed or resubmitted. Two
 * kinds of ID run through the signatures: a per-entry control log ID and a batch control log ID.
 * NameTransferRequest is registered as a known type so that the list returned by PrepareBatch can
 * be serialized over the wire.
 */
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.Metadata.Data.Enums;
using Xiap.Metadata.BusinessComponent;
using System.Collections.Generic;
using System.Xml;

namespace TeldeLix.NameTransfer
{
    [ServiceContract]
    [ServiceKnownType(typeof(NameTransferRequest))]
    [XiapContractBehaviorAttribute]
    public interface INameTransferService
    {
        [OperationContract]
        List<NameTransferRequest> PrepareBatch(int batchsize, long id);

        [OperationContract]
        void ResetControlLogBatchUnprocessed(long batchControlLogID);

        /// <summary>
        /// Takes a list, so several control log entries can be assigned to one batch in a single
        /// call, and all of them receive the same status.
        /// </summary>
        [OperationContract]
        void AddControlLogToBatch(List<long> nameTransferControlLogIDList, long batchID, StaticValues.NameTransferStatus nameTransferStatus);

        [OperationContract]
        void UpdateControlLogStatus(long nameTransferControlLogID, StaticValues.NameTransferStatus nameTransferStatus, StaticValues.CompletionStatus completionStatus);

        [OperationContract]
        short GetControlLogErrorLevel(long batchControlLogID);

        [OperationContract]
        bool IsBatchComplete(long batchControlLogID);

        /// <summary>
        /// Unlike the other status updates, this one identifies its target by name reference rather
        /// than by a numeric control log ID.
        /// </summary>
        [OperationContract]
        void UpdateControlLogBatchStatus(string nameReference, StaticValues.NameTransferStatus nameTransferStatus, StaticValues.CompletionStatus completionStatus);

        [OperationContract]
        void RemoveControlLogEntriesFromBatch(long batchControlLogID, string nameReference);

        [OperationContract]
        long AddControlLogRequest(string nameReference, long userID);

        /// <summary>
        /// The changed components arrive as a raw XmlElement rather than as a typed data contract,
        /// so the contract itself places no constraint on the payload's shape.
        /// </summary>
        [OperationContract]
        void UpdateName(XmlElement changedComponents, string transactionID);

        [OperationContract]
        bool ValidateNameForTransfer(string nameReference);

        [OperationContract]
        void ReSubmitBatch(long batchControlLogID);

        [OperationContract]
        bool DoMoreRecordsExist(long nameTransferControlLogID);
    }
}
