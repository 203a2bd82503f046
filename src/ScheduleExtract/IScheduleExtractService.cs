/*
 * WCF contract for schedule P and T and schedule F extracts. Runs are submitted by run ID. Saving
 * a P and T request returns a long ID. Either request type can be read back by batch control log
 * ID.
 */
using System.ServiceModel;
using Xiap.Framework.Common.ScheduleExtract;
using Xiap.Framework.Data;
using Xiap.Framework.Service;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.ScheduleExtract
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    [ServiceKnownType(typeof(SchedulePAndTExtractRequest))]
    public interface IScheduleExtractService
    {
        [OperationContract]
        void SubmitSchedulePAndTBatchRequest(long schedulePAndTRunID);

        [OperationContract]
        void SubmitScheduleFBatchRequest(long scheduleFRunID);

        [OperationContract]
        long SaveSchedulePAndTBatchRequest(SchedulePAndTExtractRequest scheduleFExtractRequest);

        [OperationContract]
        SchedulePAndTExtractRequest GetSchedulePAndTDetails(long batchControlLogID);

        [OperationContract]
        ScheduleFExtractRequest GetScheduleFRunDetails(long batchControlLogID);
    }
}
