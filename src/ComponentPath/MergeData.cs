/*
 * Data contract that adds no members to UpdateData but serializes as its own type.
 */
using System.Runtime.Serialization;
using System.ServiceModel;


namespace TeldeLix.ComponentPath
{
    [DataContract]
    public class MergeData : UpdateData
    {

    }
}
