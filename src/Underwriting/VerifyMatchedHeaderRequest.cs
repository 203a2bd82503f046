namespace TeldeLix.Underwriting
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Class to Hold the Verify Matched Header Request
    /// </summary>
    [DataContract]
    public class VerifyMatchedHeaderRequest
    {
        /// <summary>
        /// Gets or sets the Header Id
        /// </summary>
        [DataMember]
        public long HeaderID { get; set; }

        /// <summary>
        /// Gets or sets the Header Reference
        /// </summary>
        [DataMember]
        public string HeaderReference { get; set; }
    }
}
