/*
 * Tests the document service's uploads, retrieval and write-back records against a store that
 * Reset fills with a policy, a claim, two write-back documents and product document PD. Each
 * upload resolves a product document and a policy or claim reference, then adds a document, a
 * control log and a stored file. The stored file's URL is built from the policy or claim reference
 * and the file name. Uploads by market reference first match a write-back document and record its
 * id, and unknown references fault without storing anything.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using TeldeLix.Document;
using Xiap.Claims.BusinessComponent;
using Xiap.Claims.Data;
using Xiap.Metadata.Data;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;
using Xunit;

namespace TeldeLix.Tests
{
    public class DocumentTests
    {
        /// <summary>Policy P1 (UMR B1), claim C1 (UCR U1) with write-back document E1 (ID 90), policy write-back document E2 (ID 91), product document PD.</summary>
        private static Store Reset()
        {
            var store = TestStore.Reset();
            store.ProductDocuments.Add(new ProductDocument { ProductDocumentID = 70, ProductDocumentReference = "PD" });
            store.Headers.Add(new Header { HeaderID = 10, HeaderReference = "P1", InsuranceMarketHeaderReference = "B1" });
            store.HeaderVersions.Add(new HeaderVersion { HeaderVersionID = 11, HeaderID = 10, IsLatestVersion = true });
            store.ClaimHeaders.Add(new ClaimHeader { ClaimHeaderID = 20, ClaimReference = "C1", InsuranceMarketClaimHeaderReference = "U1" });
            store.WriteBackClaimHeaders.Add(new WriteBackClaimHeader { WriteBackClaimHeaderID = 21, ClaimHeaderID = 20 });
            // Document E1 belongs to claim 20 through write-back claim header 21, so uploads by
            // the claim's market reference U1 find it by its ECF id.
            store.WriteBackDocuments.Add(new WriteBackDocument { WriteBackDocumentID = 90, WriteBackClaimHeaderID = 21, ECFDocumentID = "E1", DocumentName = "claim.pdf" });
            // The policy's write-back document is found by the market reference B1 together with
            // the document reference R2.
            store.WriteBackDocuments.Add(new WriteBackDocument { WriteBackDocumentID = 91, UniqueMarketReference = "B1", DocumentReference = "R2", DocumentName = "slip.pdf" });
            return store;
        }

        /// <summary>
        /// Builds length bytes that count up and wrap after 255, so a content comparison also
        /// catches bytes in the wrong order.
        /// </summary>
        private static byte[] Bytes(int length) => Enumerable.Range(0, length).Select(i => (byte)i).ToArray();

        [Fact]
        public void UploadUWDocumentStoresTheFileUnderThePolicyAndGetDocumentReturnsIt()
        {
            var store = Reset();
            var service = new DocumentService();

            // The name contains : and ?, which the log keeps as given but the stored file's URL
            // leaves out.
            service.UploadUWDocument(Bytes(1500), "re:port?.pdf", "PD", "P1");

            var document = Assert.Single(store.Documents);
            Assert.Equal(10, document.HeaderID);
            Assert.Equal(70, document.ProductDocumentID);
            var log = Assert.Single(store.DocumentControlLogs);
            // Size is 1500 bytes, about 1.46 KB, recorded as 2, which shows rounding up; the
            // status starts as NotFound and the folder is the policy reference.
            Assert.Equal(("re:port?.pdf", (byte)StaticValues.DocumentStatus.NotFound, (long?)2, "P1"), (log.DocumentName, log.DocumentStatus, log.DocumentSizeKB, log.Folder));
            Assert.Equal("P1/report.pdf", Assert.Single(store.StoredDocuments).Url);
            using (var stream = new MemoryStream())
            {
                // The URL recorded for the stored file is what GetDocument takes to return the
                // same bytes.
                service.GetDocument("P1/report.pdf").CopyTo(stream);
                Assert.Equal(Bytes(1500), stream.ToArray());
            }
        }

        [Fact]
        public void UploadClaimDocumentStoresTheFileUnderTheClaimAndUnknownReferencesStoreNothing()
        {
            var store = Reset();
            var service = new DocumentService();

            service.UploadClaimDocument(new byte[0], "notes.txt", "PD", "C1");

            Assert.Equal(20, Assert.Single(store.Documents).ClaimHeaderID);
            // A zero-byte file gets no size at all rather than 0.
            Assert.Null(Assert.Single(store.DocumentControlLogs).DocumentSizeKB);
            // An unknown claim reference gives a fault with the Sender code.
            Assert.Equal("Sender", Assert.Throws<FaultException>(() => service.UploadClaimDocument(Bytes(1), "a.txt", "PD", "C9")).Code.Name);
            Assert.Throws<FaultException>(() => service.UploadUWDocument(Bytes(1), "a.txt", "NOPE", "P1"));
            // Neither failed upload added a document.
            Assert.Single(store.Documents);
            Assert.Throws<FileNotFoundException>(() => service.GetDocument("P1/a.txt"));
            Assert.Throws<System.ArgumentException>(() => service.GetDocument(""));
        }

        [Fact]
        public void UploadByUcrAddsAccessPartiesOnceAndUploadsTheWriteBackDocumentOnce()
        {
            var store = Reset();
            var service = new DocumentService();
            var data = new WriteBackDocumentData { ECFDocumentID = "E1", DocumentName = "scan.pdf", WriteBackDocumentAccessParties = new List<WriteBackDocumentAccessPartyData> { new WriteBackDocumentAccessPartyData { PartyCode = "L1", PartyRole = "Lead" } } };

            // The same upload is sent twice with the same data to show that it is idempotent.
            service.UploadClaimDocumentByInsuranceMarketClaimReference(Bytes(10), data, "PD", "U1");
            service.UploadClaimDocumentByInsuranceMarketClaimReference(Bytes(10), data, "PD", "U1");

            // The matched write-back document's id is written back into the data object passed in.
            Assert.Equal(90, data.WriteBackDocumentID);
            Assert.Equal("L1", Assert.Single(store.WriteBackDocumentAccessParties).PartyCode);
            var document = Assert.Single(store.Documents);
            Assert.Equal((20L, 90L), (document.ClaimHeaderID.Value, document.WriteBackDocumentID.Value));
            // The stored name is the name from the data with the write-back id before the
            // extension, under the claim folder C1; only one file and one document result from the
            // two calls.
            Assert.Equal("C1/scan_90.pdf", Assert.Single(store.StoredDocuments).Url);
            Assert.Throws<FaultException>(() => service.UploadClaimDocumentByInsuranceMarketClaimReference(Bytes(1), data, "PD", "U9"));
        }

        [Fact]
        public void UploadByUmrUploadsThePolicyWriteBackDocumentAndFaultsWhenNoneMatches()
        {
            var store = Reset();
            var service = new DocumentService();

            // R2 under B1 matches write-back document 91, and the folder comes from the policy
            // whose market reference is B1.
            service.UploadUwDocumentByUniqueMarketReference(Bytes(3), new WriteBackDocumentData { DocumentReference = "R2", UniqueMarketReference = "B1" }, "PD", "B1");

            Assert.Equal(91, Assert.Single(store.Documents).WriteBackDocumentID);
            Assert.Equal("P1/slip_91.pdf", Assert.Single(store.StoredDocuments).Url);
            Assert.Contains("could not be found", Assert.Throws<FaultException>(() => service.UploadUwDocumentByUniqueMarketReference(Bytes(3), new WriteBackDocumentData { DocumentReference = "R9", UniqueMarketReference = "B1" }, "PD", "B1")).Message);
            // A market reference that matches no policy faults as well.
            Assert.Throws<FaultException>(() => service.UploadUwDocumentByUniqueMarketReference(Bytes(3), new WriteBackDocumentData { DocumentReference = "R2" }, "PD", "B9"));
        }

        [Fact]
        public void CreateWritebackDocumentRecordSavesThePolicyDocumentAndNeedsAUmr()
        {
            var store = Reset();
            var data = new WriteBackDocumentData { ECFDocumentID = "E3", DocumentName = "wording.pdf", UniqueMarketReference = "B1", WriteBackDocumentAccessParties = new List<WriteBackDocumentAccessPartyData> { new WriteBackDocumentAccessPartyData { PartyCode = "F1" } } };

            new DocumentService().CreateWritebackDocumentRecord(data, "U1", "T-7");

            var created = store.WriteBackDocuments.Single(d => d.ECFDocumentID == "E3");
            // The new record keeps the market reference, the claim reference and the transaction
            // reference, and its new id is written back into the data.
            Assert.Equal(("B1", "U1", "T-7", created.WriteBackDocumentID), (created.UniqueMarketReference, created.UniqueClaimReference, created.TransactionReference, data.WriteBackDocumentID.Value));
            Assert.Equal("F1", Assert.Single(created.WriteBackDocumentAccessParties).PartyCode);
            // An empty market reference is rejected with an ArgumentException.
            Assert.Throws<System.ArgumentException>(() => new DocumentService().CreateWritebackDocumentRecord(new WriteBackDocumentData { UniqueMarketReference = "" }, "U1", "T-8"));
        }
    }
}
