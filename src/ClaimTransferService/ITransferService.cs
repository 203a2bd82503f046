/*
 * WCF contract for claim transfer batches built from control log entries. It covers adding and
 * copying entries, gathering them into batches and validating claims. It also covers updating
 * transfer and completion statuses singly, by list or by claim reference, recording errors, and
 * resetting or resubmitting batches. ClaimTransferRequest and ValidateClaimResponse are declared
 * known types.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.ClaimTransferService
{
	#region Service Contract

	/// <summary>
	/// Service contract for the ClaimTransfer Service.
	/// </summary>
	[ServiceContract]
	[ServiceKnownType(typeof(ClaimTransferRequest))]
    [ServiceKnownType(typeof(ValidateClaimResponse))]
    [XiapContractBehavior]
    

	public interface ITransferService
	{
		#region ClaimTransferService service interface operations

		[OperationContract]
		List<ClaimTransferRequest> PrepareBatch(int batchsize, long id);

		/// <summary>
		/// The transaction header ID is passed as a string here, while AddControlLogRequest takes
		/// it as a nullable long.
		/// </summary>
		[OperationContract]
		ValidateClaimResponse  ValidateClaimForTransfer(string claimreference, string claimTransactionHeaderID);

        [OperationContract]
        void RemoveControlLogEntriesFromBatch(long batchcontrollogid, string claimreference);

        [OperationContract]
        void UpdateControlLogStatus(long claimTransferControlLogId, StaticValues.ClaimTransferStatus claimTransferStatus, StaticValues.CompletionStatus completionStatus);

        /// <summary>
        /// List form of UpdateControlLogStatus: it takes several control log IDs with one shared
        /// pair of statuses.
        /// </summary>
        [OperationContract]
        void UpdateControlLogStatusInString(List<long> claimTransferControlLogIDs, StaticValues.ClaimTransferStatus claimTransferStatus, StaticValues.CompletionStatus completionStatus);

        [OperationContract]
	    void UpdateControlLogBatchStatus(string claimReference, StaticValues.ClaimTransferStatus claimTransferStatus,
	        StaticValues.CompletionStatus completionStatus, long claimTransferControlLogId);

        /// <summary>
        /// Returns the error level as a short, the same type as GetControlLogErrorLevel in
        /// ITransactionProcessorAdminService.
        /// </summary>
        [OperationContract]
        short GetControlLogErrorLevel(long batchcontrollogid);

	    [OperationContract]
        void AddControlLogToBatch(List<long> claimTransferControlLogids, long batchid, StaticValues.ClaimTransferStatus claimTransferStatus);

		[OperationContract]
		bool IsBatchComplete(long batchcontrollogid);

        [OperationContract]
	    void ResetControlLogBatchUnprocessed(long batchcontrollogid);

        /// <summary>
        /// The transaction header and claim detail IDs are both nullable, so an entry can be
        /// requested without them. The new entry's ID comes back as a long.
        /// </summary>
        [OperationContract]
        long AddControlLogRequest(short claimtransfertype, string claimreference, string claimheaderstatus, long? claimtransactionheaderid, long? claimDetailID);
        
        [OperationContract]
        void SetControlLogInError(string claimReference, string errorText, long claimTransferControlLogId);

        [OperationContract]
        long CopyControlLogRequest(long ClaimTransferControlLogId, StaticValues.ClaimTransferStatus claimTransferStatus, StaticValues.CompletionStatus completionStatus);

        [OperationContract]
        void ResetControlLogEntryFromBatch(long claimTransferControlLogID);

        [OperationContract]
        void ReSubmitBatch(long batchControlLogID);

        [OperationContract]
        bool  DoMoreRecordsExist(long claimTransferControlLogID);

		#endregion
	}

	#endregion ClaimTransferService service interface
}
