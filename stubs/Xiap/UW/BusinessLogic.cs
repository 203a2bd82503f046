// Stand-in for the platform's underwriting business logic helpers: the outwards participation
// group in force for an RI attachment, and the messaging accounting currency of a member company
// (records of the store).
using System;
using System.Linq;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;

namespace Xiap.UW.BusinessLogic
{
    /// <summary>The ledger currency a member company's messages in an accounting currency are kept in.</summary>
    public class MessagingAccountingCurrency
    {
        public string InsuranceMarketMemberCompany { get; set; }
        public string AccountingCurrencyCode { get; set; }
        public string MessagingCurrencyCode { get; set; }
    }

    public static class UWBusinessLogicHelper
    {
        /// <summary>
        /// The participation group version of the attachment's outwards policy in force at the
        /// date (an open start or end counts as in force), or null when there is none.
        /// </summary>
        public static long? ResolveParticipationGroupForRiAttachment(RIAttachment riAttachment, DateTime date)
        {
            var outwardsHeader = riAttachment.OutwardsHeader;
            if (outwardsHeader == null)
            {
                return null;
            }

            return Store.Current.ParticipationGroups
                .Where(g => g.HeaderID == outwardsHeader.HeaderID)
                .SelectMany(g => g.ParticipationGroupVersions)
                .Where(v => (v.VersionStartDate == null || v.VersionStartDate <= date) && (v.VersionEndDate == null || v.VersionEndDate >= date))
                .Select(v => (long?)v.ParticipationGroupVersionID)
                .FirstOrDefault();
        }

        /// <summary>False (and null) when the member company has no messaging currency for that accounting currency.</summary>
        public static bool TryGetMessagingAccountingCurrencyCode(string insuranceMarketMemberCompany, string accountingCurrencyCode, out string messagingAccountingCurrencyCode)
        {
            var currency = Store.Current.MessagingAccountingCurrencies.FirstOrDefault(c => c.InsuranceMarketMemberCompany == insuranceMarketMemberCompany && c.AccountingCurrencyCode == accountingCurrencyCode);
            messagingAccountingCurrencyCode = currency?.MessagingCurrencyCode;
            return currency != null;
        }
    }
}
