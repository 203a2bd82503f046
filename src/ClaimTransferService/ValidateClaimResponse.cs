/*
 * Serializable reply to a claim transfer validation: IsValid, plus the validation message when it
 * fails.
 */
using System.Runtime.Serialization;

namespace TeldeLix.ClaimTransferService
{
    [DataContract]
    public class ValidateClaimResponse
    {        
        [DataMember]
        public bool IsValid { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

    }
}
