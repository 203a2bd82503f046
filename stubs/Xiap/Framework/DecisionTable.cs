// Stand-in for the platform's decision tables: a table is defined in the store by versions (each
// in force from a date, to an optional date) with typed condition fields and ordered rows of
// conditions and actions. Evaluating takes the version in force at the effective date and the
// first row whose conditions all match; an empty condition in a row matches anything.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xiap.Framework.BusinessTransaction;
using Xiap.Framework.Metadata;
using Xiap.Framework.ProcessHandling;
using Xiap.StandIn;

namespace Xiap.Framework.Common.DecisionTable
{
    public class DecisionTableVersion
    {
        public long DecisionTableVersionID { get; set; }
        public string DecisionTableCode { get; set; }
        public DateTime EffectiveFrom { get; set; }
        public DateTime? EffectiveTo { get; set; }
        public List<DecisionTableConditionField> ConditionFields { get; set; }
    }

    /// <summary>A condition column: its type, and the data item (input slot) it reads when called by slot.</summary>
    public class DecisionTableConditionField
    {
        public DataTypeEnum DataType { get; set; }
        public int? DataItem { get; set; }
    }

    /// <summary>A row of a version; rows are tried in the order of their IDs.</summary>
    public class DecisionTableRow
    {
        public long DecisionTableRowID { get; set; }
        public long DecisionTableVersionID { get; set; }
        public List<string> Conditions { get; set; }
        public List<string> Actions { get; set; }
    }

    public class DecisionTableComponent : Xiap.Framework.DecisionTable.IDecisionTableComponent
    {
        private readonly object[] conditions = new object[20];
        private readonly Field[] fields = new Field[20];
        private readonly object[] actions = new object[20];

        public DecisionTableComponent(DecisionTableVersion version)
        {
            Version = version;
            var defined = version.ConditionFields ?? new List<DecisionTableConditionField>();
            for (int i = 0; i < fields.Length; i++)
            {
                var type = i < defined.Count ? defined[i].DataType : DataTypeEnum.String;
                fields[i] = new Field { TypeInfo = new FieldTypeInfo { DataType = type } };
            }
        }

        internal DecisionTableVersion Version { get; }

        public object Condition1 { get => conditions[0]; set => conditions[0] = value; }
        public object Condition2 { get => conditions[1]; set => conditions[1] = value; }
        public object Condition3 { get => conditions[2]; set => conditions[2] = value; }
        public object Condition4 { get => conditions[3]; set => conditions[3] = value; }
        public object Condition5 { get => conditions[4]; set => conditions[4] = value; }
        public object Condition6 { get => conditions[5]; set => conditions[5] = value; }
        public object Condition7 { get => conditions[6]; set => conditions[6] = value; }
        public object Condition8 { get => conditions[7]; set => conditions[7] = value; }
        public object Condition9 { get => conditions[8]; set => conditions[8] = value; }
        public object Condition10 { get => conditions[9]; set => conditions[9] = value; }
        public object Condition11 { get => conditions[10]; set => conditions[10] = value; }
        public object Condition12 { get => conditions[11]; set => conditions[11] = value; }
        public object Condition13 { get => conditions[12]; set => conditions[12] = value; }
        public object Condition14 { get => conditions[13]; set => conditions[13] = value; }
        public object Condition15 { get => conditions[14]; set => conditions[14] = value; }
        public object Condition16 { get => conditions[15]; set => conditions[15] = value; }
        public object Condition17 { get => conditions[16]; set => conditions[16] = value; }
        public object Condition18 { get => conditions[17]; set => conditions[17] = value; }
        public object Condition19 { get => conditions[18]; set => conditions[18] = value; }
        public object Condition20 { get => conditions[19]; set => conditions[19] = value; }

        public Field Condition1Field => fields[0];
        public Field Condition2Field => fields[1];
        public Field Condition3Field => fields[2];
        public Field Condition4Field => fields[3];
        public Field Condition5Field => fields[4];
        public Field Condition6Field => fields[5];
        public Field Condition7Field => fields[6];
        public Field Condition8Field => fields[7];
        public Field Condition9Field => fields[8];
        public Field Condition10Field => fields[9];
        public Field Condition11Field => fields[10];
        public Field Condition12Field => fields[11];
        public Field Condition13Field => fields[12];
        public Field Condition14Field => fields[13];
        public Field Condition15Field => fields[14];
        public Field Condition16Field => fields[15];
        public Field Condition17Field => fields[16];
        public Field Condition18Field => fields[17];
        public Field Condition19Field => fields[18];
        public Field Condition20Field => fields[19];

        public object Action1 => actions[0];
        public object Action2 => actions[1];
        public object Action3 => actions[2];
        public object Action4 => actions[3];
        public object Action5 => actions[4];
        public object Action6 => actions[5];
        public object Action7 => actions[6];
        public object Action8 => actions[7];
        public object Action9 => actions[8];
        public object Action10 => actions[9];
        public object Action11 => actions[10];
        public object Action12 => actions[11];
        public object Action13 => actions[12];
        public object Action14 => actions[13];
        public object Action15 => actions[14];
        public object Action16 => actions[15];
        public object Action17 => actions[16];
        public object Action18 => actions[17];
        public object Action19 => actions[18];
        public object Action20 => actions[19];

