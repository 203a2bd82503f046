// Stand-in for the platform's database: the insurance directory (names and their components)
// and the name transfer control log.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.InsuranceDirectory.BusinessComponent;
using Xiap.Metadata.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<Name> names;
        [DataMember] private List<NameUsage> nameUsages;
        [DataMember] private List<NameFinancialAccount> nameFinancialAccounts;
        [DataMember] private List<NameToAddress> nameToAddresses;
        [DataMember] private List<Address> addresses;
        [DataMember] private List<CompanyDetailVersion> companyDetailVersions;
        [DataMember] private List<PersonDetailVersion> personDetailVersions;
        [DataMember] private List<NameTransferControlLog> nameTransferControlLogs;

        public List<Name> Names => Records(ref names);
        public List<NameUsage> NameUsages => Records(ref nameUsages);
        public List<NameFinancialAccount> NameFinancialAccounts => Records(ref nameFinancialAccounts);
        public List<NameToAddress> NameToAddresses => Records(ref nameToAddresses);
        public List<Address> Addresses => Records(ref addresses);
        public List<CompanyDetailVersion> CompanyDetailVersions => Records(ref companyDetailVersions);
        public List<PersonDetailVersion> PersonDetailVersions => Records(ref personDetailVersions);
        public List<NameTransferControlLog> NameTransferControlLogs => Records(ref nameTransferControlLogs);
    }
}
