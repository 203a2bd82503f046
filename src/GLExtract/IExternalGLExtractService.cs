/*
 * WCF contract that runs an external GL extract for one batch control log entry, accounting
 * company and period.
 */
using System.ServiceModel;
using Xiap.Framework.Service;

namespace TeldeLix.GLExtract
{
    [ServiceContract]
    [XiapContractBehavior]
    public interface IExternalGLExtractService
    {
        [OperationContract]
        void RunExternalExtractProcess(long batchControlLogId, string accountingCompany, int accountingPeriod);
    }
}
