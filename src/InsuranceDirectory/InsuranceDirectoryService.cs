using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Xiap.Framework;
using Xiap.Framework.Logging;
using Xiap.InsuranceDirectory.BusinessComponent;

namespace TeldeLix.InsuranceDirectory
{
    /// <summary>
    /// Tells whether a market party may act in a name usage. The party is the name whose latest
    /// company version carries both market identifiers; an unknown party is not valid.
    /// </summary>
    public class InsuranceDirectoryService : IInsuranceDirectoryService
    {
        private static readonly ILogger Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool IsNameValidForUsage(string insuranceMarketIdentifierMain, string insuranceMarketIdentifierAlternative, string nameUsageType)
        {
            try
            {
                Name name = ObjectFactory.Resolve<IInsuranceDirectoryQuery>().GetNameForMarketIdentifiers(insuranceMarketIdentifierMain, insuranceMarketIdentifierAlternative);
                if (name == null)
                    return false;

                // The usage must be in force today; a missing start or end date leaves that side open.
                DateTime today = DateTime.Today;
                return name.NameUsages.Any(u => u.NameUsageTypeCode == nameUsageType
                    && (u.StartDate ?? XiapConstants.StartOfTime) <= today && today <= (u.EndDate ?? XiapConstants.EndOfTime));
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw new FaultException(ex.Message);
            }
        }
    }
}
