/*
 * WCF contract to submit a GL extract batch by search request ID and to find unposted extracts of
 * earlier periods for a company.
 */
using System.ServiceModel;
using Xiap.Framework.Service;

namespace TeldeLix.GLExtract
{
    [ServiceContract]
    [XiapContractBehavior]
    public interface IGLExtractService
    {
        [OperationContract]
        void SubmitBatchRequest(long searchRequestId);

        [OperationContract]
        UnpostedGLExtractResponse FindUnpostedExtractsForPreviousPeriods(int selectedRunPeriod, string accCompanyCode);
    }
}
