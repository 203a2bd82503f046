/*
 * Base result of a component path operation: a completion flag, a reference string and a list of
 * messages. CreateResponse below and UpdateResponse derive from it without adding members, so they
 * carry only these three fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.ServiceModel;
using System.ServiceModel.Description;
using Xiap.Framework;
using Xiap.Framework.DataMapping;
using Xiap.Framework.DataMapping.ComponentPath;
using Xiap.Framework.Logging;
using Xiap.Framework.Utils;
using Xiap.Metadata.BusinessComponent;

namespace TeldeLix.ComponentPath
{
    [DataContract]
    public class ComponentPathResponse
    {
        [DataMember]
        public bool IsComplete
        {
            get;
            set;
        }

        [DataMember]
        public string Reference
        {
            get;
            set;
        }

        [DataMember]
        public List<string> Messages
        {
            get;
            set;
        }
    }

    [DataContract] 
    public class CreateResponse : ComponentPathResponse 
    { 
    }
}
