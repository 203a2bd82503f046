// Stand-in for System.IdentityModel.Services, which Mono does not ship: only the member the
// authentication module calls. The token handlers are Mono's own SecurityTokenHandlerCollection.
using System.IdentityModel.Tokens;

namespace System.IdentityModel.Services
{
    public static class FederatedAuthentication
    {
        public static FederationConfiguration FederationConfiguration { get; } = new FederationConfiguration();
    }

    public class FederationConfiguration
    {
        public IdentityConfiguration IdentityConfiguration { get; } = new IdentityConfiguration();
    }

    public class IdentityConfiguration
    {
        public SecurityTokenHandlerCollection SecurityTokenHandlers { get; } = new SecurityTokenHandlerCollection();
    }
}
