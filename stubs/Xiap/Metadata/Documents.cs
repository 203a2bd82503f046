// Stand-in for the platform's document records: documents (of a policy, claim, name usage or
// ledger account), their control logs (one per production or upload, with its status, errors and
// stored file), product documents and events, and ledger account document attachments. All are
// records of the store; navigation properties are computed from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Metadata.BusinessComponent;
using Xiap.StandIn;

namespace Xiap.Metadata.Data
{
    public interface IDocumentData
    {
        long? WriteBackDocumentID { get; set; }
    }

    [DataContract(Namespace = "")]
    public class Document
    {
        [DataMember] public long DocumentID { get; set; }
        [DataMember] public long? HeaderID { get; set; }
        [DataMember] public long? ClaimHeaderID { get; set; }
        [DataMember] public long? ClaimDetailID { get; set; }
        [DataMember] public long? ProductDocumentID { get; set; }
        [DataMember] public long? NameUsageTypeDocumentID { get; set; }
        [DataMember] public long? LedgerAccountDocumentID { get; set; }
        [DataMember] public long? WriteBackDocumentID { get; set; }

        public ProductDocument ProductDocument => Store.Current.ProductDocuments.FirstOrDefault(p => p.ProductDocumentID == ProductDocumentID);

        public NameUsageTypeDocument InternalNameUsageTypeDocument => Store.Current.NameUsageTypeDocuments.FirstOrDefault(p => p.NameUsageTypeDocumentID == NameUsageTypeDocumentID);

        public LedgerAccountDocument InternalLedgerAccountDocument => Store.Current.LedgerAccountDocuments.FirstOrDefault(p => p.LedgerAccountDocumentID == LedgerAccountDocumentID);
    }

    [DataContract(Namespace = "")]
    public class DocumentControlLog
    {
        [DataMember] public long DocumentControlLogID { get; set; }
        [DataMember] public long DocumentID { get; set; }
        [DataMember] public long? BatchControlLogID { get; set; }
        [DataMember] public byte DocumentStatus { get; set; }
        [DataMember] public string Folder { get; set; }
        [DataMember] public string DocumentName { get; set; }
        [DataMember] public string UrlReplyAddress { get; set; }
        [DataMember] public short? DocumentFinalizationAction { get; set; }
        [DataMember] public long? DocumentSizeKB { get; set; }

        public Document Document => Store.Current.Documents.FirstOrDefault(d => d.DocumentID == DocumentID);

        public BatchControlLog BatchControlLog => Store.Current.BatchControlLogs.FirstOrDefault(b => b.BatchControlLogID == BatchControlLogID);
    }

    [DataContract(Namespace = "")]
    public class DocumentControlLogError
    {
        [DataMember] public long DocumentControlLogErrorID { get; set; }
        [DataMember] public long DocumentControlLogID { get; set; }
        [DataMember] public short MessageLevel { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public string MessageAlias { get; set; }
    }

    /// <summary>The file stored for a control log, found by its URL.</summary>
    [DataContract(Namespace = "")]
    public class StoredDocument
    {
        [DataMember] public long DocumentControlLogID { get; set; }
        [DataMember] public string Url { get; set; }
        [DataMember] public byte[] Content { get; set; }
    }

    [DataContract(Namespace = "")]
    public class SentDocumentEmail
    {
        [DataMember] public long DocumentControlLogID { get; set; }
        [DataMember] public string UserName { get; set; }
    }

    /// <summary>A change to a control log: the members that are set replace the log's.</summary>
    [DataContract]
    public class DocumentControlLogData
    {
        [DataMember] public long DocumentControlLogID { get; set; }
        [DataMember] public byte? DocumentStatus { get; set; }
        [DataMember] public string Folder { get; set; }
        [DataMember] public string DocumentName { get; set; }
        [DataMember] public string UrlReplyAddress { get; set; }
        [DataMember] public short? DocumentFinalizationAction { get; set; }
    }

    [DataContract(Namespace = "")]
    public class ProductEvent
    {
        [DataMember] public long ProductEventID { get; set; }
    }

    public class EntityKeyMember
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }

    public class EntityKey
    {
        public EntityKeyMember[] EntityKeyValues { get; set; }
    }

    /// <summary>A reference to a related record by its key, whether loaded or not.</summary>
    public class EntityReference
    {
        public EntityKey EntityKey { get; set; }
    }

    [DataContract(Namespace = "")]
    public class ProductDocument
    {
        [DataMember] public long ProductDocumentID { get; set; }
        [DataMember] public string ProductDocumentReference { get; set; }
        [DataMember] public bool? IsCreationNotifiedByEmail { get; set; }
        [DataMember] public bool? IsPreparationNotifiedByEmail { get; set; }
        [DataMember] public bool? IsTaskCreatedOnPreparation { get; set; }
        [DataMember] public bool? IsEmailSentAutomaticallyOnCreation { get; set; }
        [DataMember] public short DocumentLevel { get; set; }
        [DataMember] public short? CreationEventTriggerType { get; set; }
        [DataMember] public long? DistributionEventID { get; set; }
        /// <summary>The creation event.</summary>
        [DataMember] public long? ProductEventID { get; set; }

        public ProductEvent DistributionEvent => Store.Current.ProductEvents.FirstOrDefault(e => e.ProductEventID == DistributionEventID);

        public EntityReference ProductEventReference => new EntityReference
        {
            EntityKey = ProductEventID == null ? null : new EntityKey { EntityKeyValues = new[] { new EntityKeyMember { Key = "ProductEventID", Value = ProductEventID.Value } } }
        };
    }

    [DataContract(Namespace = "")]
    public class NameUsageTypeDocument
    {
        [DataMember] public long NameUsageTypeDocumentID { get; set; }
        [DataMember] public bool? IsCreationNotifiedByEmail { get; set; }
        [DataMember] public bool? IsPreparationNotifiedByEmail { get; set; }
        [DataMember] public bool? IsTaskCreatedOnPreparation { get; set; }
        [DataMember] public bool? IsEmailSentAutomaticallyOnCreation { get; set; }
        [DataMember] public short DocumentLevel { get; set; }
    }

    [DataContract(Namespace = "")]
    public class LedgerAccountDocument
    {
        [DataMember] public long LedgerAccountDocumentID { get; set; }
        [DataMember] public string LedgerAccountTypeDocumentReference { get; set; }
        [DataMember] public bool? IsCreationNotifiedByEmail { get; set; }
        [DataMember] public bool? IsPreparationNotifiedByEmail { get; set; }
        [DataMember] public bool? IsTaskCreatedOnPreparation { get; set; }
        [DataMember] public bool? IsEmailSentAutomaticallyOnCreation { get; set; }
        [DataMember] public short DocumentLevel { get; set; }
    }

    /// <summary>Links a ledger account document (the attachment) to the document that follows it.</summary>
    [DataContract(Namespace = "")]
    public class LedgerAccountDocumentAttachment
    {
        [DataMember] public long AttachmentLedgerAccountDocumentID { get; set; }
        [DataMember] public long LedgerAccountDocumentID { get; set; }

        public LedgerAccountDocument InternalLedgerAccountDocumentAttachment => Store.Current.LedgerAccountDocuments.FirstOrDefault(d => d.LedgerAccountDocumentID == AttachmentLedgerAccountDocumentID);

        public LedgerAccountDocument InternalLedgerAccountDocument => Store.Current.LedgerAccountDocuments.FirstOrDefault(d => d.LedgerAccountDocumentID == LedgerAccountDocumentID);
    }
}
