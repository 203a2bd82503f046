/*
 * WCF contract for invoice extracts: submit a batch by search request ID, process a single
 * InvoiceExtractRequest (a declared known type), or stop a running batch by its control log ID.
 */
using System.ServiceModel;
using Xiap.Framework.Common.InvoiceProcessing;
using Xiap.Framework.Service;

namespace TeldeLix.InvoiceExtract
{
	#region Service Contract

	/// <summary>
	/// Service contract for the InvoiceExtract Service.
	/// </summary>
	[ServiceContract]
	[ServiceKnownType(typeof(InvoiceExtractRequest))]
	[XiapContractBehavior]
	public interface IInvoiceExtractService
	{
		[OperationContract]
		void SubmitBatchRequest(long searchRequestId);

        [OperationContract]
        void ProcessInvoiceRequest(InvoiceExtractRequest request);

		[OperationContract]
		void StopInvoiceBatchProcess(long batchControlLogId);
	}

	#endregion
}
