// Stand-in for the platform's account entities: statement headers and statement runs of the store.
using System;
using System.Collections.Generic;
using System.Linq;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework;
using Xiap.Framework.Common.Statements;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Accounts.BusinessComponent
{
    public interface IAccountEntities : IDisposable
    {
        /// <summary>Every statement run, latest first.</summary>
        List<StatementRunItem> GetStatementRuns();
    }

    [StandInFor(typeof(IAccountEntities), "IAccountEntities")]
    public class AccountEntities : IAccountEntities
    {
        public IQueryable<StatementHeader> StatementHeader => Store.Current.StatementHeaders.AsQueryable();

        public List<StatementRunItem> GetStatementRuns()
        {
            return Store.Current.StatementRuns.OrderByDescending(r => r.StatementRunDate).ThenByDescending(r => r.StatementRunID)
                .Select(r => new StatementRunItem { StatementRunID = r.StatementRunID, StatementTypeCode = r.StatementTypeCode, LastRunDate = r.StatementRunDate, Status = (StaticValues.StatementRunStatus)r.Status }).ToList();
        }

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
            return new AccountEntities();
        }
    }
}
