/*
 * WCF contract for automatic renewal in two phases. Pre-renewal and post-renewal runs are each
 * submitted by search request ID with a flag to delete the request. Each renewal control log entry
 * is then processed and returns its AutomaticRenewalStatus.
 */
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.Underwriting
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IAutoRenewal
    {

        [OperationContract]
        void SubmitRenewalRun(long searchRequestId,bool deleteRequest);

        [OperationContract]
        StaticValues.AutomaticRenewalStatus ProcessPreRenewal(long renewalControlLogId);

        [OperationContract]
        void SubmitPostRenewalRun(long searchRequestId,bool deleteRequest);

        [OperationContract]
        StaticValues.AutomaticRenewalStatus ProcessPostRenewal(long renewalControlLogId);

    }
}
