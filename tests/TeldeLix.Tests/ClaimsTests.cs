/*
 * Tests how ClaimService answers claim, policy, party and precision lookups, and how
 * TransferService moves claim transfer control-log entries through batching, errors and recovery.
 * Every test first calls TestStore.Reset and then seeds data, either as raw SQL through Sql and
 * TwoClaimsOfOneUcr or as objects added to the store's collections through AddClaim. Each test
 * then builds a new service and checks results, store contents or the FaultException types it
 * expects. The transfer tests read store.ClaimTransferControlLogs in insertion order, so entry
 * positions follow the order of the AddControlLogRequest calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using TeldeLix.Claims;
using TeldeLix.ClaimTransferService;
using TeldeLix.Common;
using Xiap.Claims.BusinessComponent;
using Xiap.InsuranceDirectory.BusinessComponent;
using Xiap.Metadata.BusinessComponent;
using Xiap.StandIn;
using Xunit;
using static Xiap.Metadata.Data.Enums.StaticValues;

namespace TeldeLix.Tests
{
    public class ClaimsTests
    {
        /// <summary>Empties the claims tables of the test database, then runs the statements on it.</summary>
        private static void Sql(params string[] statements)
        {
            // These are the tables cleared before the statements run, so any new table a test
            // seeds through Sql must be added here to start each test empty.
            var tables = new[] { "ClaimHeader", "ClaimDetail", "ClaimDetailType", "WriteBackClaimDetail", "WriteBackTransaction", "WriteBackTransactionVersion", "WriteBackTransactionVersionResponse", "ClaimInvolvement", "ClaimNameInvolvement", "Header" };
            TestStore.Sql(tables, statements);
        }

        /// <summary>
        /// Seeds CL1 and CL2 sharing UCR1 on headers 10 and 20, and CL3 on UCR3 with no details.
        /// Detail 11 is LCO1/0001 of type FGU, 12 is LCO2/0002 and 21 is LCO1/0009. Only FGU has a
        /// 1 in ClaimDetailType.
        /// </summary>
        private static void TwoClaimsOfOneUcr(params string[] more)
        {
            // The caller's extra statements are concatenated ahead of the fixture inserts, so they
            // run first.
            Sql(more.Concat(new[] {"INSERT INTO ClaimHeader VALUES (1, 'CL1', 'UCR1', 10), (2, 'CL2', 'UCR1', 20), (3, 'CL3', 'UCR3', 10)",
                "INSERT INTO ClaimDetail VALUES (11, 1, 'CL1-1', 'LCO1', '0001', 'FGU'), (12, 1, 'CL1-2', 'LCO2', '0002', 'STD'), (21, 2, 'CL2-1', 'LCO1', '0009', 'STD')",
                "INSERT INTO ClaimDetailType VALUES ('FGU', 1), ('STD', 0)",
                "INSERT INTO Header (HeaderID, HeaderReference) VALUES (10, 'POL10'), (20, 'POL20')" }).ToArray());
        }

        [Fact]
        public void MatchingClaimIdentifierByReferences()
        {
            TestStore.Reset();
            TwoClaimsOfOneUcr();
            var service = new ClaimService();

            // CL1 with LCO2 narrows to detail 12, so header 1 comes back with detail 12 and
            // reference CL1-2.
            var byClaim = service.GetMatchingClaimIdentifier(new GetMatchingClaimIdentifierRequest { ClaimReference = "CL1", InsuranceMarketClaimDetailReference = "LCO2" });
            var match = Assert.Single(byClaim.Result);
            Assert.Equal((1L, "CL1", "UCR1", (long?)12, "CL1-2"), (match.ClaimHeaderID, match.ClaimReference, match.UniqueClaimReference, match.ClaimDetailID, match.ClaimDetailReference));

            var byLine = service.GetMatchingClaimIdentifier(new GetMatchingClaimIdentifierRequest { InsuranceMarketClaimDetailReference = "LCO1", SyndicateLineNumber = "0009" });
            Assert.Equal(21L, Assert.Single(byLine.Result).ClaimDetailID);

            // A header reference with no detail reference matches the header with no detail.
            var headerOnly = service.GetMatchingClaimIdentifier(new GetMatchingClaimIdentifierRequest { InsuranceMarketClaimHeaderReference = "UCR3" });
            Assert.Null(Assert.Single(headerOnly.Result).ClaimDetailID);
        }

        [Fact]
        public void MatchingClaimIdentifierRules()
        {
            TestStore.Reset();
            TwoClaimsOfOneUcr();
            var service = new ClaimService();

            // Each call lacks the key its lookup needs: a detail reference with no header or line,
            // SCM with only a claim reference, a whitespace UUID, and an empty policy-keys
            // request. All must raise a RequestFault.
            Assert.Throws<FaultException<RequestFault>>(() => service.GetMatchingClaimIdentifier(new GetMatchingClaimIdentifierRequest { InsuranceMarketClaimDetailReference = "LCO1" }));
            Assert.Throws<FaultException<RequestFault>>(() => service.GetMatchingClaimIdentifierForSCM(new GetMatchingClaimIdentifierRequest { ClaimReference = "CL1" }));
            Assert.Throws<FaultException<RequestFault>>(() => service.GetMatchingClaimIdentifierForUUID(new GetMatchingClaimIdentifierWritebackRequest { ClaimResponseUUId = " " }));
            Assert.Throws<FaultException<RequestFault>>(() => service.GetMatchingPolicyKeysForUCR(new GetMatchingClaimIdentifierRequest()));

            // At most two rows come back; the policy filters only claims attached to it; no FGU
            // processing joins only details whose type disallows it.
            var lco1 = new GetMatchingClaimIdentifierRequest { InsuranceMarketClaimHeaderReference = "UCR1", InsuranceMarketClaimDetailReference = "LCO1", PolicyHeaderID = 20 };
            // Details 11 and 21 both carry LCO1 under UCR1; PolicyHeaderID 20 is ignored while
            // ClaimIsAttachedToPolicy is false.
            Assert.Equal(2, service.GetMatchingClaimIdentifier(lco1).Result.Length);
            // The same request object is reused, so only the flag changes and CL2, on header 20,
            // is the one left.
            lco1.ClaimIsAttachedToPolicy = true;
            Assert.Equal("CL2", Assert.Single(service.GetMatchingClaimIdentifier(lco1).Result).ClaimReference);
            // CL1's LCO1 detail is 11, whose FGU type is flagged, so with FGU processing off the
            // header returns without a detail.
            var noFgu = service.GetMatchingClaimIdentifier(new GetMatchingClaimIdentifierRequest { ClaimReference = "CL1", InsuranceMarketClaimDetailReference = "LCO1", IsFGUProcessingAllowed = false });
            Assert.Null(Assert.Single(noFgu.Result).ClaimDetailID);
            // An unknown claim reference gives an empty result, not a fault.
            Assert.Empty(service.GetMatchingClaimIdentifier(new GetMatchingClaimIdentifierRequest { ClaimReference = "NONE" }).Result);
        }

        [Fact]
        public void MatchingClaimIdentifierByWritebackUuidAndForScm()
        {
            TestStore.Reset();
            // Chains write-back rows so that response 34, UUID b2c4, leads through version 33,
            // transaction 32 (WBT-7) and write-back detail 31 to claim detail 12.
            TwoClaimsOfOneUcr("INSERT INTO WriteBackClaimDetail VALUES (31, 12)", "INSERT INTO WriteBackTransaction VALUES (32, 31, 'WBT-7')",
                "INSERT INTO WriteBackTransactionVersion VALUES (33, 32)", "INSERT INTO WriteBackTransactionVersionResponse VALUES (34, 33, 'b2c4')");
            var service = new ClaimService();

            var byUuid = Assert.Single(service.GetMatchingClaimIdentifierForUUID(new GetMatchingClaimIdentifierWritebackRequest { ClaimResponseUUId = "b2c4" }).Result);
            // The reference returned is the write-back transaction's WBT-7, not the claim detail's
            // CL1-2.
            Assert.Equal((1L, (long?)12, "WBT-7"), (byUuid.ClaimHeaderID, byUuid.ClaimDetailID, byUuid.ClaimDetailReference));
            Assert.Empty(service.GetMatchingClaimIdentifierForUUID(new GetMatchingClaimIdentifierWritebackRequest { ClaimResponseUUId = "other" }).Result);

            // UCR1 with policy 10 keeps only CL1, so both its details, 11 then 12, come back in
            // that order.
            var scm = service.GetMatchingClaimIdentifierForSCM(new GetMatchingClaimIdentifierRequest { InsuranceMarketClaimHeaderReference = "UCR1", PolicyHeaderID = 10 }).Result;
            Assert.Equal(new long?[] { 11, 12 }, scm.Select(m => m.ClaimDetailID));
            var byLine = service.GetMatchingClaimIdentifierForSCM(new GetMatchingClaimIdentifierRequest { InsuranceMarketClaimDetailReference = "LCO1", SyndicateLineNumber = "0009" }).Result;
            Assert.Equal("CL2-1", Assert.Single(byLine).ClaimDetailReference);
        }

        [Fact]
        public void PolicyKeysOfOtherClaimsSharingTheUcr()
        {
            TestStore.Reset();
            TwoClaimsOfOneUcr();
            var service = new ClaimService();

            // With PolicyHeaderID 10, only keys of other claims on UCR1 are returned, so CL2's
            // POL20 is the only result.
            Assert.Equal(new[] { "POL20" }, service.GetMatchingPolicyKeysForUCR(new GetMatchingClaimIdentifierRequest { InsuranceMarketClaimHeaderReference = "UCR1", PolicyHeaderID = 10 }).Result);
            // UCR3 belongs only to CL3 on policy 10, so no other policy remains.
            Assert.Empty(service.GetMatchingPolicyKeysForUCR(new GetMatchingClaimIdentifierRequest { InsuranceMarketClaimHeaderReference = "UCR3", PolicyHeaderID = 10 }).Result);
            // Without a policy both headers are returned; sorting avoids relying on result order.
            Assert.Equal(new[] { "POL10", "POL20" }, service.GetMatchingPolicyKeysForUCR(new GetMatchingClaimIdentifierRequest { InsuranceMarketClaimHeaderReference = "UCR1" }).Result.OrderBy(r => r));
        }

        [Fact]
        public void MarketIdentifiersOfTheClaimsParties()
        {
            var store = TestStore.Reset();
            // Ids come from store.NextId so they cannot collide with other seeded rows.
            var broker = new Name { NameID = store.NextId() };
            var person = new Name { NameID = store.NextId() };
            store.Names.AddRange(new[] { broker, person });
            // The broker has an outdated and a latest company version; only the latest identifiers
            // should come back.
            store.CompanyDetailVersions.Add(new CompanyDetailVersion { NameID = broker.NameID, IsLatestVersion = false, InsuranceMarketIdentifierMain = "OLD" });
            store.CompanyDetailVersions.Add(new CompanyDetailVersion { NameID = broker.NameID, IsLatestVersion = true, InsuranceMarketIdentifierMain = "1234", InsuranceMarketIdentifierAlternative = "BRK" });
            Sql("INSERT INTO ClaimInvolvement VALUES (41, 1), (42, 1)");
            // The broker and the person both have involvement type 3 on contract 1, and name 999
            // has type 4. The ids are passed as parameters because they are only known at run
            // time.
            TestStore.Sql("INSERT INTO ClaimNameInvolvement VALUES (43, 41, @p0, 3), (44, 42, @p1, 3), (45, 42, 999, 4)", broker.NameID, person.NameID);
            var service = new ClaimService();

            var keys = service.GetInsuranceMarketIdentifiers(new NameKeyRequest { ContractID = 1, NameInvolvementType = 3 }).NameKeys;
            // Only the broker comes back for type 3, since the person has no company detail
            // version; the type-4 row is filtered out.
            var key = Assert.Single(keys);
            Assert.Equal(((short)3, "1234", "BRK"), (key.NameInvolvementType, key.MarketIdentifierMain, key.MarketIdentifierAlternative));
            Assert.Empty(service.GetInsuranceMarketIdentifiers(new NameKeyRequest { ContractID = 2, NameInvolvementType = 3 }).NameKeys);
            // A request with no contract or type must fault.
            Assert.Throws<FaultException<RequestFault>>(() => service.GetInsuranceMarketIdentifiers(new NameKeyRequest()));
        }

        /// <summary>
        /// Builds a header on product version 7, stage 2, with a loss date, and one detail per
        /// tuple. Each detail's reference is the claim reference plus its new id, and its line goes
        /// into CustomReference10. The test reads the details back through header.ClaimDetails.
        /// </summary>
        private static ClaimHeader AddClaim(Store store, string reference, params (string Lco, string Line)[] details)
        {
            var header = new ClaimHeader { ClaimHeaderID = store.NextId(), ClaimReference = reference, InsuranceMarketClaimHeaderReference = "U-" + reference, ClaimProductVersionID = 7, ClaimStage = 2, DateOfLossFrom = new DateTime(2026, 3, 1) };
            store.ClaimHeaders.Add(header);
            foreach (var (lco, line) in details)
            {
                long id = store.NextId();
                store.ClaimDetails.Add(new ClaimDetail { ClaimDetailID = id, ClaimHeaderID = header.ClaimHeaderID, ClaimDetailReference = reference + "-" + id, InsuranceMarketClaimDetailReference = lco, CustomReference10 = line });
            }

            return header;
        }

        [Fact]
        public void ClaimSummaryPicksTheMatchingDetail()
        {
            var store = TestStore.Reset();
            store.ProductVersions.Add(new ProductVersion { ProductVersionID = 7, ProductCode = "MARINE" });
            // LCO2/0002 appears twice on purpose, so that lookup is ambiguous while LCO1/0002
            // stays unique.
            var header = AddClaim(store, "CL1", ("LCO1", "0001"), ("LCO1", "0002"), ("LCO2", "0002"), ("LCO2", "0002"));
            var first = header.ClaimDetails.First();
            var service = new ClaimService();

            var summary = service.GetClaimDetailInformation("CL1", null, "LCO1", "0002");
            Assert.True(summary.ClaimExists);
            // ProductStage comes back as the text "2" from ClaimStage 2, and ProductCode from
            // product version 7.
            Assert.Equal(("CL1", "U-CL1", "MARINE", 7L, "2"), (summary.ClaimReference, summary.InsuranceMarketClaimHeaderReference, summary.ProductCode, summary.ProductVersionID, summary.ProductStage));
            Assert.Equal(Convert.ToString(new DateTime(2026, 3, 1)), summary.DateOfLossFrom);
            // DateOfLossTo was never set, so it is expected as an empty string.
            Assert.Equal("", summary.DateOfLossTo);
            Assert.Equal(header.ClaimDetails.ElementAt(1).ClaimDetailID, summary.ClaimDetailID);
            // A given detail id is enough without market references.
            Assert.Equal(first.ClaimDetailReference, service.GetClaimDetailInformation("CL1", first.ClaimDetailID, null, null).ClaimDetailReference);
            // A zero id with no matching reference yields id 0 and an empty reference rather than
            // a fault.
            Assert.Equal((0L, ""), (service.GetClaimDetailInformation("CL1", 0, "LCO9", "0001").ClaimDetailID, service.GetClaimDetailInformation("CL1", 0, "LCO9", "0001").ClaimDetailReference));

            // The two LCO2/0002 details make the match ambiguous, which raises a plain
            // FaultException.
            Assert.Throws<FaultException>(() => service.GetClaimDetailInformation("CL1", null, "LCO2", "0002"));
            Assert.Throws<FaultException<RequestFault>>(() => service.GetClaimDetailInformation("NONE", null, null, null));
            // Clearing the product version on the stored header is enough to make the claim report
            // as not existing.
            header.ClaimProductVersionID = null;
            Assert.False(service.GetClaimDetailInformation("CL1", null, "LCO1", "0002").ClaimExists);
        }

        [Fact]
        public void DecimalPrecisionIsTheSmallerOfCurrencyAndProduct()
        {
            var store = TestStore.Reset();
            // ACC1 has version 1 up to the end of 2025 with 2 KWD places, and version 2 from 2026
            // with 3. Member 2001 points at version 2; member 2002 points at nothing.
            store.AccCompanyVersions.Add(new AccCompanyVersion { AccCompanyVersionID = 1, AccCompanyCode = "ACC1", VersionEndDate = new DateTime(2025, 12, 31) });
            store.AccCompanyVersions.Add(new AccCompanyVersion { AccCompanyVersionID = 2, AccCompanyCode = "ACC1", VersionStartDate = new DateTime(2026, 1, 1) });
            store.AccCompanyCurrencies.Add(new AccCompanyCurrency { AccCompanyVersionID = 1, CurrencyCode = "KWD", DecimalPlaces = 2 });
            store.AccCompanyCurrencies.Add(new AccCompanyCurrency { AccCompanyVersionID = 2, CurrencyCode = "KWD", DecimalPlaces = 3 });
            store.InsuranceMarketMemberCompanies.Add(new InsuranceMarketMemberCompany { Code = "2001", AccCompanyVersionIDValue = 2 });
            store.InsuranceMarketMemberCompanies.Add(new InsuranceMarketMemberCompany { Code = "2002" });
            // Product 7 sets no reserve decimal limit; product 8 caps it at 2.
            store.ProductClaimDefinitions.Add(new ProductClaimDefinition { ProductVersionID = 7 });
            store.ProductClaimDefinitions.Add(new ProductClaimDefinition { ProductVersionID = 8, ReserveAmountMaximumNumberOfDecimalPlaces = 2 });
            var service = new ClaimService();

            // Product 7 has no cap, so the 2026 currency value of 3 stands.
            Assert.Equal(3, service.GetDecimalPrecision("2001", "KWD", 7, new DateTime(2026, 6, 1)));
            // Product 8's cap of 2 is smaller than the currency's 3, so 2 wins.
            Assert.Equal(2, service.GetDecimalPrecision("2001", "KWD", 8, new DateTime(2026, 6, 1)));
            // A 2025 date picks the ACC1 version valid then, giving 2, even though member 2001
            // points at version 2.
            Assert.Equal(2, service.GetDecimalPrecision("2001", "KWD", 7, new DateTime(2025, 6, 1)));
            // An unknown currency faults, and so does a member with no company.
            Assert.Throws<FaultException>(() => service.GetDecimalPrecision("2001", "XXX", 7, new DateTime(2026, 6, 1)));
            Assert.Throws<FaultException>(() => service.GetDecimalPrecision("2002", "KWD", 7, new DateTime(2026, 6, 1)));
        }

        [Fact]
        public void ClaimTransferControlLogRunsABatch()
        {
            var store = TestStore.Reset();
            // CL2 is never added, so validating it must fail.
            AddClaim(store, "CL1");
            AddClaim(store, "CL3");
            var service = new TransferService();
            long first = service.AddControlLogRequest(1, "CL1", "Open", 5, null);
            long second = service.AddControlLogRequest(2, "CL2", "Closed", null, 9);
            long third = service.AddControlLogRequest(1, "CL3", "Open", null, null);

            Assert.True(service.DoMoreRecordsExist(first));
            // A batch of size 2 numbered 500 takes the first two entries in insertion order; CL3
            // stays out.
            var batch = service.PrepareBatch(2, 500);
            Assert.Equal(new[] { ("CL1", (long?)5), ("CL2", null) }, batch.Select(r => (r.ClaimReference, r.ClaimTransactionHeaderID)));
            // CL3 is still unbatched, so more records exist.
            Assert.True(service.DoMoreRecordsExist(first));
            Assert.True(service.ValidateClaimForTransfer("CL1", "5").IsValid);
            var invalid = service.ValidateClaimForTransfer("CL2", null);
            Assert.Equal((false, "Claim CL2 does not exist"), (invalid.IsValid, invalid.ErrorMessage));

            // Moves CL2 out of batch 500 and CL3 in, then marks CL1 transferred with success.
            service.RemoveControlLogEntriesFromBatch(500, "CL2");
            service.AddControlLogToBatch(new List<long> { third }, 500, ClaimTransferStatus.InBatch);
            service.UpdateControlLogStatus(first, ClaimTransferStatus.Transferred, CompletionStatus.Success);
            // The batch is not complete while CL3 is still in it unresolved.
            Assert.False(service.IsBatchComplete(500));
            Assert.True(service.DoMoreRecordsExist(first));
            // Marks CL3 in error and records the message as a claim event.
            service.SetControlLogInError("CL3", "Reserve missing", third);

            var log = store.ClaimTransferControlLogs;
            // The positions are CL1, CL2 and CL3. CL2 is back to its unbatched state, with no
            // completion status and no batch.
            Assert.Equal(new short[] { 5, 1, 5 }, log.Select(e => e.TransferStatus));
            Assert.Equal(new short?[] { 1, null, 6 }, log.Select(e => e.CompletionStatus));
            Assert.Equal(new long?[] { 500, null, 500 }, log.Select(e => e.BatchControlLogID));
            // With CL1 transferred and CL3 in error, batch 500 counts as complete and reports an
            // error level.
            Assert.True(service.IsBatchComplete(500));
            Assert.Equal((short)MessageLevel.Error, service.GetControlLogErrorLevel(500));
            var errorEvent = Assert.Single(store.ClaimEvents);
            Assert.Equal(("TRANSFERERROR", "Reserve missing"), (errorEvent.EventTypeCode, errorEvent.CustomText01));
        }

        [Fact]
        public void ClaimTransferRecovery()
        {
            var store = TestStore.Reset();
            var service = new TransferService();
            long first = service.AddControlLogRequest(1, "CL1", "Open", null, null);
            long second = service.AddControlLogRequest(1, "CL2", "Open", null, null);
            // Batch 600 has room for ten, so it takes both entries before they are marked errored.
            service.PrepareBatch(10, 600);
            service.UpdateControlLogStatusInString(new List<long> { first, second }, ClaimTransferStatus.ClaimError, CompletionStatus.Errored);

            // Resubmitting the batch returns every entry to InBatch.
            service.ReSubmitBatch(600);
            Assert.All(store.ClaimTransferControlLogs, e => Assert.Equal((short)ClaimTransferStatus.InBatch, e.TransferStatus));
            // CL1 is reset on its own and CL2 through the batch-wide reset, which leaves them in
            // different statuses but detaches both from the batch.
            service.ResetControlLogEntryFromBatch(first);
            service.ResetControlLogBatchUnprocessed(600);
            Assert.Equal(new short[] { 2, 1 }, store.ClaimTransferControlLogs.Select(e => e.TransferStatus));
            Assert.All(store.ClaimTransferControlLogs, e => Assert.Null(e.BatchControlLogID));

            // The copy is appended with a new id and the original's reference, using the given
            // status and completion.
            long copy = service.CopyControlLogRequest(second, ClaimTransferStatus.Pending, CompletionStatus.Processed);
            var copied = store.ClaimTransferControlLogs.Last();
            Assert.Equal((copy, "CL2", (short)2, (short?)4), (copied.ControlLogID, copied.Reference, copied.TransferStatus, copied.CompletionStatus));
            // An id that does not exist cannot be copied and faults.
            Assert.Throws<FaultException>(() => service.CopyControlLogRequest(12345, ClaimTransferStatus.Pending, CompletionStatus.Processed));
            // Without the claim no error event can be made, but the entry is marked first.
            Assert.Throws<FaultException>(() => service.SetControlLogInError("CL2", "x", second));
            // The second entry, CL2, keeps the ClaimError status even though the call faulted.
            Assert.Equal((short)ClaimTransferStatus.ClaimError, store.ClaimTransferControlLogs[1].TransferStatus);
        }
    }
}
