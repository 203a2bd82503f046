// Stand-in for the platform's static values: document statuses, levels and event triggers.
namespace Xiap.Metadata.Data.Enums
{
    public static partial class StaticValues
    {
        /// <summary>Stored as a byte on the document control log.</summary>
        public enum DocumentStatus : byte
        {
            Created = 1,
            Queued = 2,
            Running = 3,
            Completed = 4,
            SucceededWithWarnings = 5,
            Complete = 6,
            RejectedFinal = 7,
            NotFound = 8
        }

        public enum DocumentLevel : short
        {
            Main = 1,
            Attachment = 2
        }

        public enum CreationEventTriggerType : short
        {
            DocumentFinalization = 1,
            FirstDocumentCreation = 2,
            ContractCreation = 3
        }
    }
}
