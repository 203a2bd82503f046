/*
 * WCF contract with one operation that sets a status code string on a submission identified by its
 * submission reference.
 */
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.UW.BusinessLogic;

namespace TeldeLix.Underwriting
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IAmendSubmission
    {
        [OperationContract]
        void SetSubmissionStatus(string submissionRef, string statusCode);
    }
}
