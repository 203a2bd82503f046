// Stand-in for the platform's component paths: xpaths over the store's business components
// ("/Header[HeaderReference='P1']/Section[2]": a step is a component type, with an optional
// predicate that is a 1-based position or Property='value'), the per-area transaction look-up,
// hierarchy reads through tree definitions, and the component path mappings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Xiap.Framework.BusinessTransaction;
using Xiap.Framework.Entity;
using Xiap.StandIn;

namespace Xiap.Framework.DataMapping.ComponentPath
{
    /// <summary>PreferUpdatedIfExists reads the transaction's data, OriginalOnly the data as the store holds it.</summary>
    public enum ConstraintType
    {
        PreferUpdatedIfExists = 0,
        OriginalOnly = 1
    }

    public enum LookupMode
    {
        UseNewTransaction = 0,
        UseOpenTransaction = 1,
        CreateNewTransaction = 2
    }

    public class XPathStep
    {
        public string ComponentType { get; set; }
        public string Predicate { get; set; }
    }

    public class XPath
    {
        public string Text { get; set; }
        public List<XPathStep> Steps { get; set; }
        public DateTime? EffectiveDate { get; set; }
        public string FunctionalArea { get; set; }
        public XPathStep Root => Steps[0];
    }

    public static class XpathExpression
    {
        public static XPath Parse(string xpath)
        {
            return Parse(xpath, null);
        }

        public static XPath Parse(string xpath, DateTime? effectiveDate)
        {
            var steps = Split(xpath).Select(ParseStep).ToList();
            return new XPath
            {
                Text = xpath,
                Steps = steps,
                EffectiveDate = effectiveDate,
                FunctionalArea = ComponentDefinition.Find(steps[0].ComponentType).FunctionalArea
            };
        }

        /// <summary>Splits at the '/' characters outside predicates.</summary>
        private static List<string> Split(string xpath)
        {
            if (string.IsNullOrEmpty(xpath) || xpath[0] != '/')
            {
                throw new ArgumentException(string.Format("The xpath '{0}' does not start with '/'", xpath));
            }

            var steps = new List<string>();
            int depth = 0, start = 1;
            char quote = '\0';
            for (int i = 1; i <= xpath.Length; i++)
            {
                char c = i < xpath.Length ? xpath[i] : '/';
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '[')
                {
                    depth++;
                }
                else if (c == ']')
                {
                    depth--;
                }
                else if (c == '/' && depth == 0)
                {
                    steps.Add(xpath.Substring(start, i - start));
                    start = i + 1;
                }
            }

            return steps;
        }

        private static XPathStep ParseStep(string step)
        {
            var match = Regex.Match(step, @"^(\w+)(?:\[(.*)\])?$");
            if (!match.Success)
            {
                throw new ArgumentException(string.Format("The xpath step '{0}' is not valid", step));
            }

            return new XPathStep { ComponentType = match.Groups[1].Value, Predicate = match.Groups[2].Success ? match.Groups[2].Value : null };
        }

