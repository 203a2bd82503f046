/*
 * Serializable request for one decision table run: the table code, an effective date and twenty
 * untyped condition values. The service converts each condition to the data type of the matching
 * component field.
 */
using System;
using System.Runtime.Serialization;

namespace TeldeLix.DecisionTable
{
    [DataContract]
    public class DecisionTableParameters
    {
        /// <summary>
        /// Sent as the first transaction parameter.
        /// </summary>
        [DataMember]
        public string DecisionTableCode { get; set; }

        /// <summary>
        /// Forwarded as invariant-culture text in the yyyy-MM-ddTHH:mm:ss pattern, so fractional
        /// seconds and any time zone information are dropped.
        /// </summary>
        [DataMember]
        public DateTime EffectiveDate { get; set; }

        /// <summary>
        /// Each condition is turned into text with Convert.ToString, which makes null an empty
        /// string. The text is then re-parsed according to the data type of the field at the same
        /// position.
        /// </summary>
        [DataMember]
        public object Condition1 { get; set; }

        [DataMember]
        public object Condition2 { get; set; }

        [DataMember]
        public object Condition3 { get; set; }

        [DataMember]
        public object Condition4 { get; set; }

        [DataMember]
        public object Condition5 { get; set; }

        [DataMember]
        public object Condition6 { get; set; }

        [DataMember]
        public object Condition7 { get; set; }

        [DataMember]
        public object Condition8 { get; set; }

        [DataMember]
        public object Condition9 { get; set; }

        [DataMember]
        public object Condition10 { get; set; }

        [DataMember]
        public object Condition11 { get; set; }

        [DataMember]
        public object Condition12 { get; set; }

        [DataMember]
        public object Condition13 { get; set; }

        [DataMember]
        public object Condition14 { get; set; }

        [DataMember]
        public object Condition15 { get; set; }

        [DataMember]
        public object Condition16 { get; set; }

        [DataMember]
        public object Condition17 { get; set; }

        [DataMember]
        public object Condition18 { get; set; }

        [DataMember]
        public object Condition19 { get; set; }

        [DataMember]
        public object Condition20 { get; set; }
    }
}
