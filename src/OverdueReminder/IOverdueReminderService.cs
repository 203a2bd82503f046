/*
 * WCF contract for overdue reminder batches, keyed by a search request ID and a batch control log
 * ID. The procedure rows returned by GetOverdueReminderProcedures have the same type as the list
 * that ProcessOverdueReminders takes together with a batch ID. Batch status is set through a
 * separate call.
 */
using System.ServiceModel;
using System.Collections.Generic;
using Xiap.Framework.Service;
using Xiap.Framework.Common.OverdueReminder;
using Xiap.Metadata.Data.Enums;

namespace TeldeLix.OverdueReminder
{
    [ServiceContract]
    [XiapContractBehaviorAttribute]
    public interface IOverdueReminderService
    {
        [OperationContract]
        void SubmitReminder(long searchRequestId);

        [OperationContract]
        void AttachOverdueReminders(long batchControlLogId, long searchRequestId);

        [OperationContract]
        List<OverdueReminderProcedureResultRow> GetOverdueReminderProcedures(long searchRequestID);

        [OperationContract]
        void ProcessOverdueReminders(long batchControlLogId, List<OverdueReminderProcedureResultRow> overdueReminderProcedures);

        [OperationContract]
        void UpdateBatchStatus(long batchControlLogId, StaticValues.BatchStatus batchStatus);
    }
}
