// Stand-in for the platform's accounts business logic: the external ledger extract takes the ledger
// postings of a company and period under an existing batch and completes the batch.
using System.Linq;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Accounts.BusinessLogic
{
    public interface IExternalGLExtract
    {
        void Run(long batchControlLogId, string accountingCompany, int accountingPeriod);
    }

    [StandInFor(typeof(IExternalGLExtract))]
    public class ExternalGLExtract : IExternalGLExtract
    {
        public void Run(long batchControlLogId, string accountingCompany, int accountingPeriod)
        {
            var store = Store.Current;
            var accounts = AccCompany.Find(accountingCompany).LedgerAccounts().Select(a => a.LedgerAccountID).ToList();
            var postings = store.LedgerPostings.Where(p => accounts.Contains(p.LedgerAccountID) && p.Period == accountingPeriod).ToList();
            BatchControl.Batch(batchControlLogId);
            lock (store)
            {
                store.ExternalGLExtractLogs.Add(new ExternalGLExtractLog
                {
                    BatchControlLogID = batchControlLogId,
                    AccCompanyCode = accountingCompany,
                    AccountingPeriod = accountingPeriod,
                    LineCount = postings.Count,
                    Total = postings.Sum(p => p.Amount)
                });
            }

            BatchControl.UpdateBatch(batchControlLogId, StaticValues.BatchStatus.Completed, (short)StaticValues.CompletionStatus.Success, null);
        }
    }
}
