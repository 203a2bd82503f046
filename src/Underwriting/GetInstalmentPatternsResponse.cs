/*
 * Serialisable response carrying instalment pattern DTOs. The array has no default, so it stays
 * null until a caller assigns it.
 */
using System.Runtime.Serialization;
using System.Web;
using Xiap.UW.Data.Dto;

namespace TeldeLix.Underwriting
{
    /// <summary>
    /// Summary description for GetInstalmentPatternsResponse
    /// </summary>
    [DataContract]
    public class GetInstalmentPatternsResponse
    {
        [DataMember]
        public InstalmentPatternDto[] InstalmentPatterns { get; set; }
    }
}
