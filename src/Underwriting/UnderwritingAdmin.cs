/*
 * Changes a status field on a quote or submission header by opening an amend transaction for its
 * reference, applying a change to the header and completing the transaction. The public methods
 * build that change as a lambda, choose quote or submission amendment, and pass both to one shared
 * routine that cancels the transaction if any step fails. The renewal status path first queries
 * the header's underwriting stage to decide which amendment to open. Every public method logs its
 * arguments and converts any exception into a FaultException carrying only the outer message.
 */
namespace TeldeLix.Underwriting
{
    using System;
    using System.ServiceModel;
    using Xiap.Framework;
    using Xiap.Framework.Logging;
    using Xiap.Framework.Messages;
    using Xiap.Framework.Validation;
    using Xiap.Metadata.Data.Enums;
    using Xiap.UW.BusinessComponent;
    using Xiap.UW.BusinessTransaction;

    /// <summary>
    /// Underwriting administration service.
    /// </summary>
    public class UnderwritingAdmin : IUnderwritingAdmin
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Sets the quote status.
        /// </summary>
        /// <param name="riskRef">The risk reference.</param>
        /// <param name="statusCode">The status code.</param>
        public void SetQuoteStatus(string riskRef, string statusCode)
        {
            try
            {
                _Logger.Info(string.Format("SetQuoteStatus({0}, {1})", riskRef, statusCode));

                // The lambda only sets HeaderStatusCode on the loaded header; the status code gets
                // no check here before the transaction.
                AmendQuote(riskRef, header => header.HeaderStatusCode = statusCode);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Sets the renewal status.
        /// </summary>
        /// <param name="headerRef">The header ref.</param>
        /// <param name="status">The status.</param>
        public void SetRenewalStatus(string headerRef, StaticValues.RenewalStatus status)
        {
            try
            {
                _Logger.Info(string.Format("SetRenewalStatus({0}, {1})", headerRef, status));

                // The arguments are logged before this check, so a null reference still appears in
                // the log, and the check sits inside the try, so its exception becomes a fault.
                ArgumentCheck.ArgumentNullCheck(headerRef, "headerRef");

                // The stage decides between quote and submission amendment, so a header at any
                // other stage cannot have its renewal status set here.
                StaticValues.UnderwritingStage underwritingStage = GetUnderwritingStage(headerRef);

                // The enum is stored as its short value, and the same lambda serves both the quote
                // and the submission path.
                Action<Header> renewalStatus = h => h.RenewalStatus = (short)status;

                switch (underwritingStage)
                {
                    case StaticValues.UnderwritingStage.Quotation:
                        AmendQuote(headerRef, renewalStatus);
                        break;
                    case StaticValues.UnderwritingStage.Submission:
                        AmendSubmission(headerRef, renewalStatus);
                        break;
                    default:
                        // The message carries the stage found and the reference, so the resulting
                        // fault tells the caller why the request was refused.
                        throw new InvalidOperationException(
                            MessageServiceFactory.GetMessageBody("UNSUPPORTED_UW_STAGE_FOR_REF", underwritingStage, headerRef));
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Sets the submission status.
        /// </summary>
        /// <param name="submissionRef">The submission ref.</param>
        /// <param name="statusCode">The status code.</param>
        public void SetSubmissionStatus(string submissionRef, string statusCode)
        {
            try
            {
                _Logger.Info(string.Format("SetSubmissionStatus({0}, {1})", submissionRef, statusCode));

                AmendSubmission(submissionRef, header => header.HeaderStatusCode = statusCode);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                // Unlike the quote path, this also logs the inner exception, though the fault
                // still carries only the outer message.
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Amends the submission.
        /// </summary>
        /// <param name="headerRef">The header ref.</param>
        /// <param name="amendAction">The amend action.</param>
        private static void AmendSubmission(string headerRef, Action<Header> amendAction)
        {
            // Submission and quote amendment differ only in which factory call loads the
            // transaction; everything after loading is shared.
            InvokeUWTransaction(() => UWBusinessTransactionFactory.AmendSubmission(headerRef, true), amendAction);
        }

        /// <summary>
        /// Amends the quotation.
        /// </summary>
        /// <param name="headerRef">The header ref.</param>
        /// <param name="amendAction">The amend action.</param>
        private static void AmendQuote(string headerRef, Action<Header> amendAction)
        {
            InvokeUWTransaction(() => UWBusinessTransactionFactory.AmendQuote(headerRef, true), amendAction);
        }

        /// <summary>
        /// Invokes the provided UW transaction.
        /// </summary>
        /// <param name="loadTransaction">The load transaction action.</param>
        /// <param name="amendAction">The amend action.</param>
        private static void InvokeUWTransaction(Func<IUWBusinessTransaction> loadTransaction, Action<Header> amendAction)
        {
            // Declared before the try so the catch can tell whether a transaction was loaded.
            IUWBusinessTransaction uwTransaction = null;

            try
            {
                // The change is applied to the loaded header and only then completed, so if the
                // change throws, Complete is never reached.
                uwTransaction = loadTransaction();
                amendAction(uwTransaction.Header);
                uwTransaction.Complete();
            }
            catch (Exception ex)
            {
                // If loading itself failed, the variable is still null and there is nothing to
                // cancel; otherwise the open transaction is cancelled before the exception moves
                // on.
                if (uwTransaction != null)
                {
                    uwTransaction.Cancel();
                }

                throw ex;
            }
        }

        /// <summary>
        /// Gets the underwriting stage.
        /// </summary>
        /// <param name="headerRef">The header ref.</param>
        /// <returns>The underwriting stage.</returns>
        private static StaticValues.UnderwritingStage GetUnderwritingStage(string headerRef)
        {
            ArgumentCheck.ArgumentNullCheck(headerRef, "headerRef");

            // The query returns the stage as a short code.
            short? result = ObjectFactory.Resolve<IUnderwritingQuery>().GetUnderwritingStage(headerRef);

            // A zero code is treated as no header matching the reference, and it is logged and
            // raised with a message naming that reference.
            if (result == 0)
            {
                _Logger.Error(string.Format("No header found for headerRef {0}", headerRef));
                throw new InvalidOperationException(MessageServiceFactory.GetMessageBody("NO_HEADER_FOR_HEADER_REF", headerRef));
            }

            // Any non-zero code is cast directly to the stage enum, which SetRenewalStatus then
            // switches on.
            return (StaticValues.UnderwritingStage)result.Value;
        }
    }
}
