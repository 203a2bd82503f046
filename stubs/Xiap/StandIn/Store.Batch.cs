// Stand-in for the platform's database: the batch records (renewal requests, workflow processes,
// upload transactions, journal uploads, invoice requests, reminder procedures, payment extracts).
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xiap.Accounts.BusinessLogic;
using Xiap.Accounts.BusinessLogic.JournalImport;
using Xiap.Framework.Common.BatchUpload;
using Xiap.Framework.Common.InvoiceProcessing;
using Xiap.Framework.Common.OverdueReminder;
using Xiap.K2Integration.K2BPServices;
using Xiap.Metadata.BusinessComponent;

namespace Xiap.StandIn
{
    public partial class Store
    {
        [DataMember] private List<RenewalControlLog> renewalControlLogs;
        [DataMember] private List<WorkflowProcess> workflowProcesses;
        [DataMember] private List<BatchUploadTransaction> batchUploadTransactions;
        [DataMember] private List<JournalBatchUpload> journalBatchUploads;
        [DataMember] private List<InvoiceExtractRequest> invoiceExtractRequests;
        [DataMember] private List<OverdueReminderProcedureResultRow> overdueReminderProcedureResultRows;
        [DataMember] private List<PaymentExtract> paymentExtracts;

        public List<RenewalControlLog> RenewalControlLogs => Records(ref renewalControlLogs);
        public List<WorkflowProcess> WorkflowProcesses => Records(ref workflowProcesses);
        public List<BatchUploadTransaction> BatchUploadTransactions => Records(ref batchUploadTransactions);
        public List<JournalBatchUpload> JournalBatchUploads => Records(ref journalBatchUploads);
        public List<InvoiceExtractRequest> InvoiceExtractRequests => Records(ref invoiceExtractRequests);
        public List<OverdueReminderProcedureResultRow> OverdueReminderProcedureResultRows => Records(ref overdueReminderProcedureResultRows);
        public List<PaymentExtract> PaymentExtracts => Records(ref paymentExtracts);
    }
}
