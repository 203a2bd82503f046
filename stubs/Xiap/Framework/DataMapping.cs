// Stand-in for the platform's data mapping: business components (records of the store, defined
// by component definitions), the data transfer objects (DtoBase/BusinessData) they travel as,
// payloads of changes, and the accessors that read and set a component's properties and
// relationships. A relationship is named after the child component type; a versionable component
// holds its versions as children of its VersionType.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.StandIn;

namespace Xiap.Framework.DataMapping
{
    [DataContract(Namespace = "")]
    public class ComponentDefinition
    {
        [DataMember] public string ComponentType { get; set; }
        [DataMember] public string FunctionalArea { get; set; }
        [DataMember] public List<string> Properties { get; set; } = new List<string>();
        [DataMember] public List<string> RequiredProperties { get; set; } = new List<string>();
        [DataMember] public List<string> ChildTypes { get; set; } = new List<string>();
        /// <summary>The component type of this component's versions; null when it has none.</summary>
        [DataMember] public string VersionType { get; set; }

        public static ComponentDefinition Find(string componentType)
        {
            var definition = Store.Current.ComponentDefinitions.FirstOrDefault(d => d.ComponentType == componentType);
            if (definition == null)
            {
                throw new InvalidOperationException(string.Format("No component definition for '{0}'", componentType));
            }

            return definition;
        }
    }

