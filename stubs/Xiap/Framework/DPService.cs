// Stand-in for the platform's document processing: documents of a business component (policy
// or claim) created in a business transaction with their control logs, external files stored
// against a control log, and the requests the document production makes on control logs. All
// work is on the store's records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Framework.BusinessTransaction;
using Xiap.Framework.Security;
using Xiap.Metadata.Data;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework
{
    public interface IDocument
    {
    }
}

namespace Xiap.Framework.Common
{
    public interface IDocumentManagementHandler
    {
        /// <summary>The content stored at the URL; the caller closes the stream.</summary>
        Stream GetDocument(string url);
    }

    [StandInFor(typeof(IDocumentManagementHandler))]
    public class DocumentManagementHandler : IDocumentManagementHandler
    {
        public Stream GetDocument(string url)
        {
            var stored = Store.Current.StoredDocuments.LastOrDefault(d => d.Url == url);
            if (stored == null)
            {
                throw new FileNotFoundException("No document is stored at " + url, url);
            }

            return new MemoryStream(stored.Content ?? new byte[0], false);
        }
    }
}

namespace Xiap.Framework.DPService
{
    /// <summary>A new document of a business component, with the control logs and files added to it.</summary>
    public abstract class BusinessDocument : IDocument, IDocumentData
    {
        protected BusinessDocument(Document record)
        {
            Record = record;
        }

        public Document Record { get; }

        internal List<DocumentControlLog> NewLogs { get; } = new List<DocumentControlLog>();

        internal List<StoredDocument> NewFiles { get; } = new List<StoredDocument>();

        public long? WriteBackDocumentID
        {
            get { return Record.WriteBackDocumentID; }
            set { Record.WriteBackDocumentID = value; }
        }

        public DocumentControlLog AddNewDocumentControlLog(string documentName, StaticValues.DocumentStatus status, long? documentSizeKB)
        {
            var log = new DocumentControlLog
            {
                DocumentControlLogID = Store.Current.NextId(),
                DocumentID = Record.DocumentID,
                DocumentName = documentName,
                DocumentStatus = (byte)status,
                DocumentSizeKB = documentSizeKB
            };
            NewLogs.Add(log);
            return log;
        }
    }

    /// <summary>Creates a document; Complete() writes it with its logs and files.</summary>
    public class DocumentTransaction : StandInTransaction
    {
        private readonly BusinessDocument document;

        public DocumentTransaction(BusinessDocument document)
            : base(NewReference())
        {
            this.document = document;
        }

        public override object Component => document;

        protected override void Write(Store store)
        {
            store.Documents.Add(document.Record);
            store.DocumentControlLogs.AddRange(document.NewLogs);
            store.StoredDocuments.AddRange(document.NewFiles);
        }
    }

    public static class ProductDocuments
    {
        /// <summary>The ID of the product document with that reference; throws when there is none.</summary>
        public static long Find(string productDocumentReference)
        {
            var product = Store.Current.ProductDocuments.FirstOrDefault(p => p.ProductDocumentReference == productDocumentReference);
            if (product == null)
            {
                throw new InvalidOperationException(string.Format("No product document {0}", productDocumentReference));
            }

            return product.ProductDocumentID;
        }
    }

    public static class DocumentHandler
    {
        /// <summary>
        /// Stores the content as the file of the document's latest new control log, at the URL
        /// "reference/documentName" (the log's folder becomes the reference). Returns the URL.
        /// </summary>
        public static string ProcessExternalDocument(byte[] content, IDocument document, string documentName, string reference)
        {
            var log = (document as BusinessDocument)?.NewLogs.LastOrDefault();
            if (log == null)
            {
                throw new InvalidOperationException("The document has no control log to store its file against");
            }

            log.Folder = reference;
            string url = reference + "/" + documentName;
            ((BusinessDocument)document).NewFiles.Add(new StoredDocument { DocumentControlLogID = log.DocumentControlLogID, Url = url, Content = content });
            return url;
        }
    }

    public static class DPRequestHandler
    {
        /// <summary>
        /// Produces the document of the log: the log is filed under the claim detail reference when
        /// there is one, else under the reference, and marked Completed.
        /// </summary>
        public static void ProcessDocument(long documentControlLogId, string reference, string claimDetailReference)
        {
            Change(documentControlLogId, log =>
            {
                log.Folder = claimDetailReference ?? reference;
                log.DocumentStatus = (byte)StaticValues.DocumentStatus.Completed;
            });
        }

        public static void UpdateDocumentControlLog(long documentControlLogId, StaticValues.DocumentStatus status)
        {
            Change(documentControlLogId, log => log.DocumentStatus = (byte)status);
        }

