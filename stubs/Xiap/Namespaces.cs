// Stand-in for the platform: namespaces the project imports and uses nothing from yet.
namespace Xiap.Framework.DataMapping { internal static class NamespaceMarker { } }
namespace Xiap.Framework.DataMapping.ComponentPath { internal static class NamespaceMarker { } }
