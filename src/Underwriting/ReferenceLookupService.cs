/*
 * Looks up the quote reference for a policy reference through an IReferenceLookup chosen by name
 * from ObjectFactory. It returns an empty string when nothing is resolved for that name, and turns
 * any failure of the lookup into a FaultException.
 */
namespace TeldeLix.Underwriting
{
    using System;
    using System.ServiceModel;
    using Xiap.Framework;
    using Xiap.Framework.Common;
    using Xiap.Framework.Logging;
    using Xiap.Framework.Validation;

    /// <summary>
    /// Represents the reference look up service.
    /// </summary>
    public class ReferenceLookupService : IReferenceLookupService
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets the quote Reference.
        /// </summary>
        /// <param name="policyReference">Reference of the renewal header.</param>
        /// <param name="referenceLookupIdentifier">The reference lookup identifier.</param>
        /// <returns>Returns a quote reference.</returns>
        public string GetQuoteReference(string policyReference, string referenceLookupIdentifier)
        {
            // These checks run before the try, so whatever they raise is not converted into a
            // fault.
            ArgumentCheck.ArgumentNullCheck(policyReference, "policyReference");
            ArgumentCheck.ArgumentNullCheck(referenceLookupIdentifier, "referenceLookupIdentifier");

            _Logger.Info(string.Format("GetQuoteReference({0}, {1})", policyReference, referenceLookupIdentifier));

            try
            {
                // The identifier is the name under which the implementation is resolved, so
                // callers can select different lookups.
                IReferenceLookup referenceLookup = ObjectFactory.Resolve<IReferenceLookup>(referenceLookupIdentifier);

                // Empty stays the result when the resolved lookup is null.
                var quoteRef = string.Empty;

                if (referenceLookup != null)
                {
                    quoteRef = referenceLookup.GetQuoteReferenceFromPolicy(policyReference);
                }

                return quoteRef;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
                // Both outer and inner exceptions are logged, but only the outer message goes into
                // the fault.
                _Logger.Error(ex.InnerException);
                throw new FaultException(ex.Message);
            }
        }
    }
}
