// Stand-in for the platform's insurance directory: company details (versions of a name's company
// data) are records of the store; a member company is found by its market identifier.
using System.Linq;
using Xiap.Framework;
using Xiap.Framework.Data.InsuranceDirectory;
using Xiap.StandIn;

namespace Xiap.Framework.Data.InsuranceDirectory
{
    public interface ICompany
    {
        string LegalName { get; }
        string DUNSNumber { get; }
    }
}

namespace Xiap.InsuranceDirectory.BusinessComponent
{
    public class CompanyDetailVersion : ICompany
    {
        public long CompanyDetailVersionID { get; set; }
        public long NameID { get; set; }
        public bool? IsLatestVersion { get; set; }
        public string LegalName { get; set; }
        public string DUNSNumber { get; set; }
        public string InsuranceMarketIdentifierMain { get; set; }
    }

    public interface IInsuranceDirectoryQuery
    {
        /// <summary>The latest company detail whose main market identifier is the broker number, or null.</summary>
        ICompany GetCompanyForMemberCompany(string brokerNumber);
    }

    [StandInFor(typeof(IInsuranceDirectoryQuery))]
    public class InsuranceDirectoryQuery : IInsuranceDirectoryQuery
    {
        public ICompany GetCompanyForMemberCompany(string brokerNumber)
        {
            return Store.Current.CompanyDetailVersions.FirstOrDefault(c => c.IsLatestVersion == true && c.InsuranceMarketIdentifierMain == brokerNumber);
        }
    }
}
