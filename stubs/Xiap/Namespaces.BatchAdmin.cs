// Stand-in for the platform: namespaces the schedule extract, bank wire and scheduled task
// services import and use nothing from.
namespace Xiap.Framework.Common.ScheduleExtract { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Extensions { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Settings { internal static class NamespaceMarker { } }
namespace Xiap.Metadata.Settings { internal static class NamespaceMarker { } }
