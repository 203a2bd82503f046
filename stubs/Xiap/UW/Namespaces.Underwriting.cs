// Stand-in for the platform: namespaces the underwriting policy service imports and uses nothing from.
namespace Xiap.Framework.BusinessComponent.Format.Control { internal static class NamespaceMarker { } }
namespace Xiap.Framework.BusinessTransaction.Criteria { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessTransaction.IntegrationServices { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessComponent.UWQuoteStatus { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessComponent.UWCompositeMethod { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessComponent.UWProcessDataRuleBase { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessAction.UnitCalculation { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessLogic.ProcessResultData { internal static class NamespaceMarker { } }
