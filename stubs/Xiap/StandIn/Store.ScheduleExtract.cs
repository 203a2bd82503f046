// Stand-in for the platform's database: schedule extract runs and their batch links.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Accounts.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<SchedulePAndTRun> schedulePAndTRuns;
        [DataMember] private List<ScheduleFRun> scheduleFRuns;
        [DataMember] private List<ScheduleRunControlLog> scheduleRunControlLogs;

        public List<SchedulePAndTRun> SchedulePAndTRuns => Records(ref schedulePAndTRuns);
        public List<ScheduleFRun> ScheduleFRuns => Records(ref scheduleFRuns);
        public List<ScheduleRunControlLog> ScheduleRunControlLogs => Records(ref scheduleRunControlLogs);
    }
}
