/*
 * Data contract for a component path transaction request: the component data items, the lookup
 * mode, an array of transaction parameters and a dictionary of transaction values keyed by string.
 * The values are typed object, so the data contract serializer must know their concrete types.
 */
using System;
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
    public class ComponentPathRequest
    {
        [DataMember]
        public List<ComponentData> ComponentData
        {
            get;
            set;
        }

        [DataMember]
        public LookupMode TransactionMode
        {
            get;
            set;
        }

        [DataMember]
        public String[] TransactionParameters
        {
            get;
            set;
        }

        [DataMember]
        public Dictionary<string, object> TransactionValues
        {
            get;
            set;
        }
    }
}
