/*
 * WCF contract with one operation that submits a total earnings batch for a search request ID.
 */
using System.ServiceModel;
using Xiap.Framework.Service;

namespace TeldeLix.TotalEarnings
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface ITotalEarningsService
    {
        [OperationContract]
        void SubmitBatchRequest(long searchRequestId);
    }
}
