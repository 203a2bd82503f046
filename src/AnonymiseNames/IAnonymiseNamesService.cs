/*
 * WCF contract for anonymise-names batches: read a saved search request or submit it as a
 * background batch. SearchRequest is declared as a known type.
 */
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.Metadata.BusinessComponent;

namespace TeldeLix.AnonymiseNames
{
    /// <summary>
    ///  Service definition for processing Anonymise Names Batch requests
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(SearchRequest))]
    [XiapContractBehavior]
    public interface IAnonymiseNamesService
    {
        [OperationContract]
        SearchRequest GetSearchRequest(long searchRequestID);

        [OperationContract]
        void SubmitBatchRequest(long searchRequestID);
    }
}
