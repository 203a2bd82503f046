/*
 * Tests the document processing service over a store that Reset fills with header P1, claim detail
 * C1-1, a product document and document 30 with two control logs. The tests change log statuses,
 * folders and errors, read the log info built from the product, name usage or ledger document
 * behind a log, and hand out the logs of a batch one at a time. They also send email for logs,
 * which only works for finished logs and known users. Unknown log ids fault, except in
 * GetDocumentLogInfo, which returns null.
 */
using System.Linq;
using System.ServiceModel;
using TeldeLix.DocumentProcessing;
using Xiap.Claims.BusinessComponent;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;
using Xunit;
using Status = Xiap.Metadata.Data.Enums.StaticValues.DocumentStatus;

namespace TeldeLix.Tests
{
    using Document = Xiap.Metadata.Data.Document;

    public class DocumentProcessingTests
    {
        /// <summary>
        /// Document 30 of policy P1 and claim detail 40, from product document 70 (first-creation
        /// event 80, distribution event 81), with logs 31 (Completed) and 32 (Running).
        /// </summary>
        private static Store Reset()
        {
            var store = TestStore.Reset();
            // The reference P1 is the folder for documents with a header but no claim detail,
            // while C1-1 is used when a claim detail is present.
            store.Headers.Add(new Header { HeaderID = 10, HeaderReference = "P1" });
            store.ClaimDetails.Add(new ClaimDetail { ClaimDetailID = 40, ClaimHeaderID = 20, ClaimDetailReference = "C1-1" });
            store.ProductEvents.Add(new ProductEvent { ProductEventID = 81 });
            store.ProductDocuments.Add(new ProductDocument
            {
                ProductDocumentID = 70, IsCreationNotifiedByEmail = true, IsTaskCreatedOnPreparation = true, DocumentLevel = (short)StaticValues.DocumentLevel.Main,
                CreationEventTriggerType = (short)StaticValues.CreationEventTriggerType.FirstDocumentCreation, ProductEventID = 80, DistributionEventID = 81
            });
            store.Documents.Add(new Document { DocumentID = 30, HeaderID = 10, ClaimDetailID = 40, ProductDocumentID = 70 });
            store.DocumentControlLogs.Add(new DocumentControlLog { DocumentControlLogID = 31, DocumentID = 30, DocumentStatus = (byte)Status.Completed, DocumentName = "a.pdf" });
            store.DocumentControlLogs.Add(new DocumentControlLog { DocumentControlLogID = 32, DocumentID = 30, DocumentStatus = (byte)Status.Running });
            return store;
        }

        /// <summary>
        /// Reads through Store.Current, so the helper sees changes made by the service.
        /// </summary>
        private static DocumentControlLog Log(long id) => Store.Current.DocumentControlLogs.Single(l => l.DocumentControlLogID == id);

        [Fact]
        public void ProcessDocumentFilesTheLogUnderItsClaimDetailOrReferenceAndCompletesIt()
        {
            var store = Reset();
            // Document 33 has a header but no claim detail, in contrast to document 30.
            store.Documents.Add(new Document { DocumentID = 33, HeaderID = 10 });
            store.DocumentControlLogs.Add(new DocumentControlLog { DocumentControlLogID = 34, DocumentID = 33, DocumentStatus = (byte)Status.Queued });

            new DPService().ProcessDocument(32, "P1");
            new DPService().ProcessDocument(34, "P1");

            // Log 32 is filed under C1-1, the claim detail reference, even though P1 was passed;
            // log 34 has no claim detail and is filed under P1. Both logs end Completed.
            Assert.Equal(("C1-1", (byte)Status.Completed), (Log(32).Folder, Log(32).DocumentStatus));
            Assert.Equal(("P1", (byte)Status.Completed), (Log(34).Folder, Log(34).DocumentStatus));
        }

