// Stand-in for the platform's identity: the identity of the current platform user.
using System.Security.Principal;
using Xiap.Framework.Security;

namespace Xiap.Framework
{
    public static class XiapIdentity
    {
        public static IIdentity GetCurrentIdentity()
        {
            return new GenericIdentity(XiapSecurity.CurrentUserName ?? string.Empty);
        }
    }
}
