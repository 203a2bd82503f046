// Stand-in for the platform's statement runs. A run of a statement type at a date puts every
// account's open inwards items dated up to then on one statement header per account: headers,
// then items, then the header totals; a statement that nets to nothing is allocated, and one in
// the account's favour is paid (a payment item that clears it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Accounts.BusinessComponent;
using Xiap.Framework.Data;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common.Statements
{
    [DataContract]
    public class StatementRunRequest
    {
        [DataMember] public string StatementTypeCode { get; set; }
        [DataMember] public DateTime StatementRunDate { get; set; }
    }

    [DataContract]
    public class StatementRunResponse
    {
        [DataMember] public bool IsSuccess { get; set; }
        [DataMember] public List<MessageData> Messages { get; set; }
    }

    [DataContract]
    public class StatementRunItem
    {
        [DataMember] public long? StatementRunID { get; set; }
        [DataMember] public string StatementTypeCode { get; set; }
        [DataMember] public DateTime? LastRunDate { get; set; }
        [DataMember] public StaticValues.StatementRunStatus? Status { get; set; }
    }

    public static class StatementRunRequestHelper
    {
        /// <summary>The run request held by the search criteria (StatementTypeCode, StatementRunDate).</summary>
        public static StatementRunRequest GenerateStatementRunRequest(SearchRequest searchRequest)
        {
            string date = Invocations.Criterion(searchRequest, "StatementRunDate");
            return new StatementRunRequest
            {
                StatementTypeCode = Invocations.Criterion(searchRequest, "StatementTypeCode"),
                StatementRunDate = date == null ? DateTime.Today : DateTime.Parse(date, CultureInfo.InvariantCulture)
            };
        }
    }

    public interface IStatementProcess
    {
        bool SubmitStatementRun(StatementRunRequest request, ref List<MessageData> messages, bool isValidationOnly);
        void UpdateStatementRunStatus(long statementRunID, StaticValues.StatementRunStatus status);
        void CreateStatementHeaders(long statementRunID);
        void CreateStatementItems(long statementRunID);
        void UpdateStatementHeaders(long statementRunID);
        void AllocateStatements(long statementRunID);
        void CreatePayments(long statementRunID);
        void UpdateBatchDetails(long statementRunID, string errorText, StaticValues.BatchStatus batchStatus, StaticValues.StatementRunControlLogStatus statementRunControlLogStatus);
        void StopStatementRunBatchProcess(long batchControlLogId);
    }

    [StandInFor(typeof(IStatementProcess))]
    public class StatementProcess : IStatementProcess
    {
        private static readonly short[] Open = { (short)StaticValues.StatementRunStatus.Submitted, (short)StaticValues.StatementRunStatus.InProgress };

        /// <summary>Logs and queues the run; false with messages when the type is missing or a run of it is still open.</summary>
        public bool SubmitStatementRun(StatementRunRequest request, ref List<MessageData> messages, bool isValidationOnly)
        {
            var store = Store.Current;
            messages = new List<MessageData>();
            if (string.IsNullOrEmpty(request.StatementTypeCode))
            {
                messages.Add(Invocations.Message("StatementTypeRequired"));
            }
            else if (store.StatementRuns.Any(r => r.StatementTypeCode == request.StatementTypeCode && Open.Contains(r.Status)))
            {
                messages.Add(Invocations.Message("StatementRunInProgress", request.StatementTypeCode));
            }

            if (messages.Count > 0 || isValidationOnly)
            {
                return messages.Count == 0;
            }

            long batchId = BatchControl.AddBatchEntry(StaticValues.BatchType.StatementRun, "Statement run " + request.StatementTypeCode, request.StatementRunDate.ToString("yyyy-MM-dd"), StaticValues.BatchStatus.Submit);
            var run = new StatementRun { StatementRunID = store.NextId(), BatchControlLogID = batchId, StatementTypeCode = request.StatementTypeCode, StatementRunDate = request.StatementRunDate, Status = (short)StaticValues.StatementRunStatus.Submitted };
            lock (store)
            {
                store.StatementRuns.Add(run);
            }

            Invocations.Send("StatementRun", new InvocationArg("StatementRunID", run.StatementRunID), new InvocationArg("BatchControlLogID", batchId));
            return true;
        }

        public void UpdateStatementRunStatus(long statementRunID, StaticValues.StatementRunStatus status)
        {
            Run(statementRunID).Status = (short)status;
            Store.Commit();
        }

        /// <summary>One header per account with open items dated up to the run date.</summary>
        public void CreateStatementHeaders(long statementRunID)
        {
            var run = Run(statementRunID);
            var store = Store.Current;
            lock (store)
            {
                var accounts = OpenItems(run).Select(t => t.AccountCode).Distinct().ToList();
                foreach (string account in accounts.Where(a => !Headers(run).Any(h => h.AccountCode == a)))
                {
                    store.StatementHeaders.Add(new StatementHeader { StatementHeaderID = store.NextId(), StatementRunID = run.StatementRunID, StatementTypeCode = run.StatementTypeCode, StatementRunDate = run.StatementRunDate, AccountCode = account });
                }

                run.Status = (short)StaticValues.StatementRunStatus.InProgress;
            }

            Store.Commit();
        }

        public void CreateStatementItems(long statementRunID)
        {
            var run = Run(statementRunID);
            lock (Store.Current)
            {
                var headers = Headers(run).ToList();
                foreach (var item in OpenItems(run).ToList())
                {
                    item.StatementHeaderID = headers.FirstOrDefault(h => h.AccountCode == item.AccountCode)?.StatementHeaderID;
                }
            }

            Store.Commit();
        }

        public void UpdateStatementHeaders(long statementRunID)
        {
            foreach (var header in Headers(Run(statementRunID)).ToList())
            {
                header.Amount = header.Items().Sum(t => t.Amount);
            }

            Store.Commit();
        }

        public void AllocateStatements(long statementRunID)
        {
            foreach (var header in Headers(Run(statementRunID)).Where(h => h.Amount == 0).ToList())
            {
                Allocate(header);
            }

            Store.Commit();
        }

        public void CreatePayments(long statementRunID)
        {
            var run = Run(statementRunID);
            var store = Store.Current;
            lock (store)
            {
                foreach (var header in Headers(run).Where(h => h.Amount < 0 && !h.IsAllocated).ToList())
                {
                    store.AccountTransactions.Add(new AccountTransaction { AccountTransactionID = store.NextId(), AccountCode = header.AccountCode, TransactionDate = run.StatementRunDate, Amount = -header.Amount, IsPayment = true, StatementHeaderID = header.StatementHeaderID });
                    header.Amount = 0;
                    Allocate(header);
                }
            }

            Store.Commit();
        }

        public void UpdateBatchDetails(long statementRunID, string errorText, StaticValues.BatchStatus batchStatus, StaticValues.StatementRunControlLogStatus statementRunControlLogStatus)
        {
            var run = Run(statementRunID);
            run.ControlLogStatus = (short)statementRunControlLogStatus;
            BatchControl.UpdateBatch(run.BatchControlLogID, batchStatus, null, errorText);
        }

        public void StopStatementRunBatchProcess(long batchControlLogId)
        {
            foreach (var run in Store.Current.StatementRuns.Where(r => r.BatchControlLogID == batchControlLogId))
            {
                run.Status = (short)StaticValues.StatementRunStatus.Stopped;
            }

            BatchControl.UpdateBatch(batchControlLogId, StaticValues.BatchStatus.Cancelled, null, null);
        }

        private static StatementRun Run(long statementRunID)
        {
            var run = Store.Current.StatementRuns.FirstOrDefault(r => r.StatementRunID == statementRunID);
            if (run == null)
            {
                throw new ArgumentException(string.Format("No statement run {0}", statementRunID));
            }

            return run;
        }

        private static IEnumerable<StatementHeader> Headers(StatementRun run)
        {
            return Store.Current.StatementHeaders.Where(h => h.StatementRunID == run.StatementRunID);
        }

        private static IEnumerable<AccountTransaction> OpenItems(StatementRun run)
        {
            return Store.Current.AccountTransactions.Where(t => !t.IsOutwards && t.StatementHeaderID == null && t.TransactionDate <= run.StatementRunDate);
        }

        private static void Allocate(StatementHeader header)
        {
            header.IsAllocated = true;
            foreach (var item in header.Items())
            {
                item.IsAllocated = true;
            }
        }
    }
}
