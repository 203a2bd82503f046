/*
 * WCF contract for statement runs. SubmitStatementRun turns a StatementRunRequest into a
 * StatementRunResponse. Creating headers, creating items, updating headers, allocating and
 * creating payments each take only the statement run ID. The contract itself imposes no order on
 * these steps. Run status and batch details are updated separately, a run's request can be read
 * back by search request ID, and the batch can be stopped by batch control log ID.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Xiap.Framework.Common.Statements;
using Xiap.Framework.Data;
using Xiap.Framework.Service;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.Statements
{
    /// <summary>
    /// The three known type registrations let the request, response and item types be serialized
    /// where the contract uses them.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(StatementRunRequest))]
    [ServiceKnownType(typeof(StatementRunResponse))]
    [ServiceKnownType(typeof(StatementRunItem))]
    [XiapContractBehaviorAttribute]
    public interface IStatementRunService
    {
        [OperationContract]
        StatementRunResponse SubmitStatementRun(StatementRunRequest request);

        [OperationContract]
        void UpdateStatementRunStatus(long statementRunID, StaticValues.StatementRunStatus status);

        [OperationContract]
        void CreateStatementHeaders(long statementRunID);

        [OperationContract]
        void CreateStatementItems(long statementRunID);

        [OperationContract]
        void UpdateStatementHeaders(long statementRunID);

        [OperationContract]
        void AllocateStatements(long statementRunID);

        /// <summary>
        /// Unlike the outward statement batch updates, this one is keyed by statement run ID and
        /// takes a StatementRunControlLogStatus instead of a nullable completion status.
        /// </summary>
        [OperationContract]
        void UpdateBatchDetails(long statementRunID, string errorText, StaticValues.BatchStatus batchStatus,
                                StaticValues.StatementRunControlLogStatus statementrunControlLogStatus);

        [OperationContract]
        StatementRunRequest GetStatementRunRequest(long searchrequestID);

        /// <summary>
        /// Takes no arguments and returns a list of StatementRunItem, as GetStatementRunDetails
        /// does.
        /// </summary>
        [OperationContract]
        List<StatementRunItem> GetStatementLastRunDetails();

        [OperationContract]
        List<StatementRunItem> GetStatementRunDetails();

        [OperationContract]
        void StopStatementRunBatchProcess(long batchControlLogId);

        [OperationContract]
        void CreatePayments(long statementRunID);
    }
}
