/*
 * WCF contract with a single operation that runs a task chosen by name, passes it string arguments
 * and returns a ScheduledTaskResponse.
 */
using System.ServiceModel;
using Xiap.Framework.Common;
using Xiap.Framework.Service;
namespace TeldeLix.ScheduledTask
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IScheduledTaskService
    {
        [OperationContract]
        ScheduledTaskResponse Invoke(string taskName, string[] args);
    }
}