        [Fact]
        public void ControlLogStateIsChangedAndReadAndAnUnknownLogIsAFault()
        {
            var store = Reset();
            var service = new DPService();

            service.UpdateDocumentControlLogStatus(32, Status.Queued);
            Assert.Equal(Status.Queued, service.GetDocumentControlLogStatus(32));
            service.UpdateDocumentControlLog(new DocumentControlLogData { DocumentControlLogID = 32, Folder = "F", UrlReplyAddress = "http://reply" });
            // UpdateDocumentControlLog sets the folder and reply address but leaves the status
            // Queued.
            Assert.Equal(("F", "http://reply", (byte)Status.Queued), (Log(32).Folder, Log(32).UrlReplyAddress, Log(32).DocumentStatus));
            service.AddDocumentControlLogError(32, StaticValues.MessageLevel.Error, "Template missing", "NO_TEMPLATE");
            var error = Assert.Single(store.DocumentControlLogErrors);
            // The message level is stored as a short, next to the message text and alias.
            Assert.Equal((32L, (short)StaticValues.MessageLevel.Error, "Template missing", "NO_TEMPLATE"), (error.DocumentControlLogID, error.MessageLevel, error.Message, error.MessageAlias));

            // The status lookup faults for an unknown log, while GetDocumentLogInfo returns null
            // for the same id.
            Assert.Contains("No entry found", Assert.Throws<FaultException>(() => service.GetDocumentControlLogStatus(99)).Message);
            Assert.Null(service.GetDocumentLogInfo(99));
            Assert.Throws<FaultException>(() => service.UpdateDocumentControlLogStatus(99, Status.Queued));
            Assert.Throws<FaultException>(() => service.AddDocumentControlLogError(99, StaticValues.MessageLevel.Error, "x", "y"));
        }

        [Fact]
        public void LogInfoOfAProductDocumentCarriesItsSettingsAndFirstCreationEvent()
        {
            Reset();
            var service = new DPService();

            var info = service.GetDocumentLogInfo(31);

            Assert.True(info.IsCreationNotifiedByEmail && info.IsTaskCreatedOnPreparation && !info.IsPreparationNotifiedByEmail);
            // Log 31 sets no folder of its own, yet the info reports P1, the reference of document
            // 30's header. The creation event 80 appears while log 32 of the same document is
            // still Running.
            Assert.Equal(("P1", "a.pdf", Status.Completed, 40L, 81L, 80L), (info.Folder, info.DocumentName, info.DocumentStatus, info.ClaimDetailID, info.DistributionEventID, info.CreationEventID));
            Assert.Equal(StaticValues.CreationEventTriggerType.FirstDocumentCreation, info.CreationEventTriggerType);

            // Once every log of the document has finished, a later log is not the first creation.
            Log(32).DocumentStatus = (byte)Status.RejectedFinal;
            // After the change, both the completed log and the rejected log report no creation
            // event.
            Assert.Equal(0, service.GetDocumentLogInfo(31).CreationEventID);
            Assert.Equal(0, service.GetDocumentLogInfo(32).CreationEventID);

            // With finalization as the trigger, the event depends on the log's finalization action
            // and status instead of on the other logs of the document.
            Store.Current.ProductDocuments[0].CreationEventTriggerType = (short)StaticValues.CreationEventTriggerType.DocumentFinalization;
            Log(31).DocumentFinalizationAction = 2;
            Assert.Equal(80, service.GetDocumentLogInfo(31).CreationEventID);
            Log(31).DocumentStatus = (byte)Status.Running;
            // The same setting on a log that is Running again gives no creation event.
            Assert.Equal(0, service.GetDocumentLogInfo(31).CreationEventID);
        }

