/*
 * Exercises the trial balance, period end, statement run and outward statement services against
 * the in-memory store returned by TestStore.Reset. The services are built with no arguments, yet
 * every effect is read back from that store, so each test resets it before creating a service.
 * Tests drive a batch the way a scheduler would: a submit call writes a batch control log and
 * queues a message, the per-account or per-step calls follow, and a completion or stop call ends
 * it. Assertions on store rows follow each stage. Ledger supplies the shared UK1 fixture for the
 * trial balance and period end tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using TeldeLix.PeriodEndProcessing;
using TeldeLix.Statements;
using TeldeLix.TrialBalanceProcessing;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework.Common;
using Xiap.Framework.Common.PeriodEndProcessing;
using Xiap.Framework.Common.Statements;
using Xiap.Framework.Common.TrialBalanceProcessing;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;
using Xunit;

namespace TeldeLix.Tests
{
    public class PeriodAndStatementTests
    {
        /// <summary>Company UK1 in December 2024: a debit, a credit, a revenue account and a retained earnings account.</summary>
        private static Store Ledger()
        {
            var store = TestStore.Reset();
            // UK1's current period is 202412, so trial balance logs and period end runs below take
            // 202412; the reporting period 202411 lags it by one month until the advance tests
            // move it.
            store.AccCompanies.Add(new AccCompany { AccCompanyCode = "UK1", CurrentPeriod = 202412, ReportingPeriod = 202411 });
            store.LedgerAccounts.Add(new LedgerAccount { LedgerAccountID = 1, AccCompanyCode = "UK1" });
            store.LedgerAccounts.Add(new LedgerAccount { LedgerAccountID = 2, AccCompanyCode = "UK1", IsRevenueAccount = true });
            store.LedgerAccounts.Add(new LedgerAccount { LedgerAccountID = 3, AccCompanyCode = "UK1", IsRetainedEarningsAccount = true });
            // Account 4 belongs to US1, which is why the UK1 trial balance lists only accounts 1,
            // 2 and 3.
            store.LedgerAccounts.Add(new LedgerAccount { LedgerAccountID = 4, AccCompanyCode = "US1" });
            store.LedgerPostings.Add(new LedgerPosting { LedgerAccountID = 1, Period = 202411, Amount = 250m });
            store.LedgerPostings.Add(new LedgerPosting { LedgerAccountID = 2, Period = 202412, Amount = -250m });
            // This 99 posting falls in 202501, after the current period, so it appears in no UK1
            // total: the trial balance is 250 each side and account 1 is brought forward at 250,
            // not 349.
            store.LedgerPostings.Add(new LedgerPosting { LedgerAccountID = 1, Period = 202501, Amount = 99m });
            return store;
        }

        [Fact]
        public void TrialBalanceRunsFromSubmitToABalancedCompletedBatch()
        {
            var store = Ledger();
            // The service reads the company from the AccCompanyCode element of the saved criteria
            // XML; other tests here use a root element named C with the same outcome, so the root
            // name does not decide the company.
            var search = store.AddSearchRequest("TB Dec", "<TrialBalanceSearchCriteria><AccCompanyCode>UK1</AccCompanyCode></TrialBalanceSearchCriteria>");
            var service = new TrialBalanceService();

            service.SubmitBatchRequest(search.SearchRequestID);
            var batch = Assert.Single(store.BatchControlLogs);
            Assert.Equal((short)StaticValues.BatchType.TrialBalance, batch.BatchType);
            // Submission both logs a TrialBalance batch and queues a message to the TrialBalance
            // receiver whose only BatchControlLogID argument is that batch's id.
            Assert.Equal(("TrialBalance", batch.BatchControlLogID.ToString()), (store.Invocation().Receiver, store.Invocation().Args["BatchControlLogID"].Single()));
            var request = new TrialBalanceRequest { BatchControlLogID = batch.BatchControlLogID };

            var accounts = service.GetLedgerAccountsForTrialBalance(request).LedgerAccountIDs;
            Assert.Equal(new long[] { 1, 2, 3 }, accounts);
            // Each account returned for the batch gets its own extract call, and every one
            // succeeds before ProcessTrialBalance totals them.
            Assert.All(accounts, id => Assert.True(service.CreateTrialBalanceExtractDetails(id, false)));
            // 77 is stored as the PeriodEndRunID of the trial balance control log, tying this
            // trial balance to a period end run.
            Assert.True(service.ProcessTrialBalance(request, false, 77));

            var log = Assert.Single(store.TrialBalanceControlLogs);
            // Debit 250 is account 1's 202411 posting and credit 250 is account 2's -250; because
            // they match, the batch ends Completed with Success.
            Assert.Equal((202412, 250m, 250m, (long?)77), (log.Period, log.TotalDebit, log.TotalCredit, log.PeriodEndRunID));
            Assert.Equal((short)StaticValues.BatchStatus.Completed, batch.BatchStatus);
            Assert.Equal((short)StaticValues.CompletionStatus.Success, batch.CompletionStatus);
        }

        [Fact]
        public void TrialBalanceThatDoesNotBalanceCompletesWithAnErrorAndNeedsAnOpenRun()
        {
            var store = Ledger();
            // An extra 10 debit on account 3 makes debits 260 against credits 250, so this run
            // cannot balance.
            store.LedgerPostings.Add(new LedgerPosting { LedgerAccountID = 3, Period = 202412, Amount = 10m });
            var service = new TrialBalanceService();
            // No trial balance batch has been submitted yet, so an extract for an existing account
            // returns false.
            Assert.False(service.CreateTrialBalanceExtractDetails(1, false));
            service.SubmitBatchRequest(store.AddSearchRequest("TB", "<C><AccCompanyCode>UK1</AccCompanyCode></C>").SearchRequestID);
            var request = new TrialBalanceRequest { BatchControlLogID = store.BatchControlLogs[0].BatchControlLogID };

            foreach (long id in service.GetLedgerAccountsForTrialBalance(request).LedgerAccountIDs)
            {
                service.CreateTrialBalanceExtractDetails(id, false);
            }

            // With the batch open, the same account still returns false when the second argument
            // is true, and the unknown account 404 returns false too; neither call throws.
            Assert.False(service.CreateTrialBalanceExtractDetails(1, true));
            Assert.False(service.CreateTrialBalanceExtractDetails(404, false));
            // The 260 against 250 mismatch makes ProcessTrialBalance return false, mark the batch
            // SucceededWithErrors and write exactly one batch error detail.
            Assert.False(service.ProcessTrialBalance(request, false));
            Assert.Equal((short)StaticValues.CompletionStatus.SucceededWithErrors, store.BatchControlLogs[0].CompletionStatus);
            Assert.Single(store.BatchErrorLogDetails);
            // Once processed, the batch accepts no more extracts, so the call returns false as it
            // did before submission.
            Assert.False(service.CreateTrialBalanceExtractDetails(1, false));
            // An unknown company code is rejected at submission with a FaultException.
            Assert.Throws<FaultException>(() => service.SubmitBatchRequest(store.AddSearchRequest("TB", "<C><AccCompanyCode>XX</AccCompanyCode></C>").SearchRequestID));
        }

        [Fact]
        public void PeriodEndSubmitAndResubmitQueueARunOfTheCompanysPeriod()
        {
            var store = Ledger();
            var search = store.AddSearchRequest("PE Dec", "<PeriodEndSearchCriteria><AccCompanyCode>UK1</AccCompanyCode></PeriodEndSearchCriteria>");
            var service = new PeriodEndProcessService();

            // The run copies the company and its current period 202412 and links to the new
            // PeriodEnd batch; the queued message names the run by PeriodEndRunID rather than by
            // batch.
            service.SubmitBatchRequest(search.SearchRequestID, StaticValues.AdvancePeriodBehaviour.AdvanceAccountingPeriod, null);
            var run = Assert.Single(store.PeriodEndRuns);
            var batch = Assert.Single(store.BatchControlLogs);
            Assert.Equal(("UK1", 202412, batch.BatchControlLogID), (run.AccCompanyCode, run.Period, run.BatchControlLogID));
            Assert.Equal((short)StaticValues.BatchType.PeriodEnd, batch.BatchType);
            var (receiver, args) = store.Invocation();
            Assert.Equal(("PeriodEnd", run.PeriodEndRunID.ToString()), (receiver, args["PeriodEndRunID"].Single()));

            // Resubmitting the same search queues a second message for the existing run without
            // adding a run.
            service.ReSubmitBatchRequest(search.SearchRequestID);
            Assert.Equal(2, store.QueuedMessages.Count);
            Assert.Equal(run.PeriodEndRunID.ToString(), store.Invocation().Args["PeriodEndRunID"].Single());
            // A plain submit creates a second run whose AdvancePeriodBehaviour is null, the value
            // under which the auto-advance step declines to run.
            service.SubmitBatchRequest(search.SearchRequestID);
            Assert.Equal(2, store.PeriodEndRuns.Count);
            Assert.Null(store.PeriodEndRuns[1].AdvancePeriodBehaviour);
            // An unknown search request id faults on resubmission.
            Assert.Throws<FaultException>(() => service.ReSubmitBatchRequest(999));
        }

        [Fact]
        public void PeriodEndStepsBringBalancesForwardCloseTheYearAdvanceAndComplete()
        {
            var store = Ledger();
            var service = new PeriodEndProcessService();
            service.SubmitBatchRequest(store.AddSearchRequest("PE", "<C><AccCompanyCode>UK1</AccCompanyCode></C>").SearchRequestID,
                StaticValues.AdvancePeriodBehaviour.AdvanceAccountingAndReportingPeriod, null);
            var run = store.PeriodEndRuns[0];
            var request = new PeriodEndRequest { PeriodEndRunID = run.PeriodEndRunID };

            // Starting the request moves the batch to InProgress before any step runs.
            Assert.True(service.ProcessPeriodEndRequest(request).IsSuccess);
            Assert.Equal((short)StaticValues.BatchStatus.InProgress, store.BatchControlLogs[0].BatchStatus);
            var accounts = service.InitialiseLedgerReorganisation(request).ToList();
            // Reorganisation cannot finish until Invoke has run for every account
            // InitialiseLedgerReorganisation returned, so this first attempt returns false.
            Assert.False(service.FinishLedgerReorganisation(request));
            Assert.All(accounts, id => Assert.True(service.Invoke(request, id).IsSuccess));
            Assert.True(service.FinishLedgerReorganisation(request));
            // Brought forward balances are 250, -250 and 0; the 202501 posting of 99 lies after
            // the run's period and is left out.
            Assert.Equal(new[] { 250m, -250m, 0m }, store.LedgerAccounts.Take(3).Select(a => a.BroughtForwardBalance));

            // Period 202412 is December, so the year end transfer runs: revenue account 2's -250
            // moves to retained earnings account 3, giving balances 250, 0 and -250 at 202412.
            Assert.True(service.ProcessYearEndRevenueAccountTransfer(request));
            Assert.Equal(new[] { 250m, 0m, -250m }, store.LedgerAccounts.Take(3).Select(a => a.BalanceAt(202412)));
            Assert.True(service.ProcessReports(request));
            Assert.True(service.ProcessDeferredItems(request));
            Assert.True(service.ProcessCustomPeriodendProcess("REVAL", "UK1"));
            // US1 has a ledger account but no company record or period end run here, and the
            // custom step returns false for it.
            Assert.False(service.ProcessCustomPeriodendProcess("REVAL", "US1"));
            // The run asked for AdvanceAccountingAndReportingPeriod, so both periods move on one
            // month: current 202412 to 202501 and reporting 202411 to 202412.
            Assert.True(service.ProcessAutoAdvancePeriod(request));
            Assert.Equal((202501, (int?)202412), (store.AccCompanies[0].CurrentPeriod, store.AccCompanies[0].ReportingPeriod));
            // Each step appends its name to the run in call order; a custom step is recorded as
            // Custom: followed by its code.
            Assert.Equal(new[] { "LedgerReorganisation", "YearEndRevenueAccountTransfer", "Reports", "DeferredItems", "Custom:REVAL", "AutoAdvancePeriod" }, run.Steps);

            // Completion writes the transaction id and status onto the run and the completion
            // status onto its batch log.
            service.CompletePeriodEndBatchProcess("UK1", "T-1", run.PeriodEndRunID, (short)StaticValues.BatchStatus.Completed, run.BatchControlLogID,
                (short)StaticValues.BatchStatus.Completed, StaticValues.CompletionStatus.Success);
            Assert.Equal(("T-1", (short)StaticValues.BatchStatus.Completed), (run.TransactionID, run.Status));
            Assert.Equal((short)StaticValues.CompletionStatus.Success, store.BatchControlLogs[0].CompletionStatus);
            Assert.Throws<FaultException>(() => service.ProcessPeriodEndRequest(new PeriodEndRequest { PeriodEndRunID = 999 }));
        }

        [Fact]
        public void PeriodEndYearEndOnlyInDecemberAndAutoAdvanceOnlyWhenAsked()
        {
            var store = Ledger();
            // Moving the current period to November makes this a non-December run.
            store.AccCompanies[0].CurrentPeriod = 202411;
            var service = new PeriodEndProcessService();
            service.SubmitBatchRequest(store.AddSearchRequest("PE", "<C><AccCompanyCode>UK1</AccCompanyCode></C>").SearchRequestID);
            var request = new PeriodEndRequest { PeriodEndRunID = store.PeriodEndRuns[0].PeriodEndRunID };

            // The year end transfer is refused outside December and adds no postings; auto advance
            // is refused because the run was submitted without an advance behaviour.
            Assert.False(service.ProcessYearEndRevenueAccountTransfer(request));
            Assert.False(service.ProcessAutoAdvancePeriod(request));
            Assert.Equal(3, store.LedgerPostings.Count);
            Assert.Equal(202411, store.AccCompanies[0].CurrentPeriod);
        }

        [Fact]
        public void PeriodAdvancesAndARunIsPreValidatedUntilItIsStopped()
        {
            var store = Ledger();
            var service = new PeriodEndProcessService();

            // Advancing with null and false moves only the current period, 202412 to 202501, and
            // returns a single PeriodAdvanced message; the reporting period stays 202411.
            var advanced = Assert.Single(service.AdvanceCurrentPeriod("UK1", null, false));
            Assert.Equal("PeriodAdvanced", advanced.MessageAlias);
            Assert.Equal((202501, (int?)202411), (store.AccCompanies[0].CurrentPeriod, store.AccCompanies[0].ReportingPeriod));
            // With true and true both periods advance: current to 202502 and reporting to 202412.
            service.AdvanceCurrentPeriod("UK1", true, true);
            Assert.Equal((202502, (int?)202412), (store.AccCompanies[0].CurrentPeriod, store.AccCompanies[0].ReportingPeriod));
            // An unknown company is reported as a message rather than a fault, both here and in
            // pre-validation.
            Assert.Equal("PeriodEndCompanyNotFound", Assert.Single(service.AdvanceCurrentPeriod("XX", null, false)).MessageAlias);

            Assert.Empty(service.PreValidatePeriodEndRun("UK1", null));
            Assert.Equal("PeriodEndCompanyNotFound", Assert.Single(service.PreValidatePeriodEndRun("XX", null)).MessageAlias);
            service.SubmitBatchRequest(store.AddSearchRequest("PE", "<C><AccCompanyCode>UK1</AccCompanyCode></C>").SearchRequestID);
            // A submitted run blocks pre-validation of another run for the same company; stopping
            // it cancels its batch and lifts the block.
            Assert.Equal("PeriodEndRunInProgress", Assert.Single(service.PreValidatePeriodEndRun("UK1", null)).MessageAlias);

            service.StopPeriodEndBatchProcess(store.PeriodEndRuns[0].BatchControlLogID);
            Assert.Equal((short)StaticValues.BatchStatus.Cancelled, store.BatchControlLogs[0].BatchStatus);
            Assert.Empty(service.PreValidatePeriodEndRun("UK1", null));
        }

        /// <summary>
        /// Each item gets a fresh store id; outwards marks it for outward statements, which the
        /// inward statement run leaves out while the outward run takes only these.
        /// </summary>
        private static void AddItem(Store store, string account, string date, decimal amount, bool outwards = false)
        {
            store.AccountTransactions.Add(new AccountTransaction { AccountTransactionID = store.NextId(), AccountCode = account, TransactionDate = DateTime.Parse(date), Amount = amount, IsOutwards = outwards });
        }

        [Fact]
        public void StatementRunSubmitLogsAndQueuesTheRunAndRefusesAnotherOfTheSameType()
        {
            var store = TestStore.Reset();
            var service = new StatementRunService();

            var response = service.SubmitStatementRun(new StatementRunRequest { StatementTypeCode = "MONTHLY", StatementRunDate = new DateTime(2026, 11, 30) });

            Assert.True(response.IsSuccess);
            // A successful submit returns null Messages, not an empty list.
            Assert.Null(response.Messages);
            var run = Assert.Single(store.StatementRuns);
            Assert.Equal(("MONTHLY", (short)StaticValues.StatementRunStatus.Submitted), (run.StatementTypeCode, run.Status));
            Assert.Equal((short)StaticValues.BatchType.StatementRun, Assert.Single(store.BatchControlLogs).BatchType);
            var (receiver, args) = store.Invocation();
            Assert.Equal(("StatementRun", run.StatementRunID.ToString()), (receiver, args["StatementRunID"].Single()));

            // A second MONTHLY run is refused while the first is still Submitted, and a request
            // with no type is refused; neither adds a run or a queued message.
            var again = service.SubmitStatementRun(new StatementRunRequest { StatementTypeCode = "MONTHLY", StatementRunDate = new DateTime(2026, 12, 31) });
            Assert.False(again.IsSuccess);
            Assert.Equal("StatementRunInProgress", Assert.Single(again.Messages).MessageAlias);
            Assert.Equal("StatementTypeRequired", Assert.Single(service.SubmitStatementRun(new StatementRunRequest()).Messages).MessageAlias);
            Assert.Single(store.StatementRuns);
            Assert.Single(store.QueuedMessages);
        }

        [Fact]
        public void StatementRunRequestIsReadFromASavedSearch()
        {
            var store = TestStore.Reset();
            var search = store.AddSearchRequest("Statements", "<StatementRunSearchCriteria><StatementTypeCode>MONTHLY</StatementTypeCode><StatementRunDate>2026-11-30</StatementRunDate></StatementRunSearchCriteria>");
            var service = new StatementRunService();

            var request = service.GetStatementRunRequest(search.SearchRequestID);

            Assert.Equal(("MONTHLY", new DateTime(2026, 11, 30)), (request.StatementTypeCode, request.StatementRunDate));
            // An unknown search request id raises a plain Exception; Assert.Throws checks the
            // exact type, so a FaultException here would fail the test.
            Assert.Throws<Exception>(() => service.GetStatementRunRequest(999));
        }

        [Fact]
        public void StatementRunStepsPutOpenItemsOnStatementsAllocateNilOnesAndPayCredits()
        {
            var store = TestStore.Reset();
            // BRK1's 100 and -100 net to a nil statement; BRK2's 15 on 5 December lies after the
            // 30 November run date and is left out, leaving -40; BRK3 is outwards and gets no
            // header.
            AddItem(store, "BRK1", "2026-11-02", 100m);
            AddItem(store, "BRK1", "2026-11-20", -100m);
            AddItem(store, "BRK2", "2026-11-10", -40m);
            AddItem(store, "BRK2", "2026-12-05", 15m);
            AddItem(store, "BRK3", "2026-11-10", 60m, true);
            var service = new StatementRunService();
            service.SubmitStatementRun(new StatementRunRequest { StatementTypeCode = "MONTHLY", StatementRunDate = new DateTime(2026, 11, 30) });
            long runId = store.StatementRuns[0].StatementRunID;

            // The steps are called in the order a run takes them: headers, items, header totals,
            // allocation, payments.
            service.CreateStatementHeaders(runId);
            service.CreateStatementItems(runId);
            service.UpdateStatementHeaders(runId);
            Assert.Equal(new[] { "BRK1 0", "BRK2 -40" }, store.StatementHeaders.Select(h => h.AccountCode + " " + h.Amount.ToString("0")));
            // After the header steps the run has moved from Submitted to InProgress.
            Assert.Equal((short)StaticValues.StatementRunStatus.InProgress, store.StatementRuns[0].Status);
            service.AllocateStatements(runId);
            // AllocateStatements allocates only the nil BRK1 statement; BRK2's credit stays open
            // until a payment settles it.
            Assert.Equal(new[] { true, false }, store.StatementHeaders.Select(h => h.IsAllocated));
            service.CreatePayments(runId);

            var payment = store.AccountTransactions.Single(t => t.IsPayment);
            // CreatePayments turns BRK2's -40 credit into a payment transaction of 40 linked to
            // its statement header, after which both headers are allocated.
            Assert.Equal(("BRK2", 40m, store.StatementHeaders[1].StatementHeaderID), (payment.AccountCode, payment.Amount, payment.StatementHeaderID.Value));
            Assert.All(store.StatementHeaders, h => Assert.True(h.IsAllocated));
            // Flags follow insertion order: both BRK1 items and BRK2's November credit are
            // allocated, the December item and the outwards BRK3 item are not, and the payment
            // appended last is.
            Assert.Equal(new[] { true, true, true, false, false, true }, store.AccountTransactions.Select(t => t.IsAllocated));
            Assert.Throws<FaultException>(() => service.CreateStatementHeaders(999));
        }

        [Fact]
        public void StatementRunStatusBatchDetailsHistoryAndStop()
        {
            var store = TestStore.Reset();
            var service = new StatementRunService();
            service.SubmitStatementRun(new StatementRunRequest { StatementTypeCode = "MONTHLY", StatementRunDate = new DateTime(2026, 10, 31) });
            var first = store.StatementRuns[0];
            // Completing the first run frees the MONTHLY type for the next submission below.
            service.UpdateStatementRunStatus(first.StatementRunID, StaticValues.StatementRunStatus.Completed);
            // UpdateBatchDetails sets the run's control log status, records the text as one batch
            // error detail and sets the batch status.
            service.UpdateBatchDetails(first.StatementRunID, "Account BRK9 closed", StaticValues.BatchStatus.Completed, StaticValues.StatementRunControlLogStatus.Processed);
            Assert.Equal((short)StaticValues.StatementRunControlLogStatus.Processed, first.ControlLogStatus);
            Assert.Equal("Account BRK9 closed", Assert.Single(store.BatchErrorLogDetails).Message);
            Assert.Equal((short)StaticValues.BatchStatus.Completed, store.BatchControlLogs[0].BatchStatus);

            Assert.True(service.SubmitStatementRun(new StatementRunRequest { StatementTypeCode = "MONTHLY", StatementRunDate = new DateTime(2026, 11, 30) }).IsSuccess);
            service.SubmitStatementRun(new StatementRunRequest { StatementTypeCode = "QUARTER", StatementRunDate = new DateTime(2026, 9, 30) });
            store.StatementHeaders.Add(new StatementHeader { StatementTypeCode = "MONTHLY", StatementRunDate = new DateTime(2026, 10, 31) });
            store.StatementHeaders.Add(new StatementHeader { StatementTypeCode = "MONTHLY", StatementRunDate = new DateTime(2026, 11, 30) });
            store.StatementHeaders.Add(new StatementHeader { StatementTypeCode = "QUARTER", StatementRunDate = new DateTime(2026, 9, 30) });

            // Last run dates come from statement headers, the latest per type: MONTHLY has headers
            // for 31 October and 30 November, so 30 November is reported.
            Assert.Equal(new[] { "MONTHLY 2026-11-30", "QUARTER 2026-09-30" }, service.GetStatementLastRunDetails().OrderBy(i => i.StatementTypeCode).Select(i => i.StatementTypeCode + " " + i.LastRunDate.Value.ToString("yyyy-MM-dd")));
            Assert.Equal(new[] { "MONTHLY Submitted", "MONTHLY Completed", "QUARTER Submitted" }, service.GetStatementRunDetails().Select(i => i.StatementTypeCode + " " + i.Status));

            // Each submission added one batch log, so run index 2 owns batch index 2; stopping by
            // batch id marks that run Stopped and cancels its batch.
            service.StopStatementRunBatchProcess(store.StatementRuns[2].BatchControlLogID);
            Assert.Equal((short)StaticValues.StatementRunStatus.Stopped, store.StatementRuns[2].Status);
            Assert.Equal((short)StaticValues.BatchStatus.Cancelled, store.BatchControlLogs[2].BatchStatus);
        }

        [Fact]
        public void OutwardStatementsAreGroupedPerAccountThenPutOnStatementsAndTheRunIsControlled()
        {
            var store = TestStore.Reset();
            AddItem(store, "RE1", "2026-11-01", 30m, true);
            AddItem(store, "RE1", "2026-11-15", 20m, true);
            AddItem(store, "RE2", "2026-11-15", -5m, true);
            AddItem(store, "RE2", "2026-12-15", 7m, true);
            AddItem(store, "BRK1", "2026-11-15", 9m);
            // The outward run is seeded directly with a batch entry in Submit status and a run
            // date of 30 November.
            long batch = Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.OutwardStatementRun, "Outwards", null, StaticValues.BatchStatus.Submit);
            var run = new OutwardStatementRun { OutwardStatementRunID = store.NextId(), BatchControlLogID = batch, StatementTypeCode = "OUTWARDS", RunDate = new DateTime(2026, 11, 30) };
            store.OutwardStatementRuns.Add(run);
            var process = new OutwardStatementProcessService();
            var live = new OutwardStatementLiveRunService();

            process.CreateOutwardStatementGroups(run.OutwardStatementRunID);
            // RE1's 30 and 20 sum to 50; RE2's 7 dated 15 December lies after the run date,
            // leaving -5; BRK1 is not outwards and forms no group.
            Assert.Equal(new[] { "RE1 50", "RE2 -5" }, store.OutwardStatementGroups.Select(g => g.AccountCode + " " + g.Amount.ToString("0")));
            live.ProcessOutwardStatements(run.OutwardStatementRunID);
            Assert.Equal(new[] { "OUTWARDS RE1 50", "OUTWARDS RE2 -5" }, store.StatementHeaders.Select(h => h.StatementTypeCode + " " + h.AccountCode + " " + h.Amount.ToString("0")));
            // Only the three grouped transactions are linked to a statement header, in insertion
            // order.
            Assert.Equal(new[] { true, true, true, false, false }, store.AccountTransactions.Select(t => t.StatementHeaderID != null));
            Assert.Equal((short)StaticValues.StatementRunStatus.Completed, run.Status);

            process.UpdateOutwardStatementRunStatus(run.OutwardStatementRunID, StaticValues.StatementRunStatus.Failed);
            Assert.Equal((short)StaticValues.StatementRunStatus.Failed, run.Status);
            // Either service can update the same batch: a message adds an error detail and the
            // completion status is set.
            live.UpdateBatchDetails(batch, "RE2 has no bank", StaticValues.BatchStatus.Completed, StaticValues.CompletionStatus.SucceededWithErrors);
            Assert.Equal((short)StaticValues.CompletionStatus.SucceededWithErrors, store.BatchControlLogs[0].CompletionStatus);
            // A null message and a null completion status change only the batch status: completion
            // stays SucceededWithErrors and no error detail is added.
            process.UpdateBatchDetails(batch, null, StaticValues.BatchStatus.InProgress, null);
            Assert.Equal(((short?)StaticValues.BatchStatus.InProgress, (short?)StaticValues.CompletionStatus.SucceededWithErrors), (store.BatchControlLogs[0].BatchStatus, store.BatchControlLogs[0].CompletionStatus));
            Assert.Single(store.BatchErrorLogDetails);
            live.StopOutwardStatementLiveRunBatchProcess(batch);
            Assert.Equal((short)StaticValues.StatementRunStatus.Stopped, run.Status);
            Assert.Equal((short)StaticValues.BatchStatus.Cancelled, store.BatchControlLogs[0].BatchStatus);

            // The fault code names the service and method that failed.
            var fault = Assert.Throws<FaultException>(() => live.ProcessOutwardStatements(999));
            Assert.Equal("OutwardStatementLiveRunService.ProcessOutwardStatements", fault.Code.Name);
            // An unknown run id in the status update raises ArgumentException rather than a fault.
            Assert.Throws<ArgumentException>(() => process.UpdateOutwardStatementRunStatus(999, StaticValues.StatementRunStatus.Failed));
        }
    }
}
