// Stand-in for the platform's insurance directory queries: names and companies read from the
// store (what the name business transactions wrote).
using System.Collections.Generic;
using System.Linq;
using Xiap.Framework;
using Xiap.Framework.Data.InsuranceDirectory;
using Xiap.InsuranceDirectory.BusinessComponent;
using Xiap.StandIn;

namespace Xiap.Framework.Data.InsuranceDirectory
{
    public interface IName
    {
        long NameID { get; }
    }

    public interface ICompany
    {
        long NameID { get; }
        string LegalName { get; }
        string InsuranceMarketIdentifierMain { get; }
        string InsuranceMarketIdentifierAlternative { get; }
        string DUNSNumber { get; }
    }

    public interface IInsuranceDirectoryService
    {
        /// <summary>The names with those IDs; none for null.</summary>
        IEnumerable<IName> GetNames(IEnumerable<long> nameIDs);

        /// <summary>The name's latest company detail version, or null when it has none.</summary>
        ICompany GetCompanyForNameLatest(long nameID);
    }

    [StandInFor(typeof(IInsuranceDirectoryService))]
    public class InsuranceDirectoryService : IInsuranceDirectoryService
    {
        public IEnumerable<IName> GetNames(IEnumerable<long> nameIDs)
        {
            var ids = (nameIDs ?? Enumerable.Empty<long>()).ToList();
            return Store.Current.Names.Where(n => ids.Contains(n.NameID)).ToList();
        }

        public ICompany GetCompanyForNameLatest(long nameID)
        {
            return Store.Current.CompanyDetailVersions.FirstOrDefault(c => c.NameID == nameID && c.IsLatestVersion);
        }
    }
}

namespace Xiap.InsuranceDirectory.BusinessComponent
{
    public interface IInsuranceDirectoryQuery
    {
        /// <summary>The name that carries the external reference, or null when there is none.</summary>
        Name GetExternalReference(string externalReference);

        /// <summary>The name that carries the external reference, or an empty unsaved name (no reference, NameID 0) when there is none.</summary>
        Name GetName(string externalReference);

        /// <summary>The name whose latest company version carries both market identifiers, or null when there is none.</summary>
        Name GetNameForMarketIdentifiers(string insuranceMarketIdentifierMain, string insuranceMarketIdentifierAlternative);

        /// <summary>The latest company detail whose main market identifier is the broker number, or null.</summary>
        ICompany GetCompanyForMemberCompany(string brokerNumber);
    }

    [StandInFor(typeof(IInsuranceDirectoryQuery))]
    public class InsuranceDirectoryQuery : IInsuranceDirectoryQuery
    {
        public Name GetExternalReference(string externalReference)
        {
            return Store.Current.Names.FirstOrDefault(n => n.ExternalReference == externalReference);
        }

        public Name GetName(string externalReference)
        {
            return GetExternalReference(externalReference) ?? new Name();
        }

        public Name GetNameForMarketIdentifiers(string insuranceMarketIdentifierMain, string insuranceMarketIdentifierAlternative)
        {
            var company = Store.Current.CompanyDetailVersions.FirstOrDefault(c => c.IsLatestVersion
                && c.InsuranceMarketIdentifierMain == insuranceMarketIdentifierMain && c.InsuranceMarketIdentifierAlternative == insuranceMarketIdentifierAlternative);
            return company == null ? null : Store.Current.Names.FirstOrDefault(n => n.NameID == company.NameID);
        }

        public ICompany GetCompanyForMemberCompany(string brokerNumber)
        {
            return Store.Current.CompanyDetailVersions.FirstOrDefault(c => c.IsLatestVersion && c.InsuranceMarketIdentifierMain == brokerNumber);
        }
    }
}
