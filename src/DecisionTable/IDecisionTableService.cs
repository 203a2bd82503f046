/*
 * WCF contract with one operation that runs a decision table from a parameters object and returns
 * its results.
 */
using System.ServiceModel;
using Xiap.Framework.Service;

namespace TeldeLix.DecisionTable
{
    [ServiceContract]
    [XiapContractBehavior]
    public interface IDecisionTableService
    {
        [OperationContract]
        DecisionTableResults ExecuteDecisionTable(DecisionTableParameters decisionTableParameters);

    }
}
