// Stand-in for the platform's account entities: the statement headers of the store, and the
// factory of the account entities (StoreAccountEntities, beside the ledger items).
using System;
using System.Linq;
using Xiap.Accounts.BusinessComponent;
using Xiap.StandIn;

namespace Xiap.Accounts.BusinessComponent
{
    public class AccountEntities : IDisposable
    {
        public IQueryable<StatementHeader> StatementHeader => Store.Current.StatementHeaders.AsQueryable();

        public void Dispose()
        {
        }
    }
}

namespace Xiap.Accounts.BusinessLogic.Repository
{
    public static class AccountEntitiesFactory
    {
        public static AccountEntities GetAccountEntities()
        {
            return new AccountEntities();
        }

        public static IAccountEntities GetIAccountEntities()
        {
            return new StoreAccountEntities();
        }
    }
}
