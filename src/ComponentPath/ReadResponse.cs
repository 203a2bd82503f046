/*
 * Carries read results as a list of items. Each item holds lookup rows as string-keyed
 * dictionaries and business data as DtoBase objects. Both lists are plain data-contract members
 * with no defaults, so either can arrive null.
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
using Xiap.Framework.Data;

namespace TeldeLix.ComponentPath
{
    [DataContract]
    public class ReadResponse
    {
        [DataMember]
        public List<ReadResponseItem> Items
        {
            get;
            set;
        }
    }

    [DataContract]
    public class ReadResponseItem
    {
        [DataMember]
        public List<Dictionary<string, object>> BusinessDataLookup
        {
            get;
            set;
        }

        [DataMember]
        public List<DtoBase> BusinessData
        {
            get;
            set;
        }
    }
}
