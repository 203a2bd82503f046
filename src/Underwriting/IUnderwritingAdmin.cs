/*
 * WCF contract that repeats the quote and submission status operations of IAmendQuote and
 * IAmendSubmission with identical signatures. It adds setting a header's renewal status, which
 * takes a RenewalStatus enum rather than a string.
 */
using System.ServiceModel;
using Xiap.Framework.Service;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.Underwriting
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IUnderwritingAdmin
    {
        [OperationContract]
        void SetQuoteStatus(string riskRef, string statusCode);

        [OperationContract]
        void SetSubmissionStatus(string submissionRef, string statusCode);

        [OperationContract]
        void SetRenewalStatus(string headerRef, StaticValues.RenewalStatus status);
    }
}
