namespace TeldeLix.Underwriting
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Class to hold the Verify Matched Header Response
    /// </summary>
    [DataContract]
    public class VerifyMatchedHeaderResponse
    {
        /// <summary>
        /// Gets or sets the Verified flag
        /// </summary>
        [DataMember]
        public bool Verified { get; set; }
    }
}
