/*
 * WCF contract with one operation that sets a status code string on a quote identified by risk
 * reference.
 */
using System.ServiceModel;
using Xiap.Framework.Service;

namespace TeldeLix.Underwriting
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IAmendQuote
    {
        [OperationContract]
        void SetQuoteStatus(string riskRef, string statusCode);
    }
}
