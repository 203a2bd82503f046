// Stand-in for the platform's configuration access: reads the host's own configuration file
// (web.config, or the test assembly's config).
using System.Collections.Specialized;
using System.Configuration;
using System.Xml;

namespace Xiap.Framework.Configuration
{
    public static class ConfigurationFactory
    {
        public static XiapConfigurationManager ConfigurationManager { get; } = new XiapConfigurationManager();
    }

    public class XiapConfigurationManager
    {
        public NameValueCollection AppSettings => System.Configuration.ConfigurationManager.AppSettings;

        /// <summary>The configuration section at the path, or null when it is not declared.</summary>
        public T GetSection<T>(string sectionPath) where T : class
        {
            return System.Configuration.ConfigurationManager.GetSection(sectionPath) as T;
        }
    }

    public static class ConfigurationUtils
    {
        /// <summary>The appSetting IsAccountsModuleUsed.</summary>
        public static bool IsAccountsModuleUsed => bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["IsAccountsModuleUsed"], out bool used) && used;
    }

    /// <summary>Section handler for the platform's XML sections: the section is its own XML.</summary>
    public class XmlSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }
    }
}
