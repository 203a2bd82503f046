/*
 * Exercises PolicyService lookups against two kinds of fixture: entity graphs added to the
 * in-memory store from TestStore.Reset, and rows inserted into a SQLite file through Sql for the
 * queries that read tables directly. Helpers build headers, products, sections and reinsurance
 * attachments, each with one latest version, so a test adds only the rows that separate its cases.
 * Most tests seed cases that pass or fail one filter at a time, then assert the service's result
 * for each. Invalid requests go through Refused, which expects exactly
 * FaultException<RequestFault>; other failures use ThrowsAny or a specific exception type.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using TeldeLix.Common;
using TeldeLix.Underwriting;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework.Common.CurrencyService;
using Xiap.Framework.Common.Statistics;
using Xiap.InsuranceDirectory.BusinessComponent;
using Xiap.Metadata.BusinessComponent;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;
using Xiap.UW.BusinessLogic;
using Xunit;
using Level = Xiap.Metadata.Data.Enums.StaticValues.PolicyLinkLevel;
using SV = Xiap.Metadata.Data.Enums.StaticValues;

namespace TeldeLix.Tests
{
    public class PolicyServiceTests
    {
        /// <summary>
        /// All fixture dates fall in 2026; Jun1 is the transaction date that decides which
        /// attachment and participation versions are in force.
        /// </summary>
        private static readonly DateTime Jun1 = D(6, 1);

        private static DateTime D(int month, int day) => new DateTime(2026, month, day);

        /// <summary>Runs each statement on the SQLite file after emptying the service's tables.</summary>
        private static void Sql(params string[] statements)
        {
            // Every table the tests below insert into is listed, so no SQL rows carry over from
            // one test to the next.
            var tables = new[] { "Uw.Header", "Uw.HeaderVersion", "Uw.HeaderToHeaderLink", "Uw.UwNameInvolvement", "Uw.Terms", "Uw.TermsVersion", "Code.AccCompanyVersion", "Code.AccCompanyNames", "Code.AccCompanyCurrency", "Code.AccCompanyBankAccount", "Code.InsuranceMarketMemberCompany", "Acc.LedgerItem", "Stats.StatisticsHeader", "Common.GenericDataItem", "Code.GenericDataTypeVersion" };
            TestStore.Sql(tables, statements);
        }

        /// <summary>
        /// Assert.Throws matches the exact type, so a FaultException without the RequestFault
        /// detail fails this check.
        /// </summary>
        private static void Refused(Action call) => Assert.Throws<FaultException<RequestFault>>(call);

        private static GetMatchingPolicyIdentifierRequest Match(string reference, string umr = null) => new GetMatchingPolicyIdentifierRequest { PolicyReference = reference, UMR = umr };

        private static MatchingBureauReferenceRequest Bureau(string reference, uint line) => new MatchingBureauReferenceRequest { BureauReference = reference, SyndicateLineNumber = line };

        /// <summary>
        /// Direction and product sit on the header while categories and the lineslip earning method
        /// sit on its single latest version, so the classification tests depend on the service
        /// reading that latest version.
        /// </summary>
        private static Header AddHeader(Store store, string reference, short? inwardsOutwards = null, short? inwardsCategory = null, short? outwardsCategory = null, short? earningMethod = null, long? productVersionID = null)
        {
            var header = new Header { HeaderID = store.NextId(), HeaderReference = reference, InwardsOutwards = inwardsOutwards, ProductVersionID = productVersionID };
            store.Headers.Add(header);
            store.HeaderVersions.Add(new HeaderVersion { HeaderVersionID = store.NextId(), HeaderID = header.HeaderID, IsLatestVersion = true, InwardsHeaderCategory = inwardsCategory, OutwardsHeaderCategory = outwardsCategory, LineslipBinderEarningMethod = earningMethod });
            return header;
        }

        /// <summary>
        /// The instalment pattern id is the product version id plus 1000, so product version 5 gets
        /// pattern 1005. allowedLevel sets at most one of the two manual attachment flags, and null
        /// leaves both false.
        /// </summary>
        private static long AddProduct(Store store, string code, bool withPattern, Level? allowedLevel)
        {
            long id = store.NextId();
            store.ProductVersions.Add(new ProductVersion { ProductVersionID = id, ProductCode = code });
            if (withPattern)
            {
                store.ProductInstalmentPatterns.Add(new ProductInstalmentPattern { ProductInstalmentPatternID = id + 1000, ProductVersionID = id });
            }

            store.ProductPremiumTransactions.Add(new ProductPremiumTransaction
            {
                ProductVersionID = id,
                IsManualPremiumAttachmentAtSectionLevelAllowed = allowedLevel == Level.Section,
                IsManualPremiumAttachmentAtSectionDetailLevelAllowed = allowedLevel == Level.SectionDetail
            });
            return id;
        }

        /// <summary>
        /// The sub-section type is the section type plus 1, so section A has sub-section A1;
        /// section and detail each get one latest version.
        /// </summary>
        private static (Section Section, SectionDetail Detail) AddSection(Store store, Header header, string type)
        {
            var section = new Section { SectionID = store.NextId(), HeaderID = header.HeaderID, SectionTypeCode = type, SubSectionTypeCode = type + "1" };
            var detail = new SectionDetail { SectionDetailID = store.NextId(), SectionID = section.SectionID };
            store.Sections.Add(section);
            store.SectionVersions.Add(new SectionVersion { SectionVersionID = store.NextId(), SectionID = section.SectionID, IsLatestVersion = true });
            store.SectionDetails.Add(detail);
            store.SectionDetailVersions.Add(new SectionDetailVersion { SectionDetailVersionID = store.NextId(), SectionDetailID = detail.SectionDetailID, IsLatestVersion = true });
            return (section, detail);
        }

        /// <summary>
        /// Outwards section and detail version ids are fixed at 901 and 902, which the manual
        /// premium test adds as real versions; the attachment and its version both run from 1
        /// January to end.
        /// </summary>
        private static RIAttachment Attach(Store store, Header inwards, Header outwards, Level level, Section section, short outwardLevel, DateTime end)
        {
            var attachment = new RIAttachment
            {
                RIAttachmentID = store.NextId(), AttachmentLevel = (short)level, InwardsHeaderID = inwards.HeaderID, InwardsSectionID = section?.SectionID,
                OutwardAttachmentLevel = outwardLevel, OutwardsHeaderVersionID = outwards.LatestHeaderVersion.HeaderVersionID, OutwardsSectionVersionID = 901, OutwardsSectionDetailVersionID = 902
            };
            store.RIAttachments.Add(attachment);
            store.RIAttachmentVersions.Add(new RIAttachmentVersion
            {
                RIAttachmentVersionID = store.NextId(), RIAttachmentID = attachment.RIAttachmentID, IsLatestVersion = true,
                VersionStartDate = D(1, 1), VersionEndDate = end, RIAttachmentStartDate = D(1, 1), RIAttachmentEndDate = end
            });
            return attachment;
        }

        [Fact]
        public void MatchingFindsPoliciesByReferenceOrUmrWithTheirLineslipPlace()
        {
            TestStore.Reset();
            // Header 1 links to header 2 with type 3 and to header 4 with type 1; only the type 3
            // link makes DEC1 a declaration of MST1, so DEC2 has no master. The third header
            // column is what UMR matches (UMR3 finds STD1) and what comes back as IMHR (B1D for
            // DEC1).
            Sql("INSERT INTO Uw.Header VALUES (1, 'MST1', 'B1M', 1), (2, 'DEC1', 'B1D', NULL), (3, 'STD1', 'UMR3', NULL), (4, 'DEC2', NULL, NULL)",
                "INSERT INTO Uw.HeaderVersion VALUES (11, 1, 0, 2), (12, 1, 1, 1)",
                "INSERT INTO Uw.HeaderToHeaderLink VALUES (21, 1, 2, 3), (22, 1, 4, 1)");
            var service = new PolicyService();

            var declaration = Assert.Single(service.GetMatchingPolicyIdentifier(Match("DEC1")).Result);
            // DEC1 is a declaration, not a standard policy, and MasterEarning is true for it
            // through its master MST1.
            Assert.Equal((2L, "B1D", true, false, false, true), (declaration.PolicyHeaderID, declaration.IMHR, declaration.IsDeclaration, declaration.IsMaster, declaration.IsStandardPolicy, declaration.MasterEarning));
            var standard = Assert.Single(service.GetMatchingPolicyIdentifier(Match("", "UMR3")).Result);
            Assert.Equal(("STD1", 3L, true, false), (standard.PolicyReference, standard.PolicyHeaderID, standard.IsStandardPolicy, standard.MasterEarning));
            // Reference and UMR together return both matches, MST1 by reference and STD1 by UMR,
            // in that order.
            var both = service.GetMatchingPolicyIdentifier(Match("MST1", "UMR3")).Result;
            Assert.Equal(new[] { "MST1", "STD1" }, both.Select(r => r.PolicyReference));
            Assert.True(both[0].IsMaster && both[0].MasterEarning && !both[0].IsStandardPolicy);
            // A null reference with an unknown UMR is a valid request with an empty result; only a
            // blank reference with an empty UMR is refused.
            Assert.Empty(service.GetMatchingPolicyIdentifier(Match(null, "NONE")).Result);
            Refused(() => service.GetMatchingPolicyIdentifier(Match(" ", "")));

            var master = Assert.Single(service.GetLineslipMasterPolicyIdentifierFromDeclaration(Match("DEC1")).Result);
            Assert.Equal(("MST1", 1L), (master.PolicyReference, master.PolicyHeaderID));
            Assert.Empty(service.GetLineslipMasterPolicyIdentifierFromDeclaration(Match("DEC2")).Result);
            // The master lookup needs a policy reference; a UMR alone, even one that matches DEC1,
            // is refused.
            Refused(() => service.GetLineslipMasterPolicyIdentifierFromDeclaration(Match(null, "B1D")));
        }

        [Fact]
        public void VerifyMatchedHeaderNeedsTheReferenceToResolveToTheSameHeader()
        {
            var store = TestStore.Reset();
            var header = AddHeader(store, "POL1");
            var service = new PolicyService();

            Assert.True(service.VerifyMatchedHeader(new VerifyMatchedHeaderRequest { HeaderID = header.HeaderID, HeaderReference = "POL1" }).Verified);
            // POL1 resolves to its own id, so any other id fails verification; a request with no
            // HeaderID is refused.
            Assert.False(service.VerifyMatchedHeader(new VerifyMatchedHeaderRequest { HeaderID = header.HeaderID + 1, HeaderReference = "POL1" }).Verified);
            Refused(() => service.VerifyMatchedHeader(new VerifyMatchedHeaderRequest { HeaderReference = "POL1" }));
        }

        [Fact]
        public void LineslipEarningChecksFollowTheMasterDeclarationsLink()
        {
            var store = TestStore.Reset();
            // LS1 is a lineslip whose own earning method is Master, so it counts as a master with
            // no link.
            var lineslip = AddHeader(store, "LS1", earningMethod: (short)SV.LineslipBinderEarningMethod.Master);
            lineslip.ProductCategory = (short)SV.ProductCategory.Lineslip;
            var masterEarning = AddHeader(store, "M1", earningMethod: (short)SV.LineslipBinderEarningMethod.Master);
            var declarationEarning = AddHeader(store, "M2", earningMethod: (short)SV.LineslipBinderEarningMethod.Declaration);
            var underMaster = AddHeader(store, "D1");
            var underDeclaration = AddHeader(store, "D2");
            var otherLink = AddHeader(store, "D3");
            // D1 and D2 hang under M1 and M2 by link type 3; D3 hangs under M1 by type 1, which
            // both checks ignore, so D3 is false for both.
            store.AddLink(masterEarning, underMaster, 3);
            store.AddLink(declarationEarning, underDeclaration, 3);
            store.AddLink(masterEarning, otherLink, 1);
            var service = new PolicyService();

            // D1 follows its link to M1 with Master earning and D2 to M2 with Declaration earning;
            // each check is true only for the earning method it names.
            Assert.Equal(new[] { true, true, false, false }, new[] { "LS1", "D1", "D2", "D3" }.Select(service.IsMasterOrMasterEarningDeclaration));
            Assert.Equal(new[] { false, false, true, false }, new[] { "LS1", "D1", "D2", "D3" }.Select(service.IsDeclarationEarningDeclaration));
            Refused(() => service.IsMasterOrMasterEarningDeclaration("NONE"));
            Refused(() => service.IsDeclarationEarningDeclaration("NONE"));
        }

        [Fact]
        public void PoliciesAreClassifiedByDirectionAndCategory()
        {
            var store = TestStore.Reset();
            short inwards = (short)SV.InwardsOutwards.Inwards, outwards = (short)SV.InwardsOutwards.Outwards;
            var fac = AddHeader(store, "FAC", outwards, outwardsCategory: (short)SV.OutwardsHeaderCategory_FacultativeNonProportionalClaims.FacultativeNonProportionalClaims).HeaderID;
            var treaty = AddHeader(store, "TRT", outwards, outwardsCategory: (short)SV.OutwardsHeaderCategory_TreatyProportionalPremium.TreatyProportionalPremium).HeaderID;
            // INT carries an outwards treaty proportional category but is inwards, so the outwards
            // checks reject it by direction while the inwards check accepts its TreatyCasual_Quota
            // category; INO's category 99 matches nothing.
            var inwardsTreaty = AddHeader(store, "INT", inwards, (short)SV.InwardsHeaderCategory.TreatyCasual_Quota, (short)SV.OutwardsHeaderCategory_TreatyProportionalPremium.TreatyProportionalPremium).HeaderID;
            var inwardsOther = AddHeader(store, "INO", inwards, 99).HeaderID;
            var service = new PolicyService();

            Assert.Equal(new[] { true, false, false }, new[] { fac, treaty, inwardsTreaty }.Select(service.IsOutwardsFacNonFacility));
            Assert.Equal(new[] { false, true, false }, new[] { fac, treaty, inwardsTreaty }.Select(service.IsOutwardsTreatyProportional));
            Assert.Equal(new[] { false, true, false }, new[] { treaty, inwardsTreaty, inwardsOther }.Select(service.IsInwardsProportionalTreaty));
            // Unknown header ids fault in all three checks, but only the inwards check uses the
            // RequestFault detail type.
            Assert.ThrowsAny<FaultException>(() => service.IsOutwardsFacNonFacility(-1));
            Assert.ThrowsAny<FaultException>(() => service.IsOutwardsTreatyProportional(-1));
            Refused(() => service.IsInwardsProportionalTreaty(-1));
        }

        [Fact]
        public void MarketIdentifiersComeFromTheLatestCompanyOfEachInvolvedName()
        {
            var store = TestStore.Reset();
            // Rows read as id, contract, name and involvement type: contract 7 has names 101 and
            // 102 as type 2 and 103 as type 5; the contract 8 row never appears in contract 7
            // results.
            Sql("INSERT INTO Uw.UwNameInvolvement VALUES (1, 7, 101, 2), (2, 7, 102, 2), (3, 7, 103, 5), (4, 8, 101, 5)");
            store.Names.AddRange(new[] { 101L, 102L, 103L }.Select(id => new Name { NameID = id }));
            store.CompanyDetailVersions.Add(new CompanyDetailVersion { NameID = 101, IsLatestVersion = false, InsuranceMarketIdentifierMain = "OLD" });
            store.CompanyDetailVersions.Add(new CompanyDetailVersion { NameID = 101, IsLatestVersion = true, InsuranceMarketIdentifierMain = "M1", InsuranceMarketIdentifierAlternative = "A1" });
            store.CompanyDetailVersions.Add(new CompanyDetailVersion { NameID = 103, IsLatestVersion = true, InsuranceMarketIdentifierMain = "M3" });
            store.Terms.Add(new Terms { TermsID = 70, HeaderID = 7, PremiumProcessingTypeCode = "PPT" });
            store.PremiumProcessingTypes.Add(new PremiumProcessingType { Code = "PPT", PremiumAccountToName = 5 });
            var service = new PolicyService();

            var entry = Assert.Single(service.GetInsuranceMarketIdentifiers(new NameKeyRequest { ContractID = 7, NameInvolvementType = 2 }).NameKeys);
            // Name 102 has no company detail version and is dropped; 101 returns its latest
            // version's identifiers M1 and A1, not the older OLD.
            Assert.Equal(((short)2, "M1", "A1"), (entry.NameInvolvementType, entry.MarketIdentifierMain, entry.MarketIdentifierAlternative));
            var request = new NameKeyRequest { ContractID = 7, NameInvolvementType = 2 };
            // The account-to query follows header 7's terms to processing type PPT, whose
            // PremiumAccountToName 5 replaces the involvement type, returning name 103's M3; the
            // request object is left holding type 5.
            entry = Assert.Single(service.GetAccountToInsuranceMarketIdentifiers(request).NameKeys);
            Assert.Equal(((short)5, "M3", (short)5), (entry.NameInvolvementType, entry.MarketIdentifierMain, request.NameInvolvementType));
            // A contract with no involvements gives an empty list; a missing ContractID is
            // refused.
            Assert.Empty(service.GetInsuranceMarketIdentifiers(new NameKeyRequest { ContractID = 9, NameInvolvementType = 2 }).NameKeys);
            Refused(() => service.GetInsuranceMarketIdentifiers(new NameKeyRequest { NameInvolvementType = 2 }));
        }

        [Fact]
        public void AccountingCompanyLookupsReadTheCompanyTables()
        {
            TestStore.Reset();
            // Terms 50 of header 5 has two versions, and the one with last column 1 points at
            // company version 32, so CO1 is returned rather than OLD; of CO1's two name rows the
            // one keyed 1 supplies the description.
            Sql("INSERT INTO Uw.Header VALUES (5, 'POL5', NULL, NULL)",
                "INSERT INTO Uw.Terms VALUES (50, 5)",
                "INSERT INTO Uw.TermsVersion VALUES (500, 50, 31, 0), (501, 50, 32, 1)",
                "INSERT INTO Code.AccCompanyVersion VALUES (31, 'OLD', NULL, NULL), (32, 'CO1', 'RCP', 'PAY'), (33, 'CO2', NULL, NULL)",
                "INSERT INTO Code.AccCompanyNames VALUES ('OLD', 1, 'Old company'), ('CO1', 1, 'Company one'), ('CO1', 2, 'Compagnie un')",
                "INSERT INTO Code.AccCompanyCurrency VALUES (32, 'GBP', 1), (32, 'EUR', 0)",
                "INSERT INTO Code.AccCompanyBankAccount VALUES (41, 32, 0), (42, 32, 1)",
                "INSERT INTO Code.InsuranceMarketMemberCompany VALUES ('1234', 32), ('5678', 33)");
            var service = new PolicyService();

            var company = Assert.Single(service.GetCompanyNameFromHeaderID(new GetCompanyNameRequest { PolicyHeaderID = 5 }).Result);
            Assert.Equal((32L, "Company one"), (company.AccCompanyVersionID, company.CompanyDescription));
            // A header with no terms gives an empty result rather than a fault.
            Assert.Empty(service.GetCompanyNameFromHeaderID(new GetCompanyNameRequest { PolicyHeaderID = 6 }).Result);
            Refused(() => service.GetCompanyNameFromHeaderID(new GetCompanyNameRequest()));

            Assert.True(service.DoesCompanyAccountingCurrencyExist(new CompanyAccountingCurrencyExistsRequest { AccCompanyVersionID = 32, CurrencyCode = "GBP" }));
            // Both currencies are linked to version 32; only GBP, whose flag column is 1, counts
            // as an accounting currency.
            Assert.False(service.DoesCompanyAccountingCurrencyExist(new CompanyAccountingCurrencyExistsRequest { AccCompanyVersionID = 32, CurrencyCode = "EUR" }));
            Refused(() => service.DoesCompanyAccountingCurrencyExist(new CompanyAccountingCurrencyExistsRequest()));

            var properties = service.GetMemberCompanyProperties("1234");
            // Member 1234 maps to version 32; of its bank accounts 41 with flag 0 and 42 with flag
            // 1, 42 is returned. Member 5678 maps to CO2, which has no journal types or bank
            // account, so those come back null.
            Assert.Equal(("CO1", 32L, "RCP", "PAY", 42L), (properties.AccCompanyCode, properties.AccCompanyVersionID.Value, properties.DefaultJournalTypeCodeForReceipt, properties.DefaultJournalTypeCodeForPayment, properties.AccCompanyBankAccountID.Value));
            properties = service.GetMemberCompanyProperties("5678");
            Assert.Equal(("CO2", 33L, null, null), (properties.AccCompanyCode, properties.AccCompanyVersionID.Value, properties.DefaultJournalTypeCodeForReceipt, properties.AccCompanyBankAccountID));
            // An unknown member gives properties with a null code rather than a fault; a blank
            // member is refused.
            Assert.Null(service.GetMemberCompanyProperties("0000").AccCompanyCode);
            Refused(() => service.GetMemberCompanyProperties(" "));
        }

        [Fact]
        public void BureauReferenceCountsOnlySettledItemsOfTheSyndicateLine()
        {
            TestStore.Reset();
            // Ledger items reach data items through statistics headers: BUR1 leads to statistics
            // header 100, then key 10, then the data item of type 1 with value 1234.
            Sql("INSERT INTO Code.GenericDataTypeVersion VALUES (1, 'X-MPLUSMT1'), (2, 'X-OTHER')",
                "INSERT INTO Common.GenericDataItem VALUES (1, 10, 1, 1234), (2, 20, 2, 5678), (3, 30, 1, 5678)",
                "INSERT INTO Stats.StatisticsHeader VALUES (100, 10), (200, 20), (300, 30)",
                "INSERT INTO Acc.LedgerItem VALUES (1, 3, 'BUR1', 100), (2, 4, 'BUR2', 200), (3, 1, 'BUR3', 300)");
            var service = new PolicyService();

            Assert.True(service.IsBureauReferenceProcessed(Bureau("BUR1", 1234)));
            Assert.False(service.IsBureauReferenceProcessed(Bureau("BUR1", 5678)));
            Assert.False(service.IsBureauReferenceProcessed(Bureau("BUR2", 5678)));
            Assert.False(service.IsBureauReferenceProcessed(Bureau("BUR3", 5678)));
            Refused(() => service.IsBureauReferenceProcessed(Bureau("", 0)));
        }

        [Fact]
        public void ManualPremiumAttachmentsResolveEachInDateAttachmentToTheProductLevel()
        {
            var store = TestStore.Reset();
            var outwards = AddHeader(store, "RI1", (short)SV.InwardsOutwards.Outwards);
            // Versions 901 and 902 exist so that the fixed outwards ids set by Attach resolve.
            store.SectionVersions.Add(new SectionVersion { SectionVersionID = 901 });
            store.SectionDetailVersions.Add(new SectionDetailVersion { SectionDetailVersionID = 902 });
            store.ParticipationGroups.Add(new ParticipationGroup { ParticipationGroupID = 80, HeaderID = outwards.HeaderID });
            // Participation group version 81 ends 31 March and 82 starts 1 April, so at Jun1
            // version 82 is in force.
            store.ParticipationGroupVersions.Add(new ParticipationGroupVersion { ParticipationGroupVersionID = 81, ParticipationGroupID = 80, VersionEndDate = D(3, 31) });
            store.ParticipationGroupVersions.Add(new ParticipationGroupVersion { ParticipationGroupVersionID = 82, ParticipationGroupID = 80, VersionStartDate = D(4, 1) });
            // IN1's product allows attachment at section detail level, IN2's at section level, and
            // IN3's product has no instalment pattern and no allowed level.
            var sectionLevel = AddHeader(store, "IN1", (short)SV.InwardsOutwards.Inwards, productVersionID: AddProduct(store, "P1", true, Level.SectionDetail));
            var (section, detail) = AddSection(store, sectionLevel, "A");
            var headerLevel = AddHeader(store, "IN2", productVersionID: AddProduct(store, "P2", true, Level.Section));
            var (firstSection, _) = AddSection(store, headerLevel, "B");
            AddSection(store, headerLevel, "C");
            var noPattern = AddHeader(store, "IN3", productVersionID: AddProduct(store, "P3", false, null));
            var a1 = Attach(store, sectionLevel, outwards, Level.Section, section, (short)SV.RIAttachmentLevel.SectionDetail, D(12, 31));
            Attach(store, headerLevel, outwards, Level.Header, null, (short)SV.RIAttachmentLevel.Header, Jun1);
            Attach(store, noPattern, outwards, Level.Header, null, (short)SV.RIAttachmentLevel.Header, Jun1);
            // This second IN1 attachment ends 31 May, before Jun1, and is left out, while the IN2
            // and IN3 attachments ending on Jun1 itself are kept, so the end date is inclusive.
            Attach(store, sectionLevel, outwards, Level.Section, section, (short)SV.RIAttachmentLevel.Section, D(5, 31));
            var service = new PolicyService();

            var response = service.GetManualPremiumAttachmentsForPolicy(new GetManualPremiumAttachmentsForPolicyRequest { OutwardsHeaderReference = "RI1", TransactionDate = Jun1 });

            // One result comes back per in-date attachment, ordered by inwards reference.
            Assert.Equal(new[] { "IN1", "IN2", "IN3" }, response.Result.Select(r => r.InwardsHeaderReference));
            var full = response.Result[0];
            Assert.True(full.IsValid);
            // IN1's section-level attachment is carried down to its product's SectionDetail level:
            // section A, sub-section A1, participation version 82, and coverage version 0.
            Assert.Equal(("P1", Level.SectionDetail, "A", "A1", a1.LatestRIAttachmentVersion.RIAttachmentVersionID, 82L), (full.InwardsHeaderProductCode, full.InwardsPremiumAttachmentLevel, full.InwardsSectionTypeCode, full.InwardsSubSectionTypeCode, full.RIAttachmentVersionID, full.OutwardsParticipationGroupVersionID));
            Assert.Equal((section.LatestSectionVersion.SectionVersionID, detail.SectionDetailID, detail.LatestSectionDetailVersion.SectionDetailVersionID, 0L), (full.InwardsSectionVersionID, full.InwardsSectionDetailID, full.InwardsSectionDetailVersionID, full.InwardsCoverageVersionID));
            Assert.Equal((SV.RIAttachmentLevel.SectionDetail, outwards.LatestHeaderVersion.HeaderVersionID, 901L, 902L), (full.OutwardsRIAttachmentLinkLevel, full.OutwardsHeaderVersionID, full.OutwardsSectionVersionID, full.OutwardsSectionDetailVersionID));
            Assert.Equal(sectionLevel.GetProduct().InstalmentPatterns.Single().ProductInstalmentPatternID, full.InwardsProductInstalmentPatternID);
            // A header-level attachment walks down from the header to the product's level.
            var walked = response.Result[1];
            Assert.True(walked.IsValid);
            // IN2 attaches at header level and walks down only to its first section B, since its
            // product allows section level; the detail and outwards section version ids stay 0.
            Assert.Equal(("B", firstSection.LatestSectionVersion.SectionVersionID, 0L, 0L), (walked.InwardsSectionTypeCode, walked.InwardsSectionVersionID, walked.OutwardsSectionVersionID, walked.InwardsSectionDetailVersionID));
            var placeholder = response.Result[2];
            // IN3 cannot be resolved, so it comes back invalid while keeping its header id and
            // header levels.
            Assert.Equal((false, noPattern.HeaderID, Level.Header, SV.RIAttachmentLevel.Header), (placeholder.IsValid, placeholder.InwardsHeaderID, placeholder.InwardsPremiumAttachmentLevel, placeholder.OutwardsRIAttachmentLinkLevel));
            // WriteObject throws if any type in the response cannot be serialized by
            // DataContractSerializer, so this guards the response contract.
            new DataContractSerializer(typeof(GetManualPremiumAttachmentsForPolicyResponse)).WriteObject(new MemoryStream(), response);

            // IN1 is inwards and no attachment names it as outwards, so the result is empty rather
            // than a fault; an unknown reference faults and a missing one is refused.
            Assert.Empty(service.GetManualPremiumAttachmentsForPolicy(new GetManualPremiumAttachmentsForPolicyRequest { OutwardsHeaderReference = "IN1", TransactionDate = Jun1 }).Result);
            Assert.ThrowsAny<FaultException>(() => service.GetManualPremiumAttachmentsForPolicy(new GetManualPremiumAttachmentsForPolicyRequest { OutwardsHeaderReference = "NONE" }));
            Refused(() => service.GetManualPremiumAttachmentsForPolicy(new GetManualPremiumAttachmentsForPolicyRequest()));
        }

        [Fact]
        public void StatisticsForReversalAreTheOpenItemsWhoseTotalMatchesTheRequest()
        {
            var store = TestStore.Reset();
            var treaty = AddHeader(store, "TRT1", (short)SV.InwardsOutwards.Outwards, outwardsCategory: (short)SV.OutwardsHeaderCategory_TreatyProportionalClaims.TreatyProportionalClaims);
            treaty.LatestHeaderVersion.InceptionDate = D(1, 1);
            var fac = AddHeader(store, "FAC1", (short)SV.InwardsOutwards.Outwards, outwardsCategory: (short)SV.OutwardsHeaderCategory_FacultativeProportionalPremium.FacultativeProportionalPremium);
            long version = treaty.LatestHeaderVersion.HeaderVersionID;
            // Frequency 4's mnemonic comes from set 289, giving Q, not set 6's X.
            store.StaticValueNames.Add(new StaticValueName { SetCode = 289, Code = 4, Mnemonic = "Q" });
            store.StaticValueNames.Add(new StaticValueName { SetCode = 6, Code = 4, Mnemonic = "X" });
            store.LedgerAccounts.Add(new LedgerAccount { LedgerAccountID = 60, InsuranceMarketMemberCompany = "1234" });
            // Both accounting currencies message in USD for member 1234, and USD converts to EUR
            // at 0.8.
            store.MessagingAccountingCurrencies.Add(new MessagingAccountingCurrency { InsuranceMarketMemberCompany = "1234", AccountingCurrencyCode = "USD", MessagingCurrencyCode = "USD" });
            store.MessagingAccountingCurrencies.Add(new MessagingAccountingCurrency { InsuranceMarketMemberCompany = "1234", AccountingCurrencyCode = "EUR", MessagingCurrencyCode = "USD" });
            store.ExchangeRates.Add(new ExchangeRate { FromCurrencyCode = "USD", ToCurrencyCode = "EUR", EffectiveDate = new DateTime(2025, 1, 1), Rate = 0.8m });
            store.StatisticsHeaders.AddRange(new[] { 11L, 12L, 13L }.Select(id => new StatisticsHeader { StatisticsHeaderID = id }));
            // Statistics 11 has open items 60 and 40 at section level, 12 has 5 on section detail
            // 72, and 13 has nothing open.
            foreach (var (open, sectionDetail, statistics) in new (decimal, long?, long)[] { (60m, null, 11), (40m, null, 11), (5m, 72, 12), (0m, null, 13) })
            {
                store.LedgerItems.Add(new LedgerItem
                {
                    LedgerItemID = store.NextId(), LedgerAccountID = 60, AccountingCurrencyCode = "USD", OriginalCurrencyCode = "GBP", HeaderVersionID = version, SectionVersionID = 71, SectionDetailVersionID = sectionDetail,
                    TreatyAccountPeriodYear = 2026, TreatyAccountPeriodFrequency = 4, TreatyAccountPeriodOrdinal = 2, CurrentOpenAmountAccounting = open, StatisticsHeaderID = statistics
                });
            }

            StatisticsRetrievalRequest Request(string reference, string currency, decimal amount, string member = "1234") => new StatisticsRetrievalRequest
            {
                HeaderReference = reference, HeaderVersionID = version, AccountingCurrencyCode = currency, AccountingCurrencyAmount = amount, OriginalCurrencyCode = "GBP", InsuranceMarketMemberCompany = member,
                TreatyAccountPeriodYear = 2026, TreatyAccountPeriodFrequency = 4, TreatyAccountPeriodOrdinal = 2, AttachmentLevel = Level.Section, SectionVersionID = 71, TransactionDate = Jun1
            };
            var service = new PolicyService();

            // At section level with section version 71 the open total is 60 + 40 = 100, leaving
            // out the detail item, and statistics 11 matches the requested 100 USD.
            var result = service.GetStatisticsForReversal(Request("TRT1", "USD", 100m));
            Assert.Equal(new[] { 11L }, result.StatisticsHeaders);
            Assert.Equal((100m, "USD", "Q"), (result.CriteriaTotalOpenAmountInAccountingCurrency.Value, result.CriteriaAccountingCurrencyCode, result.CriteriaTreatyAccountPeriodFrequencyMnemonic));
            // An EUR request of 80 is matched in USD: 100 USD at 0.8 gives 80 EUR, and the
            // criteria report USD.
            result = service.GetStatisticsForReversal(Request("TRT1", "EUR", 80m));
            Assert.Equal((1, "USD"), (result.StatisticsHeaders.Count, result.CriteriaAccountingCurrencyCode));
            // 99.99 matches no statistics total, but the criteria total stays 100 because it comes
            // from the items, not from the request.
            result = service.GetStatisticsForReversal(Request("TRT1", "USD", 99.99m));
            Assert.Equal((0, 100m), (result.StatisticsHeaders.Count, result.CriteriaTotalOpenAmountInAccountingCurrency.Value));
            var detailLevel = Request("TRT1", "USD", 5m);
            detailLevel.AttachmentLevel = Level.SectionDetail;
            detailLevel.SectionDetailVersionID = 72;
            // At detail level with detail version 72 only the 5 item counts, matching statistics
            // 12.
            Assert.Equal(new[] { 12L }, service.GetStatisticsForReversal(detailLevel).StatisticsHeaders);
            result = service.GetStatisticsForReversal(Request("TRT1", "USD", 100m, "9999"));
            // Member 9999 owns no ledger account, so there are no items and the total is null,
            // though the mnemonic is still found; FAC1's facultative category yields no headers
            // and no mnemonic.
            Assert.Equal((0, null, "Q"), (result.StatisticsHeaders.Count, result.CriteriaTotalOpenAmountInAccountingCurrency, result.CriteriaTreatyAccountPeriodFrequencyMnemonic));
            result = service.GetStatisticsForReversal(Request("FAC1", "USD", 100m));
            Assert.Equal((0, null), (result.StatisticsHeaders.Count, result.CriteriaTreatyAccountPeriodFrequencyMnemonic));
            Assert.ThrowsAny<FaultException>(() => service.GetStatisticsForReversal(Request("NONE", "USD", 100m)));
        }

        [Fact]
        public void EstimateDetailsFindTheEstimateOfTheErosionGroupOnTheFirstMatchingDate()
        {
            var store = TestStore.Reset();
            var header = AddHeader(store, "IN1");
            var (_, detail) = AddSection(store, header, "A");
            // The older detail version has no latest flag, yet ledger items on it still count
            // because they belong to the same section detail.
            long oldVersion = store.NextId(), latestVersion = detail.LatestSectionDetailVersion.SectionDetailVersionID;
            store.SectionDetailVersions.Add(new SectionDetailVersion { SectionDetailVersionID = oldVersion, SectionDetailID = detail.SectionDetailID });
            // EST and ACT share erosion group G1, so an ACT actual erodes EST estimates; OTH is in
            // G2.
            store.TransactionTypes.Add(new TransactionType { Code = "EST", PremiumEstimateErosionGroupCodeValue = "G1" });
            store.TransactionTypes.Add(new TransactionType { Code = "ACT", PremiumEstimateErosionGroupCodeValue = "G1" });
            store.TransactionTypes.Add(new TransactionType { Code = "OTH", PremiumEstimateErosionGroupCodeValue = "G2" });
            store.StatisticsHeaders.Add(new StatisticsHeader { StatisticsHeaderID = 21, TransactionTypeCode = "EST" });
            store.StatisticsHeaders.Add(new StatisticsHeader { StatisticsHeaderID = 22, TransactionTypeCode = "OTH" });
            // Statistics 21's amount group converts original to base by multiplying by 2.
            store.StatisticsAmountGroups.Add(new StatisticsAmountGroup { StatisticsHeaderID = 21, OriginalToBaseExchangeRateOperand = (short)SV.ExchangeRateOperand.Multiply, OriginalToBaseExchangeRate = 2m });
            var due = D(3, 31).AddHours(10.5);
            // Item 31 is GBP on the due date but its statistics type OTH is in the wrong group; 32
            // is GBP, in G1 and on the same date; 33 is in G1 but in USD, dated 31 days earlier on
            // 28 February.
            store.LedgerItems.Add(new LedgerItem { LedgerItemID = 31, IsEstimate = true, OriginalCurrencyCode = "GBP", SectionDetailVersionID = latestVersion, SettlementDueDate = due, ClosedAmountOriginal = 90m, StatisticsHeaderID = 22 });
            store.LedgerItems.Add(new LedgerItem { LedgerItemID = 32, IsEstimate = true, OriginalCurrencyCode = "GBP", SectionDetailVersionID = oldVersion, SettlementDueDate = due, ClosedAmountOriginal = 100m, StatisticsHeaderID = 21 });
            store.LedgerItems.Add(new LedgerItem { LedgerItemID = 33, IsEstimate = true, OriginalCurrencyCode = "USD", SectionDetailVersionID = oldVersion, SettlementDueDate = due.AddDays(-31), ClosedAmountOriginal = 70m, StatisticsHeaderID = 21 });
            // Search dates are date-only while the items fall at 10:30, so matching is by calendar
            // day; 28 February is tried first and finds only the USD item 33.
            var request = new GetEstimateDetailsRequest
            {
                PolicyAttachmentLevel = Level.SectionDetail, SectionDetailId = detail.SectionDetailID, OriginalCurrencyCode = "GBP", ActualTransactionTypeCode = "ACT",
                ActualAmountOriginalCcy = 130m, SearchDates = new[] { due.AddDays(-31).Date, due.Date }, ExchangeRateMode = GetEstimateExchangeRateMode.TransactionRate
            };
            var service = new PolicyService();

            var result = service.GetEstimateDetails(request);
            // At the transaction rate the difference is (130 - 100) x 2 = 60.
            Assert.Equal((32L, 100m, 60m), (result.LedgerItemId.Value, result.EstimateAmountOriginalCcy, result.DifferenceAmountBaseCcy));
            // Mode 0 still finds item 32 but reports a difference of 0.
            request.ExchangeRateMode = 0;
            result = service.GetEstimateDetails(request);
            Assert.Equal((32L, 0m), (result.LedgerItemId.Value, result.DifferenceAmountBaseCcy));
            request.OriginalCurrencyCode = "EUR";
            // No EUR estimate exists, so LedgerItemId is null; section level raises
            // InvalidOperationException.
            Assert.Null(service.GetEstimateDetails(request).LedgerItemId);
            request.PolicyAttachmentLevel = Level.Section;
            Assert.Throws<InvalidOperationException>(() => service.GetEstimateDetails(request));
        }

        [Fact]
        public void InstalmentPatternsAreTheSettlementLinksOnlyForClosedBasisPostings()
        {
            var store = TestStore.Reset();
            var header = AddHeader(store, "POL1");
            var terms = new Terms { TermsID = store.NextId(), HeaderID = header.HeaderID, StatisticsPostingFlag = (short)SV.StatisticsPostingFlag.PremiumNotPaidOnClosedBasisAtInceptionNoEstimatesNoIntroductoryState };
            store.Terms.Add(terms);
            // Pattern 41 is a latest lead link with details 411 and 412, 42 a latest settlement
            // link with detail 421, and 43 a lead link that is not latest; link ids are the
            // pattern id plus 100.
            foreach (var (pattern, type, latest, details) in new[] { (41L, SV.InstalmentPatternLinkType.Lead, true, 2), (42L, SV.InstalmentPatternLinkType.Settlement, true, 1), (43L, SV.InstalmentPatternLinkType.Lead, false, 1) })
            {
                store.InstalmentPatterns.Add(new InstalmentPattern { InstalmentPatternID = pattern, InstalmentPatternCode = "IP" + pattern });
                store.InstalmentPatternDetails.AddRange(Enumerable.Range(1, details).Select(n => new InstalmentPatternDetail { InstalmentPatternDetailID = pattern * 10 + n, InstalmentPatternID = pattern, InstalmentNumber = (short)n }));
                store.InstalmentPatternLinks.Add(new InstalmentPatternLink { InstalmentPatternLinkID = pattern + 100, HeaderID = header.HeaderID, InstalmentPatternLinkType = (short)type });
                store.InstalmentPatternLinkVersions.Add(new InstalmentPatternLinkVersion { InstalmentPatternLinkID = pattern + 100, InstalmentPatternID = pattern, IsLatestVersion = latest });
            }

            var service = new PolicyService();

            // The closed-basis posting flag makes the settlement pattern IP42 the answer.
            var settlement = Assert.Single(service.GetInstalmentPatterns(new GetInstalmentPatternsRequest { HeaderID = header.HeaderID }).InstalmentPatterns);
            Assert.Equal(("IP42", 421L), (settlement.InstalmentPatternCode, settlement.InstalmentPatternDetails.Single().InstalmentPatternDetailID));
            terms.StatisticsPostingFlag = null;
            // With no flag the latest lead pattern IP41 is returned with its details ordered 1
            // then 2; 43 is excluded as not latest.
            var lead = Assert.Single(service.GetInstalmentPatterns(new GetInstalmentPatternsRequest { HeaderID = header.HeaderID }).InstalmentPatterns);
            Assert.Equal("IP41", lead.InstalmentPatternCode);
            Assert.Equal(new short?[] { 1, 2 }, lead.InstalmentPatternDetails.Select(d => d.InstalmentNumber));
            // All links here are on the header, so asking for section detail 5 returns nothing.
            Assert.Empty(service.GetInstalmentPatterns(new GetInstalmentPatternsRequest { HeaderID = header.HeaderID, SectionDetailID = 5 }).InstalmentPatterns);
        }

        [Fact]
        public void PolicyDetailsSummariseTheLatestVersionsWithSigningOnRequest()
        {
            var store = TestStore.Reset();
            var header = AddHeader(store, "POL1", productVersionID: AddProduct(store, "PRD", true, null));
            header.UnderwritingStage = (short)SV.UnderwritingStage.Policy;
            header.InsuranceMarketHeaderReference = "B1";
            var version = header.LatestHeaderVersion;
            version.InceptionDate = D(1, 1);
            version.UnderwritingYear = 2026;
            // This older version with underwriting year 2025 is not latest and is ignored; the
            // details report 2026.
            store.HeaderVersions.Add(new HeaderVersion { HeaderVersionID = store.NextId(), HeaderID = header.HeaderID, UnderwritingYear = 2025 });
            store.Terms.Add(new Terms { TermsID = 90, HeaderID = header.HeaderID });
            store.TermsVersions.Add(new TermsVersion { TermsID = 90, IsLatestVersion = true, FirstStatementDate = D(2, 1) });
            store.ParticipationGroups.Add(new ParticipationGroup { ParticipationGroupID = 92, HeaderID = header.HeaderID });
            store.ParticipationGroupVersions.Add(new ParticipationGroupVersion { ParticipationGroupVersionID = 93, ParticipationGroupID = 92, IsLatestVersion = true });
            store.Participations.Add(new Participation { ParticipationGroupVersionID = 93, IsTopTier = false, SignedLinePercent = 1m });
            store.Participations.Add(new Participation { ParticipationGroupVersionID = 93, IsTopTier = true, SignedLinePercent = 12.5m, SignedOrderPercent = 50m });
            var service = new PolicyService();

            var details = service.GetPolicyDetails("POL1", true);
            Assert.Equal((header.HeaderID, "B1", "PRD", header.ProductVersionID.ToString(), "4"), (details.HeaderID, details.InsuranceMarketHeaderReference, details.ProductCode, details.ProductVersionID, details.ProductStage));
            // Dates come back as strings through Convert.ToString, and the unset expiry date
            // becomes an empty string.
            Assert.Equal((Convert.ToString(version.InceptionDate), "", (short?)2026, Convert.ToString(D(2, 1))), (details.InceptionDate, details.ExpiryDate, details.UnderwritingYear, details.FirstStatementDate));
            Assert.Equal((12.5m, 50m), (details.SignedLinePercent.Value, details.SignedOrderPercent.Value));
            details = service.GetPolicyDetails("POL1", false);
            // Without signing both percentages are null; an unknown reference is refused.
            Assert.Equal((null, null), (details.SignedLinePercent, details.SignedOrderPercent));
            Refused(() => service.GetPolicyDetails("NONE", false));
        }
    }
}
