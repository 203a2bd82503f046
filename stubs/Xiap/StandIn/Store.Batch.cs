// Stand-in for the platform's database: the batch records (renewal requests, workflow processes).
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.K2Integration.K2BPServices;
using Xiap.Metadata.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<RenewalControlLog> renewalControlLogs;
        [DataMember] private List<WorkflowProcess> workflowProcesses;

        public List<RenewalControlLog> RenewalControlLogs => Records(ref renewalControlLogs);
        public List<WorkflowProcess> WorkflowProcesses => Records(ref workflowProcesses);
    }
}
