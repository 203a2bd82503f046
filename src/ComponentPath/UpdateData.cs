/*
 * Update variant of ComponentData that adds a Data dictionary keyed by string. Its values are
 * typed object, so the data contract serializer must know their concrete types.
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
    public class UpdateData : ComponentData
    {
        [DataMember]
        public Dictionary<String, Object> Data
        {
            get;
            set;
        }
    }
}
