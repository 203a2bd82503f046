// Stand-in for the platform's database: decision table versions and their rows.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Framework.Common.DecisionTable;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<DecisionTableVersion> decisionTableVersions;
        [DataMember] private List<DecisionTableRow> decisionTableRows;

        public List<DecisionTableVersion> DecisionTableVersions => Records(ref decisionTableVersions);
        public List<DecisionTableRow> DecisionTableRows => Records(ref decisionTableRows);
    }
}
