// Stand-in for the platform's underwriting: policy documents and the business transaction that
// creates one.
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
    /// <summary>A new document of a policy.</summary>
    public class UwDocument : BusinessDocument
    {
        public UwDocument(Document record)
            : base(record)
        {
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

