// Stand-in for the platform's insurance directory data contracts: a name and its components as
// an external system sends them.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Xiap.InsuranceDirectory.Data.DataContract
{
    [DataContract]
    public class NameData
    {
        [DataMember] public string ExternalReference { get; set; }
        [DataMember] public List<NameUsageData> NameUsages { get; set; }
        [DataMember] public List<AddressData> AddressData { get; set; }
        [DataMember] public List<NameFinancialAccountData> NameFinancialAccounts { get; set; }
        [DataMember] public CompanyDetailData CompanyDetailData { get; set; }
        [DataMember] public PersonDetailData PersonDetailData { get; set; }
    }

    [DataContract]
    public class NameUsageData
    {
        [DataMember] public long NameUsageID { get; set; }
        [DataMember] public string ExternalReference { get; set; }
        [DataMember] public string NameUsageTypeCode { get; set; }
        [DataMember] public DateTime? StartDate { get; set; }
        [DataMember] public DateTime? EndDate { get; set; }
    }

    [DataContract]
    public class AddressData
    {
        [DataMember] public long AddressID { get; set; }
        [DataMember] public string ExternalReference { get; set; }
        [DataMember] public string AddressUsageTypeCode { get; set; }
        [DataMember] public bool? IsMainAddress { get; set; }
        [DataMember] public string AddressLine1 { get; set; }
        [DataMember] public string City { get; set; }
        [DataMember] public string PostCode { get; set; }
        [DataMember] public string CountryCode { get; set; }
    }

    [DataContract]
    public class NameFinancialAccountData
    {
        [DataMember] public long NameFinancialAccountID { get; set; }
        [DataMember] public string ExternalReference { get; set; }
        [DataMember] public string NameFinancialAccountTypeCode { get; set; }
        [DataMember] public DateTime? StartDate { get; set; }
        [DataMember] public DateTime? EndDate { get; set; }
    }

    [DataContract]
    public class CompanyDetailData
    {
        [DataMember] public long CompanyDetailVersionID { get; set; }
        [DataMember] public DateTime? VersionStartDate { get; set; }
        [DataMember] public DateTime? VersionEndDate { get; set; }
        [DataMember] public string LegalName { get; set; }
        [DataMember] public string InsuranceMarketIdentifierMain { get; set; }
        [DataMember] public string InsuranceMarketIdentifierAlternative { get; set; }
    }

    [DataContract]
    public class PersonDetailData
    {
        [DataMember] public long PersonDetailVersionID { get; set; }
        [DataMember] public DateTime? VersionStartDate { get; set; }
        [DataMember] public DateTime? VersionEndDate { get; set; }
        [DataMember] public string Forename { get; set; }
        [DataMember] public string Surname { get; set; }
    }
}
