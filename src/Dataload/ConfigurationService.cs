/*
 * Reads the dataload settings section through the framework configuration manager and hands it
 * back as a standalone XML element. It also reports whether the accounts module is in use.
 */
using System.Linq;

using System.Xml;



using Xiap.Framework.Configuration;

using Xiap.Framework;



namespace TeldeLix.Dataload

{
    public class ConfigurationService : IConfigurationService

    {

        private const string dataloadConfigurationSection = "xiap/custom/dataloadConfiguration";



        #region GetDataloadConfiguration



        /// <summary>

        /// Get dataload configuration from the xiap/custom/dataloadConfiguration application setting.

        /// </summary>

        /// <returns>The dataloadConfiguration element of the application setting</returns>

        public XmlElement GetDataloadConfiguration()

        {

            XmlNode configurationNode = ConfigurationFactory.ConfigurationManager.GetSection<XmlNode>(dataloadConfigurationSection);



            XmlDocument doc = new XmlDocument();

            // Reparsing OuterXml into a new XmlDocument gives the caller a detached copy, so edits
            // to the returned element leave the configuration node untouched.
            doc.LoadXml(configurationNode.OuterXml);



            // The document element is the section's own root element, not a wrapper around it.
            return doc.DocumentElement;

        }



        #endregion

        #region IsAccountModuleUsed

        public bool IsAccountModuleUsed()

        {

            // Passes through the framework setting unchanged.
            return ConfigurationUtils.IsAccountsModuleUsed;

        }

        #endregion
    }

}
