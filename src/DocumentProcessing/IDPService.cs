/*
 * WCF contract over a document processing provider, working on document control log entries by ID.
 * It can process a document, read or change its status, read log info, add error messages and send
 * email. It also steps through a batch by getting the next document ID and checking whether all
 * documents are processed.
 */
using System.ServiceModel;
using Xiap.Framework.DPService;
using Xiap.Framework.Service;
using Xiap.Metadata.Data;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.DocumentProcessing
{
    #region Service Contract

    /// <summary>
    /// This service is a wrapper round a provider.
    /// </summary>
    [ServiceContract]
    [XiapContractBehavior]
    public interface IDPService
    {
        [OperationContract]
        void ProcessDocument(long documentControlLogID, string reference);

        [OperationContract]
        void UpdateDocumentControlLogStatus(long documentControlLogID, StaticValues.DocumentStatus newStatus);

        [OperationContract]
        void UpdateDocumentControlLog(DocumentControlLogData data);

        [OperationContract]
        StaticValues.DocumentStatus GetDocumentControlLogStatus(long documentControlLogID);

        [OperationContract]
        DocumentLogInfo GetDocumentLogInfo(long documentControlLogID);

        /// <summary>
        /// Pairs with IsAllDocumentsInBatchProcessed; both are keyed by batch control log ID rather
        /// than by a document ID.
        /// </summary>
        [OperationContract]
        long GetNextDocumentIdFromBatch(long batchControlLogID);

        [OperationContract]
        bool IsAllDocumentsInBatchProcessed(long batchControlLogID);

        [OperationContract]
        void AddDocumentControlLogError(long documentControlLogId, StaticValues.MessageLevel messageLevel, string errorMessage, string messageAlias);

        [OperationContract]
        bool SendEmail(long documentControlLogID, string userIdentity);
    }
    #endregion
}
