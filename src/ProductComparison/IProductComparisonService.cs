/*
 * WCF contract for product comparison batches. It uses separate comparison and modification batch
 * control log IDs to submit, resubmit, run a comparison, run the modification engine, store a
 * report string and read back an error level.
 */
using System.ServiceModel;
using Xiap.Framework.Service;


namespace TeldeLix.ProductComparison
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IProductComparisonService
    {

        [OperationContract]
        void SubmitBatchRequest(long searchRequestId);

        [OperationContract]
        void ResubmitBatchRequest(long batchControlLogId);

        [OperationContract]
        void UpdateReport(long comparisonBatchControlLogId, string report);

        [OperationContract]
        void RunProductComparison(long comparisonBatchControlLogId);

        [OperationContract]
        void RunModificationEngine(long modificationBatchControlLogId);

        /// <summary>
        /// The return type is nullable, so callers must handle a missing error level as well as a
        /// numeric one.
        /// </summary>
        [OperationContract]
        short? GetControlLogErrorLevel(long batchControlLogId);
    }
}
