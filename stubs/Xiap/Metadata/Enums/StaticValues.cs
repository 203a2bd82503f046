// Stand-in for the platform's static values: enums stored as short in the platform's records.
// Each area of the platform adds its own enums in a partial class file.
namespace Xiap.Metadata.Data.Enums
{
    public static partial class StaticValues
    {
        /// <summary>
        /// DocumentProduction is 1 and PreRenewal 2: the batch control service compares the stored
        /// type with those numbers. Names are queue receivers, rights and registration keys.
        /// </summary>
        public enum BatchType : short
        {
            DocumentProduction = 1,
            PreRenewal = 2,
            PostRenewal = 3,
            InterimExtension = 4,
            AgedDebtExtract = 5,
            AnonymiseNames = 6,
            GLExtract = 7,
            LDRExtract = 8,
            LDRReturn = 9,
            MULTIYEARPROCESS = 10,
            TotalEarnings = 11,
            SchedulePAndT = 12,
            ScheduleF = 13,
            AutomaticBankStatementLoad = 14,
            ProductComparison = 15,
            ProductModification = 16,
            ClaimBatchUpload = 17,
            InvoiceExtract = 18,
            OverdueReminder = 19,
            JournalBatchUpload = 20,
            PayToSchedule = 21,
            PeriodEnd = 22,
            TrialBalance = 23,
            StatementRun = 24,
            OutwardStatementRun = 25
        }

        public enum BatchStatus : short
        {
            Unprocessed = 1,
            NOTSTARTED = 2,
            Submit = 3,
            AwaitingAcknowledgement = 4,
            InProgress = 5,
            Completed = 6,
            CancellationInProgress = 7,
            Cancelled = 8
        }

        public enum CompletionStatus : short
        {
            Success = 1,
            SucceededWithWarnings = 2,
            SucceededWithErrors = 3,
            Processed = 4,
            Error = 5,
            Errored = 6
        }

        public enum MessageLevel : short
        {
            Information = 1,
            Warning = 2,
            Error = 3
        }

        /// <summary>Quote and Quotation are two names of the quote stage (the callers use both).</summary>
        public enum UnderwritingStage : short
        {
            Submission = 1,
            Quotation = 2,
            Quote = 2,
            Policy = 4
        }

        public enum AutomaticRenewalStatus : short
        {
            Open = 1,
            Completed = 2,
            Closed = 3,
            Lapsed = 4
        }
    }
}
