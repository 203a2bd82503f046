/*
 * WCF contract for a live outward statement run. It sets a run's status, processes the statements
 * of a run, records batch details with error text, and stops the batch. Runs are addressed by run
 * ID and batches by batch control log ID.
 */
using System.ServiceModel;
using Xiap.Framework.Data;
using Xiap.Framework.Service;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.Statements
{

    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IOutwardStatementLiveRunService
    {        
        [OperationContract]
        void UpdateOutwardStatementRunStatus(long outwardStatementRunID, StaticValues.StatementRunStatus status);

        [OperationContract]
        void ProcessOutwardStatements(long outwardStatementRunID);

        /// <summary>
        /// Because completionStatus is nullable, batch status and error text can be recorded
        /// without stating a completion status.
        /// </summary>
        [OperationContract]
        void UpdateBatchDetails(long batchControlLogId, string errorText, StaticValues.BatchStatus batchStatus, StaticValues.CompletionStatus? completionStatus);

        [OperationContract]
        void StopOutwardStatementLiveRunBatchProcess(long batchControlLogId);        

    }
}
