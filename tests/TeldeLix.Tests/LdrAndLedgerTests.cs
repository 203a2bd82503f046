/*
 * Exercises the direct reporting, general-ledger extract and total-earnings services against the
 * store that TestStore.Reset rebuilds at the start of each test. Each submit test seeds a search
 * request holding XML criteria and calls the service. It then checks the batch control log row
 * that was written and the queued invocation, which store.Invocation() returns as a receiver name
 * and keyed arguments. Exclusion tests build headers through AddHeader and message texts through
 * AddTexts, and the unposted-extract test writes its rows with raw SQL through AddExtract. Failure
 * cases run after the successful path on the same store, so the row and queue counts show that the
 * failing calls wrote nothing more.
 */
using System;
using System.Linq;
using System.Security;
using System.ServiceModel;
using TeldeLix.GLExtract;
using TeldeLix.LDR;
using TeldeLix.TotalEarnings;
using Xiap.Accounts.BusinessComponent;
using Xiap.Claims.BusinessComponent;
using Xiap.Framework.Common;
using Xiap.Framework.Messages;
using Xiap.InsuranceDirectory.BusinessComponent;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;
using Xunit;

namespace TeldeLix.Tests
{
    public class LdrAndLedgerTests
    {
        /// <summary>
        /// Right handed to TestStore.Reset for the LDR tests; the resubmit test shows that once the
        /// user's rights are cleared the LDR call throws SecurityException.
        /// </summary>
        private const string LdrRight = "LDR.EP.LDRExtractProcess";
        /// <summary>
        /// One UUID shared by the criteria XML, the seeded extract control log entry and the
        /// assertions, so a return can be matched to its extract by this value.
        /// </summary>
        private const string Uuid = "6f1c2a9e-3b7d-4e8a-9c1f-2d5b8e0a7c31";

        /// <summary>
        /// Adds a header with two versions: an older, non-latest one titled "Old title" with LDR
        /// processing on, and a latest one titled reference plus " cargo" whose
        /// IsLDRProcessingActive is the active argument. The listed title "POL001 cargo" and the
        /// inactive message for QUO001 show the service reads the latest version, not the older
        /// active one.
        /// </summary>
        private static Header AddHeader(Store store, string reference, StaticValues.UnderwritingStage stage = StaticValues.UnderwritingStage.Policy,
            StaticValues.AuthorisationStatus status = StaticValues.AuthorisationStatus.Authorised, StaticValues.InwardsOutwards direction = StaticValues.InwardsOutwards.Inwards, bool? active = true)
        {
            // The enum arguments are stored as short codes, the type the header columns hold.
            var header = new Header { HeaderID = store.NextId(), HeaderReference = reference, UnderwritingStage = (short)stage, HeaderAuthorisationStatus = (short)status, InwardsOutwards = (short)direction };
            store.Headers.Add(header);
            store.HeaderVersions.Add(new HeaderVersion { HeaderVersionID = store.NextId(), HeaderID = header.HeaderID, IsLatestVersion = false, HeaderTitle = "Old title", IsLDRProcessingActive = true });
            store.HeaderVersions.Add(new HeaderVersion { HeaderVersionID = store.NextId(), HeaderID = header.HeaderID, IsLatestVersion = true, HeaderTitle = reference + " cargo", IsLDRProcessingActive = active });
            return header;
        }

        /// <summary>
        /// Takes alternating alias and text values, so element 0 is an alias and element 1 its
        /// text, and so on, each stored for language 1; an odd-length array would index past its
        /// end on the last pair.
        /// </summary>
        private static void AddTexts(Store store, params string[] aliasesAndTexts)
        {
            for (int i = 0; i < aliasesAndTexts.Length; i += 2)
            {
                store.MessageTexts.Add(new MessageText { MessageAlias = aliasesAndTexts[i], LanguageId = 1, Text = aliasesAndTexts[i + 1] });
            }
        }

