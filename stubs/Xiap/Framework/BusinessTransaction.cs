// Stand-in for the platform's business transactions: a transaction on a component, completed
// (written) or cancelled (discarded), and the factory that makes one by its type name.
using System;

namespace Xiap.Framework.BusinessTransaction
{
    public interface IBusinessTransaction
    {
        object Component { get; }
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
}
