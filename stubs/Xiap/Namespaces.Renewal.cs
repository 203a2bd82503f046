// Stand-in for the platform: namespaces the renewal and underwriting admin services import and
// use nothing from.
namespace Xiap.Framework.Exceptions { internal static class NamespaceMarker { } }
namespace Xiap.Framework.ServiceHost { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Services.DataReplication { internal static class NamespaceMarker { } }
namespace Xiap.LDRModel { internal static class NamespaceMarker { } }
namespace Xiap.Metadata.Data.Filters { internal static class NamespaceMarker { } }
