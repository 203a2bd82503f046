/*
 * Serialisable response carrying a list of manual premium attachments.
 */
using System.Runtime.Serialization;
using System.Web;
using Xiap.UW.Data;
using Xiap.UW.Data.Dto;

namespace TeldeLix.Underwriting
{
    /// <summary>
    /// Summary description for GetManualPremiumAttachmentsForPolicyResponse
    /// </summary>
    [DataContract]

    public class GetManualPremiumAttachmentsForPolicyResponse
    {
        public GetManualPremiumAttachmentsForPolicyResponse()
        {
            // Initialised to an empty array, so a response with no attachments serialises an empty
            // list rather than null.
            Result = new ManualPremiumAttachments[0];
        }

        [DataMember]
        public ManualPremiumAttachments[] Result { get; set; }
    }
}