        [Fact]
        public void LogInfoOfNameUsageAndLedgerDocumentsAndOfADocumentWithoutOne()
        {
            var store = Reset();
            store.NameUsageTypeDocuments.Add(new NameUsageTypeDocument { NameUsageTypeDocumentID = 60, IsPreparationNotifiedByEmail = true, DocumentLevel = 1 });
            store.LedgerAccountDocuments.Add(new LedgerAccountDocument { LedgerAccountDocumentID = 61, DocumentLevel = (short)StaticValues.DocumentLevel.Attachment, IsEmailSentAutomaticallyOnCreation = true });
            store.LedgerAccountDocuments.Add(new LedgerAccountDocument { LedgerAccountDocumentID = 62, LedgerAccountTypeDocumentReference = "STATEMENT" });
            // Links ledger document 61 to 62, so a log of 61 reports 62's reference STATEMENT as
            // its next metadata document reference.
            store.LedgerAccountDocumentAttachments.Add(new LedgerAccountDocumentAttachment { AttachmentLedgerAccountDocumentID = 61, LedgerAccountDocumentID = 62 });
            store.Documents.Add(new Document { DocumentID = 35, NameUsageTypeDocumentID = 60, ClaimDetailID = 40 });
            store.Documents.Add(new Document { DocumentID = 36, LedgerAccountDocumentID = 61 });
            store.Documents.Add(new Document { DocumentID = 37 });
            // Each log id is the document id plus 100 and each folder is F plus the id, so log 135
            // belongs to document 35 with folder F35.
            foreach (long id in new long[] { 35, 36, 37 })
            {
                store.DocumentControlLogs.Add(new DocumentControlLog { DocumentControlLogID = id + 100, DocumentID = id, Folder = "F" + id });
            }

            var service = new DPService();
            var nameUsage = service.GetDocumentLogInfo(135);
            var ledger = service.GetDocumentLogInfo(136);

            // A name usage document still reports the document's claim detail but no distribution
            // or creation event.
            Assert.Equal((true, "F35", 40L, 0L, 0L), (nameUsage.IsPreparationNotifiedByEmail, nameUsage.Folder, nameUsage.ClaimDetailID, nameUsage.DistributionEventID, nameUsage.CreationEventID));
            Assert.Equal((true, StaticValues.DocumentLevel.Attachment, "STATEMENT"), (ledger.IsEmailSentAutomaticallyOnCreation, ledger.DocumentLevel, ledger.NextMetadataDocumentReference));
            // Document 37 has no product, name usage or ledger document, so its log gives no info.
            Assert.Null(service.GetDocumentLogInfo(137));
        }

        [Fact]
        public void BatchGivesItsCreatedDocumentsInTurnUntilAllAreProcessed()
        {
            var store = Reset();
            store.BatchControlLogs.Add(new BatchControlLog { BatchControlLogID = 50 });
            foreach (long id in new long[] { 51, 52 })
            {
                store.DocumentControlLogs.Add(new DocumentControlLog { DocumentControlLogID = id, DocumentID = 30, BatchControlLogID = 50, DocumentStatus = (byte)Status.Created });
            }

            var service = new DPService();

            // Each call hands out the next Created log of the batch and does not return it again,
            // and 0 marks the end.
            Assert.Equal(51, service.GetNextDocumentIdFromBatch(50));
            Assert.Equal(52, service.GetNextDocumentIdFromBatch(50));
            Assert.Equal(0, service.GetNextDocumentIdFromBatch(50));
            // Being handed out does not count as processed; the batch is complete only after both
            // logs are Completed.
            Assert.False(service.IsAllDocumentsInBatchProcessed(50));
            Log(51).DocumentStatus = Log(52).DocumentStatus = (byte)Status.Completed;
            Assert.True(service.IsAllDocumentsInBatchProcessed(50));
        }

        [Fact]
        public void SendEmailSendsOnlyFinishedDocumentsToKnownUsers()
        {
            var store = Reset();
            var service = new DPService();

            Assert.True(service.SendEmail(31, "tester"));
            // Log 32 is still Running, so no email is sent and no record is written.
            Assert.False(service.SendEmail(32, "tester"));

            var sent = Assert.Single(store.SentDocumentEmails);
            Assert.Equal((31L, "tester"), (sent.DocumentControlLogID, sent.UserName));
            // An unknown user name causes a fault even for a finished log.
            Assert.Throws<FaultException>(() => service.SendEmail(31, "nobody"));
        }
    }
}
