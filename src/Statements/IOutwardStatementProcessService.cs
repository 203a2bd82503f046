/*
 * WCF contract for an outward statement run. It creates statement groups for a run, sets the run's
 * status, records batch details with error text, and stops the batch. Runs are addressed by run ID
 * and batches by batch control log ID.
 */
using System.ServiceModel;
using Xiap.Framework.Data;
using Xiap.Framework.Service;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.Statements
{

    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IOutwardStatementProcessService
    {
        [OperationContract]
        void CreateOutwardStatementGroups(long outwardStatementRunID);


        [OperationContract]
        void UpdateOutwardStatementRunStatus(long outwardStatementRunID, StaticValues.StatementRunStatus status);

        /// <summary>
        /// Because completionStatus is nullable, batch status and error text can be recorded
        /// without stating a completion status.
        /// </summary>
        [OperationContract]
        void UpdateBatchDetails(long batchControlLogId, string errorText,  StaticValues.BatchStatus batchStatus, StaticValues.CompletionStatus? completionStatus);

        [OperationContract]
        void StopOutwardStatementRunBatchProcess(long batchControlLogId);

    }
}
