/*
 * WCF contract with one check: whether a name, given by its main and alternative market
 * identifiers, may be used for a name usage type.
 */
using System.ServiceModel;
using Xiap.Framework.Service;

namespace TeldeLix.InsuranceDirectory
{
    #region Service Contract
    
    [ServiceContract]
    [XiapContractBehavior]
	public interface IInsuranceDirectoryService
    {
        [OperationContract]
        bool IsNameValidForUsage(string insuranceMarketIdentifierMain, string insuranceMarketIdentifierAlternative,
                        string nameUsageType);
    }
      
    #endregion
}
