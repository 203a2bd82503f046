/*
 * WCF contract for aged-debt batches: read a saved search request, submit it as a batch, or
 * resubmit by batch control log ID. SearchRequest is a declared known type.
 */
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.Metadata.BusinessComponent;

namespace TeldeLix.AgedDebt
{
	/// <summary>
	///  Service definition for processing AgedDebt Batch requests
	/// </summary>
	[ServiceContract]
	[ServiceKnownType(typeof(SearchRequest))]
	[XiapContractBehavior]
	public interface IAgedDebtService
	{
		[OperationContract]
		SearchRequest GetSearchRequest(long searchRequestID);
		[OperationContract]
		void SubmitBatchRequest(long searchRequestID);
		[OperationContract]
		void ResubmitBatchRequest(long batchControlLogID);
	}
}
