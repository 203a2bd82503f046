/*
 * WCF contract for staged batch uploads, with the signatures chaining the calls.
 * StartBatchProcessing returns a BatchUploadContext, which StartTransactionProcessing takes to
 * return a BatchUploadTransactionContext. EndTransactionProcessing takes both contexts, and
 * EndBatchProcessing closes the batch context with a completion status. Every operation lets a
 * caller's transaction flow in without requiring one.
 */
using System.ServiceModel;
using Xiap.Framework.Common.BatchUpload;
using Xiap.Framework.Data;
using Xiap.Framework.Service;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.BatchUpload
{
	#region Service Contract

	/// <summary>
	/// Service contract for the Batch Upload.
	/// </summary>
	[ServiceContract]
	[ServiceKnownType(typeof(MessageData))]
	[XiapContractBehavior]
    [ServiceKnownType(typeof(Xiap.Framework.Common.ScheduledTaskResult))]
    [ServiceKnownType(typeof(BatchUploadContext))]
	[ServiceKnownType(typeof(BatchUploadTransactionContext))]
	public interface IBatchUploadProcessorService
    {
	    /// <summary>
	    /// Processes upload of file and returns a Batch Upload Id
	    /// </summary>
		[OperationContract]
		[TransactionFlow(TransactionFlowOption.Allowed)]
		string InitiateUpload(StaticValues.BatchType batchType, string processDetailsCode, string filename, string uploadDescription);

		/// <summary>
		/// Registering BatchUploadContext and BatchUploadTransactionContext as known types lets
		/// these contexts pass between client and service from one call to the next.
		/// </summary>
		[OperationContract]
		[TransactionFlow(TransactionFlowOption.Allowed)]
		BatchUploadContext StartBatchProcessing(StaticValues.BatchType batchType, string fileName, bool validFile, string description,
			string fileUniqueIdentifier, string processingDetailsCode);
		
		[OperationContract]
		[TransactionFlow(TransactionFlowOption.Allowed)]
		void EndBatchProcessing(StaticValues.BatchType batchType, BatchUploadContext BatchUploadContext, StaticValues.CompletionStatus completionStatus);

		[OperationContract]
		[TransactionFlow(TransactionFlowOption.Allowed)]
		BatchUploadTransactionContext StartTransactionProcessing(StaticValues.BatchType batchType, BatchUploadContext BatchUploadContext,
			string transactions);
		
		/// <summary>
		/// The batch context is passed again here together with the transaction context, so callers
		/// must keep both from the earlier start calls.
		/// </summary>
		[OperationContract]
		[TransactionFlow(TransactionFlowOption.Allowed)]
		void EndTransactionProcessing(StaticValues.BatchType batchType, BatchUploadContext BatchUploadContext, BatchUploadTransactionContext batchUploadTransactionContext);
	}

	#endregion
}
