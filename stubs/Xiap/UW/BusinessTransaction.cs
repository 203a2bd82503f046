// Stand-in for the platform's underwriting business transactions. An amendment works on a copy
// of the stored header and writes it back on Complete(); a deletion removes the header with its
// versions and links; a renewal makes a new header (with a version for the next period) that
// Complete() stores with a Renewal link from the old header to the new. The arguments the
// project passes as null or as fixed flags are options the stand-in does not use.
using System;
using System.Linq;
using Xiap.Framework.BusinessTransaction;
using Xiap.Framework.DPService;
using Xiap.Metadata.Data;
using Xiap.Framework.ProcessHandling;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;

namespace Xiap.UW.BusinessTransaction
{
    public interface IUWBusinessTransaction : IBusinessTransaction
    {
        Header Header { get; }
        UWContext UWContext { get; }
    }

    public class UWContext
    {
        public Header HeaderComponent { get; internal set; }
    }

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

        public static IUWBusinessTransaction AmendSubmission(string headerReference, bool option)
        {
            return new AmendHeaderTransaction(Find(headerReference, StaticValues.UnderwritingStage.Submission));
        }

        public static IUWBusinessTransaction AmendQuote(string headerReference, bool option)
        {
            return new AmendHeaderTransaction(Find(headerReference, StaticValues.UnderwritingStage.Quote));
        }

        public static IUWBusinessTransaction AmendPolicy(string headerReference, bool option)
        {
            return new AmendHeaderTransaction(Find(headerReference, StaticValues.UnderwritingStage.Policy));
        }

        public static IUWBusinessTransaction DeletePolicy(string headerReference, bool option)
        {
            return new DeleteHeaderTransaction(Find(headerReference, StaticValues.UnderwritingStage.Policy));
        }

        public static IUWBusinessTransaction RenewSubmission(string headerReference, string option1, string option2, string option3)
        {
            return new RenewHeaderTransaction(Find(headerReference, StaticValues.UnderwritingStage.Submission));
        }

        public static IUWBusinessTransaction RenewQuote(string headerReference, string option1, string option2, string option3)
        {
            return new RenewHeaderTransaction(Find(headerReference, StaticValues.UnderwritingStage.Quote));
        }

        public static IUWBusinessTransaction RenewPolicy(string headerReference, string option1, string option2, bool option3, string option4, string option5, bool option6, bool option7)
        {
            return new RenewHeaderTransaction(Find(headerReference, StaticValues.UnderwritingStage.Policy));
        }

        /// <summary>The stored header with the reference at the stage; throws when there is none.</summary>
        internal static Header Find(string headerReference, StaticValues.UnderwritingStage stage)
        {
            var header = Store.Current.Headers.FirstOrDefault(h => h.HeaderReference == headerReference && h.UnderwritingStage == (short)stage);
            if (header == null)
            {
                throw new InvalidOperationException(string.Format("No {0} with reference '{1}'", stage, headerReference));
            }

            return header;
        }
    }

    internal abstract class HeaderTransaction : StandInTransaction, IUWBusinessTransaction
    {
        protected HeaderTransaction(Header header)
            : base(header.HeaderReference)
        {
            Header = header;
            UWContext = new UWContext { HeaderComponent = header };
        }

        public Header Header { get; }

        public UWContext UWContext { get; }

        public override object Component => Header;
    }

    internal class AmendHeaderTransaction : HeaderTransaction
    {
        private readonly Header stored;

        public AmendHeaderTransaction(Header stored)
            : base(stored.Copy())
        {
            this.stored = stored;
        }

        protected override void Write(Store store)
        {
            var header = store.Headers.First(h => h.HeaderID == stored.HeaderID);
            foreach (var property in typeof(Header).GetProperties().Where(p => p.CanWrite))
            {
                property.SetValue(header, property.GetValue(Header));
            }
        }
    }

    internal class DeleteHeaderTransaction : HeaderTransaction
    {
        public DeleteHeaderTransaction(Header stored)
            : base(stored.Copy())
        {
        }

        protected override void Write(Store store)
        {
            long id = Header.HeaderID;
            store.Headers.RemoveAll(h => h.HeaderID == id);
            store.HeaderVersions.RemoveAll(v => v.HeaderID == id);
            store.HeaderToHeaderLinks.RemoveAll(l => l.HeaderIDFrom == id || l.HeaderIDTo == id);
        }
    }

    internal class RenewHeaderTransaction : HeaderTransaction
    {
        private readonly Header source;

        public RenewHeaderTransaction(Header source)
            : base(new Header
            {
                HeaderReference = source.HeaderReference + "-R" + Store.Current.NextId(),
                ProductVersionID = source.ProductVersionID,
                UnderwritingStage = source.UnderwritingStage,
                HeaderStatusCode = source.HeaderStatusCode,
                RenewalProcessType = source.RenewalProcessType
            })
        {
            this.source = source;
        }

        /// <summary>A header is renewed once.</summary>
        protected override void Validate(ProcessResultsCollection results)
        {
            if (source.HeaderToHeaderLinkFroms.Any(l => l.HeaderLinkType == (short)StaticValues.LinkTypeValues.Renewal))
            {
                results.Add(new ProcessResult(source, null, ErrorSeverity.Validation, "HEADER_ALREADY_RENEWED", source.HeaderReference));
            }
        }

        protected override void Write(Store store)
        {
            Header.HeaderID = store.NextId();
            store.Headers.Add(Header);
            var version = source.GetLatestVersion();
            if (version != null)
            {
                var period = version.ExpiryDate - version.InceptionDate;
                store.HeaderVersions.Add(new HeaderVersion
                {
                    HeaderVersionID = store.NextId(),
                    HeaderID = Header.HeaderID,
                    IsLatestVersion = true,
                    InceptionDate = version.ExpiryDate,
                    ExpiryDate = version.ExpiryDate + period
                });
            }

            store.HeaderToHeaderLinks.Add(new HeaderToHeaderLink
            {
                HeaderToHeaderLinkID = store.NextId(),
                HeaderIDFrom = source.HeaderID,
                HeaderIDTo = Header.HeaderID,
                HeaderLinkType = (short)StaticValues.LinkTypeValues.Renewal
            });
        }
    }
}
