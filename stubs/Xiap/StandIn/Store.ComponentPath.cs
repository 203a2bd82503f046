// Stand-in for the platform's database: business components (the records component paths
// address), their definitions, tree definitions, component path mappings and business
// transactions.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Framework.DataMapping;
using Xiap.Framework.DataMapping.ComponentPath;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<ComponentDefinition> componentDefinitions;
        [DataMember] private List<TreeDefinition> treeDefinitions;
        [DataMember] private List<ComponentPathMapping> componentPathMappings;
        [DataMember] private List<BusinessComponentRecord> businessComponents;
        [DataMember] private List<BusinessTransactionRecord> businessTransactions;

        public List<ComponentDefinition> ComponentDefinitions => Records(ref componentDefinitions);
        public List<TreeDefinition> TreeDefinitions => Records(ref treeDefinitions);
        public List<ComponentPathMapping> ComponentPathMappings => Records(ref componentPathMappings);
        public List<BusinessComponentRecord> BusinessComponents => Records(ref businessComponents);
        public List<BusinessTransactionRecord> BusinessTransactions => Records(ref businessTransactions);
    }
}
