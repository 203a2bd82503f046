// Stand-in for the platform's static values: the enums of the accounting batches (LDR, statements,
// period end) and the authorisation status LDR compares headers with.
namespace Xiap.Metadata.Data.Enums
{
    public static partial class StaticValues
    {
        public enum AuthorisationStatus : short
        {
            NotAuthorised = 1,
            Authorised = 2
        }

        public enum StatementRunStatus : short
        {
            Submitted = 1,
            InProgress = 2,
            Completed = 3,
            Failed = 4,
            Stopped = 5
        }

        public enum StatementRunControlLogStatus : short
        {
            Unprocessed = 1,
            InProgress = 2,
            Processed = 3,
            Errored = 4
        }

        /// <summary>Which periods a period-end run advances when it finishes.</summary>
        public enum AdvancePeriodBehaviour : short
        {
            DoNotAdvance = 1,
            AdvanceAccountingPeriod = 2,
            AdvanceAccountingAndReportingPeriod = 3
        }
    }
}
