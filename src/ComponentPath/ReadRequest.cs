/*
 * Describes a read as a list of items. Each item gives a constraint type, a retrieval type, an
 * XPath string, an optional effective date, and whether to load a flat structure.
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
    public class ReadRequestItem
    {
        [DataMember]
        public ConstraintType ConstraintType
        {
            get;
            set;
        }

        [DataMember]
        public RetrievalType RetrievalType
        {
            get;
            set;
        }

        [DataMember]
        public string XPath
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a request item can leave the effective date out.
        /// </summary>
        [DataMember]
        public DateTime? EffectiveDate
        {
            get;
            set;
        }

        [DataMember]
        public bool LoadFlatStructure
        {
            get;
            set;
        }
    }

    [DataContract]
    public class ReadRequest
    {
        [DataMember]
        public List<ReadRequestItem> Items
        {
            get;
            set;
        }
    }
}