    /// <summary>A tree definition: the component types a hierarchy read returns below a node.</summary>
    [DataContract(Namespace = "")]
    public class TreeDefinition
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public List<string> ComponentTypes { get; set; } = new List<string>();
    }

    [DataContract(Namespace = "")]
    public class BusinessComponentRecord
    {
        [DataMember] public long ComponentID { get; set; }
        [DataMember] public long? ParentComponentID { get; set; }
        [DataMember] public string ComponentType { get; set; }
        /// <summary>For a version: the date from which it is in force.</summary>
        [DataMember] public DateTime? EffectiveDate { get; set; }
        /// <summary>Further parents the component is linked under.</summary>
        [DataMember] public List<long> LinkedParentIDs { get; set; } = new List<long>();
        [DataMember] public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

        public BusinessComponentRecord Clone()
        {
            var clone = (BusinessComponentRecord)MemberwiseClone();
            clone.LinkedParentIDs = new List<long>(LinkedParentIDs ?? new List<long>());
            clone.Values = new Dictionary<string, string>(Values ?? new Dictionary<string, string>());
            return clone;
        }

        public bool IsChildOf(long componentId)
        {
            return ParentComponentID == componentId || (LinkedParentIDs != null && LinkedParentIDs.Contains(componentId));
        }
    }

    [DataContract(Namespace = "")]
    public class BusinessTransactionRecord
    {
        [DataMember] public string Reference { get; set; }
        [DataMember] public long RootComponentID { get; set; }
        /// <summary>An open transaction takes further updates of its component.</summary>
        [DataMember] public bool IsOpen { get; set; }
        [DataMember] public string ParentReference { get; set; }
        [DataMember] public Dictionary<string, string> AttachedValues { get; set; } = new Dictionary<string, string>();
    }

    public enum BusinessDataState
    {
        Unchanged = 0,
        New = 1,
        Changed = 2,
        Deleted = 3
    }

    public enum BusinessDataVariant
    {
        Original = 0
    }

    [DataContract]
    public class BusinessData
    {
        [DataMember] public Guid DataId { get; set; }
        /// <summary>The component type.</summary>
        [DataMember] public string DefinitionKey { get; set; }
        [DataMember] public bool IsEditable { get; set; }
        [DataMember] public BusinessDataState BusinessDataState { get; set; }
        [DataMember] public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

        /// <summary>Copies the data values of the source.</summary>
        public void UpdateData(BusinessData source)
        {
            Values = new Dictionary<string, string>(source.Values ?? new Dictionary<string, string>());
        }
    }

    /// <summary>A component as it travels: its data and the child components loaded with it.</summary>
    [DataContract]
    public class DtoBase
    {
        [DataMember] public BusinessData Data { get; set; }
        [DataMember] public bool IsFull { get; set; }
        [DataMember] public List<DtoBase> Children { get; set; } = new List<DtoBase>();
    }

    /// <summary>A change to send to a transaction: a dto graph, placed under a parent through a relationship.</summary>
    public class Payload
    {
        public Payload(Guid parentDataId, DtoBase dtoGraph, string relationship)
        {
            ParentDataId = parentDataId;
            DtoGraph = dtoGraph;
            Relationship = relationship;
        }

        public Guid ParentDataId { get; }
        public DtoBase DtoGraph { get; }
        public string Relationship { get; }
    }

    public class NodeTypeRelationship
    {
        public string Relationship { get; set; }
    }

    public static class ComponentRelationships
    {
        /// <summary>The relationship from a component type to a child type; throws when the child type is not a child.</summary>
        public static NodeTypeRelationship ResolveRelationship(string componentType, string childType)
        {
            if (!ComponentDefinition.Find(componentType).ChildTypes.Contains(childType))
            {
                throw new InvalidOperationException(string.Format("'{0}' is not a child of '{1}'", childType, componentType));
            }

            return new NodeTypeRelationship { Relationship = childType };
        }

        /// <summary>The relationship from a component type to its versions; throws when it has none.</summary>
        public static NodeTypeRelationship ResolveVersionRelationship(string componentType)
        {
            string versionType = ComponentDefinition.Find(componentType).VersionType;
            if (versionType == null)
            {
                throw new InvalidOperationException(string.Format("'{0}' has no versions", componentType));
            }

            return new NodeTypeRelationship { Relationship = versionType };
        }
    }

    public static class DataHelper
    {
        public static string PropertyTypeName(BusinessData data)
        {
            return data.DefinitionKey;
        }
    }

    public static class PropertyAccessorCache
    {
        public static MappingPropertyAccessor LoadPropertyConverter(string componentType)
        {
            return new MappingPropertyAccessor(ComponentDefinition.Find(componentType));
        }

        public static PrimitivePropertyAccessor LoadPrimitivePropertyAccessor(string dataTypeName)
        {
            if (dataTypeName != typeof(BusinessData).Name)
            {
                throw new InvalidOperationException("No property accessor for " + dataTypeName);
            }

            return new PrimitivePropertyAccessor();
        }
    }

    public class ComponentTypeInfo
    {
        public string Name { get; set; }
    }

    public class PropertyDescription
    {
        public ComponentTypeInfo Type { get; set; }
    }

    /// <summary>Reads and sets the relationships of one component type's dtos.</summary>
    public class MappingPropertyAccessor
    {
        private readonly ComponentDefinition definition;

        public MappingPropertyAccessor(ComponentDefinition definition)
        {
            this.definition = definition;
        }

        public string BusinessComponentType => definition.ComponentType;

        public DtoBase CreateNewDto()
        {
            return new DtoBase();
        }

        public BusinessData CreateNewBusinessDataObject()
        {
            return new BusinessData { DataId = Guid.NewGuid(), DefinitionKey = definition.ComponentType, IsEditable = true };
        }

        public BusinessData CreateNewBusinessDataObject(BusinessDataVariant variant)
        {
            return CreateNewBusinessDataObject();
        }

        public IEnumerable<string> GetPropertyNames()
        {
            return definition.VersionType == null ? definition.ChildTypes : definition.ChildTypes.Concat(new[] { definition.VersionType });
        }

        public IEnumerable<DtoBase> GetProperty(DtoBase dto, string relationship)
        {
            return dto.Children.Where(c => c.Data.DefinitionKey == Related(relationship)).ToList();
        }

        /// <summary>Adds the child under the relationship; a version replaces the one there.</summary>
        public void SetProperty(DtoBase parent, string relationship, DtoBase child)
        {
            if (Related(relationship) == definition.VersionType)
            {
                parent.Children.RemoveAll(c => c.Data.DefinitionKey == relationship);
            }

            parent.Children.Add(child);
        }

        public bool IsVersionableComponent()
        {
            return definition.VersionType != null;
        }

        public PropertyDescription GetBusinessComponentPropertyDescription(string relationship)
        {
            return new PropertyDescription { Type = new ComponentTypeInfo { Name = Related(relationship) } };
        }

        private string Related(string relationship)
        {
            if (!GetPropertyNames().Contains(relationship))
            {
                throw new InvalidOperationException(string.Format("'{0}' has no relationship '{1}'", definition.ComponentType, relationship));
            }

            return relationship;
        }
    }

    /// <summary>Sets a component's data values, only those its definition names.</summary>
    public class PrimitivePropertyAccessor
    {
        public void SetProperty(BusinessData data, string name, object value)
        {
            if (!ComponentDefinition.Find(data.DefinitionKey).Properties.Contains(name))
            {
                throw new ArgumentException(string.Format("'{0}' has no property '{1}'", data.DefinitionKey, name));
            }

            data.Values[name] = ToText(value);
        }

        /// <summary>A value as the store keeps it: invariant text, dates as yyyy-MM-ddTHH:mm:ss.</summary>
        public static string ToText(object value)
        {
            if (value is DateTime date)
            {
                return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
