/*
 * Declares a WCF service contract that finds a product version ID from a product code and dates,
 * and maps a version ID back to its product code.
 */
using System.ServiceModel;
using Xiap.Framework.Service;

namespace TeldeLix.Metadata
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IProductService
    {
        [OperationContract]
        long GetPolicyProductVersion(string productCode, System.DateTime activeDate);

        [OperationContract]
        long GetClaimProductVersion(string productCode, System.DateTime? dateOfLoss, System.DateTime inceptionDate, short claimStage);

        [OperationContract]
        string GetProductCodeForVersion(long productVersionId);
    }
}
