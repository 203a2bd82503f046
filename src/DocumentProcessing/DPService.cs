/*
 * Exposes document processing as a service. Reads go to DocumentControlLog rows through a
 * short-lived metadata entity context opened per call, and writes such as processing, status, data
 * and error updates, next-in-batch lookup and e-mail are handed to DPRequestHandler. Most
 * operations log a failure and rethrow it as a FaultException that carries only the message, so
 * callers get a service fault rather than the original exception type. GetDocumentLogInfo builds a
 * DocumentLogInfo from whichever definition the log's document is linked to, checked in order:
 * product, name usage type, ledger account. A registered ICustomDocumentLogInfoUpdater may then
 * adjust the result. No state is shared between calls except the static logger.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Xiap.Claims.BusinessComponent;
using Xiap.Framework;
using Xiap.Framework.Data;
using Xiap.Framework.DPService;
using Xiap.Framework.Extensions;
using Xiap.Framework.Logging;
using Xiap.Framework.Validation;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.DocumentProcessing
{
    public class DPService : IDPService
    {
        /// <summary>
        /// One logger serves every instance. It is named after the declaring type, which is found
        /// by reflection when the type is initialised.
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region Implementation of IDPService

        /// <summary>
        /// Loads the log row with its document and product document to find an optional claim
        /// detail reference, then passes the log ID, the caller's reference and that claim detail
        /// reference to DPRequestHandler. There is no try/catch here, so lookup or handler failures
        /// reach the caller unwrapped and unlogged.
        /// </summary>
        public void ProcessDocument(long documentControlLogID, string reference)
        {
            if (_Logger.IsDebugEnabled)
            {
                _Logger.Debug(String.Format("ProcessDocument() -> for documentControlLogID {0}", documentControlLogID));
            }

            // claimDetailReference stays null unless the document is tied to a claim detail. In
            // that case it holds the claim detail reference.
            string claimDetailReference = null;
            // The context is disposed when this block ends, before
            // DPRequestHandler.ProcessDocument runs, so the handler does not share it.
            using (var metadataEntities = MetadataEntitiesFactory.GetMetadataEntities())
            {
                // Single throws if no log row has this ID, and also if more than one does, so
                // ProcessDocument cannot continue without exactly one matching log.
                DocumentControlLog documentControlLog =
                    // include in Document -> ProductDocument
                    metadataEntities.DocumentControlLog.Include("Document.ProductDocument")
                    .Single(log => log.DocumentControlLogID == documentControlLogID);

                // The claims lookup runs only for documents that have a ClaimDetailID; otherwise a
                // null reference is passed to the handler.
                if (documentControlLog.Document.ClaimDetailID.HasValue)
                {
                    claimDetailReference = ObjectFactory.Resolve<IClaimsQuery>().GetClaimDetailReference(documentControlLog.Document.ClaimDetailID.Value);
                }
            }

            DPRequestHandler.ProcessDocument(documentControlLogID, reference, claimDetailReference);
        }

        /// <summary>
        /// Pure delegation. Any handler failure is logged with its full exception, but the caller
        /// sees only the message inside a new FaultException.
        /// </summary>
        public void UpdateDocumentControlLogStatus(long documentControlLogID, StaticValues.DocumentStatus newStatus)
        {
            try
            {
                DPRequestHandler.UpdateDocumentControlLog(documentControlLogID, newStatus);
            }
            catch (Exception exception)
            {
                _Logger.Error(exception);
                throw new FaultException(exception.Message);
            }
        }

        public void UpdateDocumentControlLog(DocumentControlLogData data)
        {
            // The null check sits outside the try, so whatever it raises for a null argument
            // escapes without being logged or wrapped in a FaultException.
            ArgumentCheck.ArgumentNullCheck(data, "data");

            try
            {
                DPRequestHandler.UpdateDocumentControlLogData(data);
            }
            catch (Exception exception)
            {
                _Logger.Error(exception);
                throw new FaultException(exception.Message);
            }
        }

        /// <summary>
        /// Forwards the message level, text and alias unchanged to DPRequestHandler, with the same
        /// log-and-rewrap handling of failures.
        /// </summary>
        public void AddDocumentControlLogError(long documentControlLogId, StaticValues.MessageLevel messageLevel, string errorMessage, string messageAlias)
        {
            try
            {
                DPRequestHandler.AddDocumentControlLogError(documentControlLogId, messageLevel, errorMessage, messageAlias);
            }
            catch (Exception exception)
            {
                _Logger.Error(exception);
                throw new FaultException(exception.Message);
            }
        }

        /// <summary>
        /// Reads DocumentStatus from the first log row with this ID and casts the stored short to
        /// the enum.
        /// </summary>
        public StaticValues.DocumentStatus GetDocumentControlLogStatus(long documentControlLogID)
        {
            if (_Logger.IsDebugEnabled)
            {
                _Logger.Debug(String.Format("GetDocumentControlLogStatus() -> for documentControlLogID {0}", documentControlLogID));
            }

            // Stays 0 only until a row is found. A missing row throws before this value is used,
            // so 0 is never returned for a missing log.
            short status = 0;
            try
            {
                using (var metadataEntities = MetadataEntitiesFactory.GetMetadataEntities())
                {
                    IQueryable<DocumentControlLog> documentControlLogs =
                        metadataEntities.DocumentControlLog.Where(dpr => dpr.DocumentControlLogID == documentControlLogID);

                    if (!documentControlLogs.IsNullOrEmpty())
                    {
                        status = documentControlLogs.First().DocumentStatus;
                    }
                    else
                    {
                        string errorMessage = string.Format("No entry found in DocumentControlLog for documentControlLogID {0}",
                                                            documentControlLogID);
                        _Logger.Error(errorMessage);
                        // This fault is caught by the outer catch below, which logs it again and
                        // throws a new FaultException with the same message.
                        throw new FaultException(errorMessage);
                    }
                }

                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug(String.Format("GetDocumentControlLogStatus() -> DocumentControlLogID {0} status {1}", documentControlLogID, status));
                }
                // An enum cast does not check the value, so a stored number with no named
                // DocumentStatus member comes back unchanged as that number.
                return (StaticValues.DocumentStatus)status;
            }
            catch (Exception exception)
            {
                _Logger.Error(exception);
                throw new FaultException(exception.Message);
            }
        }

        /// <summary>
        /// Returns the notification, folder, name, status and event settings for one log entry. It
        /// returns null when no log row exists or when its document has none of the three
        /// definitions. The three Include paths load those definitions in the same query, so the
        /// branches below can read them.
        /// </summary>
        public DocumentLogInfo GetDocumentLogInfo(long documentControlLogId)
        {
            if (_Logger.IsDebugEnabled)
            {
                _Logger.Debug(String.Format("GetDocumentNotificationType() -> for documentControlLogID {0}", documentControlLogId));
            }
            DocumentLogInfo documentLogInfo = null;
            try
            {
                using (var metadataEntities = MetadataEntitiesFactory.GetMetadataEntities())
                {
                    IQueryable<DocumentControlLog> documentControlLogs =
                        metadataEntities.DocumentControlLog.Include("Document.ProductDocument").Include("Document.InternalNameUsageTypeDocument").Include("Document.InternalLedgerAccountDocument").Where(
                            dpr => dpr.DocumentControlLogID == documentControlLogId);

                    DocumentControlLog logEntry = null;
                    if (!documentControlLogs.IsNullOrEmpty())
                    {
                        // When no row matches, logEntry stays null and the checks below find no
                        // document, so the caller receives null.
                        logEntry = documentControlLogs.First();
                    }

                    //ProductDocument
                    if (logEntry?.Document != null && logEntry.Document.ProductDocument != null)
                    {
                        // Product path. Nullable flags default to false, and a missing
                        // ClaimDetailID becomes 0. The nullable trigger type is kept as null when
                        // absent, which the creation event check below relies on.
                        Xiap.Metadata.Data.Document doc = logEntry.Document;
                        //Property access
                        documentLogInfo = new DocumentLogInfo
                            {
                                IsCreationNotifiedByEmail = doc.ProductDocument.IsCreationNotifiedByEmail ?? false,
                                IsPreparationNotifiedByEmail = doc.ProductDocument.IsPreparationNotifiedByEmail ?? false,
                                IsTaskCreatedOnPreparation = doc.ProductDocument.IsTaskCreatedOnPreparation ?? false,
                                Folder = logEntry.Folder,
                                DocumentName = logEntry.DocumentName,
                                UrlReplyAddress = logEntry.UrlReplyAddress,
                                DocumentStatus = (StaticValues.DocumentStatus)logEntry.DocumentStatus,
                                DocumentLevel = (StaticValues.DocumentLevel)doc.ProductDocument.DocumentLevel,
                                ClaimDetailID = doc.ClaimDetailID ?? 0,
                                IsEmailSentAutomaticallyOnCreation = doc.ProductDocument.IsEmailSentAutomaticallyOnCreation ?? false,
                                CreationEventTriggerType = (StaticValues.CreationEventTriggerType?)doc.ProductDocument.CreationEventTriggerType
                            };

                        // 0 means the product document has no distribution event.
                        documentLogInfo.DistributionEventID = doc.ProductDocument.DistributionEvent != null ? doc.ProductDocument.DistributionEvent.ProductEventID : 0;

                        // A creation event ID is taken only when a trigger type is set and the
                        // product event reference has an entity key with at least one key value.
                        // That first key value, cast to long, is used as the event ID. When any of
                        // these is missing, CreationEventID is 0.
                        if (documentLogInfo.CreationEventTriggerType != null && logEntry.Document.ProductDocument.ProductEventReference != null && logEntry.Document.ProductDocument.ProductEventReference.EntityKey != null && !logEntry.Document.ProductDocument.ProductEventReference.EntityKey.EntityKeyValues.IsNullOrEmpty())
                        {
                            // Only a log in one of the four finished states can get a creation
                            // event ID; a log that is still Created, Queued or Running gets 0.
                            if (logEntry.DocumentStatus == (byte)StaticValues.DocumentStatus.Completed ||
                                logEntry.DocumentStatus ==
                                (byte)StaticValues.DocumentStatus.SucceededWithWarnings ||
                                logEntry.DocumentStatus == (byte)StaticValues.DocumentStatus.Complete ||
                                logEntry.DocumentStatus == (byte)StaticValues.DocumentStatus.RejectedFinal)
                            {
                                // Each trigger type decides differently whether the finished log
                                // earns the event ID. A trigger type the switch does not list
                                // falls to the default and gets 0.
                                switch (documentLogInfo.CreationEventTriggerType.Value)
                                {
                                    case StaticValues.CreationEventTriggerType.DocumentFinalization:
                                        // For finalization triggers the ID is set only when
                                        // DocumentFinalizationAction equals 2. Otherwise
                                        // CreationEventID is not assigned here and keeps whatever
                                        // value DocumentLogInfo starts with.
                                        if (logEntry.DocumentFinalizationAction == 2)
                                        {
                                            documentLogInfo.CreationEventID =
                                                (long)
                                                logEntry.Document.ProductDocument.ProductEventReference.EntityKey.
                                                    EntityKeyValues[0].Value;
                                        }
                                        break;
                                    case StaticValues.CreationEventTriggerType.FirstDocumentCreation:
                                        // Counts every control log of the same document, including
                                        // this one, to tell whether this is the document's first
                                        // creation.
                                        IQueryable<DocumentControlLog> logs =
                                            metadataEntities.DocumentControlLog.Where(
                                                dpr =>
                                                dpr.Document.DocumentID == logEntry.Document.DocumentID);
                                        // Example: a document with a single Completed log gets the
                                        // event ID. With two logs, this one Completed and another
                                        // Running, the else-if below also sets it. If both are
                                        // finished, neither branch assigns it.
                                        if (logs.Count() == 1)
                                        {
                                            documentLogInfo.CreationEventID =
                                                (long)
                                                logEntry.Document.ProductDocument.ProductEventReference.EntityKey.
                                                    EntityKeyValues[0].Value;
                                        }
                                        // Otherwise it is set only while some log of the
                                        // document is in none of the finished states.
                                        else if (logs.Where(
                                            b => b.DocumentStatus != (byte)StaticValues.DocumentStatus.Completed &&
                                                 b.DocumentStatus !=
                                                 (byte)StaticValues.DocumentStatus.SucceededWithWarnings &&
                                                 b.DocumentStatus != (byte)StaticValues.DocumentStatus.Complete &&
                                                 b.DocumentStatus != (byte)StaticValues.DocumentStatus.RejectedFinal
                                                ).Count() > 0)
                                        {
                                            documentLogInfo.CreationEventID =
                                                (long)
                                                logEntry.Document.ProductDocument.ProductEventReference.EntityKey.
                                                    EntityKeyValues[0].Value;
                                        }
                                        break;
                                    // Contract creation triggers always take the event ID once the
                                    // log is finished.
                                    case StaticValues.CreationEventTriggerType.ContractCreation:
                                        documentLogInfo.CreationEventID =
                                             (long)
                                             logEntry.Document.ProductDocument.ProductEventReference.EntityKey.
                                                 EntityKeyValues[0].Value;
                                        break;
                                    default:
                                        documentLogInfo.CreationEventID = 0;
                                        break;
                                }
                            }
                            else
                            {
                                documentLogInfo.CreationEventID = 0;
                            }
                        }
                        else
                        {
                            documentLogInfo.CreationEventID = 0;
                        }
                        
                        // The hook is optional. When an updater is registered, it receives the
                        // built info and the document and may change the info before it is
                        // returned.
                        if (ObjectFactory.IsRegistered<ICustomDocumentLogInfoUpdater>())
                        {
                            ObjectFactory.Resolve<ICustomDocumentLogInfoUpdater>().UpdateDocumentLogInfo(documentLogInfo, doc);
                        }
                    }
                    //InternalNameUsageTypeDocument
                    else if (logEntry?.Document != null && logEntry.Document.InternalNameUsageTypeDocument != null)
                    {
                        // Name usage type path. It fills the same flags and log fields as the
                        // product path, except the trigger type, which stays unset. Distribution
                        // and creation event IDs are always 0, because no event lookup is done for
                        // this kind of document.
                        Xiap.Metadata.Data.Document doc = logEntry.Document;
                        //Property access
                        documentLogInfo = new DocumentLogInfo
                        {
                            IsCreationNotifiedByEmail = doc.InternalNameUsageTypeDocument.IsCreationNotifiedByEmail ?? false,
                            IsPreparationNotifiedByEmail = doc.InternalNameUsageTypeDocument.IsPreparationNotifiedByEmail ?? false,
                            IsTaskCreatedOnPreparation = doc.InternalNameUsageTypeDocument.IsTaskCreatedOnPreparation ?? false,
                            Folder = logEntry.Folder,
                            DocumentName = logEntry.DocumentName,
                            UrlReplyAddress = logEntry.UrlReplyAddress,
                            DocumentStatus = (StaticValues.DocumentStatus)logEntry.DocumentStatus,
                            DocumentLevel = (StaticValues.DocumentLevel)doc.InternalNameUsageTypeDocument.DocumentLevel,
                            ClaimDetailID = doc.ClaimDetailID ?? 0,
                            IsEmailSentAutomaticallyOnCreation = doc.InternalNameUsageTypeDocument.IsEmailSentAutomaticallyOnCreation ?? false
                        };

                        documentLogInfo.DistributionEventID =  0;
                        documentLogInfo.CreationEventID = 0;
                
                        if (ObjectFactory.IsRegistered<ICustomDocumentLogInfoUpdater>())
                        {
                            ObjectFactory.Resolve<ICustomDocumentLogInfoUpdater>().UpdateDocumentLogInfo(documentLogInfo, doc);
                        }
                    }
                    //InternalLedgerAccountDocument
                    else if (logEntry?.Document != null && logEntry.Document.InternalLedgerAccountDocument != null)
                    {
                        // Ledger account path. Unlike the other two paths it does not assign
                        // ClaimDetailID, so that property keeps its default.
                        Xiap.Metadata.Data.Document doc = logEntry.Document;
                        //Property access
                        documentLogInfo = new DocumentLogInfo
                        {
                            IsCreationNotifiedByEmail = doc.InternalLedgerAccountDocument.IsCreationNotifiedByEmail ?? false,
                            IsPreparationNotifiedByEmail = doc.InternalLedgerAccountDocument.IsPreparationNotifiedByEmail ?? false,
                            IsTaskCreatedOnPreparation = doc.InternalLedgerAccountDocument.IsTaskCreatedOnPreparation ?? false,
                            Folder = logEntry.Folder,
                            DocumentName = logEntry.DocumentName,
                            UrlReplyAddress = logEntry.UrlReplyAddress,
                            DocumentStatus = (StaticValues.DocumentStatus)logEntry.DocumentStatus,
                            DocumentLevel = (StaticValues.DocumentLevel)doc.InternalLedgerAccountDocument.DocumentLevel,
                            IsEmailSentAutomaticallyOnCreation = doc.InternalLedgerAccountDocument.IsEmailSentAutomaticallyOnCreation ?? false
                        };

                        documentLogInfo.DistributionEventID =  0;
                        documentLogInfo.CreationEventID = 0;
                        // Only attachment-level ledger account documents get a next-document
                        // reference; every other level gets null.
                        documentLogInfo.NextMetadataDocumentReference = doc.InternalLedgerAccountDocument.DocumentLevel == (short) StaticValues.DocumentLevel.Attachment ? GetMetadataDocumentReferenceForNextDocument(doc) : null;

                        // The same optional updater hook as the other paths runs after the
                        // ledger-specific fields are set.
                        if (ObjectFactory.IsRegistered<ICustomDocumentLogInfoUpdater>())
                        {
                            ObjectFactory.Resolve<ICustomDocumentLogInfoUpdater>().UpdateDocumentLogInfo(documentLogInfo, doc);
                        }
                    }
                    else
                    {
                        // Reached when no log row matched, when the log has no document, or when
                        // the document has none of the three definitions. documentLogInfo stays
                        // null, and it is logged only if error logging is enabled.
                        if (_Logger.IsErrorEnabled)
                        {
                            _Logger.Error(String.Format("GetDocumentLogInfo() -> Document record not found for control log id {0}", documentControlLogId));
                        }
                    }
                }

                return documentLogInfo;
            }
            catch (Exception exception)
            {
                _Logger.Error(exception);
                // Faults from the nested updater or the lookups arrive here and are rethrown with
                // only their message.
                throw new FaultException(exception.Message);
            }
        }

        /// <summary>
        /// Opens its own metadata context to find the ledger account document that has this
        /// document as an attachment. It returns that document's
        /// LedgerAccountTypeDocumentReference, or null when the document has no ledger account
        /// definition or no attachment row matches.
        /// </summary>
        private string GetMetadataDocumentReferenceForNextDocument(Xiap.Metadata.Data.Document document)
        {
            if (document.InternalLedgerAccountDocument != null)
            {
                using (var metadataEntities = MetadataEntitiesFactory.GetMetadataEntities())
                {
                    // The filter matches attachment rows whose
                    // InternalLedgerAccountDocumentAttachment points to this document's
                    // LedgerAccountDocumentID. The projection then takes the
                    // InternalLedgerAccountDocument of the first such row.
                    LedgerAccountDocument nextLedgerAccountDocument = metadataEntities.LedgerAccountDocumentAttachment.Where(docAttachment => docAttachment.InternalLedgerAccountDocumentAttachment.LedgerAccountDocumentID == document.InternalLedgerAccountDocument.LedgerAccountDocumentID).Select(docAttachment=>docAttachment.InternalLedgerAccountDocument).FirstOrDefault();
                    if(nextLedgerAccountDocument != null)
                    {
                        return nextLedgerAccountDocument.LedgerAccountTypeDocumentReference;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// DPRequestHandler chooses the next document control log in the batch. This method only
        /// logs the choice at debug level and converts failures to FaultException.
        /// </summary>
        public long GetNextDocumentIdFromBatch(long batchControlLogId)
        {
            if (_Logger.IsDebugEnabled)
            {
                _Logger.Debug(String.Format("Getting Next Document from Batch {0}", batchControlLogId));
            }
            try
            {
                long nextDocumentLogId = DPRequestHandler.GetNextDocumentControlLogIDFromBatch(batchControlLogId);
                if (_Logger.IsDebugEnabled)
                {
                    _Logger.Debug(String.Format("Next documentLog Id for batchControlLogId({0}) => {1}", batchControlLogId, nextDocumentLogId));
                }
                return nextDocumentLogId;
            }
            catch (Exception exception)
            {
                _Logger.Error(exception);
                throw new FaultException(exception.Message);
            }
        }

        /// <summary>
        /// Returns false while any log in the batch is Created, Queued or Running, and true
        /// otherwise, including for a batch with no logs or an unknown batch ID.
        /// </summary>
        public bool IsAllDocumentsInBatchProcessed(long batchControlLogID)
        {
            if (_Logger.IsDebugEnabled)
            {
                _Logger.Debug(String.Format("Checking if all the documents are processed in Batch {0}", batchControlLogID));
            }
            try
            {
                using (var metadataEntities = MetadataEntitiesFactory.GetMetadataEntities())
                {
                    bool result = true;
                    // Example: a batch whose logs are Completed and Queued matches once, so the
                    // count is 1 and the result is false. A batch whose logs are all Completed or
                    // RejectedFinal matches none, so the result stays true. The BatchControlLog
                    // null check keeps logs without a batch out of the count.
                    if (metadataEntities.DocumentControlLog.Where(controlLog => controlLog.BatchControlLog != null && controlLog.BatchControlLog.BatchControlLogID == batchControlLogID &&
                                                                   (controlLog.DocumentStatus == (byte)StaticValues.DocumentStatus.Created
                                                                    || controlLog.DocumentStatus == (byte)StaticValues.DocumentStatus.Queued
                                                                    || controlLog.DocumentStatus == (byte)StaticValues.DocumentStatus.Running))
                                                                    .Select(controlLog => controlLog.DocumentControlLogID).Count() > 0)
                    {
                        result = false;
                    }
                    if (_Logger.IsDebugEnabled)
                    {
                        _Logger.Debug(String.Format("All of te documents in Batch are processed {0} - {1}", batchControlLogID, result));
                    }
                    return result;
                }
            }
            catch (Exception exception)
            {
                _Logger.Error(exception);
                throw new FaultException(exception.Message);
            }
        }

        /// <summary>
        /// Returns the handler's success flag unchanged. Unlike the other operations, a failure
        /// here is rethrown as a FaultException without being logged.
        /// </summary>
        public bool SendEmail(long documentControlLogID, string userIdentity)
        {                            
            try
            {                                        
               return DPRequestHandler.SendEmail(documentControlLogID, userIdentity);                
            }
            catch (Exception exception)
            {
                throw new FaultException(exception.Message);
            }
        }

        #endregion
    }
}
