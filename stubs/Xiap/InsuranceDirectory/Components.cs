// Stand-in for the platform's insurance directory components: a name with its usages, financial
// accounts, address links (and addresses) and company or person detail versions, records of the
// store. While a business transaction holds a name, its collections are the transaction's working
// copies; otherwise they are read from the store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Framework.Data.InsuranceDirectory;
using Xiap.InsuranceDirectory.Data.DataContract;
using Xiap.StandIn;

namespace Xiap.InsuranceDirectory.BusinessComponent
{
    public abstract class IDBusinessComponent
    {
        internal IDBusinessComponent Copy() => (IDBusinessComponent)MemberwiseClone();

        /// <summary>The value to keep: with ignoreNull a null value leaves the current one.</summary>
        protected static T Pick<T>(T current, T value, bool ignoreNull) => ignoreNull && value == null ? current : value;
    }

    public class Name : IDBusinessComponent, IName
    {
        internal NameComponents Working;

        public long NameID { get; set; }
        public string NameReference { get; set; }
        public string ExternalReference { get; set; }
        public short? NameType { get; set; }

        private NameComponents Components => Working ?? NameComponents.Stored(NameID);

        [IgnoreDataMember]
        public IEnumerable<NameUsage> NameUsages => Components.NameUsages;
        [IgnoreDataMember]
        public IEnumerable<NameFinancialAccount> NameFinancialAccounts => Components.NameFinancialAccounts;
        [IgnoreDataMember]
        public IEnumerable<NameToAddress> NameToAddresses => Components.NameToAddresses;
        [IgnoreDataMember]
        public IEnumerable<NameToAddress> NameToAddress => Components.NameToAddresses;
        [IgnoreDataMember]
        public IEnumerable<CompanyDetailVersion> CompanyDetailVersion => Components.CompanyDetailVersions;
        [IgnoreDataMember]
        public IEnumerable<PersonDetailVersion> PersonDetailVersion => Components.PersonDetailVersions;

        public void UpdateData(NameData data, bool ignoreNull)
        {
            ExternalReference = Pick(ExternalReference, data.ExternalReference, ignoreNull);
        }

        public NameUsage AddNewNameUsage(string nameUsageTypeCode)
        {
            return Add(Open().NameUsages, new NameUsage { NameUsageID = Store.Current.NextId(), NameID = NameID, NameUsageTypeCode = nameUsageTypeCode });
        }

        public NameFinancialAccount AddNewNameFinancialAccount(string nameFinancialAccountTypeCode)
        {
            return Add(Open().NameFinancialAccounts, new NameFinancialAccount { NameFinancialAccountID = Store.Current.NextId(), NameID = NameID, NameFinancialAccountTypeCode = nameFinancialAccountTypeCode });
        }

        public NameToAddress AddNewNameToAddress()
        {
            return Add(Open().NameToAddresses, new NameToAddress { NameToAddressID = Store.Current.NextId(), NameID = NameID });
        }

        /// <summary>The stored component of this name of that type and ID; throws when there is none.</summary>
        internal IDBusinessComponent Component(string type, long id)
        {
            IEnumerable<IDBusinessComponent> found;
            switch (type)
            {
                case "Name": found = new[] { this }.Where(n => n.NameID == id); break;
                case "NameUsage": found = NameUsages.Where(c => c.NameUsageID == id); break;
                case "NameFinancialAccount": found = NameFinancialAccounts.Where(c => c.NameFinancialAccountID == id); break;
                case "NameToAddress": found = NameToAddresses.Where(c => c.NameToAddressID == id); break;
                case "Address": found = NameToAddresses.Select(c => c.Address).Where(c => c != null && c.AddressID == id); break;
                case "CompanyDetailVersion": found = CompanyDetailVersion.Where(c => c.CompanyDetailVersionID == id); break;
                case "PersonDetailVersion": found = PersonDetailVersion.Where(c => c.PersonDetailVersionID == id); break;
                default: throw new InvalidOperationException(string.Format("{0} is not a component of a name", type));
            }

            return found.FirstOrDefault() ?? throw new InvalidOperationException(string.Format("Name {0} has no {1} {2}", NameReference, type, id.ToString(CultureInfo.InvariantCulture)));
        }

        private NameComponents Open() => Working ?? throw new InvalidOperationException("The name is not in a business transaction");

        private static T Add<T>(List<T> list, T component)
        {
            list.Add(component);
            return component;
        }
    }

    /// <summary>A name's components, as stored or as a transaction's working copies.</summary>
    internal class NameComponents
    {
        public List<NameUsage> NameUsages;
        public List<NameFinancialAccount> NameFinancialAccounts;
        public List<NameToAddress> NameToAddresses;
        public List<CompanyDetailVersion> CompanyDetailVersions;
        public List<PersonDetailVersion> PersonDetailVersions;

        public static NameComponents Stored(long nameID)
        {
            var store = Store.Current;
            return new NameComponents
            {
                NameUsages = store.NameUsages.Where(c => c.NameID == nameID).ToList(),
                NameFinancialAccounts = store.NameFinancialAccounts.Where(c => c.NameID == nameID).ToList(),
                NameToAddresses = store.NameToAddresses.Where(c => c.NameID == nameID).ToList(),
                CompanyDetailVersions = store.CompanyDetailVersions.Where(c => c.NameID == nameID).ToList(),
                PersonDetailVersions = store.PersonDetailVersions.Where(c => c.NameID == nameID).ToList()
            };
        }

