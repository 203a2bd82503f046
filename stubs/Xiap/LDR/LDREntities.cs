// Stand-in for the platform's LDR (Lloyd's direct reporting) model: the excluded-policy log, a
// record of the store read and written through LDREntities, and the reinsurer it reports.
using System;
using System.Runtime.Serialization;
using Xiap.Framework;
using Xiap.StandIn;

namespace Xiap.LDR
{
    [DataContract]
    public class LDRExcludedPolicyLog
    {
        [DataMember] public long LDRExcludedPolicyLogID { get; set; }
        [DataMember] public long? HeaderID { get; set; }
        [DataMember] public bool? IsPolicyExcluded { get; set; }
        [DataMember] public DateTime? DateExcluded { get; set; }
        [DataMember] public DateTime? DateIncluded { get; set; }
        [DataMember] public long? ExcludedByUserID { get; set; }
        [DataMember] public long? IncludedByUserID { get; set; }
        [DataMember] public string HeaderReference { get; set; }
        [DataMember] public string HeaderTitle { get; set; }
        [DataMember] public string ExcludedBy { get; set; }
    }

    [DataContract]
    public class Reinsurer
    {
        public Reinsurer(string brokerNumber, string legalName, string dunsNumber)
        {
            BrokerNumber = brokerNumber;
            LegalName = legalName;
            DUNSNumber = dunsNumber;
        }

        [DataMember] public string BrokerNumber { get; set; }
        [DataMember] public string LegalName { get; set; }
        [DataMember] public string DUNSNumber { get; set; }
    }

    /// <summary>A unit of work over the LDR records of the store; SaveChanges writes it.</summary>
    [StandInFor(typeof(LDREntities), "LDREntities")]
    public class LDREntities : IDisposable
    {
        public LDREntities()
        {
            LDRExcludedPolicyLog = new EntitySet<LDRExcludedPolicyLog>(Store.Current.LDRExcludedPolicyLogs, l => l.LDRExcludedPolicyLogID, (l, id) => l.LDRExcludedPolicyLogID = id);
        }

        public EntitySet<LDRExcludedPolicyLog> LDRExcludedPolicyLog { get; }

        public int SaveChanges()
        {
            int count = LDRExcludedPolicyLog.Save();
            Store.Commit();
            return count;
        }

        public void Dispose()
        {
        }
    }
}
