using System.ServiceModel;
using Xiap.Framework.Service;

namespace TeldeLix.AutomaticBankStatementLoad
{
	#region Service Contract

	/// <summary>
	/// Service contract for the AutomaticBankStatementLoad Service
	/// </summary>
	[ServiceContract]
	[XiapContractBehavior]
	public interface IAutomaticBankStatementLoadService
	{
		/// <summary>
		/// Submits a batch request to process a SearchRequest as a background task.
		/// </summary>
		/// <param name="searchRequestId">The ID of the SearchRequest to process.</param>
		[OperationContract]
		void SubmitBatchRequest(long searchRequestId);

		/// <summary>
		/// Stops a batch process.
		/// </summary>
		/// <param name="batchControlLogId">The ID of the batch control log entry.</param>
		[OperationContract]
		void StopBatchProcess(long batchControlLogId);
	}
	#endregion
}
