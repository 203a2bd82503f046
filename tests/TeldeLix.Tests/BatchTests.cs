/*
 * Exercises batch control (ControlService and the BatchControl helpers, aliased as Batch), batch
 * and journal uploads, invoice extract, overdue reminders and payment extracts against the
 * in-memory store reset by each test. Many tests create batch logs directly through Batch,
 * sometimes with error messages, then drive a service. They check the log's BatchStatus and
 * CompletionStatus, the queued messages, the workflow processes or the rows the service writes.
 * Rights passed to TestStore.Reset decide which batch types the user may submit or cancel.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.ServiceModel;
using TeldeLix.BatchControl;
using TeldeLix.BatchUpload;
using TeldeLix.InvoiceExtract;
using TeldeLix.JournalImport;
using TeldeLix.OverdueReminder;
using TeldeLix.PaymentExtract;
using Xiap.Accounts.BusinessLogic;
using Xiap.Framework.Common;
using Xiap.Framework.Common.InvoiceProcessing;
using Xiap.Framework.Common.OverdueReminder;
using Xiap.K2Integration.K2BPServices;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;
using Xunit;
using Batch = Xiap.Framework.Common.BatchControl;

namespace TeldeLix.Tests
{
    public class BatchTests
    {
        /// <summary>
        /// Criteria whose root ends with SearchCriteria, which the payment extract service
        /// requires. The root's name decides whether a known payment process runs: a root it does
        /// not know, such as RefundSearchCriteria, logs nothing.
        /// </summary>
        private const string PayToSchedule = "<PayToScheduleSearchCriteria><DueBy>2026-12-31</DueBy></PayToScheduleSearchCriteria>";

        /// <summary>
        /// Single throws if no log has the id, or if more than one does, so each lookup also checks
        /// that the batch exists.
        /// </summary>
        private static BatchControlLog Log(Store store, long id) => store.BatchControlLogs.Single(b => b.BatchControlLogID == id);

        /// <summary>A batch of the type with an error log holding messages of the levels given.</summary>
        private static long BatchWithMessages(StaticValues.BatchType type, params StaticValues.MessageLevel[] levels)
        {
            // Creates the batch with its error log header, then adds one detail per level with
            // text such as "Warning message". With no levels the header is left empty.
            long id = Batch.AddBatchEntryWithErrorLog((short)type, "Batch");
            foreach (var level in levels)
            {
                Batch.AddErrorLogDetail(Batch.GetBatchErrorLogHeaderID(id), level, level + " message", null);
            }

            return id;
        }

        [Fact]
        public void RenewalStepsAreHandedOutInTurnAndTheirStatusRecorded()
        {
            var store = TestStore.Reset();
            // A PreRenewal batch already in progress, with two renewal requests added in order:
            // one for a policy header and one for a quote header.
            long batch = Batch.AddBatchEntry(StaticValues.BatchType.PreRenewal, "Renewals", "1", StaticValues.BatchStatus.InProgress);
            Batch.AddRenewalRequest(batch, StaticValues.UnderwritingStage.Policy, 501);
            Batch.AddRenewalRequest(batch, StaticValues.UnderwritingStage.Quote, 502);
            var service = new ControlService();
            // The first call hands out the first request's control log id.
            long first = service.GetNextRenewalControlLogID(batch);

            service.UpdateRenewalStatus(new RenewalStatusRequest { RenewalControlLogId = first, CompletionStatus = StaticValues.CompletionStatus.Error, AutomaticRenewalStatus = StaticValues.AutomaticRenewalStatus.Open });
            // After the first is updated to Error and left Open, the next call hands out the
            // second.
            long second = service.GetNextRenewalControlLogID(batch);
            service.UpdateRenewalStatus(new RenewalStatusRequest { RenewalControlLogId = second, AutomaticRenewalStatus = StaticValues.AutomaticRenewalStatus.Completed, TargetType = StaticValues.UnderwritingStage.Policy, TargetHeaderID = 601 });

            var renewals = store.RenewalControlLogs;
            // Renewal control logs are kept in the order the requests were added, and each update
            // lands on its own row; the second gets target header 601.
            Assert.Equal(new[] { first, second }, renewals.Select(r => r.RenewalControlLogID));
            Assert.Equal((short)StaticValues.CompletionStatus.Error, renewals[0].CompletionStatus);
            Assert.Equal((short)StaticValues.AutomaticRenewalStatus.Completed, renewals[1].AutomaticRenewalStatus);
            Assert.Equal(601, renewals[1].TargetHeaderID);
            // After both updates a further call still returns the second id. An unknown batch id
            // faults.
            Assert.Equal(second, service.GetNextRenewalControlLogID(batch));
            Assert.Throws<FaultException>(() => service.GetNextRenewalControlLogID(999));
        }

        [Fact]
        public void CancelWorksOutTheCompletionStatusFromTheErrorLog()
        {
            // Only the right to cancel PreRenewal batches is granted, which is why cancelling as
            // PostRenewal throws SecurityException rather than FaultException.
            var store = TestStore.Reset("MD.CancelBatchRequest.PreRenewal");
            var service = new ControlService();
            long clean = BatchWithMessages(StaticValues.BatchType.PreRenewal);
            long warned = BatchWithMessages(StaticValues.BatchType.PreRenewal, StaticValues.MessageLevel.Warning);
            long failed = BatchWithMessages(StaticValues.BatchType.PreRenewal, StaticValues.MessageLevel.Warning, StaticValues.MessageLevel.Error);
            long informed = BatchWithMessages(StaticValues.BatchType.PreRenewal, StaticValues.MessageLevel.Information);

            // Cancelling sets CancellationInProgress and derives the completion status from the
            // highest message level. No messages gives Success, a warning gives
            // SucceededWithWarnings, and a warning plus an error gives SucceededWithErrors.
            foreach (var id in new[] { clean, warned, failed })
            {
                service.CancelBatchProcess(id, StaticValues.BatchType.PreRenewal);
            }

            Assert.All(new[] { clean, warned, failed }, id => Assert.Equal((short)StaticValues.BatchStatus.CancellationInProgress, Log(store, id).BatchStatus));
            Assert.Equal((short)StaticValues.CompletionStatus.Success, Log(store, clean).CompletionStatus);
            Assert.Equal((short)StaticValues.CompletionStatus.SucceededWithWarnings, Log(store, warned).CompletionStatus);
            Assert.Equal((short)StaticValues.CompletionStatus.SucceededWithErrors, Log(store, failed).CompletionStatus);
            // A batch holding only an information message cannot be cancelled and faults, as does
            // an unknown batch id.
            Assert.Throws<FaultException>(() => service.CancelBatchProcess(informed, StaticValues.BatchType.PreRenewal));
            Assert.Throws<FaultException>(() => service.CancelBatchProcess(999, StaticValues.BatchType.PreRenewal));
            Assert.Throws<SecurityException>(() => service.CancelBatchProcess(clean, StaticValues.BatchType.PostRenewal));
        }

        [Fact]
        public void ReportedStatusIsWrittenAndAnAlreadyCancelledBatchStaysAsItIs()
        {
            var store = TestStore.Reset();
            var service = new ControlService();
            long running = BatchWithMessages(StaticValues.BatchType.PreRenewal);
            long cancelled = BatchWithMessages(StaticValues.BatchType.PreRenewal, StaticValues.MessageLevel.Warning);
            long documents = BatchWithMessages(StaticValues.BatchType.DocumentProduction);
            // Marked Cancelled directly, before any status is reported.
            Log(store, cancelled).BatchStatus = (short)StaticValues.BatchStatus.Cancelled;

            // Status and completion reported for a running batch are both written, for renewal and
            // document production batches alike.
            service.UpdateBatchStatus(new BatchStatusRequest { BatchControlLogId = running, BatchStatus = StaticValues.BatchStatus.Completed, CompletionStatus = StaticValues.CompletionStatus.SucceededWithErrors });
            service.UpdateBatchStatus(new BatchStatusRequest { BatchControlLogId = documents, BatchStatus = StaticValues.BatchStatus.Completed, CompletionStatus = StaticValues.CompletionStatus.SucceededWithErrors });
            // Reporting CancellationInProgress for a batch already Cancelled leaves it Cancelled,
            // with its completion unset.
            service.UpdateBatchStatus(new BatchStatusRequest { BatchControlLogId = cancelled, BatchStatus = StaticValues.BatchStatus.CancellationInProgress });

            Assert.Equal((short)StaticValues.BatchStatus.Completed, Log(store, running).BatchStatus);
            Assert.Equal((short)StaticValues.CompletionStatus.SucceededWithErrors, Log(store, running).CompletionStatus);
            Assert.Equal(((short?)StaticValues.BatchStatus.Completed, (short?)StaticValues.CompletionStatus.SucceededWithErrors), (Log(store, documents).BatchStatus, Log(store, documents).CompletionStatus));
            Assert.Equal((short)StaticValues.BatchStatus.Cancelled, Log(store, cancelled).BatchStatus);
            Assert.Null(Log(store, cancelled).CompletionStatus);
        }

        [Fact]
        public void StopTerminatesTheWorkflowProcessWithTheBatchsFolio()
        {
            var store = TestStore.Reset();
            var service = new ControlService();
            long renewal = BatchWithMessages(StaticValues.BatchType.PreRenewal);
            long documents = BatchWithMessages(StaticValues.BatchType.DocumentProduction);
            long unknown = BatchWithMessages(StaticValues.BatchType.PreRenewal);
            // Workflow processes are found by folio: "Batch Renewal (id)" for renewal batches, and
            // "DocumentProcessBatch" followed by the id for document production.
            var workflow = new ProcessManagement();
            // This folio has an extra 0 after the unknown batch's id, so it matches no batch
            // exactly. The unknown batch therefore has no process of its own, and stopping it
            // faults.
            workflow.Instantiate(new InstantiateProcessRequest { ProcessName = @"Release3Workflow\PreRenewalProcess", Folio = "Batch Renewal (" + unknown + "0)" });
            int renewalProcess = workflow.Instantiate(new InstantiateProcessRequest { ProcessName = @"Release3Workflow\PreRenewalProcess", Folio = "Batch Renewal (" + renewal + ")" });
            int documentProcess = workflow.Instantiate(new InstantiateProcessRequest { ProcessName = @"Release3Workflow\DocumentProductionProcess", Folio = "DocumentProcessBatch" + documents });

            // Stopping terminates the matching process and records "tester" as the user who ended
            // it; the process with the extra 0 stays running.
            service.StopBatchProcess(renewal);
            service.StopBatchProcess(documents);

            var stopped = store.WorkflowProcesses.Where(p => p.Terminated).ToList();
            Assert.Equal(new[] { renewalProcess, documentProcess }, stopped.Select(p => p.Id));
            Assert.All(stopped, p => Assert.Equal("tester", p.TerminatedBy));
            Assert.Equal((short)StaticValues.BatchStatus.CancellationInProgress, Log(store, renewal).BatchStatus);
            // Document production is cancelled in the workflow, so the batch is recorded as cancelled.
            Assert.Equal((short)StaticValues.BatchStatus.Cancelled, Log(store, documents).BatchStatus);
            Assert.Throws<FaultException>(() => service.StopBatchProcess(unknown));
            // The failed stop leaves the batch at Unprocessed, the status it was created with.
            Assert.Equal((short)StaticValues.BatchStatus.Unprocessed, Log(store, unknown).BatchStatus);
        }

        [Fact]
        public void BatchLogBookkeepingForOutsideRunners()
        {
            var store = TestStore.Reset();
            var service = new ControlService();

            // The service offers the same log bookkeeping to outside runners. It creates a batch
            // with its error log, gives back its header id, and adds a detail, returning the
            // detail id.
            long batch = service.AddBatchEntryWithErrorLog((short)StaticValues.BatchType.GLExtract, "Ledger");
            long header = service.GetBatchErrorLogHeaderID(batch);
            long detail = service.AddErrorLogDetail(header, StaticValues.MessageLevel.Warning, "Account closed", "ACC_CLOSED");
            // A newly created batch is not in progress. Only after its status is set to InProgress
            // does IsBatchInProgress report true, and only for its own batch type.
            Assert.False(service.IsBatchInProgress((short)StaticValues.BatchType.GLExtract));
            Batch.UpdateBatchStatus(batch, StaticValues.BatchStatus.InProgress, null, false);

            Assert.True(service.IsBatchInProgress((short)StaticValues.BatchType.GLExtract));
            Assert.False(service.IsBatchInProgress((short)StaticValues.BatchType.LDRExtract));
            Assert.Equal("Ledger", Log(store, batch).Description);
            var logged = Assert.Single(Log(store, batch).BatchErrorLogHeader.BatchErrorLogDetail);
            Assert.Equal(detail, logged.BatchErrorLogDetailID);
            Assert.Equal((short)StaticValues.MessageLevel.Warning, logged.MessageLevel);
            // An unknown batch has no header, so the call throws (of any exception type).
            Assert.ThrowsAny<Exception>(() => service.GetBatchErrorLogHeaderID(999));
        }

        [Fact]
        public void ClearTransferMessagesRemovesOnlyThatContractsServicesAndQueue()
        {
            var store = TestStore.Reset();
            // Each writer opens the Transfer contract from Head office to one receiver and sends
            // one message to each of two queues, four messages in all.
            foreach (var to in new[] { "Claims", "Names" })
            {
                var writer = new MessageWriter();
                writer.Open("Transfer", "Head office", to);
                writer.Send("TransferQueue", "<Transfer />");
                writer.Send("OtherQueue", "<Transfer />");
            }

            // Clearing names the contract, sender, receiver and queue, so only the Claims message
            // on TransferQueue is removed; the other three remain, in send order.
            new ControlService().ClearTransferMessages("Transfer", "Head office", "Claims", "TransferQueue");

            Assert.Equal(new[] { "Claims/OtherQueue", "Names/TransferQueue", "Names/OtherQueue" }, store.QueuedMessages.Select(m => m.ReceiveService + "/" + m.MessageType));
        }

        [Fact]
        public void GenericSubmissionNeedsTheBatchTypesRightAndQueuesTheBatch()
        {
            // The right covers only PostRenewal submissions, so the PreRenewal call below faults
            // for lack of it.
            var store = TestStore.Reset("MD.SubmitBatchRequest.PostRenewal");
            var search = store.AddSearchRequest("Post renewals", "<C />");
            var service = new ControlService();

            service.SubmitBatchRequest(search.SearchRequestID, StaticValues.BatchType.PostRenewal);
            // An unknown search id is ignored, with no fault and no batch.
            service.SubmitBatchRequest(999, StaticValues.BatchType.PostRenewal);
            Assert.Throws<FaultException>(() => service.SubmitBatchRequest(search.SearchRequestID, StaticValues.BatchType.PreRenewal));

            var log = Assert.Single(store.BatchControlLogs);
            Assert.Equal((short)StaticValues.BatchType.PostRenewal, log.BatchType);
            Assert.Equal("Post renewals", log.Description);
            Assert.NotNull(log.BatchErrorLogHeader);
            var (receiver, args) = store.Invocation();
            // The message is sent to a receiver named after the batch type, PostRenewal.
            Assert.Equal("PostRenewal", receiver);
            Assert.Equal(log.BatchControlLogID.ToString(), args["BatchControlLogID"].Single());
            Assert.Equal(search.SearchRequestID.ToString(), args["SearchRequestID"].Single());
            Assert.Single(store.QueuedMessages);
        }

        [Fact]
        public void UploadIsQueuedThenRunStepByStep()
        {
            // The right to submit claim batch uploads; without it, InitiateUpload returns a reason
            // instead, as the next test shows.
            var store = TestStore.Reset("MD.SubmitBatchRequest.ClaimBatchUpload");
            var service = new BatchUploadProcessorService();

            // A null result means the upload was queued. The queued arguments are, in order, "17",
            // the code, the file name and the description.
            Assert.Null(service.InitiateUpload(StaticValues.BatchType.ClaimBatchUpload, "CLM", "claims.csv", "December claims"));
            var (receiver, args) = store.Invocation();
            Assert.Equal("ClaimBatchUpload", receiver);
            Assert.Equal(new[] { "17", "CLM", "claims.csv", "December claims" }, args.Select(a => a.Single()));

            // Processing runs in this order. Start the batch, which creates the log with the file
            // name as its parameters. Start and end each transaction, then end the batch with its
            // completion status.
            var context = service.StartBatchProcessing(StaticValues.BatchType.ClaimBatchUpload, "claims.csv", false, "December claims", "F-1", "CLM");
            var transaction = service.StartTransactionProcessing(StaticValues.BatchType.ClaimBatchUpload, context, "CLM-1;1000");
            service.EndTransactionProcessing(StaticValues.BatchType.ClaimBatchUpload, context, transaction);
            service.EndBatchProcessing(StaticValues.BatchType.ClaimBatchUpload, context, StaticValues.CompletionStatus.SucceededWithErrors);

            var log = Log(store, context.BatchControlLogID);
            Assert.Equal("claims.csv", log.BatchParameters);
            Assert.Equal((short)StaticValues.BatchStatus.Completed, log.BatchStatus);
            Assert.Equal((short)StaticValues.CompletionStatus.SucceededWithErrors, log.CompletionStatus);
            // Ending with SucceededWithErrors also writes one Error-level message to the batch's
            // error log.
            Assert.Equal((short)StaticValues.MessageLevel.Error, Assert.Single(log.BatchErrorLogHeader.BatchErrorLogDetail).MessageLevel);
            var recorded = Assert.Single(store.BatchUploadTransactions);
            Assert.True(recorded.Completed);
            Assert.Equal("CLM-1;1000", recorded.Transaction);
            // A GLExtract batch type is refused by this service and faults.
            Assert.Throws<FaultException>(() => service.StartBatchProcessing(StaticValues.BatchType.GLExtract, "gl.csv", true, "GL", "F-2", "GL"));
        }

        [Fact]
        public void UploadWithoutTheRightReturnsTheReasonAndQueuesNothing()
        {
            var store = TestStore.Reset();

            // Without the right, the returned reason names the right needed, and nothing is
            // queued.
            Assert.Contains("MD.SubmitBatchRequest.ClaimBatchUpload", new BatchUploadProcessorService().InitiateUpload(StaticValues.BatchType.ClaimBatchUpload, "CLM", "claims.csv", "December"));
            Assert.Empty(store.QueuedMessages);
        }

        [Fact]
        public void JournalFileIsStagedThenJournalised()
        {
            var store = TestStore.Reset();
            var service = new BatchUploadService();
            // A real temporary file, so the upload reads actual content; it is deleted later to
            // reach the missing-file path.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "4000,120.50");

            // Success gives an empty message list and stages the file's text as one upload row.
            // CreateJournals then takes the batch id and that row's id.
            Assert.Empty(service.ProcessJournalUploadFile(file, "CSV", "December journals"));
            var upload = Assert.Single(store.JournalBatchUploads);
            Assert.Equal("4000,120.50", upload.Data);
            Assert.Equal(ScheduledTaskResult.ExecutedSuccessfully, service.CreateJournals(upload.BatchControlLogID, upload.JournalBatchUploadID));
            Assert.True(upload.JournalsCreated);
            Assert.Equal((short)StaticValues.BatchStatus.Completed, Log(store, upload.BatchControlLogID).BatchStatus);
            // An unknown upload id faults.
            Assert.Throws<FaultException>(() => service.CreateJournals(upload.BatchControlLogID, 999));

            File.Delete(file);
            // A missing file returns a single "File not found" message with the path and stages
            // nothing.
            var messages = service.ProcessJournalUploadFile(file, "CSV", "Gone");
            Assert.Equal("File not found: " + file, Assert.Single(messages).MessageText);
            Assert.Single(store.JournalBatchUploads);
        }

        [Fact]
        public void JournalsFromJsonAndStoppingAJournalBatch()
        {
            var store = TestStore.Reset();
            var service = new BatchUploadService();

            // The JSON overload creates journals at once. Valid JSON gives no messages and one
            // upload row, marked JournalsCreated and carrying the processing code.
            Assert.Empty(service.CreateJournals("{\"account\":\"4000\",\"amount\":120.5}", "API"));
            // Unreadable JSON returns one message and adds no upload row, but a batch is still
            // logged for it. That last log is the one stopped below.
            Assert.Single(service.CreateJournals("{bad", "API"));
            var created = Assert.Single(store.JournalBatchUploads);
            Assert.True(created.JournalsCreated);
            Assert.Equal("API", created.ProcessingDetailsCode);
            long failed = store.BatchControlLogs.Last().BatchControlLogID;

            service.StopJournalUploadBatch(failed);

            Assert.Equal((short)StaticValues.BatchStatus.Cancelled, Log(store, failed).BatchStatus);
            Assert.Throws<FaultException>(() => service.StopJournalUploadBatch(999));
        }

        [Fact]
        public void InvoiceExtractIsSubmittedItsRequestsRecordedAndStopped()
        {
            var store = TestStore.Reset();
            var search = store.AddSearchRequest("December invoices", "<InvoiceSearchCriteria />");
            var service = new InvoiceExtractService();

            service.SubmitBatchRequest(search.SearchRequestID);
            var log = Assert.Single(store.BatchControlLogs);
            // Each invoice request is recorded against the batch it names; a request naming an
            // unknown batch faults.
            service.ProcessInvoiceRequest(new InvoiceExtractRequest { BatchControlLogID = log.BatchControlLogID, InvoiceReference = "INV-1" });
            service.StopInvoiceBatchProcess(log.BatchControlLogID);

            Assert.Equal((short)StaticValues.BatchType.InvoiceExtract, log.BatchType);
            Assert.Equal("INV-1", Assert.Single(store.InvoiceExtractRequests).InvoiceReference);
            Assert.Equal((short)StaticValues.BatchStatus.Cancelled, log.BatchStatus);
            Assert.Throws<FaultException>(() => service.SubmitBatchRequest(999));
            Assert.Throws<FaultException>(() => service.ProcessInvoiceRequest(new InvoiceExtractRequest { BatchControlLogID = 999 }));
        }

        [Fact]
        public void OverdueRemindersAreAttachedToTheBatchAndProcessed()
        {
            var store = TestStore.Reset();
            var search = store.AddSearchRequest("Overdue premiums", "<OverdueSearchCriteria />");
            foreach (var account in new[] { "ACC-1", "ACC-2" })
            {
                // Two result rows for the search, not yet tied to any batch.
                store.OverdueReminderProcedureResultRows.Add(new OverdueReminderProcedureResultRow { OverdueReminderProcedureResultRowID = store.NextId(), SearchRequestID = search.SearchRequestID, AccountReference = account, ProcedureCode = "FIRST" });
            }

            var service = new OverdueReminderService();
            service.SubmitReminder(search.SearchRequestID);
            long batch = Assert.Single(store.BatchControlLogs).BatchControlLogID;
            var rows = service.GetOverdueReminderProcedures(search.SearchRequestID);
            // Processing before the rows are attached to the batch faults.
            Assert.Throws<FaultException>(() => service.ProcessOverdueReminders(batch, rows));
            // Attaching stamps the batch id on every row of the search. Processing then marks only
            // the rows passed in, so only ACC-1 ends Processed.
            service.AttachOverdueReminders(batch, search.SearchRequestID);
            service.ProcessOverdueReminders(batch, rows.Take(1).ToList());
            service.UpdateBatchStatus(batch, StaticValues.BatchStatus.Completed);

            Assert.Equal(new[] { "ACC-1", "ACC-2" }, rows.Select(r => r.AccountReference));
            Assert.All(store.OverdueReminderProcedureResultRows, r => Assert.Equal(batch, r.BatchControlLogID));
            Assert.Equal(new[] { true, false }, store.OverdueReminderProcedureResultRows.Select(r => r.Processed));
            Assert.Equal((short)StaticValues.BatchStatus.Completed, Log(store, batch).BatchStatus);
            // An unknown search gives an empty list, not a fault.
            Assert.Empty(service.GetOverdueReminderProcedures(999));
        }

        [Fact]
        public void PaymentExtractRunsFromSubmissionToUpload()
        {
            var store = TestStore.Reset();
            var search = store.AddSearchRequest("Payments due", PayToSchedule);
            var service = new PaymentExtractService();

            service.SubmitBatchRequest(search.SearchRequestID);
            // The update submission logs a second batch, whose description gets " (update)"
            // appended.
            service.SubmitUpdateBatchRequest(search.SearchRequestID);
            Assert.Equal(new[] { "Payments due", "Payments due (update)" }, store.BatchControlLogs.Select(b => b.Description));
            long batch = store.BatchControlLogs[0].BatchControlLogID;
            // The extract and upload steps work on the first batch. The extract creates one row
            // with status Extracted, and the upload plugin stamps its own name, PaymentFileUpload,
            // as UploadedBy.
            service.RunPaymentExtract(batch, search.SearchRequestID);
            service.RunUploadPlugin(batch, search.SearchRequestID);
            service.UpdateBatchStatus(batch, StaticValues.BatchStatus.Completed);

            var extract = Assert.Single(store.PaymentExtracts);
            Assert.Equal("Extracted", extract.Status);
            Assert.Equal("PaymentFileUpload", extract.UploadedBy);
            Assert.Equal(new[] { "PaymentFileUpload" }, service.GetRegisteredUploadPlugins());
            Assert.Equal((short)StaticValues.BatchStatus.Completed, Log(store, batch).BatchStatus);
            // The update batch cannot be run as an external extract process, so the call faults.
            Assert.Throws<FaultException>(() => service.RunExternalExtractProcess(store.BatchControlLogs[1].BatchControlLogID));
        }

        [Fact]
        public void PaymentProcessIsChosenByTheCriteriaRootAndByTheBatchType()
        {
            var store = TestStore.Reset();
            var service = new PaymentExtractService();
            long wrongRoot = store.AddSearchRequest("Wrong root", "<PayToSchedule />").SearchRequestID;
            long unknownKind = store.AddSearchRequest("Unknown kind", "<RefundSearchCriteria />").SearchRequestID;
            long payments = store.AddSearchRequest("Payments", PayToSchedule).SearchRequestID;
            long ledgerBatch = Batch.AddBatchEntry(StaticValues.BatchType.GLExtract, "Ledger", null, StaticValues.BatchStatus.Unprocessed);

            // A root not ending in SearchCriteria faults. A root that does end in it, but names a
            // kind the service does not know, is accepted without a fault and logs nothing.
            Assert.Contains("must end with the word SearchCriteria", Assert.Throws<FaultException>(() => service.SubmitBatchRequest(wrongRoot)).Message);
            service.SubmitBatchRequest(unknownKind);
            Assert.Equal("Search Request 999 does not exist", Assert.Throws<FaultException>(() => service.SubmitBatchRequest(999)).Message);
            // Running the extract on a GLExtract batch creates no extract rows and does not fault.
            service.RunPaymentExtract(ledgerBatch, payments);
            // Faults name the missing search request or batch log by its id. Only the ledger
            // batch, logged directly, remains in the store.
            Assert.Equal("Batch Control Log 999 does not exist", Assert.Throws<FaultException>(() => service.UpdateBatchStatus(999, StaticValues.BatchStatus.Completed)).Message);
            Assert.Single(store.BatchControlLogs);
            Assert.Empty(store.PaymentExtracts);
        }

        [Fact]
        public void PaymentExtractStepsRollBackTogether()
        {
            var store = TestStore.Reset();
            long search = store.AddSearchRequest("Payments", PayToSchedule).SearchRequestID;
            long batch = Batch.AddBatchEntry(StaticValues.BatchType.PayToSchedule, "Payments", null, StaticValues.BatchStatus.Unprocessed);
            var process = new PayToScheduleExtractProcess();

            // The scope is disposed without Complete, so the transaction rolls back. The writes of
            // both steps are undone, leaving no extract rows.
            using (new System.Transactions.TransactionScope())
            {
                process.CreatePaymentExtracts(batch, search);
                process.ProcessPaymentExtracts(batch);
            }

            Assert.Empty(store.PaymentExtracts);
        }
    }
}