        /// <summary>Copies of the stored components (and linked addresses), for a transaction to change.</summary>
        public static NameComponents Copies(long nameID)
        {
            var stored = Stored(nameID);
            return new NameComponents
            {
                NameUsages = stored.NameUsages.Select(c => (NameUsage)c.Copy()).ToList(),
                NameFinancialAccounts = stored.NameFinancialAccounts.Select(c => (NameFinancialAccount)c.Copy()).ToList(),
                NameToAddresses = stored.NameToAddresses.Select(c =>
                {
                    var link = (NameToAddress)c.Copy();
                    link.Address = (Address)c.Address?.Copy();
                    return link;
                }).ToList(),
                CompanyDetailVersions = stored.CompanyDetailVersions.Select(c => (CompanyDetailVersion)c.Copy()).ToList(),
                PersonDetailVersions = stored.PersonDetailVersions.Select(c => (PersonDetailVersion)c.Copy()).ToList()
            };
        }

        public void Remove(IDBusinessComponent component)
        {
            NameUsages.Remove(component as NameUsage);
            NameFinancialAccounts.Remove(component as NameFinancialAccount);
            NameToAddresses.Remove(component as NameToAddress);
        }
    }

    public class NameUsage : IDBusinessComponent
    {
        public long NameUsageID { get; set; }
        public long NameID { get; set; }
        public string ExternalReference { get; set; }
        public string NameUsageTypeCode { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public void UpdateData(NameUsageData data)
        {
            ExternalReference = data.ExternalReference;
            NameUsageTypeCode = data.NameUsageTypeCode;
            StartDate = data.StartDate;
            EndDate = data.EndDate;
        }
    }

    public class NameFinancialAccount : IDBusinessComponent
    {
        public long NameFinancialAccountID { get; set; }
        public long NameID { get; set; }
        public string ExternalReference { get; set; }
        public string NameFinancialAccountTypeCode { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public void UpdateData(NameFinancialAccountData data, bool ignoreNull)
        {
            ExternalReference = Pick(ExternalReference, data.ExternalReference, ignoreNull);
            NameFinancialAccountTypeCode = Pick(NameFinancialAccountTypeCode, data.NameFinancialAccountTypeCode, ignoreNull);
            StartDate = Pick(StartDate, data.StartDate, ignoreNull);
            EndDate = Pick(EndDate, data.EndDate, ignoreNull);
        }
    }

    public class NameToAddress : IDBusinessComponent
    {
        private Address address;

        public long NameToAddressID { get; set; }
        public long NameID { get; set; }
        public long AddressID { get; set; }
        public string ExternalReference { get; set; }
        public string AddressUsageTypeCode { get; set; }
        public bool? IsMainAddress { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        [IgnoreDataMember]
        public Address Address
        {
            get { return address ?? Store.Current.Addresses.FirstOrDefault(a => a.AddressID == AddressID); }
            set
            {
                address = value;
                AddressID = value == null ? 0 : value.AddressID;
            }
        }
    }

    public class Address : IDBusinessComponent
    {
        public long AddressID { get; set; }
        public string AddressLine1 { get; set; }
        public string City { get; set; }
        public string PostCode { get; set; }
        public string CountryCode { get; set; }

        public void UpdateData(AddressData data, bool ignoreNull = false)
        {
            AddressLine1 = Pick(AddressLine1, data.AddressLine1, ignoreNull);
            City = Pick(City, data.City, ignoreNull);
            PostCode = Pick(PostCode, data.PostCode, ignoreNull);
            CountryCode = Pick(CountryCode, data.CountryCode, ignoreNull);
        }
    }

    public class CompanyDetailVersion : IDBusinessComponent, ICompany
    {
        public long CompanyDetailVersionID { get; set; }
        public long NameID { get; set; }
        public bool IsLatestVersion { get; set; }
        public DateTime? VersionStartDate { get; set; }
        public DateTime? VersionEndDate { get; set; }
        public string LegalName { get; set; }
        public string InsuranceMarketIdentifierMain { get; set; }
        public string InsuranceMarketIdentifierAlternative { get; set; }
        public string DUNSNumber { get; set; }

        public void UpdateData(CompanyDetailData data, bool ignoreNull)
        {
            VersionStartDate = Pick(VersionStartDate, data.VersionStartDate, ignoreNull);
            VersionEndDate = Pick(VersionEndDate, data.VersionEndDate, ignoreNull);
            LegalName = Pick(LegalName, data.LegalName, ignoreNull);
            InsuranceMarketIdentifierMain = Pick(InsuranceMarketIdentifierMain, data.InsuranceMarketIdentifierMain, ignoreNull);
            InsuranceMarketIdentifierAlternative = Pick(InsuranceMarketIdentifierAlternative, data.InsuranceMarketIdentifierAlternative, ignoreNull);
        }
    }

    public class PersonDetailVersion : IDBusinessComponent
    {
        public long PersonDetailVersionID { get; set; }
        public long NameID { get; set; }
        public bool IsLatestVersion { get; set; }
        public DateTime? VersionStartDate { get; set; }
        public DateTime? VersionEndDate { get; set; }
        public string Forename { get; set; }
        public string Surname { get; set; }

        public void UpdateData(PersonDetailData data, bool ignoreNull)
        {
            VersionStartDate = Pick(VersionStartDate, data.VersionStartDate, ignoreNull);
            VersionEndDate = Pick(VersionEndDate, data.VersionEndDate, ignoreNull);
            Forename = Pick(Forename, data.Forename, ignoreNull);
            Surname = Pick(Surname, data.Surname, ignoreNull);
        }
    }
}
