// Stand-in for the platform's business transactions: a unit of work on the store's records,
// and the factory that makes one by its type name. Complete() writes the work to the store (or
// throws ProcessException when its validation finds errors); Cancel() discards it and is harmless
// after Complete() or when called twice. Work completed inside an ambient System.Transactions
// scope is undone when that scope does not complete.
using System;
using System.Collections.Generic;
using System.Transactions;
using Xiap.Framework.ProcessHandling;
using Xiap.StandIn;

namespace Xiap.Framework.BusinessTransaction
{
    public interface IBusinessTransaction
    {
        object Component { get; }
        string Reference { get; }
        ProcessResultsCollection Results { get; }
        TransactionContext Context { get; }
        void Complete();
        void Cancel();
    }

    public static class BusinessTransactionFactory
    {
        public static IBusinessTransaction GetBusinessTransactionByName(string typeName, string[] parameters)
        {
            switch (typeName)
            {
                case "Framework.DecisionTable":
                    return new Common.DecisionTable.DecisionTableTransaction(parameters);
                default:
                    throw new InvalidOperationException(string.Format("No business transaction is named '{0}'", typeName));
            }
        }
    }

    public class TransactionContext
    {
        public TransactionContext(string transactionId)
        {
            TransactionId = transactionId;
        }

        public string TransactionId { get; }

        /// <summary>Values the caller attaches to the transaction; kept with it when it completes.</summary>
        public Dictionary<string, object> AttachedValues { get; private set; } = new Dictionary<string, object>();

        public void SetAttachedValues(Dictionary<string, object> values)
        {
            AttachedValues = new Dictionary<string, object>(values);
        }
    }

    /// <summary>The common life cycle of the stand-in's business transactions.</summary>
    public abstract class StandInTransaction : IBusinessTransaction
    {
        private bool completed, cancelled;

        protected StandInTransaction(string reference, string transactionId = null)
        {
            Reference = reference;
            Context = new TransactionContext(string.IsNullOrEmpty(transactionId) ? Guid.NewGuid().ToString() : transactionId);
        }

        public abstract object Component { get; }

        public string Reference { get; }

        public ProcessResultsCollection Results { get; } = new ProcessResultsCollection();

        public TransactionContext Context { get; }

        /// <summary>A new transaction reference from the store's IDs.</summary>
        protected static string NewReference()
        {
            return "TRN" + Store.Current.NextId();
        }

        public void Complete()
        {
            if (completed || cancelled)
            {
                throw new InvalidOperationException("The transaction " + Reference + " is already " + (completed ? "completed" : "cancelled"));
            }

            Validate(Results);
            if (Results.MaximumSeverity >= XiapSeverityLevel.Error)
            {
                throw new ProcessException(Results);
            }

            var store = Store.Current;
            lock (store)
            {
                AmbientUndo.Enlist(store);
                Write(store);
            }

            completed = true;
            Store.Commit();
        }

        public void Cancel()
        {
            if (!completed && !cancelled)
            {
                cancelled = true;
                Discard();
            }
        }

        /// <summary>Drops the work of a cancelled transaction.</summary>
        protected virtual void Discard()
        {
        }

        /// <summary>Adds a result for each rule the work breaks.</summary>
        protected virtual void Validate(ProcessResultsCollection results)
        {
        }

        /// <summary>Writes the work into the store (the store is locked).</summary>
        protected abstract void Write(Store store);
    }

    /// <summary>
    /// Undoes store writes made inside an ambient transaction that does not complete: the store as
    /// it was before the first write in that transaction is put back.
    /// </summary>
    internal static class AmbientUndo
    {
        [ThreadStatic] private static Transaction enlistedIn;

        public static void Enlist(Store store)
        {
            Transaction ambient = Transaction.Current;
            if (ambient == null || ambient == enlistedIn)
            {
                return;
            }

            enlistedIn = ambient;
            Store before = store.Copy();
            StoreTransaction.OnRollback(() => Store.Current.RestoreFrom(before));
        }
    }
}
