// Stand-in for the platform's entity business transactions: a transaction on one business
// component (the entity) and the components below it. It works on a copy of them (the
// component tree), applies payloads of changes to that copy, validates required properties on
// Complete() and then writes the copy back to the store.
using System;
using System.Collections.Generic;
using System.Linq;
using Xiap.Framework.BusinessTransaction;
using Xiap.Framework.DataMapping;
using Xiap.Framework.DataMapping.ComponentPath;
using Xiap.Framework.ProcessHandling;
using Xiap.StandIn;

namespace Xiap.Framework.Entity
{
    public interface IEFBusinessTransaction
    {
        /// <summary>Applies the payloads; when returnProcessed, returns each processed node as a dto graph.</summary>
        List<Payload> ProcessData(List<Payload> payloads, object options, ValidationLevel validationLevel, bool returnProcessed);

        List<Payload> ProcessData(List<Payload> payloads);
    }

    /// <summary>A transaction's copy of an entity's components, with the data IDs it gives them.</summary>
    public class ComponentTree
    {
        private readonly Dictionary<long, Guid> dataIds;

        private ComponentTree(BusinessComponentRecord root, List<BusinessComponentRecord> components, Dictionary<long, Guid> dataIds)
        {
            Root = root;
            Components = components;
            this.dataIds = dataIds;
        }

        public BusinessComponentRecord Root { get; }

        internal List<BusinessComponentRecord> Components { get; }

        internal List<BusinessComponentRecord> Deleted { get; } = new List<BusinessComponentRecord>();

        /// <summary>The component and every component below it (or linked under it), as the store holds them.</summary>
        public static ComponentTree Load(BusinessComponentRecord root)
        {
            return Load(root.ComponentID, new Dictionary<long, Guid>());
        }

        public static ComponentTree New(BusinessComponentRecord root)
        {
            return new ComponentTree(root, new List<BusinessComponentRecord> { root }, new Dictionary<long, Guid>());
        }

        private static ComponentTree Load(long rootId, Dictionary<long, Guid> dataIds)
        {
            var all = Store.Current.BusinessComponents;
            var found = all.Where(c => c.ComponentID == rootId).Select(c => c.Clone()).ToList();
            for (int i = 0; i < found.Count; i++)
            {
                long id = found[i].ComponentID;
                found.AddRange(all.Where(c => c.IsChildOf(id) && !found.Any(f => f.ComponentID == c.ComponentID)).Select(c => c.Clone()));
            }

            return new ComponentTree(found.FirstOrDefault(), found, dataIds);
        }

        /// <summary>The same components as the store holds them now.</summary>
        public ComponentTree Original()
        {
            return Load(Root.ComponentID, dataIds);
        }

        public ComponentTree WithDeleted()
        {
            return new ComponentTree(Root, Components.Concat(Deleted).ToList(), dataIds);
        }

        public Guid DataIdOf(BusinessComponentRecord component)
        {
            if (!dataIds.TryGetValue(component.ComponentID, out Guid id))
            {
                dataIds[component.ComponentID] = id = Guid.NewGuid();
            }

            return id;
        }

        public BusinessComponentRecord ByDataId(Guid dataId)
        {
            var component = Components.FirstOrDefault(c => DataIdOf(c) == dataId);
            if (component == null)
            {
                throw new InvalidOperationException(string.Format("No component with data ID {0} in the transaction", dataId));
            }

            return component;
        }

        public void Add(BusinessComponentRecord component, Guid dataId)
        {
            dataIds[component.ComponentID] = dataId;
            Components.Add(component);
        }

        /// <summary>Adds a version in force from today below a new component whose type has versions.</summary>
        public void AddFirstVersion(BusinessComponentRecord component)
        {
            string versionType = ComponentDefinition.Find(component.ComponentType).VersionType;
            if (versionType != null)
            {
                Add(new BusinessComponentRecord { ComponentID = Store.Current.NextId(), ParentComponentID = component.ComponentID, ComponentType = versionType, EffectiveDate = DateTime.Today }, Guid.NewGuid());
            }
        }

