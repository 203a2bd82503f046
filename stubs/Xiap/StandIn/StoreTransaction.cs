// Stand-in for the platform's transactional writes: a record added inside an ambient
// TransactionScope is taken out of the store again when the scope is not completed.
using System;
using System.Transactions;

namespace Xiap.StandIn
{
    public static class StoreTransaction
    {
        /// <summary>Runs the undo action if the ambient transaction (when there is one) rolls back.</summary>
        public static void OnRollback(Action undo)
        {
            Transaction.Current?.EnlistVolatile(new Undo(undo), EnlistmentOptions.None);
        }

        private class Undo : IEnlistmentNotification
        {
            private readonly Action undo;

            public Undo(Action undo)
            {
                this.undo = undo;
            }

            public void Prepare(PreparingEnlistment preparingEnlistment) => preparingEnlistment.Prepared();
            public void Commit(Enlistment enlistment) => enlistment.Done();
            public void InDoubt(Enlistment enlistment) => enlistment.Done();

            public void Rollback(Enlistment enlistment)
            {
                lock (Store.Current)
                {
                    undo();
                }

                Store.Commit();
                enlistment.Done();
            }
        }
    }
}
