/*
 * Serialisable response listing company descriptions, each paired with an account company version
 * ID.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TeldeLix.Underwriting
{
    [DataContract]
    public class GetCompanyNameResponse
    {
        public GetCompanyNameResponse()
        {
            // Starts as an empty array rather than null, so a response with no matches still
            // serialises and can be looped over without a null check.
            Result = new GetCompanyNameIdentifier[0];
        }

        [DataMember]
        public GetCompanyNameIdentifier[] Result { get; set; }
    }

    [DataContract]
    public class GetCompanyNameIdentifier
    {
       [DataMember]
        public string CompanyDescription { get; set; }  

       [DataMember]
       public long AccCompanyVersionID { get; set; }
    }
}
