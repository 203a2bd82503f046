// Stand-in for the platform's static values used by renewals and the underwriting admin. A
// header's RenewalStatus holds values of RenewalStatus and of AutomaticRenewalStatus alike, so
// the two share their numbers.
namespace Xiap.Metadata.Data.Enums
{
    public static partial class StaticValues
    {
        public enum RenewalStatus : short
        {
            Open = 1,
            Completed = 2,
            Closed = 3,
            Lapsed = 4
        }

        /// <summary>The renewal process type stored on a policy.</summary>
        public enum RenewalProcessType : short
        {
            RenewalManual = 1,
            RenewalAutomatic = 2,
            RenewalAutoReview = 3,
            DoNotRenew = 4
        }

        public enum AutomaticRenewalStage : short
        {
            ReviewBrokerReminder = 1,
            NotifyAuthoristaion = 2,
            Processed = 3,
            AuthorisationError = 4
        }

        /// <summary>Header-to-header link types (MasterDeclarations is 3).</summary>
        public enum LinkTypeValues : short
        {
            Renewal = 1,
            QuoteToPolicy = 2,
            MultiYear = 4
        }

        public enum SystemValueSetCodeEnum : short
        {
            ProductCode = 1,
            HeaderStatusCode = 2
        }
    }
}
