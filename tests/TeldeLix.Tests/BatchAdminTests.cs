/*
 * Exercises the administration services for batch work (Schedule P&T and Schedule F extracts,
 * scheduled tasks, bank wire and bank statement loads, transaction processor requests, decision
 * tables and product comparison) against the in-memory store that TestStore.Reset clears at the
 * start of each test. Tests seed search requests, runs, decision tables and error logs straight
 * into the store, call a service, then read back BatchControlLogs, QueuedMessages and
 * store.Invocation(). Invocation gives the receiver and arguments of the most recently queued
 * message. A right name passed to Reset is one a service checks: clearing Users[0].Rights makes
 * the same submission fault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using TeldeLix.AutomaticBankStatementLoad;
using TeldeLix.BankWireTransfer;
using TeldeLix.DecisionTable;
using TeldeLix.GeneralAdministration;
using TeldeLix.ProductComparison;
using TeldeLix.ScheduledTask;
using TeldeLix.ScheduleExtract;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework.Common;
using Xiap.Framework.Common.DecisionTable;
using Xiap.Framework.Common.TransactionProcessor;
using Xiap.Framework.Metadata;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;
using Xunit;

namespace TeldeLix.Tests
{
    public class BatchAdminTests
    {
        /// <summary>
        /// The eighteen yes/no switches of a Schedule F request. ScheduleFCriteria writes every one
        /// of them, so a test that names one as omit checks that a missing flag is refused.
        /// </summary>
        private static readonly string[] ScheduleFFlags =
        {
            "IsScheduleFAssumedDataExtracted", "IsScheduleFCededDataExtracted", "IsAssumedWrittenPremiumIncluded",
            "IsAssumedLossReserveAndRecoveryReserveIncluded", "IsUnAuthorisedAssumedLossPaymentsAndRecoveryReceiptsIncluded",
            "IsUnpaidAssumedLossPaymentsAndRecoveryReceiptsIncluded", "IsAssumedUnallocatedPremiumIncluded", "IsAssumedAllocationsPostEndDateIncluded",
            "IsAssumedClaimAllocationsPostEndDateIncluded", "IsAssumedUnearnedPremiumIncluded", "IsAssumedFundsHeldIncluded",
            "IsCededWrittenPremiumIncluded", "IsCededKnownLossReservesandRecoveryReservesIncluded", "IsCededKnownLossPaymentsAndRecoveryReceiptsIncluded",
            "IsCededUnearnedPremiumIncluded", "IsCededPeriodAllocationIncluded", "IsCededAllocationPostEndDateIncluded", "IsCededFundsHeldIncluded"
        };

        /// <summary>
        /// Builds the Schedule F search criteria XML for a company and type: eight fixed values
        /// plus every flag, less the one element named by omit. Example: ScheduleFCriteria("C1",
        /// "QS") gives 26 child elements under ScheduleFExtractSearchCriteria.
        /// </summary>
        private static string ScheduleFCriteria(string company, string type, string omit = null)
        {
            // Fixed values shared by all Schedule F tests. The run reference SF-2026 becomes the
            // batch description, and period start 202601, aging basis 2 and grace days 30 are read
            // back from the queued arguments.
            var fields = new Dictionary<string, string>
            {
                { "AccCompanyCode", company }, { "ScheduleFType", type }, { "ScheduleFRunReference", "SF-2026" }, { "ScheduleFPeriodStart", "202601" },
                { "ScheduleFPeriodEnd", "202612" }, { "ScheduleFRunStatus", "1" }, { "AgingDateBasis", "2" }, { "AgingGraceDaysQS", "30" }
            };
            for (int i = 0; i < ScheduleFFlags.Length; i++)
            {
                // Flags alternate by index, even ones "True" and odd ones "false", so both
                // spellings are fed in. The queued message carries them lowercase: index 0,
                // IsScheduleFAssumedDataExtracted, goes in as "True" and comes out "true".
                fields[ScheduleFFlags[i]] = i % 2 == 0 ? "True" : "false";
            }

            // Dictionary.Remove throws on a null key, so a null omit is turned into the empty
            // string, which names no field and removes nothing.
            fields.Remove(omit ?? string.Empty);
            return new XElement("ScheduleFExtractSearchCriteria", fields.Select(f => new XElement(f.Key, f.Value))).ToString();
        }

        /// <summary>
        /// Adds one version of a decision table, valid from from to to (a null to leaves it
        /// open-ended), with one condition field per entry of fields. It then adds one row per
        /// tuple, linked to that version. A row's Conditions line up by position with the fields,
        /// and its Actions come back in order.
        /// </summary>
        private static void AddTable(Store store, string code, DateTime from, DateTime? to, (DataTypeEnum Type, int? Item)[] fields, params (string[] Conditions, string[] Actions)[] rows)
        {
            var version = new DecisionTableVersion
            {
                DecisionTableVersionID = store.NextId(), DecisionTableCode = code, EffectiveFrom = from, EffectiveTo = to,
                ConditionFields = fields.Select(f => new DecisionTableConditionField { DataType = f.Type, DataItem = f.Item }).ToList()
            };
            store.DecisionTableVersions.Add(version);
            foreach (var row in rows)
            {
                store.DecisionTableRows.Add(new DecisionTableRow { DecisionTableRowID = store.NextId(), DecisionTableVersionID = version.DecisionTableVersionID, Conditions = row.Conditions.ToList(), Actions = row.Actions.ToList() });
            }
        }

        private static void AddScheduleFTypeTable(Store store)
        {
            // The Schedule F type table has one string condition (data item 59) and a single row:
            // company C1 may run type QS. Any other company or type has no matching row.
            AddTable(store, "X-SCHFTYPE", new DateTime(2000, 1, 1), null, new[] { (DataTypeEnum.String, (int?)59) }, (new[] { "C1" }, new[] { "QS" }));
        }

        /// <summary>
        /// Attaches error messages of the given levels to a batch. The error log header is created
        /// on first use and reused afterwards, so two calls for the same batch add to one header.
        /// </summary>
        private static void LogErrors(Store store, long batchControlLogId, params short[] levels)
        {
            var header = store.BatchErrorLogHeaders.FirstOrDefault(h => h.BatchControlLogID == batchControlLogId);
            if (header == null)
            {
                store.BatchErrorLogHeaders.Add(header = new BatchErrorLogHeader { BatchErrorLogHeaderID = store.NextId(), BatchControlLogID = batchControlLogId });
            }

            store.BatchErrorLogDetails.AddRange(levels.Select(l => new BatchErrorLogDetail { BatchErrorLogDetailID = store.NextId(), BatchErrorLogHeaderID = header.BatchErrorLogHeaderID, MessageLevel = l }));
        }

        [Fact]
        public void SchedulePAndTSaveThenSubmitLogsTheBatchLinksTheRunAndQueuesIt()
        {
            var store = TestStore.Reset();
            var service = new ScheduleExtractService();

            long runId = service.SaveSchedulePAndTBatchRequest(new SchedulePAndTExtractRequest { AccCompanyCode = "C1", SchedulePAndTRunReference = "PT-2026", ExtractPeriodFrom = 202601, ExtractPeriodTo = 202603, SchedulePAndTTypeCode = "P" });
            // Saving only records the run. Submitting, with the id Save returned, is what logs the
            // batch, links it to the run and queues the extract, so GetSchedulePAndTDetails can
            // later find the run by the batch id alone.
            service.SubmitSchedulePAndTBatchRequest(runId);

            var run = Assert.Single(store.SchedulePAndTRuns);
            Assert.Equal(runId, run.SchedulePAndTRunID);
            Assert.Equal(202603, run.ExtractPeriodTo);
            var log = Assert.Single(store.BatchControlLogs);
            Assert.Equal((short)StaticValues.BatchType.SchedulePAndT, log.BatchType);
            Assert.Equal("PT-2026", log.Description);
            Assert.NotNull(log.BatchErrorLogHeader);
            // The queued message goes to SchedulePAndTExtract and carries the run id and the new
            // batch id as strings.
            var (receiver, args) = store.Invocation();
            Assert.Equal("SchedulePAndTExtract", receiver);
            Assert.Equal(runId.ToString(), args["SchedulePAndTRunID"].Single());
            Assert.Equal(log.BatchControlLogID.ToString(), args["BatchControlLogID"].Single());
            Assert.Equal(runId, service.GetSchedulePAndTDetails(log.BatchControlLogID).SchedulePAndTRunID);

            // A run id that was never saved faults before any batch is logged, which is why the
            // count of logs stays at one.
            Assert.Equal("Invalid SchedulePAndTRunID", Assert.Throws<FaultException>(() => service.SubmitSchedulePAndTBatchRequest(runId + 100)).Message);
            Assert.Single(store.BatchControlLogs);
        }

        [Fact]
        public void RunDetailsComeFromTheRunLinkedToTheBatch()
        {
            var store = TestStore.Reset();
            store.SchedulePAndTRuns.Add(new SchedulePAndTRun { SchedulePAndTRunID = 10, AccCompanyCode = "C1", SchedulePAndTRunReference = "PT-1", SchedulePAndTTypeCode = "T", ExtractPeriodFrom = 202501 });
            store.ScheduleFRuns.Add(new ScheduleFRun { ScheduleFRunID = 20, ScheduleFType = "QS", AccCompanyCode = "C1", ScheduleFRunReference = "SF-1", AgingGraceDaysXL = 45, IsScheduleFCededDataExtracted = true });
            // Each link row ties a batch to a run and names its kind. Lookups filter on that kind,
            // so ScheduleF batch 200 and P&T batch 100 are not interchangeable, as the last two
            // asserts show.
            store.ScheduleRunControlLogs.Add(new ScheduleRunControlLog { BatchControlLogID = 100, Kind = "SchedulePAndT", RunID = 10 });
            store.ScheduleRunControlLogs.Add(new ScheduleRunControlLog { BatchControlLogID = 200, Kind = "ScheduleF", RunID = 20 });
            var service = new ScheduleExtractService();

            var pAndT = service.GetSchedulePAndTDetails(100);
            Assert.Equal(("PT-1", "T", 202501), (pAndT.SchedulePAndTRunReference, pAndT.SchedulePAndTTypeCode, pAndT.ExtractPeriodFrom));
            var f = service.GetScheduleFRunDetails(200);
            Assert.Equal((20L, "QS", "SF-1", 45, true), (f.ScheduleFRunID, f.ScheduleFType, f.ScheduleFRunReference, f.AgingGraceDaysXL, f.IsScheduleFCededDataExtracted));

            Assert.Throws<FaultException>(() => service.GetScheduleFRunDetails(100));
            Assert.Throws<FaultException>(() => service.GetSchedulePAndTDetails(200));
        }

        [Fact]
        public void ScheduleFSubmitChecksTheTypeAgainstItsDecisionTableAndQueuesTheTypedCriteria()
        {
            var store = TestStore.Reset();
            // AddScheduleFTypeTable lets C1 run QS, which matches the criteria below, so this
            // submission passes the type check.
            AddScheduleFTypeTable(store);
            var search = store.AddSearchRequest("Schedule F", ScheduleFCriteria("C1", "QS"));

            new ScheduleExtractService().SubmitScheduleFBatchRequest(search.SearchRequestID);

            var log = Assert.Single(store.BatchControlLogs);
            Assert.Equal((short)StaticValues.BatchType.ScheduleF, log.BatchType);
            Assert.Equal("SF-2026", log.Description);
            var (receiver, args) = store.Invocation();
            Assert.Equal("ScheduleFExtract", receiver);
            // There are 30 arguments, more than the 26 criteria elements. They include
            // AgingGraceDaysXL (absent from the criteria, so null), BatchControlLogID and
            // SearchRequestID.
            Assert.Equal(30, args.Count);
            Assert.Equal(new[] { "202601", "2", "30", null, "true", "false" }, new[] { "ScheduleFPeriodStart", "AgingDateBasis", "AgingGraceDaysQS", "AgingGraceDaysXL", "IsScheduleFAssumedDataExtracted", "IsScheduleFCededDataExtracted" }.Select(n => args[n].Single()));
            Assert.Equal(log.BatchControlLogID.ToString(), args["BatchControlLogID"].Single());
            Assert.Equal(search.SearchRequestID.ToString(), args["SearchRequestID"].Single());
            // At least one argument is written into the message body as a typed integer.
            Assert.Contains("xsi:type=\"xsd:int\"", store.QueuedMessages.Single().Body);
        }

        [Fact]
        public void ScheduleFTypeTheCompanyMayNotRunIsRefusedAfterItsBatchIsLogged()
        {
            var store = TestStore.Reset();
            AddScheduleFTypeTable(store);
            var service = new ScheduleExtractService();

            // C1 with type XL has no row in the type table, so the submission faults with
            // ScheduleFTypeDoesnotMatchForAccCompany.
            var otherType = store.AddSearchRequest("XL", ScheduleFCriteria("C1", "XL"));
            Assert.Equal("ScheduleFTypeDoesnotMatchForAccCompany", Assert.Throws<FaultException>(() => service.SubmitScheduleFBatchRequest(otherType.SearchRequestID)).Message);
            var unknownCompany = store.AddSearchRequest("C2", ScheduleFCriteria("C2", "QS"));
            Assert.Throws<FaultException>(() => service.SubmitScheduleFBatchRequest(unknownCompany.SearchRequestID));
            // Both refusals come after their batches are logged: two logs exist, but nothing is
            // queued.
            Assert.Equal(2, store.BatchControlLogs.Count);
            Assert.Empty(store.QueuedMessages);

            // With the decision table versions cleared and an empty company code, the type is not
            // refused and the extract is queued.
            store.DecisionTableVersions.Clear();
            var noCompany = store.AddSearchRequest("Any", ScheduleFCriteria(string.Empty, "XL"));
            service.SubmitScheduleFBatchRequest(noCompany.SearchRequestID);
            Assert.Equal("ScheduleFExtract", store.Invocation().Receiver);
        }

        [Fact]
        public void ScheduleFCriteriaMissingARequiredValueFaultBeforeAnyBatchAndAnUnknownSearchIsIgnored()
        {
            var store = TestStore.Reset();
            AddScheduleFTypeTable(store);
            var service = new ScheduleExtractService();

            // Criteria missing a flag, or missing the period end, fault before any batch is
            // logged.
            var noFlag = store.AddSearchRequest("No flag", ScheduleFCriteria("C1", "QS", "IsCededFundsHeldIncluded"));
            Assert.Throws<FaultException>(() => service.SubmitScheduleFBatchRequest(noFlag.SearchRequestID));
            var noPeriod = store.AddSearchRequest("No period", ScheduleFCriteria("C1", "QS", "ScheduleFPeriodEnd"));
            Assert.Throws<FaultException>(() => service.SubmitScheduleFBatchRequest(noPeriod.SearchRequestID));
            // An unknown search id returns without a fault and logs nothing.
            service.SubmitScheduleFBatchRequest(9999);

            Assert.Empty(store.BatchControlLogs);
            Assert.Empty(store.QueuedMessages);
        }

        [Fact]
        public void ScheduledTaskRunsTheTaskRegisteredUnderItsName()
        {
            var store = TestStore.Reset();
            var search = store.AddSearchRequest("Bank statements", "<AutomaticBankStatementLoadSearchCriteria />");
            var service = new ScheduledTaskService();

            // Invoke takes the task's registered name and its arguments as strings; here the one
            // argument is the search request id. The task logs an AutomaticBankStatementLoad batch
            // and queues it, and the response message mentions the search id.
            var response = service.Invoke("AutomaticBankStatementLoad", new[] { search.SearchRequestID.ToString() });

            Assert.Contains(search.SearchRequestID.ToString(), response.Message);
            var log = Assert.Single(store.BatchControlLogs);
            Assert.Equal((short)StaticValues.BatchType.AutomaticBankStatementLoad, log.BatchType);
            Assert.Equal("AutomaticBankStatementLoad", store.Invocation().Receiver);

            // An unknown name, a null name or null arguments each fault, and none of them logs a
            // batch.
            Assert.Equal("No scheduled task configured for scheduler Nightly", Assert.Throws<FaultException>(() => service.Invoke("Nightly", null)).Message);
            Assert.Throws<FaultException>(() => service.Invoke(null, null));
            Assert.Throws<FaultException>(() => service.Invoke("AutomaticBankStatementLoad", null));
            Assert.Single(store.BatchControlLogs);
        }

        [Fact]
        public void BankWireSubmitNeedsTheRightAndQueuesTheSearch()
        {
            // The right name given to Reset lets the user submit bank wire transfers; clearing the
            // rights below makes the same call fault.
            var store = TestStore.Reset("ACC.EP.BankWireTransferProcess");
            var search = store.AddSearchRequest("Wires due", "<BankWireTransferSearchCriteria />");
            var service = new BankWireTransferService();

            service.SubmitBatchRequest(search.SearchRequestID);
            // An unknown search id is ignored here: no fault and no second batch.
            service.SubmitBatchRequest(9999);

            var log = Assert.Single(store.BatchControlLogs);
            // Bank wire batches are logged with the literal batch type 58.
            Assert.Equal((short?)58, log.BatchType);
            Assert.Equal("Wires due", log.Description);
            var (receiver, args) = store.Invocation();
            Assert.Equal("BankWireTransfer", receiver);
            Assert.Equal(log.BatchControlLogID.ToString(), args["BatchControlLogID"].Single());
            Assert.Equal(search.SearchRequestID.ToString(), args["SearchRequestID"].Single());

            store.Users[0].Rights.Clear();
            Assert.Throws<FaultException>(() => service.SubmitBatchRequest(search.SearchRequestID));
            // The refused submission queues nothing, leaving only the message from the first
            // submit.
            Assert.Single(store.QueuedMessages);
        }

        [Fact]
        public void BankStatementLoadIsSubmittedForTheSearchAndStopped()
        {
            var store = TestStore.Reset();
            var search = store.AddSearchRequest("Statements", "<AutomaticBankStatementLoadSearchCriteria />");
            var service = new AutomaticBankStatementLoadService();

            // Unlike the bank wire service, this one faults on an unknown search id, as asserted
            // below.
            service.SubmitBatchRequest(search.SearchRequestID);
            var log = Assert.Single(store.BatchControlLogs);
            Assert.Equal("Statements", log.Description);
            Assert.Equal(search.SearchRequestID.ToString(), store.Invocation().Args["SearchRequestID"].Single());

            // Stopping sets the batch's status to Cancelled, seen on the log object already held.
            service.StopBatchProcess(log.BatchControlLogID);
            Assert.Equal((short)StaticValues.BatchStatus.Cancelled, log.BatchStatus);

            Assert.Throws<FaultException>(() => service.SubmitBatchRequest(9999));
            Assert.Throws<FaultException>(() => service.StopBatchProcess(9999));
            Assert.Single(store.BatchControlLogs);
        }

        [Fact]
        public void TransactionProcessorRequestIsLoadedRatedAndResubmittedByItsBatch()
        {
            var store = TestStore.Reset();
            var request = new UwTransactionProcessorRequest { UwTransactionProcessorRequestID = store.NextId(), RequestData = "<Endorse Header=\"P-1\" />" };
            store.UwTransactionProcessorRequests.Add(request);
            // Batch 500 links to the stored request. Batch 501 links to request 9999, which does
            // not exist.
            store.TransactionProcessorControlLogs.Add(new TransactionProcessorControlLog { BatchControlLogID = 500, UwTransactionProcessorRequestID = request.UwTransactionProcessorRequestID });
            store.TransactionProcessorControlLogs.Add(new TransactionProcessorControlLog { BatchControlLogID = 501, UwTransactionProcessorRequestID = 9999 });
            // Messages of levels 1, 3 and 2 on batch 500. GetControlLogErrorLevel reports the
            // highest, 3, and reports 0 for batch 501, which has no error log.
            LogErrors(store, 500, 1, 3, 2);
            var service = new TransactionProcessorAdminService();

            var data = service.LoadUwTransactionProcessorRequest(500);
            Assert.Equal((request.UwTransactionProcessorRequestID, request.RequestData, false), (data.UwTransactionProcessorRequestID, data.RequestData, data.IsResubmitted));
            Assert.Equal(3, service.GetControlLogErrorLevel(500));
            Assert.Equal(0, service.GetControlLogErrorLevel(501));

            // Resubmitting marks the request IsResubmitted and queues UwTransactionProcessorSteps
            // with RequestID set to the batch id 500, not the request id.
            service.ResubmitUwTransactionProcessorRequest(500);
            Assert.True(service.LoadUwTransactionProcessorRequest(500).IsResubmitted);
            var (receiver, args) = store.Invocation();
            Assert.Equal("UwTransactionProcessorSteps", receiver);
            Assert.Equal("500", args["RequestID"].Single());

            // Batch 502 has no link, so loading it and asking for its error level fault. Batch
            // 501's link points to no request, so resubmitting it faults and nothing more is
            // queued.
            Assert.Throws<FaultException>(() => service.LoadUwTransactionProcessorRequest(502));
            Assert.Throws<FaultException>(() => service.GetControlLogErrorLevel(502));
            Assert.Throws<FaultException>(() => service.ResubmitUwTransactionProcessorRequest(501));
            Assert.Single(store.QueuedMessages);
        }

        [Fact]
        public void DecisionTableReturnsTheActionsOfTheFirstMatchingRowOfTheVersionInForce()
        {
            var store = TestStore.Reset();
            // Two condition fields: a string compared with Condition1 and a decimal compared with
            // Condition2, each with no data item.
            var fields = new[] { (DataTypeEnum.String, (int?)null), (DataTypeEnum.Decimal, (int?)null) };
            // The version in force from 2020 to the end of 2025 has two rows. Row 1 needs MARINE
            // and 1000.50 and gives Refer, 2; row 2 has blank conditions and gives Accept.
            AddTable(store, "UW-REFER", new DateTime(2020, 1, 1), new DateTime(2025, 12, 31), fields,
                (new[] { "MARINE", "1000.50" }, new[] { "Refer", "2" }), (new[] { "", "" }, new[] { "Accept" }));
            // From 2026 a second version holds one row: MARINE with a blank limit gives Decline.
            AddTable(store, "UW-REFER", new DateTime(2026, 1, 1), null, fields, (new[] { "MARINE", "" }, new[] { "Decline" }));
            var service = new DecisionTableService();
            DecisionTableResults Execute(DateTime date, object limit) =>
                service.ExecuteDecisionTable(new DecisionTableParameters { DecisionTableCode = "UW-REFER", EffectiveDate = date, Condition1 = "MARINE", Condition2 = limit });

            // Trace: 1 June 2024 picks the first version. 1000.5m equals the decimal condition
            // 1000.50, so row 1 matches and the actions are Refer, 2, and null for the third
            // action that row lacks.
            var refer = Execute(new DateTime(2024, 6, 1), 1000.5m);
            Assert.Equal(new object[] { "Refer", "2", null }, new[] { refer.Action1, refer.Action2, refer.Action3 });
            // With 999, row 1 fails on the limit and the blank row 2 matches, giving Accept; rows
            // are tried in order and the first match wins.
            Assert.Equal("Accept", Execute(new DateTime(2024, 6, 1), "999").Action1);
            Assert.Equal("Decline", Execute(new DateTime(2026, 3, 1), 1000.5m).Action1);
            // 2019 falls before both versions, so no version is in force and the call faults; null
            // parameters fault too.
            Assert.Contains("no version in force", Assert.Throws<FaultException>(() => Execute(new DateTime(2019, 1, 1), null)).Message);
            Assert.Throws<FaultException>(() => service.ExecuteDecisionTable(null));
        }

        [Fact]
        public void ProductComparisonSubmitLogsTheBatchAndResubmitRequeuesIt()
        {
            // The right name lets the user submit and resubmit product comparisons.
            var store = TestStore.Reset("UW.EP.ProductComparisonProcess");
            var search = store.AddSearchRequest("Compare 2026 wordings", "<ProductComparisonSearchCriteria />");
            var service = new ProductComparisonService();

            service.SubmitBatchRequest(search.SearchRequestID);
            var log = Assert.Single(store.BatchControlLogs);
            Assert.Equal((short)StaticValues.BatchType.ProductComparison, log.BatchType);
            // The batch stores the search request id as its parameters.
            Assert.Equal(search.SearchRequestID.ToString(), log.BatchParameters);
            var (receiver, args) = store.Invocation();
            Assert.Equal("ProductComparison", receiver);
            Assert.Equal(new[] { log.BatchControlLogID.ToString(), search.SearchRequestID.ToString(), "Compare 2026 wordings" }, new[] { "BatchControlLogID", "SearchRequestID", "Description" }.Select(n => args[n].Single()));

            // Resubmitting reuses the same batch (still one log) and queues a message carrying
            // only the batch id.
            service.ResubmitBatchRequest(log.BatchControlLogID);
            Assert.Single(store.BatchControlLogs);
            Assert.Equal(new[] { "BatchControlLogID" }, store.Invocation().Args.Select(a => a.Key));

            Assert.Throws<FaultException>(() => service.SubmitBatchRequest(9999));
            store.Users[0].Rights.Clear();
            Assert.Throws<FaultException>(() => service.SubmitBatchRequest(search.SearchRequestID));
            Assert.Throws<FaultException>(() => service.ResubmitBatchRequest(log.BatchControlLogID));
            // The three faulting calls queue nothing; the two messages are the submit and the
            // resubmit.
            Assert.Equal(2, store.QueuedMessages.Count);
        }

        [Fact]
        public void ProductComparisonRunsItsBatchesKeepsTheReportAndGivesTheHighestLevelLogged()
        {
            var store = TestStore.Reset();
            // Batches are logged straight through BatchControl, so they exist without any
            // submission or queued message.
            long comparison = Xiap.Framework.Common.BatchControl.AddBatchEntryWithErrorLog((short)StaticValues.BatchType.ProductComparison, "Compare");
            long modification = Xiap.Framework.Common.BatchControl.AddBatchEntryWithErrorLog((short)StaticValues.BatchType.ProductModification, "Modify");
            LogErrors(store, comparison, 1, 2);
            var service = new ProductComparisonService();

            // The highest level logged on the comparison batch (levels 1 and 2) is 2. A batch with
            // an empty error log, or an unknown id, gives null rather than a fault or 0.
            Assert.Equal((short?)2, service.GetControlLogErrorLevel(comparison));
            Assert.Null(service.GetControlLogErrorLevel(modification));
            Assert.Null(service.GetControlLogErrorLevel(9999));

            // Running completes each batch. The comparison batch, holding level 1 and 2 messages,
            // ends SucceededWithWarnings; the modification batch, with none, ends Success.
            service.RunProductComparison(comparison);
            service.RunModificationEngine(modification);
            var logs = store.BatchControlLogs;
            Assert.Equal(new short?[] { (short)StaticValues.CompletionStatus.SucceededWithWarnings, (short)StaticValues.CompletionStatus.Success }, logs.Select(l => l.CompletionStatus));
            Assert.All(logs, l => Assert.Equal((short)StaticValues.BatchStatus.Completed, l.BatchStatus));

            // A batch's report is kept as a single row that each update replaces.
            service.UpdateReport(comparison, "3 differences");
            service.UpdateReport(comparison, "2 differences");
            Assert.Equal("2 differences", Assert.Single(store.ProductComparisonReports).Report);

            // Each operation checks the batch type. Running the modification engine on a
            // comparison batch, comparison on a modification batch, or a report update for a
            // modification batch all fault.
            Assert.Throws<FaultException>(() => service.RunModificationEngine(comparison));
            Assert.Throws<FaultException>(() => service.RunProductComparison(modification));
            Assert.Throws<FaultException>(() => service.UpdateReport(modification, "x"));
        }
    }
}