        /// <summary>The candidates (in order) that the step's predicate selects.</summary>
        internal static IEnumerable<BusinessComponentRecord> Select(XPathStep step, IEnumerable<BusinessComponentRecord> candidates)
        {
            var ofType = candidates.Where(c => c.ComponentType == step.ComponentType).OrderBy(c => c.ComponentID).ToList();
            if (step.Predicate == null)
            {
                return ofType;
            }

            if (int.TryParse(step.Predicate, out int position))
            {
                return ofType.Skip(position - 1).Take(position > 0 ? 1 : 0);
            }

            var equality = Regex.Match(step.Predicate, @"^\s*@?(\w+)\s*=\s*(?:'([^']*)'|""([^""]*)"")\s*$");
            if (!equality.Success)
            {
                throw new ArgumentException(string.Format("The predicate '{0}' is not valid", step.Predicate));
            }

            string name = equality.Groups[1].Value;
            string value = equality.Groups[2].Success ? equality.Groups[2].Value : equality.Groups[3].Value;
            return ofType.Where(c => c.Values != null && c.Values.TryGetValue(name, out string v) && v == value);
        }
    }

    public class RetrievalMode
    {
        /// <summary>The tree definition naming the types read below the node; null reads the node alone.</summary>
        public string TreeDefinitionName { get; private set; }

        public static RetrievalMode SingleNode()
        {
            return new RetrievalMode();
        }

        public static RetrievalMode NodeAndChildren(string treeDefinitionName)
        {
            return new RetrievalMode { TreeDefinitionName = treeDefinitionName };
        }
    }

    public interface IComponentPathTransactionLookup
    {
        bool AreXpathsApplicableToSameTransaction(XPath previous, XPath next);

        IBusinessTransaction LookupTransaction(XPath xpath, LookupMode mode, string[] transactionParameters, string virtualTransactionId, string parentReference);
    }

    /// <summary>
    /// The look-up of each functional area whose components the store holds. The xpath's first step
    /// finds the component (the entity); a new transaction works on it, an open one is the
    /// entity's open business transaction, and a created one makes a new component of that type
    /// from the parameters ("Property=value").
    /// </summary>
    [StandInFor(typeof(IComponentPathTransactionLookup), "UW-ComponentPathTransactionLookup")]
    [StandInFor(typeof(IComponentPathTransactionLookup), "Claims-ComponentPathTransactionLookup")]
    public class ComponentPathTransactionLookup : IComponentPathTransactionLookup
    {
        public bool AreXpathsApplicableToSameTransaction(XPath previous, XPath next)
        {
            return FindRoot(previous).ComponentID == FindRoot(next).ComponentID;
        }

        public IBusinessTransaction LookupTransaction(XPath xpath, LookupMode mode, string[] transactionParameters, string virtualTransactionId, string parentReference)
        {
            switch (mode)
            {
                case LookupMode.UseNewTransaction:
                    return new ComponentTransaction(ComponentTree.Load(FindRoot(xpath)), null, parentReference, virtualTransactionId);

                case LookupMode.UseOpenTransaction:
                    var root = FindRoot(xpath);
                    var open = Store.Current.BusinessTransactions.FirstOrDefault(t => t.RootComponentID == root.ComponentID && t.IsOpen);
                    if (open == null)
                    {
                        throw new InvalidOperationException(string.Format("There is no open transaction for {0}", xpath.Root.ComponentType + "[" + xpath.Root.Predicate + "]"));
                    }

                    return new ComponentTransaction(ComponentTree.Load(root), open, parentReference, virtualTransactionId);

                default:
                    var created = new BusinessComponentRecord { ComponentID = Store.Current.NextId(), ComponentType = xpath.Root.ComponentType };
                    var tree = ComponentTree.New(created);
                    var data = tree.Dto(created, null, null).Data;
                    var accessor = PropertyAccessorCache.LoadPrimitivePropertyAccessor(data.GetType().Name);
                    foreach (string parameter in transactionParameters ?? new string[0])
                    {
                        int equals = parameter.IndexOf('=');
                        if (equals < 1)
                        {
                            throw new ArgumentException(string.Format("The transaction parameter '{0}' is not Property=value", parameter));
                        }

                        accessor.SetProperty(data, parameter.Substring(0, equals), parameter.Substring(equals + 1));
                    }

                    created.Values = data.Values;
                    tree.AddFirstVersion(created);

                    return new ComponentTransaction(tree, null, parentReference, virtualTransactionId) { CreatesEntity = true };
            }
        }

        private static BusinessComponentRecord FindRoot(XPath xpath)
        {
            var root = XpathExpression.Select(xpath.Root, Store.Current.BusinessComponents.Where(c => c.ParentComponentID == null)).FirstOrDefault();
            if (root == null)
            {
                throw new InvalidOperationException(string.Format("No {0} matches {1}", xpath.Root.ComponentType, xpath.Text));
            }

            return root;
        }
    }

    [DataContract(Namespace = "")]
    public class ComponentPathMapping
    {
        [DataMember] public string RootType { get; set; }
        [DataMember] public string Alias { get; set; }
        [DataMember] public string To { get; set; }
    }

    public class ComponentPathConfig
    {
        public static ComponentPathConfig Instance { get; } = new ComponentPathConfig();

        /// <summary>The mappings of the root type (a first xpath step; its predicate is ignored).</summary>
        public IEnumerable<ComponentPathMapping> LoadMappingDefinitions(string rootStep)
        {
            string rootType = rootStep.Split('[')[0];
            return Store.Current.ComponentPathMappings.Where(m => m.RootType == rootType).ToList();
        }
    }

    public static class BusinessDataAccessor
    {
        private const string VersionPrefix = "Version.";

        public static List<DtoBase> FindData(XPath xpath, object component, ConstraintType constraint, RetrievalMode mode)
        {
            return FindData(xpath, component, constraint, mode, false);
        }

        /// <summary>The nodes at the xpath as dtos, each with its version in force at the xpath's date.</summary>
        public static List<DtoBase> FindData(XPath xpath, object component, ConstraintType constraint, RetrievalMode mode, bool includeDeleted)
        {
            var tree = Tree(component, constraint, includeDeleted);
            List<string> treeTypes = null;
            if (mode.TreeDefinitionName != null)
            {
                var definition = Store.Current.TreeDefinitions.FirstOrDefault(t => t.Name == mode.TreeDefinitionName);
                if (definition == null)
                {
                    throw new InvalidOperationException(string.Format("No tree definition '{0}'", mode.TreeDefinitionName));
                }

                treeTypes = definition.ComponentTypes;
            }

            return tree.Find(xpath).Select(node => tree.Dto(node, treeTypes, xpath.EffectiveDate)).ToList();
        }

        /// <summary>The nodes at the xpath as their values, version values under "Version.".</summary>
        public static List<Dictionary<string, object>> FindDataAsDictionary(XPath xpath, object component, ConstraintType constraint)
        {
            var tree = Tree(component, constraint, false);
            return tree.Find(xpath).Select(node =>
            {
                var values = node.Values.ToDictionary(v => v.Key, v => (object)v.Value);
                var version = tree.VersionOf(node, xpath.EffectiveDate);
                if (version != null)
                {
                    foreach (var value in version.Values)
                    {
                        values[VersionPrefix + value.Key] = value.Value;
                    }
                }

                return values;
            }).ToList();
        }

        public static bool IsVersionProperty(string key)
        {
            return key.StartsWith(VersionPrefix, StringComparison.Ordinal);
        }

        public static string ExtractVersionPropertyName(string key)
        {
            return key.Substring(VersionPrefix.Length);
        }

        private static ComponentTree Tree(object component, ConstraintType constraint, bool includeDeleted)
        {
            var tree = component as ComponentTree ?? throw new ArgumentException("Not a component of a component path transaction");
            return constraint == ConstraintType.OriginalOnly ? tree.Original() : includeDeleted ? tree.WithDeleted() : tree;
        }
    }
}
