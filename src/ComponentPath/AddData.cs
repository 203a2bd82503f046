/*
 * Data contract that adds a component type name, a string-keyed value map and a second XPath to
 * the inherited XPath and constraint.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace TeldeLix.ComponentPath
{
    [DataContract]
    public class AddData : ComponentData
    {
        [DataMember]
        public String NewComponentType { get; set; }

        [DataMember]
        public Dictionary<string, object> Data { get; set; }

        [DataMember]
        public String ExistingComponentXPath { get; set; }
    }
}
