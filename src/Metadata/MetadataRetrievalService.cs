using System;
using System.Reflection;
using System.ServiceModel;
using Xiap.Framework.Logging;
using Xiap.Metadata.BusinessComponent;

namespace TeldeLix.Metadata
{
    /// <summary>
    /// Product metadata look-ups. The authentication module guards this service by its name.
    /// </summary>
    public class MetadataRetrievalService : IProductService
    {
        private static readonly ILogger _Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The ID of the product's version in force at the active date.
        /// </summary>
        public long GetPolicyProductVersion(string productCode, DateTime activeDate)
        {
            try
            {
                return ProductHelper.GetProductVersionID(productCode, activeDate);
            }
            catch (Exception e)
            {
                _Logger.Error(e);
                _Logger.Error(e.InnerException);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// The ID of the product's claim version for the claim stage, in force at the date of loss,
        /// or at the inception date when the date of loss is not known.
        /// </summary>
        public long GetClaimProductVersion(string productCode, DateTime? dateOfLoss, DateTime inceptionDate, short claimStage)
        {
            try
            {
                return ProductHelper.GetClaimProductVersionID(productCode, dateOfLoss ?? inceptionDate, claimStage);
            }
            catch (Exception e)
            {
                _Logger.Error(e);
                _Logger.Error(e.InnerException);
                throw new FaultException(e.Message);
            }
        }

        public string GetProductCodeForVersion(long productVersionId)
        {
            try
            {
                return ProductHelper.GetProductCode(productVersionId);
            }
            catch (Exception e)
            {
                _Logger.Error(e);
                _Logger.Error(e.InnerException);
                throw new FaultException(e.Message);
            }
        }
    }
}
