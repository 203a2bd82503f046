// Stand-in for the platform's static values of claims and the insurance directory: the name
// types and the states of the claim and name transfer control logs.
namespace Xiap.Metadata.Data.Enums
{
    public static partial class StaticValues
    {
        public enum NameType : short
        {
            Company = 1,
            Person = 2
        }

        /// <summary>Unprocessed: waiting for a batch; Pending: waiting outside any batch; InBatch: taken into a batch.</summary>
        public enum ClaimTransferStatus : short
        {
            Unprocessed = 1,
            Pending = 2,
            InBatch = 3,
            Transferred = 4,
            ClaimError = 5
        }

        /// <summary>The same states as ClaimTransferStatus, for names.</summary>
        public enum NameTransferStatus : short
        {
            Unprocessed = 1,
            Pending = 2,
            InBatch = 3,
            Transferred = 4,
            NameError = 5
        }
    }
}
