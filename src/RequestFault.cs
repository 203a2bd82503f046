/*
 * Data contract with no members, so an instance carries no data when serialized.
 */
using System.Runtime.Serialization;

namespace TeldeLix
{
    [DataContract]
    public class RequestFault
    {
    }
}
