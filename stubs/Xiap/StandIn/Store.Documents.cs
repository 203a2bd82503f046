// Stand-in for the platform's database: documents, their control logs, errors, stored files and
// sent e-mails, product documents and events, name usage and ledger account documents.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Metadata.Data;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<Document> documents;
        [DataMember] private List<DocumentControlLog> documentControlLogs;
        [DataMember] private List<DocumentControlLogError> documentControlLogErrors;
        [DataMember] private List<StoredDocument> storedDocuments;
        [DataMember] private List<SentDocumentEmail> sentDocumentEmails;
        [DataMember] private List<ProductDocument> productDocuments;
        [DataMember] private List<ProductEvent> productEvents;
        [DataMember] private List<NameUsageTypeDocument> nameUsageTypeDocuments;
        [DataMember] private List<LedgerAccountDocument> ledgerAccountDocuments;
        [DataMember] private List<LedgerAccountDocumentAttachment> ledgerAccountDocumentAttachments;

        public List<Document> Documents => Records(ref documents);
        public List<DocumentControlLog> DocumentControlLogs => Records(ref documentControlLogs);
        public List<DocumentControlLogError> DocumentControlLogErrors => Records(ref documentControlLogErrors);
        public List<StoredDocument> StoredDocuments => Records(ref storedDocuments);
        public List<SentDocumentEmail> SentDocumentEmails => Records(ref sentDocumentEmails);
        public List<ProductDocument> ProductDocuments => Records(ref productDocuments);
        public List<ProductEvent> ProductEvents => Records(ref productEvents);
        public List<NameUsageTypeDocument> NameUsageTypeDocuments => Records(ref nameUsageTypeDocuments);
        public List<LedgerAccountDocument> LedgerAccountDocuments => Records(ref ledgerAccountDocuments);
        public List<LedgerAccountDocumentAttachment> LedgerAccountDocumentAttachments => Records(ref ledgerAccountDocumentAttachments);
    }
}
