/*
 * WCF contract for administering underwriting transaction processor batches by batch control log
 * ID. It loads the stored request data, resubmits it, and reads the control log's error level as a
 * short.
 */
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.UW.Data;

namespace TeldeLix.GeneralAdministration
{
    /// <summary>
    /// ServiceContract - common contract between Service Host and Client
    /// </summary>    
    [ServiceContract]
    [XiapContractBehavior]
    public interface ITransactionProcessorAdminService
    {
        [OperationContract]
        UwTransactionProcessorRequestData LoadUwTransactionProcessorRequest(long batchControlLogID);
        
        [OperationContract]
        void ResubmitUwTransactionProcessorRequest(long batchControlLogID);
    
        [OperationContract]
		short GetControlLogErrorLevel(long batchControlLogID);
    
    }
}