        /// <summary>Copies the members the data sets onto its log.</summary>
        public static void UpdateDocumentControlLogData(DocumentControlLogData data)
        {
            Change(data.DocumentControlLogID, log =>
            {
                log.DocumentStatus = data.DocumentStatus ?? log.DocumentStatus;
                log.Folder = data.Folder ?? log.Folder;
                log.DocumentName = data.DocumentName ?? log.DocumentName;
                log.UrlReplyAddress = data.UrlReplyAddress ?? log.UrlReplyAddress;
                log.DocumentFinalizationAction = data.DocumentFinalizationAction ?? log.DocumentFinalizationAction;
            });
        }

        public static void AddDocumentControlLogError(long documentControlLogId, StaticValues.MessageLevel level, string message, string messageAlias)
        {
            Change(documentControlLogId, log => Store.Current.DocumentControlLogErrors.Add(new DocumentControlLogError
            {
                DocumentControlLogErrorID = Store.Current.NextId(),
                DocumentControlLogID = documentControlLogId,
                MessageLevel = (short)level,
                Message = message,
                MessageAlias = messageAlias
            }));
        }

        /// <summary>The batch's first log still Created, which becomes Queued; 0 when there is none.</summary>
        public static long GetNextDocumentControlLogIDFromBatch(long batchControlLogId)
        {
            var next = Store.Current.DocumentControlLogs.Where(l => l.BatchControlLogID == batchControlLogId && l.DocumentStatus == (byte)StaticValues.DocumentStatus.Created)
                .OrderBy(l => l.DocumentControlLogID).FirstOrDefault();
            if (next == null)
            {
                return 0;
            }

            UpdateDocumentControlLog(next.DocumentControlLogID, StaticValues.DocumentStatus.Queued);
            return next.DocumentControlLogID;
        }

        /// <summary>Sends the log's finished document to the user; false when it is not finished.</summary>
        public static bool SendEmail(long documentControlLogId, string userIdentity)
        {
            var user = XiapSecurity.GetUser(userIdentity);
            var log = Find(documentControlLogId);
            var finished = new[] { StaticValues.DocumentStatus.Completed, StaticValues.DocumentStatus.SucceededWithWarnings, StaticValues.DocumentStatus.Complete };
            if (!finished.Contains((StaticValues.DocumentStatus)log.DocumentStatus))
            {
                return false;
            }

            Change(documentControlLogId, l => Store.Current.SentDocumentEmails.Add(new SentDocumentEmail { DocumentControlLogID = l.DocumentControlLogID, UserName = user.UserName }));
            return true;
        }

        private static DocumentControlLog Find(long documentControlLogId)
        {
            var log = Store.Current.DocumentControlLogs.FirstOrDefault(l => l.DocumentControlLogID == documentControlLogId);
            if (log == null)
            {
                throw new InvalidOperationException(string.Format("No document control log {0}", documentControlLogId));
            }

            return log;
        }

        private static void Change(long documentControlLogId, Action<DocumentControlLog> change)
        {
            var store = Store.Current;
            lock (store)
            {
                change(Find(documentControlLogId));
            }

            Store.Commit();
        }
    }

    [DataContract]
    public class DocumentLogInfo
    {
        [DataMember] public bool IsCreationNotifiedByEmail { get; set; }
        [DataMember] public bool IsPreparationNotifiedByEmail { get; set; }
        [DataMember] public bool IsTaskCreatedOnPreparation { get; set; }
        [DataMember] public bool IsEmailSentAutomaticallyOnCreation { get; set; }
        [DataMember] public string Folder { get; set; }
        [DataMember] public string DocumentName { get; set; }
        [DataMember] public string UrlReplyAddress { get; set; }
        [DataMember] public string NextMetadataDocumentReference { get; set; }
        [DataMember] public StaticValues.DocumentStatus DocumentStatus { get; set; }
        [DataMember] public StaticValues.DocumentLevel DocumentLevel { get; set; }
        [DataMember] public StaticValues.CreationEventTriggerType? CreationEventTriggerType { get; set; }
        [DataMember] public long ClaimDetailID { get; set; }
        [DataMember] public long DistributionEventID { get; set; }
        [DataMember] public long CreationEventID { get; set; }
    }

    public interface ICustomDocumentLogInfoUpdater
    {
        void UpdateDocumentLogInfo(DocumentLogInfo info, Document document);
    }

    /// <summary>The installation's rule: a log without a folder is filed under its policy or claim reference.</summary>
    [StandInFor(typeof(ICustomDocumentLogInfoUpdater))]
    public class CustomDocumentLogInfoUpdater : ICustomDocumentLogInfoUpdater
    {
        public void UpdateDocumentLogInfo(DocumentLogInfo info, Document document)
        {
            if (string.IsNullOrEmpty(info.Folder))
            {
                info.Folder = Store.Current.Headers.FirstOrDefault(h => h.HeaderID == document.HeaderID)?.HeaderReference
                    ?? Store.Current.ClaimHeaders.FirstOrDefault(c => c.ClaimHeaderID == document.ClaimHeaderID)?.ClaimReference;
            }
        }
    }
}
