/*
 * WCF contract for journal imports: upload a file and get messages back, create journals for an
 * uploaded batch or directly from JSON, and stop an upload batch. Each operation lets a caller's
 * transaction flow in without requiring one.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Xiap.Framework.Common;
using Xiap.Framework.Data;
using Xiap.Framework.Service;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.JournalImport
{
    #region Service Contract

    /// <summary>
    /// Service contract for the Journal Import Service.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(MessageData))]
    [ServiceKnownType(typeof(ScheduledTaskResult))]
    [XiapContractBehavior]

    public interface IBatchUploadService
    {
        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        List<MessageData> ProcessJournalUploadFile(string filename, string fileFormat, string uploadDescription);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        ScheduledTaskResult CreateJournals(long batchControlLogID, long journalBatchUploadID);

        /// <summary>
        /// WCF operations need unique names, so this overload of CreateJournals is exposed as
        /// CreateJournalsForApi.
        /// </summary>
        [OperationContract(Name = "CreateJournalsForApi")]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        List<MessageData> CreateJournals(string jsonData, string journalBatchUploadProcessingDetailsCode);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void StopJournalUploadBatch(long batchControlLogID);
    }

    #endregion
}
