/*
 * Tests NameInterfaceService creating and updating names from NameData,
 * InsuranceDirectoryService's usage check, and NameTransferService's control log and batch
 * handling. Broker builds a company name with one main address, one financial account and one BRK
 * usage for each reference passed, so tests vary the usages through its arguments. Refusal tests
 * check the fault message text and that the store holds no more than before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using TeldeLix.InsuranceDirectory;
using TeldeLix.NameTransfer;
using Xiap.Framework;
using Xiap.InsuranceDirectory.Data.DataContract;
using Xiap.StandIn;
using Xunit;
using static Xiap.Metadata.Data.Enums.StaticValues;

namespace TeldeLix.Tests
{
    public class NamesTests
    {
        /// <summary>
        /// With no arguments the usage list is empty, which UpdateName refuses with
        /// ApplicationException.
        /// </summary>
        private static NameData Broker(params string[] usageReferences)
        {
            return new NameData
            {
                ExternalReference = "EXT-1",
                CompanyDetailData = new CompanyDetailData { LegalName = "Harbour Brokers", InsuranceMarketIdentifierMain = "1234", InsuranceMarketIdentifierAlternative = "HBR" },
                NameUsages = usageReferences.Select(r => new NameUsageData { ExternalReference = r, NameUsageTypeCode = "BRK" }).ToList(),
                AddressData = new List<AddressData> { new AddressData { ExternalReference = "A1", AddressUsageTypeCode = "REG", IsMainAddress = true, AddressLine1 = "1 Quay", City = "Leith" } },
                NameFinancialAccounts = new List<NameFinancialAccountData> { new NameFinancialAccountData { ExternalReference = "F1", NameFinancialAccountTypeCode = "BANK" } }
            };
        }

        [Fact]
        public void CreateNameWritesTheNameAndItsComponents()
        {
            var store = TestStore.Reset();

            // Without dates in the data, the created rows are given StartOfTime and EndOfTime, and
            // the financial account EndOfTime.
            new NameInterfaceService().CreateName(Broker("U1"), NameType.Company, false);

            var name = Assert.Single(store.Names);
            Assert.Equal(("EXT-1", (short?)NameType.Company), (name.ExternalReference, name.NameType));
            var company = Assert.Single(store.CompanyDetailVersions);
            Assert.Equal((name.NameID, true, "Harbour Brokers", "1234"), (company.NameID, company.IsLatestVersion, company.LegalName, company.InsuranceMarketIdentifierMain));
            Assert.Equal((XiapConstants.StartOfTime, XiapConstants.EndOfTime), (company.VersionStartDate, company.VersionEndDate));
            var usage = Assert.Single(store.NameUsages);
            Assert.Equal(("U1", "BRK", XiapConstants.StartOfTime, XiapConstants.EndOfTime), (usage.ExternalReference, usage.NameUsageTypeCode, usage.StartDate, usage.EndDate));
            var link = Assert.Single(store.NameToAddresses);
            Assert.Equal(("A1", "REG", true, XiapConstants.StartOfTime), (link.ExternalReference, link.AddressUsageTypeCode, link.IsMainAddress, link.StartDate));
            Assert.Equal(("1 Quay", "Leith"), (Assert.Single(store.Addresses).AddressLine1, store.Addresses[0].City));
            // The link row points at the address row written with it.
            Assert.Equal(link.AddressID, store.Addresses[0].AddressID);
            Assert.Equal(("F1", "BANK", XiapConstants.EndOfTime), (store.NameFinancialAccounts[0].ExternalReference, store.NameFinancialAccounts[0].NameFinancialAccountTypeCode, store.NameFinancialAccounts[0].EndDate));

            // A person name writes a PersonDetailVersion with the same open-ended dates.
            new NameInterfaceService().CreateName(new NameData { ExternalReference = "EXT-2", PersonDetailData = new PersonDetailData { Surname = "Reid" } }, NameType.Person, true);
            var person = Assert.Single(store.PersonDetailVersions);
            Assert.Equal(("Reid", XiapConstants.StartOfTime, XiapConstants.EndOfTime), (person.Surname, person.VersionStartDate, person.VersionEndDate));
        }

        [Fact]
        public void CreateNameRefusals()
        {
            var store = TestStore.Reset();
            var service = new NameInterfaceService();
            var unreferenced = Broker("U1");
            // Blanking one component's reference is enough to refuse the whole name.
            unreferenced.AddressData[0].ExternalReference = "";

            Assert.Equal("Externalreference missing in one of the components", Assert.Throws<FaultException>(() => service.CreateName(unreferenced, NameType.Company, false)).Message);
            // A repeated usage reference is refused too, and neither refusal writes a name.
            Assert.Contains("Duplicate ExternalReferences found for NameUsage", Assert.Throws<FaultException>(() => service.CreateName(Broker("U1", "U1"), NameType.Company, false)).Message);
            Assert.Empty(store.Names);
            service.CreateName(Broker("U1"), NameType.Company, false);
            // Broker("U2") reuses EXT-1, so it is refused on the name's reference even though its
            // usages differ.
            Assert.Equal("Externalreference Already Exists", Assert.Throws<FaultException>(() => service.CreateName(Broker("U2"), NameType.Company, false)).Message);
            Assert.Single(store.Names);
        }

        [Fact]
        public void UpdateNameKeepsSentComponentsAndDeletesTheRest()
        {
            var store = TestStore.Reset();
            var service = new NameInterfaceService();
            service.CreateName(Broker("U1", "U2"), NameType.Company, false);
            // Ids recorded so that the test can show the name, the company version and the U2
            // usage are updated in place.
            long nameID = store.Names[0].NameID, companyID = store.CompanyDetailVersions[0].CompanyDetailVersionID;
            long kept = store.NameUsages.Single(u => u.ExternalReference == "U2").NameUsageID;

            // The update sends U2 and U3 but not U1, null addresses and accounts, and company data
            // holding only the main identifier.
            var update = Broker("U2", "U3");
            update.NameUsages[0].NameUsageTypeCode = "UWR";
            update.NameUsages[0].StartDate = new DateTime(2026, 1, 1);
            update.AddressData = null;
            update.NameFinancialAccounts = null;
            update.CompanyDetailData = new CompanyDetailData { InsuranceMarketIdentifierMain = "5678" };
            service.UpdateName(update, true);

            Assert.Equal(nameID, Assert.Single(store.Names).NameID);
            // U1 is deleted, U2 keeps its id with the new type and start date, and U3 is added as
            // a new usage.
            Assert.Equal(new[] { ("U2", "UWR", kept), ("U3", "BRK", 0L) }, store.NameUsages.Select(u => (u.ExternalReference, u.NameUsageTypeCode, u.ExternalReference == "U2" ? u.NameUsageID : 0L)));
            Assert.Equal(new DateTime(2026, 1, 1), store.NameUsages[0].StartDate);
            // Null address and account lists delete those rows.
            Assert.Empty(store.NameToAddresses);
            Assert.Empty(store.Addresses);
            Assert.Empty(store.NameFinancialAccounts);
            var company = Assert.Single(store.CompanyDetailVersions);
            // The company version keeps its id and legal name while its identifier becomes 5678,
            // so a field left unset does not overwrite the stored value.
            Assert.Equal((companyID, "5678", "Harbour Brokers"), (company.CompanyDetailVersionID, company.InsuranceMarketIdentifierMain, company.LegalName));
        }

        [Fact]
        public void UpdateNameRefusals()
        {
            var store = TestStore.Reset();
            var service = new NameInterfaceService();
            service.CreateName(Broker("U1"), NameType.Company, false);

            // An unknown external reference faults with not found, a missing one with the
            // missing-reference message, and an empty usage list throws ApplicationException; the
            // stored usage is untouched.
            Assert.Equal("Externalreference not Found", Assert.Throws<FaultException>(() => service.UpdateName(new NameData { ExternalReference = "EXT-9" }, false)).Message);
            Assert.Equal("Externalreference missing in one of the components", Assert.Throws<FaultException>(() => service.UpdateName(new NameData(), false)).Message);
            Assert.Throws<ApplicationException>(() => service.UpdateName(Broker(), false));
            Assert.Equal("U1", Assert.Single(store.NameUsages).ExternalReference);
        }

        [Fact]
        public void NameIsValidForAUsageInForce()
        {
            TestStore.Reset();
            var names = new NameInterfaceService();
            var directory = new InsuranceDirectoryService();
            var broker = Broker("U1", "U2");
            broker.NameUsages[1].NameUsageTypeCode = "UWR";
            // The UWR usage ended yesterday, so only BRK is in force.
            broker.NameUsages[1].EndDate = DateTime.Today.AddDays(-1);
            names.CreateName(broker, NameType.Company, false);

            // The name is found by its main and alternative identifiers; a wrong alternative
            // identifier fails.
            Assert.True(directory.IsNameValidForUsage("1234", "HBR", "BRK"));
            Assert.False(directory.IsNameValidForUsage("1234", "HBR", "UWR"));
            Assert.False(directory.IsNameValidForUsage("1234", "OTHER", "BRK"));

            // Clearing the end date and updating makes the UWR usage valid again.
            broker.NameUsages[1].EndDate = null;
            names.UpdateName(broker, false);
            Assert.True(directory.IsNameValidForUsage("1234", "HBR", "UWR"));
        }

        [Fact]
        public void NameTransferControlLogRunsABatchAndTakesBackChanges()
        {
            var store = TestStore.Reset();
            new NameInterfaceService().CreateName(Broker("U1"), NameType.Company, false);
            var name = store.Names[0];
            var service = new NameTransferService();
            // Two entries for user 77, one for a stored name and one for N-OTHER, which no name
            // has; only the stored name validates for transfer.
            long first = service.AddControlLogRequest(name.NameReference, 77);
            long second = service.AddControlLogRequest("N-OTHER", 77);

            Assert.True(service.ValidateNameForTransfer(name.NameReference));
            Assert.False(service.ValidateNameForTransfer("N-OTHER"));
            var batch = service.PrepareBatch(5, 700);
            // PrepareBatch(5, 700) puts both entries into batch 700 in creation order.
            Assert.Equal(new[] { (first, name.NameReference, 77L), (second, "N-OTHER", 77L) }, batch.Select(r => (r.NameTransferControlLogID, r.NameReference, r.UserID)));
            // DoMoreRecordsExist is false while both entries are batched and true once N-OTHER is
            // taken out of batch 700.
            Assert.False(service.DoMoreRecordsExist(first));
            service.RemoveControlLogEntriesFromBatch(700, "N-OTHER");
            Assert.True(service.DoMoreRecordsExist(first));

            var xml = new XmlDocument();
            xml.LoadXml($"<Name NameReference='{name.NameReference}'><NameUsage NameUsageID='{store.NameUsages[0].NameUsageID}'><NameUsageTypeCode>UWR</NameUsageTypeCode><EndDate>2027-06-30</EndDate></NameUsage></Name>");
            // The XML picks the usage by its id; its type and end date change, and TX-9 is
            // recorded on the first control log entry.
            service.UpdateName(xml.DocumentElement, "TX-9");
            Assert.Equal(("UWR", new DateTime(2027, 6, 30)), (store.NameUsages[0].NameUsageTypeCode, store.NameUsages[0].EndDate));
            Assert.Equal("TX-9", store.NameTransferControlLogs[0].TransactionID);
            xml.LoadXml($"<Name NameReference='{name.NameReference}'><NameUsage NameUsageID='1'><EndDate>2027-06-30</EndDate></NameUsage></Name>");
            // Usage id 1 faults for this name.
            Assert.Throws<FaultException>(() => service.UpdateName(xml.DocumentElement, "TX-10"));

            // Batch 700 is complete only after the name's entry gets a status, and
            // SucceededWithWarnings makes the batch error level Warning.
            Assert.False(service.IsBatchComplete(700));
            service.UpdateControlLogBatchStatus(name.NameReference, NameTransferStatus.Transferred, CompletionStatus.SucceededWithWarnings);
            Assert.True(service.IsBatchComplete(700));
            Assert.Equal((short)MessageLevel.Warning, service.GetControlLogErrorLevel(700));
            service.UpdateControlLogStatus(first, NameTransferStatus.NameError, CompletionStatus.Errored);
            // Resubmitting puts the errored entry back InBatch and clears its completion status.
            service.ReSubmitBatch(700);
            Assert.Equal(((short)NameTransferStatus.InBatch, (short?)null), (store.NameTransferControlLogs[0].TransferStatus, store.NameTransferControlLogs[0].CompletionStatus));
            service.AddControlLogToBatch(new List<long> { second }, 700, NameTransferStatus.InBatch);
            // Every entry in batch 700, including the one just added back, returns to Unprocessed
            // with no batch id.
            service.ResetControlLogBatchUnprocessed(700);
            Assert.All(store.NameTransferControlLogs, e => Assert.Equal(((short)NameTransferStatus.Unprocessed, (long?)null), (e.TransferStatus, e.BatchControlLogID)));
        }
    }
}
