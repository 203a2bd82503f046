/*
 * WCF contract for policy queries. It finds matching policy identifiers, insurance market
 * identifiers, company names and properties, accounting currency existence, bureau reference
 * processing, manual premium attachments, statistics for reversal, estimate details, instalment
 * patterns, policy details and header verification. Most operations take a single request object
 * and return a response type or a bool. Several instead take a header ID, a header reference or a
 * company code directly. Every operation declares RequestFault as a fault contract, so a service
 * that throws FaultException of RequestFault gives clients a typed fault they can catch.
 */
using System.ServiceModel;
using Xiap.Framework.Common;
using Xiap.Framework.Service;
using Xiap.Framework.DPService;
using Xiap.Framework.Data;
using Xiap.UW.BusinessTransaction;
using Xiap.UW.BusinessTransaction.IntegrationServices;
using TeldeLix.Common;

namespace TeldeLix.Underwriting
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IPolicyService
    {
        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        GetMatchingPolicyIdentifierResponse GetMatchingPolicyIdentifier(GetMatchingPolicyIdentifierRequest request);

        /// <summary>
        /// Uses the same request and response types as GetMatchingPolicyIdentifier, so one request
        /// object can be sent to either operation.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        GetMatchingPolicyIdentifierResponse GetLineslipMasterPolicyIdentifierFromDeclaration(GetMatchingPolicyIdentifierRequest request);

        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        NameKeyResponse GetInsuranceMarketIdentifiers(NameKeyRequest request);

        /// <summary>
        /// Shares NameKeyRequest and NameKeyResponse with GetInsuranceMarketIdentifiers.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        NameKeyResponse GetAccountToInsuranceMarketIdentifiers(NameKeyRequest request);

        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        GetCompanyNameResponse GetCompanyNameFromHeaderID(GetCompanyNameRequest request);

        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        bool DoesCompanyAccountingCurrencyExist(CompanyAccountingCurrencyExistsRequest request);

        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        bool IsBureauReferenceProcessed(MatchingBureauReferenceRequest request);

        /// <summary>
        /// Unlike most operations here, this one takes a plain member company code instead of a
        /// request object.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        GetMemberCompanyPropertiesResponse GetMemberCompanyProperties(string memberCompanyCode);

        /// <summary>
        /// This check and the two treaty checks below take a numeric header ID, while the
        /// declaration checks take a header reference string.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        bool IsOutwardsFacNonFacility(long headerID);

        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        GetManualPremiumAttachmentsForPolicyResponse GetManualPremiumAttachmentsForPolicy(GetManualPremiumAttachmentsForPolicyRequest request);

        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        StatisticsRetrievalResult GetStatisticsForReversal(StatisticsRetrievalRequest request);

        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        GetEstimateDetailsResult GetEstimateDetails(GetEstimateDetailsRequest request);
                
        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        bool IsOutwardsTreatyProportional(long headerID);

        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        bool IsInwardsProportionalTreaty(long headerID);

        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        GetInstalmentPatternsResponse GetInstalmentPatterns(GetInstalmentPatternsRequest request);
        
        /// <summary>
        /// Both declaration checks take a header reference string and return a bool.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        bool IsMasterOrMasterEarningDeclaration(string headerReference);

        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        bool IsDeclarationEarningDeclaration(string headerReference);

        /// <summary>
        /// Takes a header reference directly, plus a flag that says whether signing details are
        /// wanted in the response.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        TargetSystemPolicyDetailsResponse GetPolicyDetails(string headerReference, bool IsSigningDetailsRequired);
        
        [OperationContract]
        [FaultContract(typeof(RequestFault))]
        VerifyMatchedHeaderResponse VerifyMatchedHeader(VerifyMatchedHeaderRequest request);
    }
}
