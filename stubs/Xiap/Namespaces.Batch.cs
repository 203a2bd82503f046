// Stand-in for the platform: namespaces the batch services import and use nothing from.
namespace Xiap.Framework.Security.Permissions { internal static class NamespaceMarkerBatch { } }
namespace Xiap.Framework.Settings { internal static class NamespaceMarkerBatch { } }
namespace Xiap.Framework.Scheduling { internal static class NamespaceMarkerBatch { } }
namespace Xiap.Metadata.Settings { internal static class NamespaceMarkerBatch { } }
namespace Xiap.UW.BusinessComponent { internal static class NamespaceMarkerBatch { } }
namespace Xiap.UW.BusinessLogic.Renewals { internal static class NamespaceMarkerBatch { } }
