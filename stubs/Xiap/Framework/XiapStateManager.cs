// Stand-in for the platform's start-up: makes the platform ready by loading the store from the
// file named by the appSetting StandInStoreFile (when set).
using System.Configuration;
using System.Web.Hosting;
using Xiap.StandIn;

namespace Xiap.Framework.Caching
{
    public static class XiapStateManager
    {
        public static void Init()
        {
            string fileName = ConfigurationManager.AppSettings["StandInStoreFile"];
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            if (fileName.StartsWith("~") && HostingEnvironment.IsHosted)
            {
                fileName = HostingEnvironment.MapPath(fileName);
            }

            Store.Load(fileName);
        }
    }
}
