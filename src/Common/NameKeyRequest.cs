/*
 * Input to the market identifier lookup. ContractID is matched against a claim header ID and
 * rejected when zero; NameInvolvementType filters that claim's name involvements.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using Xiap.Framework;
using Xiap.Framework.DataMapping;
using Xiap.Framework.DataMapping.ComponentPath;
using Xiap.Framework.Logging;
using Xiap.Framework.Utils;
using Xiap.Metadata.BusinessComponent;

namespace TeldeLix.Common
{
    [DataContract]
    public class NameKeyRequest
    {
        [DataMember]
        public long ContractID { get; set; }
        [DataMember]
        public short NameInvolvementType { get; set; }
    }
}
