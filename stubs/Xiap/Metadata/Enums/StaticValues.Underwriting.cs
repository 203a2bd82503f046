// Stand-in for the platform's static values used by the underwriting policy service. Values are
// written from the callers: the header (policy) level is the lowest link level and the default
// (0), so a placeholder row that leaves a level unset still names a level; Policy is the header
// level under its other name; HeaderLinkType.MasterDeclarations is 3, as the service's SQL has it.
namespace Xiap.Metadata.Data.Enums
{
    public static partial class StaticValues
    {
        public enum PolicyLinkLevel : short
        {
            Header = 0,
            Policy = 0,
            Section = 1,
            SectionDetail = 2,
            Coverage = 3
        }

        public enum RIAttachmentLevel : short
        {
            Header = 0,
            Section = 1,
            SectionDetail = 2,
            Coverage = 3
        }

        public enum InwardsOutwards : short
        {
            Inwards = 1,
            Outwards = 2
        }

        // The outwards header categories come in groups, each an int enum holding the category
        // codes of its group (the service asks Enum.IsDefined with an int).
        public enum OutwardsHeaderCategory_FacultativeProportionalPremium
        {
            FacultativeProportionalPremium = 1
        }

        public enum OutwardsHeaderCategory_FacultativeProportionalClaims
        {
            FacultativeProportionalClaims = 2
        }

        public enum OutwardsHeaderCategory_FacultativeNonProportionalPremium
        {
            FacultativeNonProportionalPremium = 3
        }

        public enum OutwardsHeaderCategory_FacultativeNonProportionalClaims
        {
            FacultativeNonProportionalClaims = 4
        }

        public enum OutwardsHeaderCategory_TreatyProportionalPremium
        {
            TreatyProportionalPremium = 5
        }

        public enum OutwardsHeaderCategory_TreatyProportionalClaims
        {
            TreatyProportionalClaims = 6
        }

        public enum InwardsHeaderCategory : short
        {
            TreatyProportionalClaims = 1,
            TreatyProportionalPremium = 2,
            Treaty = 3,
            TreatyCasual_Quota = 4
        }

        public enum ExchangeRateOperand : short
        {
            Multiply = 1
        }

        public enum StatisticsPostingFlag : short
        {
            PremiumPaidOnClosedBasisAtInceptionNoEstimatesNoIntroductoryState = 1,
            PremiumNotPaidOnClosedBasisAtInceptionNoEstimatesNoIntroductoryState = 2
        }

        public enum InstalmentPatternLinkType : short
        {
            Lead = 1,
            Settlement = 2
        }

        /// <summary>Lineslip is 1: the matching procedure (Sql/Uw.MessagingAutomaticPolicyMatching.sql) reads it.</summary>
        public enum ProductCategory : short
        {
            Lineslip = 1
        }

        public enum HeaderLinkType : short
        {
            MasterDeclarations = 3
        }

        /// <summary>Master is 1: the matching procedure reads it for MasterEarning.</summary>
        public enum LineslipBinderEarningMethod : short
        {
            Master = 1,
            Declaration = 2
        }
    }
}