        internal void SetCondition(int index, object value)
        {
            conditions[index] = value;
        }

        /// <summary>Fills the actions from the first matching row; returns false (actions left null) when none matches.</summary>
        internal bool Evaluate()
        {
            var defined = Version.ConditionFields ?? new List<DecisionTableConditionField>();
            var row = Store.Current.DecisionTableRows
                .Where(r => r.DecisionTableVersionID == Version.DecisionTableVersionID)
                .OrderBy(r => r.DecisionTableRowID)
                .FirstOrDefault(r => Enumerable.Range(0, defined.Count).All(i => Matches(defined[i].DataType, r.Conditions?.ElementAtOrDefault(i), conditions[i])));
            for (int i = 0; i < actions.Length; i++)
            {
                actions[i] = row?.Actions?.ElementAtOrDefault(i);
            }

            return row != null;
        }

        /// <summary>The version of the table in force at the date; throws when there is none.</summary>
        internal static DecisionTableVersion VersionInForce(string code, DateTime date, bool required)
        {
            var version = Store.Current.DecisionTableVersions
                .Where(v => v.DecisionTableCode == code && v.EffectiveFrom <= date && (v.EffectiveTo == null || date <= v.EffectiveTo))
                .OrderByDescending(v => v.EffectiveFrom)
                .FirstOrDefault();
            if (version == null && required)
            {
                throw new InvalidOperationException(string.Format("Decision table '{0}' has no version in force on {1:yyyy-MM-dd}", code, date));
            }

            return version;
        }

        private static bool Matches(DataTypeEnum type, string cell, object value)
        {
            if (string.IsNullOrEmpty(cell))
            {
                return true;
            }

            object actual = value as string == null ? value : Typed(type, (string)value);
            return Equals(Typed(type, cell), actual) || cell == Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object Typed(DataTypeEnum type, string text)
        {
            var culture = CultureInfo.InvariantCulture;
            switch (type)
            {
                case DataTypeEnum.Decimal:
                    return decimal.TryParse(text, NumberStyles.Number, culture, out decimal d) ? d : (object)text;
                case DataTypeEnum.DateTime:
                    return DateTime.TryParse(text, culture, DateTimeStyles.None, out DateTime t) ? t : (object)text;
                case DataTypeEnum.Bool:
                    return bool.TryParse(text, out bool b) ? b : (object)text;
                case DataTypeEnum.ClassificationReference:
                    return int.TryParse(text, NumberStyles.Integer, culture, out int n) ? n : (object)text;
                case DataTypeEnum.BigReference:
                    return long.TryParse(text, NumberStyles.Integer, culture, out long l) ? l : (object)text;
                default:
                    return text;
            }
        }
    }

    /// <summary>Evaluates a table: parameters are the table code and the effective date (yyyy-MM-ddTHH:mm:ss).</summary>
    public class DecisionTableTransaction : IBusinessTransaction
    {
        private readonly DecisionTableComponent component;

        public DecisionTableTransaction(string[] parameters)
        {
            var date = DateTime.ParseExact(parameters[1], "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            component = new DecisionTableComponent(DecisionTableComponent.VersionInForce(parameters[0], date, true));
        }

        public object Component => component;

        /// <summary>An evaluation is not kept, so it has no reference.</summary>
        public string Reference => null;

        public ProcessResultsCollection Results { get; } = new ProcessResultsCollection();

        public TransactionContext Context { get; } = new TransactionContext(Guid.NewGuid().ToString());

        public void Complete()
        {
            component.Evaluate();
        }

        /// <summary>Nothing is written by an evaluation, so there is nothing to discard.</summary>
        public void Cancel()
        {
        }
    }
}

namespace Xiap.Framework.DecisionTable
{
    using Xiap.Framework.Common.DecisionTable;

    public interface IDecisionTableComponent
    {
        object Action1 { get; }
    }

    public static class DecisionTableConstants
    {
        public const bool UseContextDataItems = true;
    }

    public interface IDecisionTableHelper
    {
        bool TryCall(string decisionTableCode, DateTime effectiveDate, IEnumerable<IBusinessComponent> components, IDictionary<int, string> dataItems, out IDecisionTableComponent component, bool useContextDataItems);
    }

    /// <summary>
    /// Calls a table with inputs by data item: each condition field reads the input of its data
    /// item (an empty string when not given). The components supply no further data items here.
    /// </summary>
    [StandInFor(typeof(IDecisionTableHelper))]
    public class DecisionTableHelper : IDecisionTableHelper
    {
        public bool TryCall(string decisionTableCode, DateTime effectiveDate, IEnumerable<IBusinessComponent> components, IDictionary<int, string> dataItems, out IDecisionTableComponent component, bool useContextDataItems)
        {
            component = null;
            var version = DecisionTableComponent.VersionInForce(decisionTableCode, effectiveDate, false);
            if (version == null)
            {
                return false;
            }

            var table = new DecisionTableComponent(version);
            var defined = version.ConditionFields ?? new List<DecisionTableConditionField>();
            for (int i = 0; i < defined.Count; i++)
            {
                table.SetCondition(i, defined[i].DataItem.HasValue && dataItems.TryGetValue(defined[i].DataItem.Value, out string input) ? input : string.Empty);
            }

            if (!table.Evaluate())
            {
                return false;
            }

            component = table;
            return true;
        }
    }
}
