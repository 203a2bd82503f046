/*
 * WCF contract for batch bookkeeping. It covers renewal and batch status updates; stopping,
 * cancelling and submitting batches; checking whether a batch type is running; and writing error
 * log headers and details. BatchStatusRequest is a declared known type.
 */
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.BatchControl
{
	#region Service Contract

	/// <summary>
	/// Service contract for the Batch Control service.
	/// </summary>
	[ServiceContract]
    [ServiceKnownType(typeof(BatchStatusRequest))]
    [XiapContractBehavior]
    public interface IControlService
	{
		[OperationContract]
        long GetNextRenewalControlLogID(long batchControlLogId);

		[OperationContract]
		void UpdateRenewalStatus(RenewalStatusRequest request);
		
		[OperationContract]
		void UpdateBatchStatus(BatchStatusRequest request );

		[OperationContract]
		void StopBatchProcess(long batchControlLogId);

		/// <summary>
		/// Takes the batch type as a raw short, whereas SubmitBatchRequest and CancelBatchProcess
		/// take the StaticValues.BatchType enum.
		/// </summary>
		[OperationContract]
		bool IsBatchInProgress(short batchType);

		[OperationContract]
		long AddBatchEntryWithErrorLog(short batchType, string batchDescription);

		[OperationContract]
		long AddErrorLogDetail(long batchErrorLogHeaderId, StaticValues.MessageLevel messageLevel, string message, string messageAlias);

		[OperationContract]
		long GetBatchErrorLogHeaderID(long batchControlLogHeaderID);
        /// <summary>
        /// Takes the contract and the sending and receiving service names that the batch submit
        /// services pass to IMessageWriter.Open, plus a queue name.
        /// </summary>
        [OperationContract]
        void ClearTransferMessages(string contract, string fromService, string toService, string msgQueue);

        [OperationContract]
        void SubmitBatchRequest(long searchRequestId, StaticValues.BatchType batchType);

        [OperationContract]
        void CancelBatchProcess(long batchControlLogId, StaticValues.BatchType batchType);
    }
	#endregion
}
