/*
 * Data contract subclass of ComponentData with no members of its own, so a delete item carries
 * only what ComponentData defines.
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
    public class DeleteData : ComponentData 
    { 
    }
}
