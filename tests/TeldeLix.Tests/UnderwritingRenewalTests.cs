/*
 * Drives the underwriting renewal, multi-year, admin, amend, data and reference-lookup services
 * against the store that TestStore.Reset empties before each test. Each test uses the private
 * helpers to build headers with one latest version, header links, product renewal rules and batch
 * requests. It then calls one service entry point and asserts what that call left behind: batch
 * and renewal control logs, error details, reminders, workflow processes and tasks, queued
 * messages and header fields. The tests share Store.Current and the thread principal, so they rely
 * on the assembly setting that runs them one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using TeldeLix.Underwriting;
using Xiap.Framework.Common;
using Xiap.K2Integration.K2BPServices;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;
using Xiap.UW.BusinessLogic.AutoRenewals;
using Xunit;
using Stage = Xiap.Metadata.Data.Enums.StaticValues.UnderwritingStage;

namespace TeldeLix.Tests
{
    public class UnderwritingRenewalTests
    {
        /// <summary>
        /// Search criteria for a January 2027 date window. A default header incepts on 2026-01-15
        /// and expires on 2027-01-15, which falls inside this window; a header incepting on
        /// 2026-03-01 expires on 2027-03-01, which falls outside it. The post-renewal test swaps
        /// the year to get January 2026.
        /// </summary>
        private const string January = "<RenewalSearchCriteria><DateFrom>2027-01-01</DateFrom><DateTo>2027-01-31</DateTo></RenewalSearchCriteria>";

        /// <summary>
        /// Adds a header with exactly one version, flagged as latest, whose expiry is inception
        /// plus the given number of years. With no arguments the version runs from 2026-01-15 to
        /// 2027-01-15; with years 3 it ends on 2029-01-15. The status defaults to "A", and a null
        /// product leaves ProductVersionID empty.
        /// </summary>
        private static Header AddHeader(Store store, string reference, Stage stage, string status = "A", DateTime? inception = null, int years = 1, long? product = null)
        {
            var header = new Header { HeaderID = store.NextId(), HeaderReference = reference, UnderwritingStage = (short)stage, HeaderStatusCode = status, ProductVersionID = product };
            store.Headers.Add(header);
            var from = inception ?? new DateTime(2026, 1, 15);
            store.HeaderVersions.Add(new HeaderVersion { HeaderVersionID = store.NextId(), HeaderID = header.HeaderID, IsLatestVersion = true, InceptionDate = from, ExpiryDate = from.AddYears(years) });
            return header;
        }

        /// <summary>
        /// Adds a MARINE product version and one MARINE renewal rule with the given post-renewal
        /// process type. Each given status is tied to the new product before it is stored. The
        /// returned id is meant for AddHeader's product argument. A second call in the same test
        /// would add a second MARINE rule, and the automatic test reads RenewalRules with Single.
        /// </summary>
        private static long Product(Store store, PostRenewalProcessType postRenewal, params ProductHeaderStatus[] statuses)
        {
            var product = new ProductVersion { ProductVersionID = store.NextId(), ProductCode = "MARINE" };
            store.ProductVersions.Add(product);
            store.RenewalRules.Add(new RenewalRule { ProductCode = "MARINE", PostRenewalProcessType = postRenewal });
            foreach (var status in statuses)
            {
                // The status is overwritten here so callers can build statuses before the product
                // id exists.
                status.ProductVersionID = product.ProductVersionID;
                store.ProductHeaderStatuses.Add(status);
            }

            return product.ProductVersionID;
        }

        /// <summary>A renewal batch holding one request for the header.</summary>
        private static RenewalControlLog Request(Store store, Header header, StaticValues.BatchType type)
        {
            // Each call opens its own in-progress batch, so two requests never share a batch's
            // error log; the delete-and-lapse test relies on this to read one error detail per
            // request.
            long batch = Xiap.Framework.Common.BatchControl.AddBatchEntry(type, "Run", "1", StaticValues.BatchStatus.InProgress);
            Xiap.Framework.Common.BatchControl.AddRenewalRequest(batch, (Stage)header.UnderwritingStage, header.HeaderID);
            // Relies on AddRenewalRequest having just appended the request, so the last renewal
            // control log is that one.
            return store.RenewalControlLogs.Last();
        }

        [Fact]
        public void PreRenewalBatchLogsEachDueHeaderAndStartsTheBatchWorkflow()
        {
            var store = TestStore.Reset();
            var search = store.AddSearchRequest("January renewals", January);
            var due = AddHeader(store, "POL1", Stage.Policy);
            var quote = AddHeader(store, "QUO1", Stage.Quote);
            AddHeader(store, "POL2", Stage.Policy, inception: new DateTime(2026, 3, 1));
            // POL0 also expires in January 2027 but already has an outgoing renewal link to POL1.
            // The assertion below therefore expects it to be left out, while POL1, the link's
            // target, is still logged.
            store.AddLink(AddHeader(store, "POL0", Stage.Policy), due, (short)StaticValues.LinkTypeValues.Renewal);

            new AutoRenewal().SubmitRenewalRun(search.SearchRequestID, false);

            var batch = store.BatchControlLogs.Single();
            Assert.Equal((short)StaticValues.BatchType.PreRenewal, batch.BatchType);
            Assert.Equal((short)StaticValues.BatchStatus.InProgress, batch.BatchStatus);
            Assert.Equal("January renewals", batch.Description);
            // POL1 and QUO1 are expected in the order they were added. POL2, which expires on
            // 2027-03-01, must not appear.
            Assert.Equal(new long?[] { due.HeaderID, quote.HeaderID }, store.RenewalControlLogs.Where(r => r.BatchControlLogID == batch.BatchControlLogID).Select(r => r.SourceHeaderID));
            // Index 1 is QUO1's request, because this store holds only the one batch's two
            // requests.
            Assert.Equal((short)Stage.Quote, store.RenewalControlLogs[1].SourceUnderwritingStage);
            var process = store.WorkflowProcesses.Single();
            Assert.Equal(@"Release3Workflow\PreRenewalProcess", process.ProcessName);
            Assert.Equal("Batch Renewal (" + batch.BatchControlLogID + ")", process.Folio);
            Assert.Equal("tester", process.UserName);
            // The workflow receives the batch id as a string property, which is how the batch and
            // its process are tied together.
            Assert.Equal(batch.BatchControlLogID.ToString(), process.Properties.Single(p => p.Name == "BatchControlLogID").Value);

            // Stopping the batch is expected to terminate the workflow process started for it.
            new BatchControl.ControlService().StopBatchProcess(batch.BatchControlLogID);

            Assert.True(process.Terminated);
        }

        [Fact]
        public void PostRenewalBatchLogsTheRenewalsDueAndStartsTheMappedWorkflow()
        {
            var store = TestStore.Reset();
            // January 2026 window. POL1 incepts on 2025-01-15 and so expires on 2026-01-15, inside
            // the window. Its renewal, POL1-R, is the header the test expects to be logged.
            var search = store.AddSearchRequest("Post renewals", January.Replace("2027", "2026"));
            var renewal = AddHeader(store, "POL1-R", Stage.Policy);
            store.AddLink(AddHeader(store, "POL1", Stage.Policy, inception: new DateTime(2025, 1, 15)), renewal, (short)StaticValues.LinkTypeValues.Renewal);
            // POL9 expires on 2027-01-15, outside the window, and has no renewal link, so it must
            // not be logged.
            AddHeader(store, "POL9", Stage.Policy);

            new AutoRenewal().SubmitPostRenewalRun(search.SearchRequestID, true);

            var batch = store.BatchControlLogs.Single();
            Assert.Equal((short)StaticValues.BatchType.PostRenewal, batch.BatchType);
            Assert.Equal(renewal.HeaderID, store.RenewalControlLogs.Single().SourceHeaderID);
            var process = store.WorkflowProcesses.Single();
            Assert.Equal(@"Release3Workflow\PostRenewalProcess", process.ProcessName);
            Assert.Equal("Batch Renewal (" + batch.BatchControlLogID + ")", process.Folio);
            // A search request id that is not in the store must fault rather than create a batch.
            Assert.Throws<FaultException>(() => new AutoRenewal().SubmitPostRenewalRun(999, true));
        }

        [Fact]
        public void AutomaticPreRenewalRenewsThePolicyAndStartsItsAuthorisation()
        {
            var store = TestStore.Reset();
            var policy = AddHeader(store, "POL1", Stage.Policy, product: Product(store, PostRenewalProcessType.DoNotProcess));
            // The renewal user and role set on the single MARINE rule surface below as workflow
            // properties.
            store.RenewalRules.Single().RenewalUser = "jdoe";
            store.RenewalRules.Single().RenewalRole = "Underwriters";
            policy.RenewalProcessType = (short)StaticValues.RenewalProcessType.RenewalAutomatic;
            var request = Request(store, policy, StaticValues.BatchType.PreRenewal);

            // The request starts from POL1, which expires on 2027-01-15. The assertions below
            // expect a new renewal header linked from it whose latest version expires on
            // 2028-01-15, one year further on.
            Assert.Equal(StaticValues.AutomaticRenewalStatus.Closed, new AutoRenewal().ProcessPreRenewal(request.RenewalControlLogID));

            var link = store.HeaderToHeaderLinks.Single(l => l.HeaderIDFrom == policy.HeaderID);
            Assert.Equal((short)StaticValues.LinkTypeValues.Renewal, link.HeaderLinkType);
            var renewal = link.HeaderTo;
            Assert.Equal((short)StaticValues.AutomaticRenewalStage.ReviewBrokerReminder, renewal.AutomaticRenewalStage);
            Assert.Equal(new DateTime(2028, 1, 15), renewal.LatestHeaderVersion.ExpiryDate);
            Assert.Equal((short)StaticValues.CompletionStatus.Processed, request.CompletionStatus);
            Assert.Equal(renewal.HeaderID, request.TargetHeaderID);
            // A CreatedByRenewal detail is expected in the batch error log even though the run
            // succeeds.
            Assert.Contains(request.BatchControlLog.BatchErrorLogHeader.BatchErrorLogDetail, d => d.MessageAlias == "CreatedByRenewal");
            var process = store.WorkflowProcesses.Single();
            Assert.Equal(@"Release3Workflow\RenewalAuthorisationProcess", process.ProcessName);
            Assert.Equal(renewal.HeaderReference, process.Folio);
            Assert.Equal(renewal.HeaderID, store.WorkflowProcessLinks.Single(l => l.ProcessId == process.Id).ComponentId);
            // The property order is asserted exactly, and the renewal user is expected to carry a
            // "K2:" prefix.
            Assert.Equal(new[] { "RiskReference=" + renewal.HeaderReference, "RenewalUser=K2:jdoe", "RenewalRole=Underwriters" }, process.Properties.Select(p => p.Name + "=" + p.Value));
        }

        [Fact]
        public void PreAndPostRenewalOfAnUnknownRequestAnswerClosed()
        {
            TestStore.Reset();

            // Unknown request ids answer Closed instead of throwing.
            Assert.Equal(StaticValues.AutomaticRenewalStatus.Closed, new AutoRenewal().ProcessPreRenewal(999));
            Assert.Equal(StaticValues.AutomaticRenewalStatus.Closed, new AutoRenewal().ProcessPostRenewal(999));
        }

        [Fact]
        public void PreRenewalOfARenewedHeaderRecordsTheRefusalAndFallsBackToAReminder()
        {
            var store = TestStore.Reset();
            var quote = AddHeader(store, "QUO1", Stage.Quote);
            quote.RenewalProcessType = (short)StaticValues.RenewalProcessType.RenewalAutoReview;
            // QUO1 already has an outgoing renewal link to QUO2, so the service must refuse to
            // renew it again.
            store.AddLink(quote, AddHeader(store, "QUO2", Stage.Quote), (short)StaticValues.LinkTypeValues.Renewal);
            var request = Request(store, quote, StaticValues.BatchType.PreRenewal);

            new AutoRenewal().ProcessPreRenewal(request.RenewalControlLogID);

            // Only QUO1 and QUO2 remain, so no third quote was created.
            Assert.Equal(2, store.Headers.Count(h => h.UnderwritingStage == (short)Stage.Quote));
            Assert.Equal((short)StaticValues.CompletionStatus.Error, request.CompletionStatus);
            Assert.Equal("HEADER_ALREADY_RENEWED", request.BatchControlLog.BatchErrorLogHeader.BatchErrorLogDetail.Single().MessageAlias);
            // The refused renewal still yields one reminder, of type Automatic, for this
            // auto-review header.
            Assert.Equal("Automatic", store.RenewalReminders.Single().ReminderType);
        }

        [Fact]
        public void ManualPreRenewalIssuesOneReminderAndDoNotRenewClosesTheRenewal()
        {
            var store = TestStore.Reset();
            var policy = AddHeader(store, "POL1", Stage.Policy);
            policy.RenewalProcessType = (short)StaticValues.RenewalProcessType.RenewalManual;
            var first = Request(store, policy, StaticValues.BatchType.PreRenewal);
            // A second request for the same manual policy, in its own batch.
            var again = Request(store, policy, StaticValues.BatchType.PreRenewal);
            var declined = AddHeader(store, "POL2", Stage.Policy);
            declined.RenewalProcessType = (short)StaticValues.RenewalProcessType.DoNotRenew;
            var closing = Request(store, declined, StaticValues.BatchType.PreRenewal);
            var service = new AutoRenewal();

            service.ProcessPreRenewal(first.RenewalControlLogID);
            service.ProcessPreRenewal(again.RenewalControlLogID);
            service.ProcessPreRenewal(closing.RenewalControlLogID);

            // Only one Manual reminder exists across both requests, and the second request's
            // completion status stays null.
            Assert.Equal("Manual", store.RenewalReminders.Single().ReminderType);
            Assert.Equal((short)StaticValues.CompletionStatus.Processed, first.CompletionStatus);
            Assert.Null(again.CompletionStatus);
            // DoNotRenew is expected to close the header's renewal status, complete its request,
            // and create no header links.
            Assert.Equal((short)StaticValues.AutomaticRenewalStatus.Closed, declined.RenewalStatus);
            Assert.Equal((short)StaticValues.CompletionStatus.Processed, closing.CompletionStatus);
            Assert.Empty(store.HeaderToHeaderLinks);
        }

        [Fact]
        public void PostRenewalAuthorisesTheRenewalAndActionsItsOpenTask()
        {
            var store = TestStore.Reset();
            // The AUTH status is flagged as the authorised renewal status, and the expected result
            // of post-renewal authorisation is that the header takes this code.
            long product = Product(store, PostRenewalProcessType.AuthorisePostRenewal, new ProductHeaderStatus { HeaderStatusCode = "AUTH", IsAuthorisedRenewalStatus = true });
            var renewal = AddHeader(store, "POL1-R", Stage.Policy, product: product);
            // Starts the authorisation workflow linked to the renewal header. The next line adds
            // its open "Authorise Renewal" task by hand, and the service is expected to action
            // that task.
            ProcessHandlerHelper.InstantiateProcess(@"Release3Workflow\RenewalAuthorisationProcess", "POL1-R", new Dictionary<string, object>(), new LinkedComponentItem { SystemComponentId = 3, ComponentId = renewal.HeaderID });
            store.WorkflowTasks.Add(new WorkflowTask { SerialNumber = "7_1", ProcessId = store.WorkflowProcesses.Single().Id, ActivityName = "Authorise Renewal" });
            var request = Request(store, renewal, StaticValues.BatchType.PostRenewal);

            Assert.Equal(StaticValues.AutomaticRenewalStatus.Closed, new AutoRenewal().ProcessPostRenewal(request.RenewalControlLogID));

            Assert.Equal("AUTH", renewal.HeaderStatusCode);
            Assert.Equal((short)StaticValues.AutomaticRenewalStage.Processed, renewal.AutomaticRenewalStage);
            Assert.Equal((short)StaticValues.CompletionStatus.Processed, request.CompletionStatus);
            var task = store.WorkflowTasks.Single();
            Assert.Equal("Authorised", task.ActionedRoute);
            // The task is expected to be assigned to "tester", the principal that Reset installed.
            Assert.Equal("tester", task.AssignedTo);
        }

        [Fact]
        public void PostRenewalLapseWithoutADefaultLapseStatusRecordsTheValidation()
        {
            var store = TestStore.Reset();
            // The product has no header statuses at all, so no default lapse status can be found.
            long product = Product(store, PostRenewalProcessType.PostRenewalLapse);
            var original = AddHeader(store, "POL1", Stage.Policy, product: product);
            var renewal = AddHeader(store, "POL1-R", Stage.Policy, product: product);
            store.AddLink(original, renewal, (short)StaticValues.LinkTypeValues.Renewal);
            var request = Request(store, renewal, StaticValues.BatchType.PostRenewal);

            new AutoRenewal().ProcessPostRenewal(request.RenewalControlLogID);

            Assert.Equal((short)StaticValues.CompletionStatus.Error, request.CompletionStatus);
            var detail = request.BatchControlLog.BatchErrorLogHeader.BatchErrorLogDetail.Single();
            Assert.Equal("DefaultStatusNotConfigured", detail.MessageAlias);
            // The message is expected to begin with the original header's reference and stage, and
            // the original's "A" status must remain unchanged.
            Assert.StartsWith("POL1 (Policy)", detail.Message);
            Assert.Equal("A", original.HeaderStatusCode);
        }

        [Fact]
        public void PostRenewalDeleteAndLapseIsUndoneWhenTheLapseFails()
        {
            var store = TestStore.Reset();
            long product = Product(store, PostRenewalProcessType.PostRenewalDeleteAndLapse);
            var renewal = AddHeader(store, "POL1-R", Stage.Policy, product: product);
            store.AddLink(AddHeader(store, "POL1", Stage.Policy, product: product), renewal, (short)StaticValues.LinkTypeValues.Renewal);
            var unlinked = AddHeader(store, "POL2", Stage.Policy, product: product);
            var request = Request(store, renewal, StaticValues.BatchType.PostRenewal);
            // POL2 has no renewal link, which is expected to produce LinkTypeRenewalNotFound.
            var alone = Request(store, unlinked, StaticValues.BatchType.PostRenewal);

            new AutoRenewal().ProcessPostRenewal(request.RenewalControlLogID);
            new AutoRenewal().ProcessPostRenewal(alone.RenewalControlLogID);

            // All three headers and the one link remain, so the renewal was not deleted when its
            // lapse failed.
            Assert.Equal(3, store.Headers.Count);
            Assert.Single(store.HeaderToHeaderLinks);
            var logs = store.RenewalControlLogs;
            Assert.All(logs, r => Assert.Equal((short)StaticValues.CompletionStatus.Error, r.CompletionStatus));
            // The logs are read in request creation order: index 0 is POL1-R and index 1 is POL2.
            Assert.Equal("DefaultStatusNotConfigured", logs[0].BatchControlLog.BatchErrorLogHeader.BatchErrorLogDetail.Single().MessageAlias);
            Assert.Equal("LinkTypeRenewalNotFound", logs[1].BatchControlLog.BatchErrorLogHeader.BatchErrorLogDetail.Single().MessageAlias);
        }

        [Fact]
        public void MultiYearSubmitLogsTheBatchAndQueuesTheHeader()
        {
            // This test grants the tester the multi-year right. The later Reset without rights
            // empties the store and drops that right before the final call.
            var store = TestStore.Reset("UW.EP.MultiYearProcess");
            var search = store.AddSearchRequest("Multi-year", "<MultiYearProcessSearchCriteria><HeaderReference>POL1</HeaderReference></MultiYearProcessSearchCriteria>");
            var service = new MultiYearProcessService();

            service.SubmitBatchRequest(search.SearchRequestID);
            // An unknown search request id adds no batch and does not throw here, because the
            // batch below is read with Single.
            service.SubmitBatchRequest(999);

            var batch = store.BatchControlLogs.Single();
            Assert.Equal((short)StaticValues.BatchType.MULTIYEARPROCESS, batch.BatchType);
            Assert.Equal((short)StaticValues.BatchStatus.NOTSTARTED, batch.BatchStatus);
            Assert.Equal("POL1", batch.BatchParameters);
            // Invocation reads the last queued message, which holds the receiver and arguments for
            // the multi-year work.
            var (receiver, args) = store.Invocation();
            Assert.Equal("MultiYearResign", receiver);
            Assert.Equal("POL1", args["HeaderReference"].Single());
            Assert.Equal(batch.BatchControlLogID.ToString(), args["BatchControlLogID"].Single());
            Assert.Equal(search.SearchRequestID.ToString(), args["SearchRequestID"].Single());
            TestStore.Reset();
            // After the fresh Reset, which removes both the search request and the right, the same
            // call must fault.
            Assert.Throws<FaultException>(() => service.SubmitBatchRequest(search.SearchRequestID));
        }

        [Fact]
        public void MultiYearProcessCreatesTheSecondYearContractOnce()
        {
            var store = TestStore.Reset();
            // POL1 runs for three years, from 2026-01-15 to 2029-01-15, while POL2 runs for only
            // one year.
            var policy = AddHeader(store, "POL1", Stage.Policy, years: 3);
            AddHeader(store, "POL2", Stage.Policy);
            long batch = Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.MULTIYEARPROCESS, "Multi-year", "POL1", StaticValues.BatchStatus.NOTSTARTED);
            var service = new MultiYearProcessService();

            // The first call creates the second-year contract. Repeating it for POL1 answers
            // false, and the one-year POL2 also answers false.
            Assert.True(service.ProcessMultiYear(batch, "POL1"));
            Assert.False(service.ProcessMultiYear(batch, "POL1"));
            Assert.False(service.ProcessMultiYear(batch, "POL2"));

            var contract = store.HeaderToHeaderLinks.Single(l => l.HeaderLinkType == (short)StaticValues.LinkTypeValues.MultiYear && l.HeaderIDFrom == policy.HeaderID).HeaderTo;
            // The second year is expected to be referenced as the policy reference plus "/2027"
            // and to run until 2028-01-15.
            Assert.Equal("POL1/2027", contract.HeaderReference);
            Assert.Equal(new DateTime(2028, 1, 15), contract.LatestHeaderVersion.ExpiryDate);
            // A reference with no header must fault.
            Assert.Throws<FaultException>(() => service.ProcessMultiYear(batch, "NONE"));
        }

        [Fact]
        public void AdminSetsQuoteAndSubmissionStatusesAndRenewalStatus()
        {
            var store = TestStore.Reset();
            var quote = AddHeader(store, "QUO1", Stage.Quote);
            var submission = AddHeader(store, "SUB1", Stage.Submission);
            var admin = new UnderwritingAdmin();

            admin.SetQuoteStatus("QUO1", "Q2");
            admin.SetSubmissionStatus("SUB1", "S2");
            admin.SetRenewalStatus("QUO1", StaticValues.RenewalStatus.Lapsed);
            admin.SetRenewalStatus("SUB1", StaticValues.RenewalStatus.Closed);

            Assert.Equal("Q2", quote.HeaderStatusCode);
            Assert.Equal("S2", submission.HeaderStatusCode);
            Assert.Equal((short)StaticValues.RenewalStatus.Lapsed, quote.RenewalStatus);
            Assert.Equal((short)StaticValues.RenewalStatus.Closed, submission.RenewalStatus);
            // Setting a quote status on a submission faults and leaves the submission's earlier S2
            // code in place.
            Assert.Throws<FaultException>(() => admin.SetQuoteStatus("SUB1", "Q2"));
            Assert.Equal("S2", submission.HeaderStatusCode);
        }

        [Fact]
        public void AdminRefusesTheRenewalStatusOfAnUnsupportedStageOrUnknownHeader()
        {
            var store = TestStore.Reset();
            // The expected message below shows {0} filled with the stage name and {1} with the
            // reference.
            store.MessageTexts.Add(new Xiap.Framework.Messages.MessageText { MessageAlias = "UNSUPPORTED_UW_STAGE_FOR_REF", LanguageId = 1, Text = "{0} {1} cannot take a renewal status" });
            var policy = AddHeader(store, "POL1", Stage.Policy);
            var admin = new UnderwritingAdmin();

            var refused = Assert.Throws<FaultException>(() => admin.SetRenewalStatus("POL1", StaticValues.RenewalStatus.Closed));
            Assert.Equal("Policy POL1 cannot take a renewal status", refused.Message);
            // The refused call must leave the policy's renewal status unset.
            Assert.Null(policy.RenewalStatus);
            // No text is registered for this alias, so the fault message is expected to be the
            // alias itself.
            Assert.Equal("NO_HEADER_FOR_HEADER_REF", Assert.Throws<FaultException>(() => admin.SetRenewalStatus("NONE", StaticValues.RenewalStatus.Closed)).Message);
        }

        [Fact]
        public void AmendQuoteAndSubmissionSetTheStatusCodeOrFaultAsSender()
        {
            var store = TestStore.Reset();
            var quote = AddHeader(store, "QUO1", Stage.Quote);
            var submission = AddHeader(store, "SUB1", Stage.Submission);

            new AmendQuote().SetQuoteStatus("QUO1", "Q2");
            new AmendSubmission().SetSubmissionStatus("SUB1", "S2");

            Assert.Equal("Q2", quote.HeaderStatusCode);
            Assert.Equal("S2", submission.HeaderStatusCode);
            // A reference of the wrong stage must fault with the SOAP "Sender" code, in both
            // directions.
            Assert.Equal("Sender", Assert.Throws<FaultException>(() => new AmendQuote().SetQuoteStatus("SUB1", "Q3")).Code.Name);
            Assert.Equal("Sender", Assert.Throws<FaultException>(() => new AmendSubmission().SetSubmissionStatus("QUO1", "S3")).Code.Name);
        }

        [Fact]
        public void DataServiceAnswersFromTheNamedCollection()
        {
            var store = TestStore.Reset();
            AddHeader(store, "POL1", Stage.Policy);
            // The second header is added only to create a version starting on 2027-01-15. The
            // header is removed at once, and its version, the last one added, is moved onto the
            // remaining POL1 header, which ends up with versions from 2026 and 2027.
            var renewal = AddHeader(store, "POL1", Stage.Policy, inception: new DateTime(2027, 1, 15));
            store.Headers.Remove(renewal);
            store.HeaderVersions.Last().HeaderID = store.Headers.Single().HeaderID;
            var service = new DataService();

            var header = service.GetHeaderDetail("POL1", "HeaderDetail");
            // On 2027-06-01 the 2026 version has already expired on 2027-01-15, so only the 2027
            // version is expected back.
            var detail = service.GetDetail("POL1", "VERSION", new DateTime(2027, 6, 1), "HeaderDetail");
            var data = service.GetData("HeaderDetail", new Dictionary<string, object> { { "reference", "POL1" } });

            Assert.Equal("Policy", header["UnderwritingStage"].InnerText);
            Assert.Equal(2, header.SelectNodes("HeaderVersion").Count);
            Assert.Equal("2027-01-15T00:00:00", detail.SelectSingleNode("HeaderVersion/InceptionDate").InnerText);
            Assert.Single(detail.SelectNodes("HeaderVersion"));
            Assert.Equal("POL1", data["HeaderReference"].InnerText);
            // Both an unknown collection name and an unknown reference must fault.
            Assert.Throws<FaultException>(() => service.GetHeaderDetail("POL1", "Unknown"));
            Assert.Throws<FaultException>(() => service.GetHeaderDetail("NONE", "HeaderDetail"));
        }

        [Fact]
        public void ReferenceLookupGivesThePolicysQuoteAndNothingForAnUnknownName()
        {
            var store = TestStore.Reset();
            var policy = AddHeader(store, "POL1", Stage.Policy);
            // The QuoteToPolicy link runs from QUO1 to POL1, and the "QuoteFromPolicy" lookup is
            // expected to follow it back from POL1.
            store.AddLink(AddHeader(store, "QUO1", Stage.Quote), policy, (short)StaticValues.LinkTypeValues.QuoteToPolicy);
            AddHeader(store, "POL2", Stage.Policy);
            var service = new ReferenceLookupService();

            Assert.Equal("QUO1", service.GetQuoteReference("POL1", "QuoteFromPolicy"));
            // A policy without that link, or an unknown lookup name, yields an empty string rather
            // than a fault.
            Assert.Equal(string.Empty, service.GetQuoteReference("POL2", "QuoteFromPolicy"));
            Assert.Equal(string.Empty, service.GetQuoteReference("POL1", "Unknown"));
            // A null reference, in contrast, throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => service.GetQuoteReference(null, "QuoteFromPolicy"));
        }
    }
}
