// Stand-in for the platform's metadata entities: queryable views of the document records.
using Xiap.Metadata.Data;
using Xiap.StandIn;

namespace Xiap.Metadata.BusinessComponent
{
    public partial class MetadataEntities
    {
        public EntityQuery<DocumentControlLog> DocumentControlLog => new EntityQuery<DocumentControlLog>(Store.Current.DocumentControlLogs);

        public EntityQuery<LedgerAccountDocumentAttachment> LedgerAccountDocumentAttachment => new EntityQuery<LedgerAccountDocumentAttachment>(Store.Current.LedgerAccountDocumentAttachments);
    }
}
