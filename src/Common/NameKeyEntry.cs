/*
 * One result of the insurance market identifier lookup: the involvement type copied from the
 * request, plus the main and alternative market identifiers of the company currently behind a
 * name.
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
    public class NameKeyEntry
    {
        [DataMember]
        public short NameInvolvementType { get; set; }
        [DataMember]
        public string MarketIdentifierMain { get; set; }
        [DataMember]
        public string MarketIdentifierAlternative { get; set; }
    }
}
