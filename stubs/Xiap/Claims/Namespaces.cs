// Stand-in for the platform: namespaces the claims and insurance directory code imports and uses
// nothing from.
namespace Xiap.Claims.BusinessLogic { internal static class ClaimsNamespaceMarker { } }
namespace Xiap.Framework.ProcessHandling { internal static class ClaimsNamespaceMarker { } }
namespace Xiap.Metadata.Data { internal static class ClaimsNamespaceMarker { } }
namespace Xiap.UW.BusinessLogic { internal static class ClaimsNamespaceMarker { } }
