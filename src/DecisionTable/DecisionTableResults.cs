/*
 * Serializable reply of a decision table run, holding the twenty action values copied one-to-one
 * from the component after the transaction completes.
 */
using System.Runtime.Serialization;

namespace TeldeLix.DecisionTable
{
    [DataContract]
    public class DecisionTableResults
    {
        /// <summary>
        /// Typed as object, so each action carries whatever value the component property held, with
        /// no conversion on the way out.
        /// </summary>
        [DataMember]
        public object Action1 { get; set; }

        [DataMember]
        public object Action2 { get; set; }

        [DataMember]
        public object Action3 { get; set; }

        [DataMember]
        public object Action4 { get; set; }

        [DataMember]
        public object Action5 { get; set; }

        [DataMember]
        public object Action6 { get; set; }

        [DataMember]
        public object Action7 { get; set; }

        [DataMember]
        public object Action8 { get; set; }

        [DataMember]
        public object Action9 { get; set; }

        [DataMember]
        public object Action10 { get; set; }

        [DataMember]
        public object Action11 { get; set; }

        [DataMember]
        public object Action12 { get; set; }

        [DataMember]
        public object Action13 { get; set; }

        [DataMember]
        public object Action14 { get; set; }

        [DataMember]
        public object Action15 { get; set; }

        [DataMember]
        public object Action16 { get; set; }

        [DataMember]
        public object Action17 { get; set; }

        [DataMember]
        public object Action18 { get; set; }

        [DataMember]
        public object Action19 { get; set; }

        [DataMember]
        public object Action20 { get; set; }
    }
}
