// Stand-in for the platform's metadata entities: market member companies, accounting company
// versions and their currencies, product claim definitions, static value names, users (the
// store's users) and renewal requests, records of the store, and queryable views of the batch
// records (the same records IMetadataQuery and BatchControl read and write).
using System;
using System.Collections.Generic;
using System.Linq;
using Xiap.StandIn;

namespace Xiap.Metadata.BusinessComponent
{
    /// <summary>The name of a static value: Code within the value set SetCode, in a language.</summary>
    public class StaticValueName
    {
        public int SetCode { get; set; }
        public short Code { get; set; }
        public short LanguageID { get; set; }
        public string Mnemonic { get; set; }
        public string LongDescription { get; set; }
    }

    public class InsuranceMarketMemberCompany
    {
        public string Code { get; set; }
        public long? AccCompanyVersionIDValue { get; set; }
        public string BrokerNumber { get; set; }

        public AccCompanyVersion AccCompanyVersion
        {
            get { return Store.Current.AccCompanyVersions.FirstOrDefault(v => v.AccCompanyVersionID == AccCompanyVersionIDValue); }
        }
    }

    public class AccCompanyVersion
    {
        public long AccCompanyVersionID { get; set; }
        public string AccCompanyCode { get; set; }
        public DateTime? VersionStartDate { get; set; }
        public DateTime? VersionEndDate { get; set; }
    }

    /// <summary>The decimal places of a currency for an accounting company version.</summary>
    public class AccCompanyCurrency
    {
        public long AccCompanyVersionID { get; set; }
        public string CurrencyCode { get; set; }
        public short DecimalPlaces { get; set; }
    }

    public class ProductClaimDefinition
    {
        public long ProductVersionID { get; set; }
        public byte? ReserveAmountMaximumNumberOfDecimalPlaces { get; set; }
    }

    public class User
    {
        public long UserID { get; set; }
        public string Forename { get; set; }
        public string Surname { get; set; }
    }

    public partial class MetadataEntities : IDisposable
    {
        public EntityQuery<BatchControlLog> BatchControlLog => new EntityQuery<BatchControlLog>(Store.Current.BatchControlLogs);

        public List<User> GetUsersByUserId(List<long> userIds)
        {
            return Store.Current.Users.Where(u => userIds.Contains(u.UserID))
                .Select(u => new User { UserID = u.UserID, Forename = u.Forename, Surname = u.Surname }).ToList();
        }

        public IQueryable<StaticValueName> StaticValueNames => Store.Current.StaticValueNames.AsQueryable();

        public IEnumerable<InsuranceMarketMemberCompany> InsuranceMarketMemberCompany => Store.Current.InsuranceMarketMemberCompanies;

        /// <summary>The claim definition of the product version; throws when it has none.</summary>
        public ProductClaimDefinition GetProductClaimDefinition(long claimProductVersionID)
        {
            var definition = Store.Current.ProductClaimDefinitions.FirstOrDefault(d => d.ProductVersionID == claimProductVersionID);
            if (definition == null)
            {
                throw new InvalidOperationException(string.Format("Product version {0} has no claim definition", claimProductVersionID));
            }

            return definition;
        }

        public void Dispose()
        {
        }
    }

    public static class StaticValueCache
    {
        /// <summary>The names (every language) of the static value set.</summary>
        public static IEnumerable<StaticValueName> StaticValueNames(int setCode)
        {
            return Store.Current.StaticValueNames.Where(n => n.SetCode == setCode).ToList();
        }
    }

    public static class MetadataEntitiesFactory
    {
        public static MetadataEntities GetMetadataEntities()
        {
            return new MetadataEntities();
        }
    }

    /// <summary>One renewal request of a renewal batch, with its progress.</summary>
    public class RenewalControlLog
    {
        public long RenewalControlLogID { get; set; }
        public long BatchControlLogID { get; set; }
        public long? SourceHeaderID { get; set; }
        public short? SourceUnderwritingStage { get; set; }
        public short? AutomaticRenewalStatus { get; set; }
        public short? CompletionStatus { get; set; }
        public short? TargetUnderwritingStage { get; set; }
        public long? TargetHeaderID { get; set; }

        public BatchControlLog BatchControlLog
        {
            get { return Store.Current.BatchControlLogs.FirstOrDefault(b => b.BatchControlLogID == BatchControlLogID); }
        }
    }
}

namespace Xiap.Framework.Utils
{
    using Xiap.Metadata.BusinessComponent;

    public static class CurrencyUtils
    {
        /// <summary>The currency's decimal places for the accounting company's version in force at the date; throws when there is none.</summary>
        public static int GetDecimalPlacesForCurrency(string accCompanyCode, DateTime date, string currencyCode)
        {
            var store = Store.Current;
            var places = from version in store.AccCompanyVersions
                         where version.AccCompanyCode == accCompanyCode
                               && (version.VersionStartDate ?? DateTime.MinValue) <= date && date <= (version.VersionEndDate ?? DateTime.MaxValue)
                         join currency in store.AccCompanyCurrencies on version.AccCompanyVersionID equals currency.AccCompanyVersionID
                         where currency.CurrencyCode == currencyCode
                         select (int)currency.DecimalPlaces;
            if (!places.Any())
            {
                throw new InvalidOperationException(string.Format("Currency {0} is not set up for accounting company {1} on {2:d}", currencyCode, accCompanyCode, date));
            }

            return places.First();
        }
    }
}
