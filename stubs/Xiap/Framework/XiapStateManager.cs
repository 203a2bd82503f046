// Stand-in for the platform's start-up: makes the platform ready by loading the store from the
// file named by the appSetting StandInStoreFile (when set).
using System.Configuration;
using System.IO;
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

            Store.Load(MapPath(fileName));
        }

        /// <summary>A path under the application root ("~/...") as a file path when hosted; any other path as it is.</summary>
        internal static string MapPath(string path)
        {
            // MapPath is empty on a WCF request thread under Mono: the application root is not.
            return path.StartsWith("~") && HostingEnvironment.IsHosted ? Path.Combine(HostingEnvironment.ApplicationPhysicalPath, path.TrimStart('~', '/')) : path;
        }
    }
}
