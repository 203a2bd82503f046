using System.ServiceModel;
using Xiap.Framework.Service;

namespace TeldeLix.BankWireTransfer
{
	#region Service Contract

	/// <summary>
	/// Service contract for the BankWireTransfer Service
	/// </summary>
	[ServiceContract]
	[XiapContractBehavior]
	public interface IBankWireTransferService
	{
		/// <summary>
		/// Submits a batch request to process a SearchRequest as a background task.
		/// </summary>
		/// <param name="searchRequestId">The ID of the SearchRequest to process.</param>
		[OperationContract]
		void SubmitBatchRequest(long searchRequestId);
	}
	#endregion
}