        public void Delete(BusinessComponentRecord component)
        {
            foreach (var child in Children(component).ToList())
            {
                if (child.ParentComponentID == component.ComponentID)
                {
                    Delete(child);
                }
                else
                {
                    child.LinkedParentIDs.Remove(component.ComponentID);
                }
            }

            Components.Remove(component);
            Deleted.Add(component);
        }

        public IEnumerable<BusinessComponentRecord> Children(BusinessComponentRecord component)
        {
            return Components.Where(c => c.IsChildOf(component.ComponentID)).OrderBy(c => c.ComponentID);
        }

        /// <summary>The components the xpath addresses.</summary>
        public List<BusinessComponentRecord> Find(XPath xpath)
        {
            var nodes = XpathExpression.Select(xpath.Root, Components.Where(c => Root != null && c.ComponentID == Root.ComponentID)).ToList();
            foreach (var step in xpath.Steps.Skip(1))
            {
                nodes = nodes.SelectMany(n => XpathExpression.Select(step, Children(n))).Distinct().ToList();
            }

            return nodes;
        }

        /// <summary>The version in force at the date (today when none): the latest that starts on or before it.</summary>
        public BusinessComponentRecord VersionOf(BusinessComponentRecord component, DateTime? date)
        {
            string versionType = ComponentDefinition.Find(component.ComponentType).VersionType;
            DateTime at = date ?? DateTime.Now;
            return Children(component).Where(c => c.ComponentType == versionType && (c.EffectiveDate ?? DateTime.MinValue) <= at)
                .OrderByDescending(c => c.EffectiveDate ?? DateTime.MinValue).ThenByDescending(c => c.ComponentID).FirstOrDefault();
        }

        /// <summary>The component as a dto with its version, and the components of the tree types below it.</summary>
        public DtoBase Dto(BusinessComponentRecord component, ICollection<string> treeTypes, DateTime? date)
        {
            return Dto(component, treeTypes, date, new HashSet<long>());
        }

        private DtoBase Dto(BusinessComponentRecord component, ICollection<string> treeTypes, DateTime? date, HashSet<long> visited)
        {
            visited.Add(component.ComponentID);
            var dto = new DtoBase
            {
                IsFull = true,
                Data = new BusinessData
                {
                    DataId = DataIdOf(component),
                    DefinitionKey = component.ComponentType,
                    IsEditable = true,
                    BusinessDataState = BusinessDataState.Unchanged,
                    Values = new Dictionary<string, string>(component.Values)
                }
            };
            var definition = ComponentDefinition.Find(component.ComponentType);
            var version = definition.VersionType == null ? null : VersionOf(component, date);
            if (version != null)
            {
                dto.Children.Add(Dto(version, null, date, visited));
            }

            if (treeTypes != null)
            {
                foreach (var child in Children(component).Where(c => c.ComponentType != definition.VersionType && treeTypes.Contains(c.ComponentType) && !visited.Contains(c.ComponentID)))
                {
                    dto.Children.Add(Dto(child, treeTypes, date, visited));
                }
            }

            return dto;
        }
    }

    /// <summary>A business transaction on an entity's component tree.</summary>
    public class ComponentTransaction : StandInTransaction, IEFBusinessTransaction
    {
        private readonly ComponentTree tree;
        private readonly BusinessTransactionRecord open;
        private readonly string parentReference;

        public ComponentTransaction(ComponentTree tree, BusinessTransactionRecord open, string parentReference, string virtualTransactionId)
            : base(open != null ? open.Reference : NewReference(), virtualTransactionId)
        {
            this.tree = tree;
            this.open = open;
            this.parentReference = string.IsNullOrEmpty(parentReference) ? null : parentReference;
        }

        public override object Component => tree;

        /// <summary>The transaction made its entity: completing it leaves the transaction open for updates.</summary>
        public bool CreatesEntity { get; set; }

        public List<Payload> ProcessData(List<Payload> payloads)
        {
            return ProcessData(payloads, null, ValidationLevel.None(), false);
        }

