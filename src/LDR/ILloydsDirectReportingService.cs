/*
 * WCF contract for LDR batches: submit and resubmit extracts and return-file runs, and maintain an
 * exclusion list. Exclusions are added by header reference and deleted by header ID. The contract
 * also looks up claim and policy references, and reinsurers by syndicate. SearchRequest,
 * LDRExcludedPolicyLog and Reinsurer are declared known types.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.LDR;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.LDR
{
    #region Lloyds Direct Report Service

    /// <summary>
    /// Service contract for Lloyds Direct Reporting
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(SearchRequest))]
    [ServiceKnownType(typeof(LDRExcludedPolicyLog))]
    [ServiceKnownType(typeof(Reinsurer))]
    [XiapContractBehavior]
    public interface ILloydsDirectReportingService
    {
        [OperationContract]
        SearchRequest GetSearchRequest(long searchRequestID);

        [OperationContract]
        void SubmitBatchRequest(long searchRequestID);

        [OperationContract]
        void ResubmitLDRExtract(long batchControlLogID);

        [OperationContract]
        IEnumerable<LDRExcludedPolicyLog> GetLDRExclusionList();

        /// <summary>
        /// Takes the same header reference as AddLDRExclusion but returns a list of strings rather
        /// than a flag.
        /// </summary>
        [OperationContract]
        IEnumerable<string> ValidateAddLDRExclusion(string headerReference);

        [OperationContract]
        bool AddLDRExclusion(string headerReference);

        /// <summary>
        /// The check and the delete both take the header ID, whereas adding uses the header
        /// reference string.
        /// </summary>
        [OperationContract]
        bool IsDeleteLDRExclusionAllowed(long headerId);

        [OperationContract]
        bool DeleteLDRExclusion(long headerId);

        /// <summary>
        /// Unlike SubmitBatchRequest, this returns a long ID to the caller.
        /// </summary>
        [OperationContract]
        long SubmitProcessReturnFileBatchRequest(long searchRequestID);

        [OperationContract]
        string GetClaimHeaderReference(long claimHeaderID);

        [OperationContract]
        string GetPolicyReference(long headerID);

        [OperationContract]
        Reinsurer GetReinsurer(string syndicate);

        [OperationContract]
        void ResubmitLDRReturn(long batchControlLogID);

        [OperationContract]
        bool LDRReturnControlLog(long batchControlLogID);
    }
    #endregion
}
