/*
 * WCF contract returning the dataload configuration as a raw XmlElement, which is declared as a
 * known type, and a flag for whether the accounts module is used.
 */
using System.ServiceModel;
using System.Xml;
using Xiap.Framework.Service;

namespace TeldeLix.Dataload
{
    #region Service Contract

    [ServiceContract]
    [ServiceKnownType(typeof(XmlElement))]
    [XiapContractBehavior]
    public interface IConfigurationService
    {
        [OperationContract]
        System.Xml.XmlElement GetDataloadConfiguration();

        [OperationContract]
        bool IsAccountModuleUsed();

    }
    #endregion
}
