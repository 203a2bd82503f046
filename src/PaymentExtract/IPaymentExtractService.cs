/*
 * WCF contract for payment extract batches. It covers submitting and update-submitting by search
 * request ID, setting batch status, and running an external extract process, the payment extract
 * itself, or an upload plugin. GetRegisteredUploadPlugins returns plugin names as strings.
 * RunUploadPlugin and RunPaymentExtract both need a batch ID and a search request ID.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.PaymentExtract
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IPaymentExtractService
    {
        [OperationContract]
        void SubmitBatchRequest(long searchRequestId);

        [OperationContract]
        void UpdateBatchStatus(long batchControlLogId, StaticValues.BatchStatus batchStatus);

        [OperationContract]
        void RunExternalExtractProcess(long batchControlLogId);

        [OperationContract]
        IEnumerable<string> GetRegisteredUploadPlugins();

        [OperationContract]
        void SubmitUpdateBatchRequest(long searchRequestId);

        [OperationContract]
        void RunUploadPlugin(long batchControlLogId, long searchRequestId);

        [OperationContract]
        void RunPaymentExtract(long batchControlLogId, long searchRequestId);
    }
}
