using System;
using System.Runtime.Serialization;

namespace TeldeLix.Underwriting
{
    /// <summary>
    ///     Get Manual Premium Attachments for Policy Request
    /// </summary>
    [DataContract]
    public class GetManualPremiumAttachmentsForPolicyRequest
    {
        [DataMember]
        public string OutwardsHeaderReference { get; set; }

        /// <summary>
        /// A DateTime value, so it is never null; an unset value arrives as DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime TransactionDate {get; set;}
    }
}
