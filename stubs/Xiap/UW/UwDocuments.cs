// Stand-in for the platform's underwriting: policy headers and their versions, policy documents,
// the business transaction that creates one, and the query reading them. Records of the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Framework;
using Xiap.Framework.BusinessTransaction;
using Xiap.Framework.DPService;
using Xiap.Metadata.Data;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;

namespace Xiap.UW.BusinessComponent
{
    [DataContract(Namespace = "")]
    public class Header
    {
        [DataMember] public long HeaderID { get; set; }
        [DataMember] public string HeaderReference { get; set; }
        /// <summary>The unique market reference (UMR).</summary>
        [DataMember] public string InsuranceMarketHeaderReference { get; set; }

        public IEnumerable<HeaderVersion> HeaderVersions => Store.Current.HeaderVersions.Where(v => v.HeaderID == HeaderID).ToList();
    }

    [DataContract(Namespace = "")]
    public class HeaderVersion
    {
        [DataMember] public long HeaderVersionID { get; set; }
        [DataMember] public long HeaderID { get; set; }
        [DataMember] public bool? IsLatestVersion { get; set; }

        public Header Header => Store.Current.Headers.FirstOrDefault(h => h.HeaderID == HeaderID);

        public string HeaderReference => Header?.HeaderReference;
    }

    /// <summary>A new document of a policy.</summary>
    public class UwDocument : BusinessDocument
    {
        public UwDocument(Document record)
            : base(record)
        {
        }
    }

    public interface IUnderwritingQuery
    {
        /// <summary>The latest version of the policy with that unique market reference; false when there is none.</summary>
        bool TryWriteBackFindPolicy(string umr, out HeaderVersion headerVersion);

        /// <summary>The control log of the policy document for the write-back document, or null.</summary>
        DocumentControlLog GetDocumentControlLogByWritebackDocumentID(long writeBackDocumentID);
    }

    [StandInFor(typeof(IUnderwritingQuery))]
    public class UnderwritingQuery : IUnderwritingQuery
    {
        public bool TryWriteBackFindPolicy(string umr, out HeaderVersion headerVersion)
        {
            var header = Store.Current.Headers.FirstOrDefault(h => !string.IsNullOrEmpty(umr) && h.InsuranceMarketHeaderReference == umr);
            headerVersion = header?.HeaderVersions.OrderByDescending(v => v.IsLatestVersion == true).ThenByDescending(v => v.HeaderVersionID).FirstOrDefault();
            return headerVersion != null;
        }

        public DocumentControlLog GetDocumentControlLogByWritebackDocumentID(long writeBackDocumentID)
        {
            return Store.Current.DocumentControlLogs.FirstOrDefault(l => l.Document != null && l.Document.HeaderID != null && l.Document.WriteBackDocumentID == writeBackDocumentID);
        }
    }
}

namespace Xiap.UW.BusinessTransaction
{
    public static class UWBusinessTransactionFactory
    {
        /// <summary>A transaction creating a document of the policy from the product document.</summary>
        public static IBusinessTransaction CreateDocument(string headerReference, bool isProduced, string productDocumentReference, long? headerVersionId, long? sectionId)
        {
            var header = Store.Current.Headers.FirstOrDefault(h => h.HeaderReference == headerReference);
            if (header == null)
            {
                throw new InvalidOperationException(string.Format("No policy {0}", headerReference));
            }

            var record = new Document { DocumentID = Store.Current.NextId(), HeaderID = header.HeaderID, ProductDocumentID = ProductDocuments.Find(productDocumentReference) };
            return new DocumentTransaction(new UwDocument(record));
        }
    }
}

namespace Xiap.UW.Data
{
    internal static class DocumentsNamespaceMarker
    {
    }
}