        [Fact]
        public void LdrExtractSubmitLogsTheBatchAndQueuesTheCriteriaFoundAtAnyDepth()
        {
            var store = TestStore.Reset(LdrRight);
            // The criteria sit at different depths (AccCompanyCode is nested under Company), yet
            // each one arrives as a flat argument keyed by its element name.
            var search = store.AddSearchRequest("LDR Q3", "<LDRSearch><Company><AccCompanyCode>UK1</AccCompanyCode></Company><SyndicateNumber>2525</SyndicateNumber>"
                + "<ProductCode> </ProductCode><LDRExtractHeaderUUID>" + Uuid + "</LDRExtractHeaderUUID></LDRSearch>");

            new LloydsDirectReportingService().SubmitBatchRequest(search.SearchRequestID);

            // One batch row is written, awaiting acknowledgement, with the request's description
            // and the request id as its parameters.
            var log = Assert.Single(store.BatchControlLogs);
            Assert.Equal((short)StaticValues.BatchType.LDRExtract, log.BatchType);
            Assert.Equal((short)StaticValues.BatchStatus.AwaitingAcknowledgement, log.BatchStatus);
            Assert.Equal("LDR Q3", log.Description);
            Assert.Equal(search.SearchRequestID.ToString(), log.BatchParameters);
            // Invocation yields the receiver and the arguments, where each key maps to a sequence
            // of values; Single() asserts one value per key.
            var (receiver, args) = store.Invocation();
            Assert.Equal("LDRExtract", receiver);
            Assert.Equal(log.BatchControlLogID.ToString(), args["BatchControlLogID"].Single());
            Assert.Equal("UK1", args["AccCompanyCode"].Single());
            Assert.Equal("2525", args["SyndicateNumber"].Single());
            // A ProductCode holding only a space and a SyndicateName that is absent from the XML
            // both arrive as null.
            Assert.Null(args["ProductCode"].Single());
            Assert.Null(args["SyndicateName"].Single());
            Assert.Equal(Uuid, args["LDRExtractHeaderUUID"].Single());
        }

        [Fact]
        public void LdrReturnFileSubmitLinksTheNewBatchToItsExtract()
        {
            var store = TestStore.Reset(LdrRight);
            // Seeds a completed extract batch and its control log entry with the UUID, company
            // UK1, member code 2525 and product MAR, which the return submit must find by UUID.
            long extract = Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.LDRExtract, "LDR Q3", "1", StaticValues.BatchStatus.Completed);
            Xiap.Framework.Common.BatchControl.AddLDRExtractControlLogEntry(extract, Uuid, null, "UK1", "2525", "MAR");
            var search = store.AddSearchRequest("LDR Q3 return", "<LDRReturn><LDRExtractHeaderUUID>" + Uuid + "</LDRExtractHeaderUUID></LDRReturn>");

            // Unlike the extract submit, this call returns the new batch id.
            long batch = new LloydsDirectReportingService().SubmitProcessReturnFileBatchRequest(search.SearchRequestID);

            var log = store.BatchControlLogs.Single(b => b.BatchControlLogID == batch);
            Assert.Equal((short)StaticValues.BatchType.LDRReturn, log.BatchType);
            // The return batch gets its own control log entry copied from the extract's, so
            // company, member and product carry over even though the return criteria hold only the
            // UUID.
            var entry = store.LDRExtractControlLogs.Single(e => e.BatchControlLogID == batch);
            Assert.Equal(new[] { Uuid, "UK1", "2525", "MAR" }, new[] { entry.LDRExtractHeaderUUID, entry.AccCompanyCode, entry.InsuranceMarketMemberCompanyCode, entry.ProductCode });
            var (receiver, args) = store.Invocation();
            Assert.Equal("LDRProcessReturnFile", receiver);
            Assert.Equal(batch.ToString(), args["BatchControlLogID"].Single());
            Assert.Equal(Uuid, args["LDRExtractHeaderUUID"].Single());

