// Stand-in for the platform's metadata entities: users (the store's users), insurance market
// member companies and static value names, all records of the store.
using System;
using System.Collections.Generic;
using System.Linq;
using Xiap.StandIn;

namespace Xiap.Metadata.BusinessComponent
{
    public class User
    {
        public long UserID { get; set; }
        public string Forename { get; set; }
        public string Surname { get; set; }
    }

    public class InsuranceMarketMemberCompany
    {
        public long InsuranceMarketMemberCompanyID { get; set; }
        public string Code { get; set; }
        public string BrokerNumber { get; set; }
    }

    public class StaticValueName
    {
        public int SetCode { get; set; }
        public short Code { get; set; }
        public short LanguageID { get; set; }
        public string LongDescription { get; set; }
    }

    public class MetadataEntities : IDisposable
    {
        public List<User> GetUsersByUserId(List<long> userIds)
        {
            return Store.Current.Users.Where(u => userIds.Contains(u.UserID))
                .Select(u => new User { UserID = u.UserID, Forename = u.Forename, Surname = u.Surname }).ToList();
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
}
