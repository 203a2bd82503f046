/*
 * WCF data contract for a renewal status update that identifies a renewal control log entry and
 * carries its new status values.
 */
using System.Runtime.Serialization;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.BatchControl
{
    [DataContract]
    public class RenewalStatusRequest
    {
        [DataMember]
        public long RenewalControlLogId { get; set; }

        /// <summary>
        /// When this is set, ControlService.UpdateRenewalStatus updates only the completion status.
        /// When it is null, that method sends the renewal status, target type and target header id
        /// instead.
        /// </summary>
        [DataMember]
        public StaticValues.CompletionStatus? CompletionStatus { get; set; }

        [DataMember]
        public StaticValues.AutomaticRenewalStatus AutomaticRenewalStatus { get; set; }

        [DataMember]
        public StaticValues.UnderwritingStage? TargetType { get; set; }

        [DataMember]
        public long? TargetHeaderID { get; set; }
    }
}
