/*
 * WCF contract with one operation that looks up a quote reference string from a policy reference
 * and a lookup identifier.
 */
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.Framework.Data;
namespace TeldeLix.Underwriting
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IReferenceLookupService
    {
        [OperationContract]
        string GetQuoteReference(string policyReference, string referenceLookupIdentifier);
    }
}