            // Only an extract batch answers for the UUID: a return whose UUID has no extract fails, and its batch row rolls back.
            var orphan = store.AddSearchRequest("Orphan", "<R><LDRExtractHeaderUUID>" + Guid.NewGuid() + "</LDRExtractHeaderUUID></R>");
            // The orphan submit throws NullReferenceException.
            Assert.Throws<NullReferenceException>(() => new LloydsDirectReportingService().SubmitProcessReturnFileBatchRequest(orphan.SearchRequestID));
            // Two rows are the seeded extract and the first return, and one queued message is the
            // first return's; a third row or second message would mean the orphan left something
            // behind.
            Assert.Equal(2, store.BatchControlLogs.Count);
            Assert.Single(store.QueuedMessages);
        }

        [Fact]
        public void LdrResubmitsQueueTheBatchAndCompletionFollowsItsStatus()
        {
            var store = TestStore.Reset(LdrRight);
            // The batch starts InProgress so that LDRReturnControlLog can be checked before and
            // after it is set to Completed.
            long batch = Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.LDRExtract, "LDR", "1", StaticValues.BatchStatus.InProgress);
            var service = new LloydsDirectReportingService();

            service.ResubmitLDRExtract(batch);
            Assert.Equal("LDRExtractResubmit", store.Invocation().Receiver);
            service.ResubmitLDRReturn(batch);
            var (receiver, args) = store.Invocation();
            Assert.Equal("LDRReturnResubmit", receiver);
            // Resubmits carry only the batch id, nothing from any criteria.
            Assert.Equal(new[] { "BatchControlLogID" }, args.Select(a => a.Key));

            // LDRReturnControlLog follows the batch row's status: false while InProgress, true
            // once it is Completed.
            Assert.False(service.LDRReturnControlLog(batch));
            store.BatchControlLogs[0].BatchStatus = (short)StaticValues.BatchStatus.Completed;
            Assert.True(service.LDRReturnControlLog(batch));