        public List<Payload> ProcessData(List<Payload> payloads, object options, ValidationLevel validationLevel, bool returnProcessed)
        {
            foreach (var payload in payloads)
            {
                var parent = payload.ParentDataId == Guid.Empty ? null : tree.ByDataId(payload.ParentDataId);
                Apply(payload.DtoGraph, parent, true);
            }

            return !returnProcessed ? null : payloads.Where(p => p.DtoGraph.Data.BusinessDataState != BusinessDataState.Deleted)
                .Select(p => new Payload(p.ParentDataId, tree.Dto(tree.ByDataId(p.DtoGraph.Data.DataId), null, null), p.Relationship)).ToList();
        }

        private void Apply(DtoBase dto, BusinessComponentRecord parent, bool topLevel)
        {
            BusinessComponentRecord component;
            string type = dto.Data.DefinitionKey;
            switch (dto.Data.BusinessDataState)
            {
                case BusinessDataState.New:
                    if (parent == null)
                    {
                        throw new InvalidOperationException(string.Format("A new {0} needs a parent", type));
                    }

                    CheckChild(parent, type);
                    component = new BusinessComponentRecord
                    {
                        ComponentID = Store.Current.NextId(),
                        ParentComponentID = parent.ComponentID,
                        ComponentType = type,
                        Values = new Dictionary<string, string>(dto.Data.Values)
                    };
                    tree.Add(component, dto.Data.DataId);
                    string versionType = ComponentDefinition.Find(type).VersionType;
                    if (!dto.Children.Any(c => c.Data.DefinitionKey == versionType))
                    {
                        tree.AddFirstVersion(component);
                    }

                    break;

                case BusinessDataState.Changed:
                    component = tree.ByDataId(dto.Data.DataId);
                    component.Values = new Dictionary<string, string>(dto.Data.Values);
                    break;

                case BusinessDataState.Deleted:
                    tree.Delete(tree.ByDataId(dto.Data.DataId));
                    return;

                default:
                    component = tree.ByDataId(dto.Data.DataId);
                    if (topLevel && parent != null && !component.IsChildOf(parent.ComponentID))
                    {
                        CheckChild(parent, type);
                        component.LinkedParentIDs.Add(parent.ComponentID);
                    }

                    break;
            }

            foreach (var child in dto.Children)
            {
                Apply(child, component, false);
            }
        }

        private static void CheckChild(BusinessComponentRecord parent, string type)
        {
            if (ComponentDefinition.Find(parent.ComponentType).VersionType != type)
            {
                ComponentRelationships.ResolveRelationship(parent.ComponentType, type);
            }
        }

        protected override void Validate(ProcessResultsCollection results)
        {
            foreach (var component in tree.Components)
            {
                foreach (string property in ComponentDefinition.Find(component.ComponentType).RequiredProperties)
                {
                    if (!component.Values.TryGetValue(property, out string value) || string.IsNullOrEmpty(value))
                    {
                        results.Add(new ProcessResult(component.ComponentType, string.Format("{0} is required", property)) { Severity = XiapSeverityLevel.Error });
                    }
                }
            }
        }

        protected override void Write(Store store)
        {
            var deleted = new HashSet<long>(tree.Deleted.Select(c => c.ComponentID));
            store.BusinessComponents.RemoveAll(c => deleted.Contains(c.ComponentID));
            foreach (var component in tree.Components)
            {
                int index = store.BusinessComponents.FindIndex(c => c.ComponentID == component.ComponentID);
                if (index < 0)
                {
                    store.BusinessComponents.Add(component.Clone());
                }
                else
                {
                    store.BusinessComponents[index] = component.Clone();
                }
            }

            var record = open ?? new BusinessTransactionRecord { Reference = Reference, RootComponentID = tree.Root.ComponentID, IsOpen = CreatesEntity, ParentReference = parentReference };
            foreach (var value in Context.AttachedValues)
            {
                record.AttachedValues[value.Key] = PrimitivePropertyAccessor.ToText(value.Value);
            }

            if (open == null)
            {
                store.BusinessTransactions.Add(record);
            }
        }
    }
}
