// Stand-in for the platform's insurance directory business transactions: creating or amending a
// name works on copies of its components; Complete() writes the name and its addresses, usages,
// financial accounts and company/person versions to the store, Cancel() discards them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xiap.InsuranceDirectory.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.InsuranceDirectory.BusinessTransaction
{
    public interface IInsuranceDirectoryBusinessTransaction
    {
        Name Name { get; }

        void Complete();

        void Cancel();
    }

    public abstract class AbstractIDBusinessTransaction : IInsuranceDirectoryBusinessTransaction
    {
        private readonly bool isNew;
        private bool open = true;

        protected AbstractIDBusinessTransaction(Name name, bool isNew)
        {
            Name = name;
            this.isNew = isNew;
        }

        public Name Name { get; }

        /// <summary>Takes the usage, financial account or address link out of the name.</summary>
        public void DeleteComponent(IDBusinessComponent component, bool deleteChildren)
        {
            Name.Working.Remove(component);
        }

        public void Complete()
        {
            if (!open)
            {
                return;
            }

            var store = Store.Current;
            var working = Name.Working;
            long id = Name.NameID;
            lock (store)
            {
                var linkedBefore = store.NameToAddresses.Where(l => l.NameID == id).Select(l => l.AddressID).ToList();
                store.Names.RemoveAll(n => n.NameID == id);
                if (isNew && Name.NameReference == null)
                {
                    Name.NameReference = id.ToString(CultureInfo.InvariantCulture);
                }

                store.Names.Add(Name);
                Replace(store.NameUsages, working.NameUsages, c => c.NameID == id);
                Replace(store.NameFinancialAccounts, working.NameFinancialAccounts, c => c.NameID == id);
                Replace(store.CompanyDetailVersions, working.CompanyDetailVersions, c => c.NameID == id);
                Replace(store.PersonDetailVersions, working.PersonDetailVersions, c => c.NameID == id);
                foreach (var link in working.NameToAddresses.Where(l => l.Address != null))
                {
                    var address = link.Address;
                    if (address.AddressID == 0)
                    {
                        address.AddressID = store.NextId();
                    }

                    store.Addresses.RemoveAll(a => a.AddressID == address.AddressID);
                    store.Addresses.Add(address);
                    link.Address = address;
                }

                Replace(store.NameToAddresses, working.NameToAddresses, c => c.NameID == id);
                store.Addresses.RemoveAll(a => linkedBefore.Contains(a.AddressID) && !store.NameToAddresses.Any(l => l.AddressID == a.AddressID));
                Name.Working = null;
                open = false;
            }

            Store.Commit();
        }

        public void Cancel()
        {
            if (open)
            {
                Name.Working = null;
                open = false;
            }
        }

        private static void Replace<T>(List<T> stored, List<T> working, Predicate<T> ofName)
        {
            stored.RemoveAll(ofName);
            stored.AddRange(working);
        }
    }

    internal sealed class NameTransaction : AbstractIDBusinessTransaction
    {
        public NameTransaction(Name name, bool isNew)
            : base(name, isNew)
        {
        }
    }

    public static class InsuranceDirectoryBusinessTransactionFactory
    {
        /// <summary>A new name of the type, holding one latest company or person detail version.</summary>
        public static IInsuranceDirectoryBusinessTransaction CreateName(StaticValues.NameType nameType, bool suppressValidation)
        {
            var store = Store.Current;
            var name = new Name { NameID = store.NextId(), NameType = (short)nameType };
            name.Working = new NameComponents
            {
                NameUsages = new List<NameUsage>(),
                NameFinancialAccounts = new List<NameFinancialAccount>(),
                NameToAddresses = new List<NameToAddress>(),
                CompanyDetailVersions = new List<CompanyDetailVersion>(),
                PersonDetailVersions = new List<PersonDetailVersion>()
            };
            if (nameType == StaticValues.NameType.Company)
            {
                name.Working.CompanyDetailVersions.Add(new CompanyDetailVersion { CompanyDetailVersionID = store.NextId(), NameID = name.NameID, IsLatestVersion = true });
            }
            else if (nameType == StaticValues.NameType.Person)
            {
                name.Working.PersonDetailVersions.Add(new PersonDetailVersion { PersonDetailVersionID = store.NextId(), NameID = name.NameID, IsLatestVersion = true });
            }

            return new NameTransaction(name, true);
        }

        /// <summary>The stored name with copies of all its components; throws for an unknown name.</summary>
        public static IInsuranceDirectoryBusinessTransaction AmendName(long nameID, bool suppressValidation)
        {
            var stored = Store.Current.Names.FirstOrDefault(n => n.NameID == nameID);
            if (stored == null)
            {
                throw new InvalidOperationException(string.Format("Name {0} does not exist", nameID));
            }

            var name = (Name)stored.Copy();
            name.Working = NameComponents.Copies(nameID);
            return new NameTransaction(name, false);
        }
    }
}
