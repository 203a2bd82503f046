/*
 * Wraps the market identifier entries; ClaimService sets NameKeys on every return, using an empty
 * list when no names or companies are found.
 */
using System.Collections.Generic;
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
    public class NameKeyResponse
    {
        [DataMember]
        public List<TeldeLix.Common.NameKeyEntry> NameKeys { get; set; }
    }
}
