// Stand-in for the platform's metadata entities: queryable views of the store's batch records,
// the same records IMetadataQuery and BatchControl read and write.
using System;
using System.Linq;
using Xiap.StandIn;

namespace Xiap.Metadata.BusinessComponent
{
    public partial class MetadataEntities : IDisposable
    {
        public EntityQuery<BatchControlLog> BatchControlLog => new EntityQuery<BatchControlLog>(Store.Current.BatchControlLogs);

        public void Dispose()
        {
        }
    }

    public static class MetadataEntitiesFactory
    {
        public static MetadataEntities GetMetadataEntities()
        {
            return new MetadataEntities();
        }
    }

    /// <summary>One renewal request of a renewal batch, with its progress.</summary>
    public class RenewalControlLog
    {
        public long RenewalControlLogID { get; set; }
        public long BatchControlLogID { get; set; }
        public long? SourceHeaderID { get; set; }
        public short? SourceUnderwritingStage { get; set; }
        public short? AutomaticRenewalStatus { get; set; }
        public short? CompletionStatus { get; set; }
        public short? TargetUnderwritingStage { get; set; }
        public long? TargetHeaderID { get; set; }

        public BatchControlLog BatchControlLog
        {
            get { return Store.Current.BatchControlLogs.FirstOrDefault(b => b.BatchControlLogID == BatchControlLogID); }
        }
    }
}
