// Stand-in for the platform's message data object, returned over WCF.
using System.Runtime.Serialization;

namespace Xiap.Framework.Data
{
    [DataContract]
    public class MessageData
    {
        [DataMember] public string MessageAlias { get; set; }
        [DataMember] public string MessageTitle { get; set; }
        [DataMember] public string MessageText { get; set; }
        [DataMember] public string MessageUniqueId { get; set; }
    }
}
