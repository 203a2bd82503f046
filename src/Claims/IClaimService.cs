using System;
using System.ServiceModel;
using Xiap.Claims.BusinessComponent;
using Xiap.Framework.Service;
using Xiap.Metadata.Data.Enums;
using TeldeLix.Common;

namespace TeldeLix.Claims
{
	/// <summary>
	/// Service defintion for Claim based functionality
	/// </summary>
	[ServiceContract]
	[XiapContractBehavior]
	public interface IClaimService
	{
		/// <summary>
		/// Returns the syndicate number associated with a supplied claim identifier
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(RequestFault))]
		GetMatchingClaimIdentifierResponse GetMatchingClaimIdentifier(GetMatchingClaimIdentifierRequest request);

		/// <summary>
		/// Returns the syndicate number associated with a supplied claim identifier
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(RequestFault))]
		GetMatchingClaimIdentifierResponse GetMatchingClaimIdentifierForSCM(GetMatchingClaimIdentifierRequest request);

		/// <summary>
		/// Returns an InsuranceMarketIdentifier: for SyndicateNumber and Broker
		/// </summary>
		/// <param name="request">Name Key Request (scheme name & key value)</param>
		/// <returns>SyndicateNumber and BrokerReference names as identified by the scheme name</returns>
		[OperationContract]
		[FaultContract(typeof(RequestFault))]
		NameKeyResponse GetInsuranceMarketIdentifiers(NameKeyRequest request);

		/// <summary>
        /// Returns the policy keys from a supplied unique claim reference
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(RequestFault))]
		GetPolicyKeysFromClaimResponse GetMatchingPolicyKeysForUCR(GetMatchingClaimIdentifierRequest request);

		/// <summary>
		/// Returns claim detail information for specified claim identifier
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(RequestFault))]
		GetClaimDetailResponseDto GetClaimDetailInformation(string claimHeaderReference, long? claimDetailID, string LCOReference, string syndicateLineNumber);

		/// <summary>
		/// Returns the syndicate number associated with a supplied claim identifier
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(RequestFault))]
		GetMatchingClaimIdentifierResponse GetMatchingClaimIdentifierForUUID(GetMatchingClaimIdentifierWritebackRequest request);

		/// <summary>
		/// Returns the decimal precision - claim currency precision or the default precision (2).
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(RequestFault))]
		int GetDecimalPrecision(string insuranceMarketMemberCompanyCode, string currencyCode, long claimProductVersionID, DateTime transactionDate);
	}
}
