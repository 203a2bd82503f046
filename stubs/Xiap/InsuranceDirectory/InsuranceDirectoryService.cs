// Stand-in for the platform's insurance directory service: names and the company details of a
// name (one latest version at a time), records of the store.
using System.Collections.Generic;
using System.Linq;
using Xiap.Framework;
using Xiap.StandIn;

namespace Xiap.Framework.Data.InsuranceDirectory
{
    public interface IName
    {
        long NameID { get; }
    }

    public interface ICompany
    {
        string InsuranceMarketIdentifierMain { get; }
        string InsuranceMarketIdentifierAlternative { get; }
    }

    public class Name : IName
    {
        public long NameID { get; set; }
        public string ListName { get; set; }
    }

    /// <summary>A version of the company details of a name.</summary>
    public class CompanyDetailVersion : ICompany
    {
        public long CompanyDetailVersionID { get; set; }
        public long NameID { get; set; }
        public bool? IsLatestVersion { get; set; }
        public string InsuranceMarketIdentifierMain { get; set; }
        public string InsuranceMarketIdentifierAlternative { get; set; }
    }

    public interface IInsuranceDirectoryService
    {
        /// <summary>The names with those IDs; none for null.</summary>
        IEnumerable<IName> GetNames(IEnumerable<long> nameIDs);

        /// <summary>The latest company details of the name, or null when it has none.</summary>
        ICompany GetCompanyForNameLatest(long nameID);
    }

    [StandInFor(typeof(IInsuranceDirectoryService))]
    public class InsuranceDirectoryService : IInsuranceDirectoryService
    {
        public IEnumerable<IName> GetNames(IEnumerable<long> nameIDs)
        {
            if (nameIDs == null)
            {
                return Enumerable.Empty<IName>();
            }

            var ids = nameIDs.ToList();
            return Store.Current.Names.Where(n => ids.Contains(n.NameID)).ToList();
        }

        public ICompany GetCompanyForNameLatest(long nameID)
        {
            return Store.Current.CompanyDetailVersions.FirstOrDefault(c => c.NameID == nameID && c.IsLatestVersion == true);
        }
    }
}
