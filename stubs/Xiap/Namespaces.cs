// Stand-in for the platform: namespaces the project imports and uses nothing from,
// and a type it names only in an alias.
namespace Xiap.Accounts.BusinessComponent.Journal { internal static class NamespaceMarker { } }
namespace Xiap.Framework.BusinessComponent.Format.Control { internal static class NamespaceMarker { } }
namespace Xiap.Framework.BusinessTransaction.Criteria { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Common.ScheduleExtract { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Data.Accounts { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Data.Claims { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Data.Reports { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Exceptions { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Scheduling { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Security.Permissions { internal static class NamespaceMarker { } }
namespace Xiap.Framework.ServiceHost { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Services.DataReplication { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Settings { internal static class NamespaceMarker { } }
namespace Xiap.Metadata.Data.Filters { internal static class NamespaceMarker { } }
namespace Xiap.LDRModel.Pocos { internal static class NamespaceMarker { } }
namespace Xiap.LDRModel.Repositories { internal static class NamespaceMarker { } }
namespace Xiap.Metadata.Data.XML { internal static class NamespaceMarker { } }
namespace Xiap.Metadata.Settings { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessAction.UnitCalculation { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessComponent.UWCompositeMethod { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessComponent.UWProcessDataRuleBase { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessComponent.UWQuoteStatus { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessLogic.ProcessResultData { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessLogic.Renewals { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessLogic.Repository { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessTransaction.IntegrationServices { internal static class NamespaceMarker { } }

namespace Xiap.Framework.Data.Underwriting
{
    /// <summary>Named only in an alias by the LDR service.</summary>
    public enum InwardsOutwardsType : short
    {
    }
}
