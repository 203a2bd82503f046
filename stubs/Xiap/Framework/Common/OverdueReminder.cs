// Stand-in for the platform's overdue reminders: the reminder procedures due under a search
// request are records of the store; a reminder batch attaches them, and processing marks the
// ones passed back as processed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;

namespace Xiap.Framework.Common.OverdueReminder
{
    [DataContract]
    public class OverdueReminderProcedureResultRow
    {
        [DataMember] public long OverdueReminderProcedureResultRowID { get; set; }
        [DataMember] public long SearchRequestID { get; set; }
        [DataMember] public long? BatchControlLogID { get; set; }
        [DataMember] public string AccountReference { get; set; }
        [DataMember] public string ProcedureCode { get; set; }
        [DataMember] public bool Processed { get; set; }
    }

    public interface IOverdueReminderProcess
    {
        void SubmitReminder(long searchRequestId);
        void AttachOverdueReminders(long batchControlLogId, long searchRequestId);
        List<OverdueReminderProcedureResultRow> GetOverdueReminderProcedures(long searchRequestId);
        void ProcessOverdueReminders(long batchControlLogId, List<OverdueReminderProcedureResultRow> overdueReminderProcedures);
        void UpdateBatchStatus(long batchControlLogId, StaticValues.BatchStatus batchStatus);
    }

    [StandInFor(typeof(IOverdueReminderProcess))]
    public class OverdueReminderProcess : IOverdueReminderProcess
    {
        public void SubmitReminder(long searchRequestId)
        {
            BatchControl.AddSearchRequestBatchEntry(StaticValues.BatchType.OverdueReminder, searchRequestId);
        }

        /// <summary>Attaches the search request's procedures that no batch holds yet to the batch.</summary>
        public void AttachOverdueReminders(long batchControlLogId, long searchRequestId)
        {
            BatchControl.Batch(batchControlLogId);
            foreach (var row in Store.Current.OverdueReminderProcedureResultRows.Where(r => r.SearchRequestID == searchRequestId && r.BatchControlLogID == null))
            {
                row.BatchControlLogID = batchControlLogId;
            }

            Store.Commit();
        }

        public List<OverdueReminderProcedureResultRow> GetOverdueReminderProcedures(long searchRequestId)
        {
            return Store.Current.OverdueReminderProcedureResultRows.Where(r => r.SearchRequestID == searchRequestId).ToList();
        }

        /// <summary>Marks the rows passed as processed; each must be attached to the batch.</summary>
        public void ProcessOverdueReminders(long batchControlLogId, List<OverdueReminderProcedureResultRow> overdueReminderProcedures)
        {
            var rows = overdueReminderProcedures.Select(p => Store.Current.OverdueReminderProcedureResultRows.FirstOrDefault(r => r.OverdueReminderProcedureResultRowID == p.OverdueReminderProcedureResultRowID && r.BatchControlLogID == batchControlLogId)).ToList();
            if (rows.Contains(null))
            {
                throw new InvalidOperationException(string.Format("A reminder procedure is not attached to batch {0}", batchControlLogId));
            }

            rows.ForEach(r => r.Processed = true);
            Store.Commit();
        }

        public void UpdateBatchStatus(long batchControlLogId, StaticValues.BatchStatus batchStatus)
        {
            BatchControl.UpdateBatchStatus(batchControlLogId, batchStatus, null, false);
        }
    }
}
