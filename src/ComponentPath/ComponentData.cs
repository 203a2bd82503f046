/*
 * Base data contract carrying an XPath string and an optional constraint type for derived
 * payloads.
 */
using System;
using System.Runtime.Serialization;
using Xiap.Framework.DataMapping.ComponentPath;

namespace TeldeLix.ComponentPath
{
    [DataContract]
    public class ComponentData
    {
        [DataMember]
        public String XPath { get; set; }

        [DataMember]
        public ConstraintType? ConstraintType { get; set; }
    }
}
