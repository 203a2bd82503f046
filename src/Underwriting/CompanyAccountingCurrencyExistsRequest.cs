/*
 * Request contract carrying an optional AccCompanyVersionID and a currency code, both serialized
 * as data members.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Data;
using Xiap.UW.BusinessComponent.UWQuoteStatus;
using Xiap.Framework.BusinessComponent.Format.Control;
using Xiap.Framework.BusinessTransaction.Criteria;
using Xiap.UW.BusinessComponent.UWCompositeMethod;

using Xiap.UW.Data;
using Xiap.UW.BusinessComponent.UWProcessDataRuleBase;
using Xiap.UW.BusinessAction.UnitCalculation;
using Xiap.UW.BusinessLogic.ProcessResultData;

namespace TeldeLix.Underwriting
{
    #region CompanyAccountingCurrencyExistsRequest

    [DataContract]
    public class CompanyAccountingCurrencyExistsRequest
    {
        /// <summary>
        /// Nullable, so the value may be omitted or sent as null.
        /// </summary>
        [DataMember]
        public long? AccCompanyVersionID { get; set; }
        /// <summary>
        /// A plain string; null or empty values are not rejected here.
        /// </summary>
        [DataMember]
        public string CurrencyCode { get; set; }
    }

    #endregion
}
