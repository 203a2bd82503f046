// Stand-in for the platform: namespaces the accounting batches import and use nothing from, and the
// underwriting type LDR names only in an alias.
namespace Xiap.Accounts.BusinessComponent.Journal { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Data.Accounts { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Data.Claims { internal static class NamespaceMarker { } }
namespace Xiap.Framework.Data.Reports { internal static class NamespaceMarker { } }
namespace Xiap.Metadata.Data.XML { internal static class NamespaceMarker { } }
namespace Xiap.LDRModel.Pocos { internal static class NamespaceMarker { } }
namespace Xiap.LDRModel.Repositories { internal static class NamespaceMarker { } }
namespace Xiap.UW.BusinessLogic.Repository { internal static class NamespaceMarker { } }

namespace Xiap.Framework.Data.Underwriting
{
    public enum InwardsOutwardsType : short
    {
    }
}
