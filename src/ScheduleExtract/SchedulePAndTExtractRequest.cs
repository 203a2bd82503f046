namespace TeldeLix.ScheduleExtract
{
    using System.Runtime.Serialization;

    /// <summary>
    /// SchedulePAndTExtractRequest
    /// </summary>
    public class SchedulePAndTExtractRequest
    {
        /// <summary>
        /// Gets or sets SchedulePAndTRunID
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long SchedulePAndTRunID { get; set; }

        /// <summary>
        /// Gets or sets SchedulePAndTTypeCode
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string SchedulePAndTTypeCode { get; set; }

        /// <summary>
        /// Gets or sets AccCompanyCode
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string AccCompanyCode { get; set; }

        /// <summary>
        /// Gets or sets ExtractPeriodFrom
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? ExtractPeriodFrom { get; set; }

        /// <summary>
        /// Gets or set ExtractPeriodTo
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? ExtractPeriodTo { get; set; }

        /// <summary>
        /// Gets or sets SchedulePAndTRunReference
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string SchedulePAndTRunReference { get; set; }
    }
}
