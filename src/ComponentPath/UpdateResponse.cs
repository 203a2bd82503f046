/*
 * Result type for updates; it derives from ComponentPathResponse without adding members, so it
 * carries only the completion flag, reference and messages.
 */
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
    public class UpdateResponse : ComponentPathResponse 
    {
    }
}
