// Stand-in for the platform's database: the renewal records (product header statuses and their
// transitions, system value descriptions, renewal rules of the products, reminders) and the
// workflow tasks and the components processes were started for.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Framework.Common;
using Xiap.Metadata.BusinessComponent;
using Xiap.UW.BusinessLogic.AutoRenewals;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<ProductHeaderStatus> productHeaderStatuses;
        [DataMember] private List<ProductHeaderStatusTransition> productHeaderStatusTransitions;
        [DataMember] private List<SystemValue> systemValues;
        [DataMember] private List<RenewalRule> renewalRules;
        [DataMember] private List<RenewalReminder> renewalReminders;
        [DataMember] private List<WorkflowProcessLink> workflowProcessLinks;
        [DataMember] private List<WorkflowTask> workflowTasks;

        public List<ProductHeaderStatus> ProductHeaderStatuses => Records(ref productHeaderStatuses);
        public List<ProductHeaderStatusTransition> ProductHeaderStatusTransitions => Records(ref productHeaderStatusTransitions);
        public List<SystemValue> SystemValues => Records(ref systemValues);
        public List<RenewalRule> RenewalRules => Records(ref renewalRules);
        public List<RenewalReminder> RenewalReminders => Records(ref renewalReminders);
        public List<WorkflowProcessLink> WorkflowProcessLinks => Records(ref workflowProcessLinks);
        public List<WorkflowTask> WorkflowTasks => Records(ref workflowTasks);
    }
}
