/*
 * WCF contract for multi-year processing. A batch is submitted by search request ID, and a single
 * header reference is processed within a batch, with the result reported as a bool.
 */
using System.ServiceModel;
using Xiap.Framework.Service;

namespace TeldeLix.Underwriting
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IMultiYearProcessService
    {
        [OperationContract]
        void SubmitBatchRequest(long searchRequestID);

        [OperationContract]
        bool ProcessMultiYear(long batchcontrolID, string headerReference);
    }

   
}