            // With the rights removed, the resubmit throws and queues nothing, so the count stays
            // at the two earlier resubmits.
            store.Users[0].Rights.Clear();
            Assert.Throws<SecurityException>(() => service.ResubmitLDRExtract(batch));
            Assert.Equal(2, store.QueuedMessages.Count);
        }

        [Fact]
        public void LdrExclusionIsAddedListedRemovedAndAddedAgainOnTheSameRow()
        {
            // No right is passed to Reset, and the exclusion calls still succeed.
            var store = TestStore.Reset();
            // Names are set so that ExcludedBy can be checked as forename and surname joined by a
            // space.
            store.Users[0].Forename = "Ada";
            store.Users[0].Surname = "Byron";
            var header = AddHeader(store, "POL001");
            var service = new LloydsDirectReportingService();

            Assert.Empty(service.ValidateAddLDRExclusion("POL001"));
            Assert.True(service.AddLDRExclusion("POL001"));

            var listed = Assert.Single(service.GetLDRExclusionList());
            Assert.Equal(new[] { "POL001", "POL001 cargo", "Ada Byron" }, new[] { listed.HeaderReference, listed.HeaderTitle, listed.ExcludedBy });
            // The stored row keys on HeaderID and the excluding user's id; its HeaderReference
            // stays null, so the listed reference and title come from the header and its latest
            // version.
            var row = Assert.Single(store.LDRExcludedPolicyLogs);
            Assert.Equal(header.HeaderID, row.HeaderID);
            Assert.Equal(store.Users[0].UserID, row.ExcludedByUserID);
            Assert.Null(row.HeaderReference);

            Assert.True(service.IsDeleteLDRExclusionAllowed(header.HeaderID));
            // Deleting keeps the row but clears IsPolicyExcluded and stamps DateIncluded with
            // today, so the list empties, and a second delete is both disallowed and refused.
            Assert.True(service.DeleteLDRExclusion(header.HeaderID));
            row = Assert.Single(store.LDRExcludedPolicyLogs);
            Assert.False(row.IsPolicyExcluded);
            Assert.Equal(DateTime.Today, row.DateIncluded);
            Assert.Empty(service.GetLDRExclusionList());
            Assert.False(service.IsDeleteLDRExclusionAllowed(header.HeaderID));
            Assert.False(service.DeleteLDRExclusion(header.HeaderID));

            // Excluding again reuses the same row, setting the flag back and clearing DateIncluded
            // and IncludedByUserID, so the table still holds one row.
            Assert.True(service.AddLDRExclusion("POL001"));
            row = Assert.Single(store.LDRExcludedPolicyLogs);
            Assert.True(row.IsPolicyExcluded);
            Assert.Null(row.DateIncluded);
            Assert.Null(row.IncludedByUserID);
        }

        [Fact]
        public void LdrExclusionIsRefusedForEveryRuleAHeaderBreaks()
        {
            var store = TestStore.Reset();
            AddTexts(store, "LDRInvalidPolicyReference", "{0} unknown", "LDRPolicyAlreadyExcluded", "{0} excluded", "LDRNotAPolicy", "{0} is a {1}",
                "LDRPolicyNotAuthorised", "{0} not authorised", "LDRPolicyIsNotInwards", "{0} outwards", "LDRProcessingNotActive", "{0} inactive");
            // Two names for the Quote stage in set 6; the message reads "Quote", so the language 1
            // name is used, the same language as the texts.
            store.StaticValueNames.Add(new StaticValueName { SetCode = 6, Code = (short)StaticValues.UnderwritingStage.Quote, LanguageID = 1, LongDescription = "Quote" });
            store.StaticValueNames.Add(new StaticValueName { SetCode = 6, Code = (short)StaticValues.UnderwritingStage.Quote, LanguageID = 2, LongDescription = "Devis" });
            // QUO001 breaks four rules at once: Quote stage, not authorised, outwards, and null
            // LDR processing on its latest version.
            AddHeader(store, "QUO001", StaticValues.UnderwritingStage.Quote, StaticValues.AuthorisationStatus.NotAuthorised, StaticValues.InwardsOutwards.Outwards, null);
            var excluded = AddHeader(store, "POL002");
            var service = new LloydsDirectReportingService();

            // Every broken rule is returned, in this order, with {0} filled by the reference and
            // {1} by the stage name.
            Assert.Equal(new[] { "QUO001 is a Quote", "QUO001 not authorised", "QUO001 outwards", "QUO001 inactive" }, service.ValidateAddLDRExclusion("QUO001"));
            Assert.False(service.AddLDRExclusion("QUO001"));
            // An unknown reference yields only the unknown-reference message, with none of the
            // header rules.
            Assert.Equal(new[] { "NOPE unknown" }, service.ValidateAddLDRExclusion("NOPE"));

            Assert.True(service.AddLDRExclusion("POL002"));
            // Once excluded, POL002 breaks only the already-excluded rule, and a second add
            // returns false without writing another row.
            Assert.Equal(new[] { "POL002 excluded" }, service.ValidateAddLDRExclusion("POL002"));
            Assert.False(service.AddLDRExclusion("POL002"));
            Assert.Equal(excluded.HeaderID, Assert.Single(store.LDRExcludedPolicyLogs).HeaderID);
        }

        [Fact]
        public void LdrReferenceLookupsReadTheClaimThePolicyAndTheReinsurer()
        {
            var store = TestStore.Reset();
            var header = AddHeader(store, "POL003");
            store.ClaimHeaders.Add(new ClaimHeader { ClaimHeaderID = 71, ClaimReference = "CLM071" });
            // GetReinsurer goes from member code to broker number, then to the latest company
            // detail version with that number as main identifier: 2525 gives B77, which gives
            // "North Re". Code 3030 leads to B99, which has no company detail, and 9999 has no
            // member company; both throw ArgumentException.
            store.InsuranceMarketMemberCompanies.Add(new InsuranceMarketMemberCompany { Code = "2525", BrokerNumber = "B77" });
            store.InsuranceMarketMemberCompanies.Add(new InsuranceMarketMemberCompany { Code = "3030", BrokerNumber = "B99" });
            store.CompanyDetailVersions.Add(new CompanyDetailVersion { InsuranceMarketIdentifierMain = "B77", IsLatestVersion = false, LegalName = "Old Re" });
            store.CompanyDetailVersions.Add(new CompanyDetailVersion { InsuranceMarketIdentifierMain = "B77", IsLatestVersion = true, LegalName = "North Re", DUNSNumber = "123456789" });
            var search = store.AddSearchRequest("S", "<S/>");
            var service = new LloydsDirectReportingService();

            // Assert.Same shows GetSearchRequest returns the stored instance itself.
            Assert.Same(search, service.GetSearchRequest(search.SearchRequestID));
            Assert.Equal("CLM071", service.GetClaimHeaderReference(71));
            Assert.Equal("POL003", service.GetPolicyReference(header.HeaderID));
            var reinsurer = service.GetReinsurer("2525");
            Assert.Equal(new[] { "B77", "North Re", "123456789" }, new[] { reinsurer.BrokerNumber, reinsurer.LegalName, reinsurer.DUNSNumber });
            Assert.Throws<ArgumentException>(() => service.GetReinsurer("9999"));
            Assert.Throws<ArgumentException>(() => service.GetReinsurer("3030"));
        }

        /// <summary>
        /// Format string whose {0} is the accounting period; its 15 elements in fixed order are
        /// what the submit test checks the argument key order against.
        /// </summary>
        private const string GlCriteria = "<GLExtractSearchCriteria><Company>UK1</Company><AccountingPeriod>{0}</AccountingPeriod><ExtractPremiums>true</ExtractPremiums>"
            + "<ExtractPaidClaims>false</ExtractPaidClaims><ExtractCash>true</ExtractCash><ExtractJournal>false</ExtractJournal><ExtractOutstandingClaims>true</ExtractOutstandingClaims>"
            + "<ExtractUPRDAC>false</ExtractUPRDAC><ExtractEstimatedPremiums>true</ExtractEstimatedPremiums><ExtractEstimatedUPRDAC>false</ExtractEstimatedUPRDAC><ExtractFXD>true</ExtractFXD>"
            + "<RunMapping>false</RunMapping><ExtractAllocatedAmount>true</ExtractAllocatedAmount><RunGLPosting>false</RunGLPosting><UserID>42</UserID></GLExtractSearchCriteria>";

        [Fact]
        public void GlExtractSubmitQueuesTheCriteriaThenTheBatchAndTheRequest()
        {
            var store = TestStore.Reset(GLExtractService.ACC_EP_GLEXTRACTPROCESS);
            var search = store.AddSearchRequest("GL May", string.Format(GlCriteria, 202405));

            new GLExtractService().SubmitBatchRequest(search.SearchRequestID);

            var log = Assert.Single(store.BatchControlLogs);
            Assert.Equal((short)StaticValues.BatchType.GLExtract, log.BatchType);
            // Unlike the LDR submit, the GL batch is logged with status Submit and no batch
            // parameters.
            Assert.Equal((short)StaticValues.BatchStatus.Submit, log.BatchStatus);
            Assert.Null(log.BatchParameters);
            var (receiver, args) = store.Invocation();
            Assert.Equal("GLExtract", receiver);
            // 17 arguments: the 15 criteria elements in document order, then BatchControlLogID and
            // SearchRequestID appended, so Skip(14) starts at UserID.
            Assert.Equal(17, args.Count);
            Assert.Equal(new[] { "Company", "AccountingPeriod", "ExtractPremiums" }, args.Select(a => a.Key).Take(3));
            Assert.Equal(new[] { "UserID", "BatchControlLogID", "SearchRequestID" }, args.Select(a => a.Key).Skip(14));
            Assert.Equal("202405", args["AccountingPeriod"].Single());
            // Values pass through as the XML text, "false" rather than a bool.
            Assert.Equal("false", args["ExtractPaidClaims"].Single());
            Assert.Equal(log.BatchControlLogID.ToString(), args["BatchControlLogID"].Single());
        }

        [Fact]
        public void GlCriteriaWithAnEmptyValueFaultAndAnUnknownRequestDoesNothing()
        {
            var store = TestStore.Reset(GLExtractService.ACC_EP_GLEXTRACTPROCESS);
            // Formatting with an empty string leaves AccountingPeriod empty, and the submit faults
            // on it.
            var empty = store.AddSearchRequest("GL", string.Format(GlCriteria, ""));
            var service = new GLExtractService();

            Assert.Throws<FaultException>(() => service.SubmitBatchRequest(empty.SearchRequestID));
            // Request 999 does not exist, and the call returns without throwing.
            service.SubmitBatchRequest(999);
            // Without the GL extract right even valid criteria fault; the final asserts show that
            // none of the three calls wrote a batch or queued a message.
            store.Users[0].Rights.Clear();
            Assert.Throws<FaultException>(() => service.SubmitBatchRequest(store.AddSearchRequest("GL", string.Format(GlCriteria, 202405)).SearchRequestID));
            Assert.Empty(store.BatchControlLogs);
            Assert.Empty(store.QueuedMessages);
        }

        /// <summary>
        /// Writes one holding header for the id and one detail row per posted value through SQL;
        /// DBNull.Value leaves a detail's IsPostedToGL unset.
        /// </summary>
        private static void AddExtract(long id, string company, int period, params object[] posted)
        {
            TestStore.Sql("INSERT INTO GL.GLExtractHoldingHeader (GLExtractHoldingHeaderID, AccCompanyCode, RunPeriod) VALUES (@p0, @p1, @p2)", id, company, period);
            foreach (var flag in posted)
            {
                TestStore.Sql("INSERT INTO GL.GLExtractHoldingDetail (GLExtractHoldingHeaderID, IsPostedToGL) VALUES (@p0, @p1)", id, flag);
            }
        }

        [Fact]
        public void UnpostedExtractsAreEarlierPeriodsWithAnUnpostedOrUnmarkedDetail()
        {
            TestStore.Reset();
            // The holding tables are emptied, details first, so that the first query sees no
            // extracts and returns an empty result.
            TestStore.Sql("DELETE FROM GL.GLExtractHoldingDetail");
            TestStore.Sql("DELETE FROM GL.GLExtractHoldingHeader");
            var service = new GLExtractService();
            Assert.Empty(service.FindUnpostedExtractsForPreviousPeriods(202405, null).Results);

            // Against period 202405: extract 1 has every detail posted and is left out, 2 is
            // earlier with unposted details and is kept, and 3 is in the period itself and is left
            // out. Extracts 4 and 5, one unmarked and one unposted, are both US1 202402 and appear
            // as a single result.
            AddExtract(1, "UK1", 202403, 1, 1);
            AddExtract(2, "UK1", 202404, 0, 0, 1);
            AddExtract(3, "UK1", 202405, 0);
            AddExtract(4, "US1", 202402, DBNull.Value);
            AddExtract(5, "US1", 202402, 0);

            var all = service.FindUnpostedExtractsForPreviousPeriods(202405, null).Results.OrderBy(r => r.CompanyCode).ToList();
            Assert.Equal(new[] { "UK1 202404", "US1 202402" }, all.Select(r => r.CompanyCode + " " + r.RunPeriod));
            // The company filter keeps only UK1, whose single unposted earlier extract is 202404.
            var uk = Assert.Single(service.FindUnpostedExtractsForPreviousPeriods(202405, "UK1").Results);
            Assert.Equal(202404, uk.RunPeriod);
        }

        [Fact]
        public void ExternalExtractTakesTheCompanysPostingsForThePeriodAndCompletesTheBatch()
        {
            var store = TestStore.Reset();
            store.AccCompanies.Add(new AccCompany { AccCompanyCode = "UK1", CurrentPeriod = 202405 });
            store.LedgerAccounts.Add(new LedgerAccount { LedgerAccountID = 10, AccCompanyCode = "UK1" });
            store.LedgerAccounts.Add(new LedgerAccount { LedgerAccountID = 20, AccCompanyCode = "US1" });
            // Only account 10 belongs to UK1, and only period 202405 counts, so 100 and -30 give
            // two lines totalling 70; the 202404 posting and the US1 posting are left out.
            store.LedgerPostings.Add(new LedgerPosting { LedgerAccountID = 10, Period = 202405, Amount = 100m });
            store.LedgerPostings.Add(new LedgerPosting { LedgerAccountID = 10, Period = 202405, Amount = -30m });
            store.LedgerPostings.Add(new LedgerPosting { LedgerAccountID = 10, Period = 202404, Amount = 7m });
            store.LedgerPostings.Add(new LedgerPosting { LedgerAccountID = 20, Period = 202405, Amount = 5m });
            long batch = Xiap.Framework.Common.BatchControl.AddBatchEntry(StaticValues.BatchType.GLExtract, "GL", null, StaticValues.BatchStatus.InProgress);

            new ExternalGLExtractService().RunExternalExtractProcess(batch, "UK1", 202405);

            var extract = Assert.Single(store.ExternalGLExtractLogs);
            Assert.Equal((2, 70m), (extract.LineCount, extract.Total));
            // The run marks the InProgress batch Completed.
            Assert.Equal((short)StaticValues.BatchStatus.Completed, store.BatchControlLogs[0].BatchStatus);
            // An unknown company code faults.
            Assert.Throws<FaultException>(() => new ExternalGLExtractService().RunExternalExtractProcess(batch, "XX", 202405));
        }

        [Fact]
        public void TotalEarningsSubmitLogsTheBatchWithItsCriteriaAndQueuesTheIds()
        {
            var store = TestStore.Reset(TotalEarningsService.UW_EP_TOTALEARNINGSPROCESS);
            var search = store.AddSearchRequest("Earnings", "<TotalEarningsSearchCriteria><AsAtDate>2026-11-30</AsAtDate><Product>MAR</Product></TotalEarningsSearchCriteria>");
            var service = new TotalEarningsService();

            service.SubmitBatchRequest(search.SearchRequestID);

            var log = Assert.Single(store.BatchControlLogs);
            Assert.Equal((short)StaticValues.BatchType.TotalEarnings, log.BatchType);
            Assert.Equal(search.SearchRequestID.ToString(), log.BatchParameters);
            // A separate earnings control log row links to the batch and stores each child of the
            // criteria root as a name and value pair, in document order.
            var control = Assert.Single(store.EarningsExtractControlLogs);
            Assert.Equal(log.BatchControlLogID, control.BatchControlLogID);
            Assert.Equal(new[] { "AsAtDate=2026-11-30", "Product=MAR" }, control.Criteria.Select(c => c.Name + "=" + c.Value));
            var (receiver, args) = store.Invocation();
            Assert.Equal("TotalEarnings", receiver);
            // Only the two ids are queued; the criteria themselves are kept in the control log.
            Assert.Equal(new[] { search.SearchRequestID.ToString(), log.BatchControlLogID.ToString() }, new[] { args["SearchRequestID"].Single(), args["BatchControlLogID"].Single() });

            // An unknown request does nothing; a repeated criterion or another root fails before any batch.
            service.SubmitBatchRequest(999);
            // A repeated element throws ArgumentException and another root throws
            // NullReferenceException, and the counts stay at one.
            Assert.Throws<ArgumentException>(() => service.SubmitBatchRequest(store.AddSearchRequest("Twice", "<TotalEarningsSearchCriteria><A>1</A><A>2</A></TotalEarningsSearchCriteria>").SearchRequestID));
            Assert.Throws<NullReferenceException>(() => service.SubmitBatchRequest(store.AddSearchRequest("Other", "<Other/>").SearchRequestID));
            Assert.Single(store.BatchControlLogs);
            Assert.Single(store.QueuedMessages);
        }
    }
}
