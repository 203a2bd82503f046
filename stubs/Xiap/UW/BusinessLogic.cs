// Stand-in for the platform's underwriting business logic: the outwards participation group in
// force for an RI attachment, the messaging accounting currency of a member company (records of
// the store), following a renewal link back to the renewed header, the multi-year process (a
// policy whose latest version runs for more than a year gets its second year's contract: a policy
// linked from it as MultiYear, once), the header data collection ("HeaderDetail": the header by
// headerReference or reference, with its versions, only the one in force on dateTime when given)
// and the policy-to-quote reference look-up ("QuoteFromPolicy": the quote linked to the policy as
// QuoteToPolicy).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;
using Xiap.UW.BusinessTransaction;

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
        /// <summary>The header the given one was renewed from; null when it is not a renewal.</summary>
        public static Header GetRenewedHeader(Header header)
        {
            return header.HeaderToHeaderLinkTos.FirstOrDefault(l => l.HeaderLinkType == (short)StaticValues.LinkTypeValues.Renewal)?.HeaderFrom;
        }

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

    public interface IMultiYearProcess
    {
        bool CreateMultiYearContract(long batchControlLogId, string headerReference);
    }

    [StandInFor(typeof(IMultiYearProcess))]
    public class MultiYearProcess : IMultiYearProcess
    {
        /// <summary>Creates the policy's second-year contract; false when it is not multi-year or already has one.</summary>
        public bool CreateMultiYearContract(long batchControlLogId, string headerReference)
        {
            BatchControl.Batch(batchControlLogId);
            var store = Store.Current;
            var policy = UWBusinessTransactionFactory.Find(headerReference, StaticValues.UnderwritingStage.Policy);
            var version = policy.LatestHeaderVersion;
            if (version?.InceptionDate == null || version.ExpiryDate == null || version.ExpiryDate <= version.InceptionDate.Value.AddYears(1)
                || policy.HeaderToHeaderLinkFroms.Any(l => l.HeaderLinkType == (short)StaticValues.LinkTypeValues.MultiYear))
            {
                return false;
            }

            DateTime inception = version.InceptionDate.Value.AddYears(1);
            var contract = policy.Copy();
            lock (store)
            {
                contract.HeaderID = store.NextId();
                contract.HeaderReference = string.Format("{0}/{1}", policy.HeaderReference, inception.Year);
                store.Headers.Add(contract);
                store.HeaderVersions.Add(new HeaderVersion { HeaderVersionID = store.NextId(), HeaderID = contract.HeaderID, IsLatestVersion = true, InceptionDate = inception, ExpiryDate = new[] { inception.AddYears(1), version.ExpiryDate.Value }.Min() });
                store.HeaderToHeaderLinks.Add(new HeaderToHeaderLink { HeaderToHeaderLinkID = store.NextId(), HeaderIDFrom = policy.HeaderID, HeaderIDTo = contract.HeaderID, HeaderLinkType = (short)StaticValues.LinkTypeValues.MultiYear });
            }

            Store.Commit();
            return true;
        }
    }

    [StandInFor(typeof(IDataCollection), "HeaderDetail")]
    public class HeaderDetailCollection : IDataCollection
    {
        public XmlElement GetData(Dictionary<string, object> parameters)
        {
            object reference, date;
            if (!parameters.TryGetValue("headerReference", out reference))
            {
                parameters.TryGetValue("reference", out reference);
            }

            var header = Store.Current.Headers.FirstOrDefault(h => h.HeaderReference == (string)reference);
            if (header == null)
            {
                throw new ArgumentException(string.Format("No header with reference '{0}'", reference));
            }

            parameters.TryGetValue("dateTime", out date);
            var versions = header.HeaderVersions.Where(v => date == null || (v.InceptionDate <= (DateTime)date && (DateTime)date < v.ExpiryDate));
            var xml = new XElement("Header",
                new XElement("HeaderReference", header.HeaderReference),
                new XElement("UnderwritingStage", (StaticValues.UnderwritingStage?)header.UnderwritingStage),
                new XElement("HeaderStatusCode", header.HeaderStatusCode),
                versions.Select(v => new XElement("HeaderVersion", new XElement("InceptionDate", v.InceptionDate), new XElement("ExpiryDate", v.ExpiryDate))));
            var document = new XmlDocument();
            return (XmlElement)document.ReadNode(xml.CreateReader());
        }
    }

    [StandInFor(typeof(IReferenceLookup), "QuoteFromPolicy")]
    public class QuoteFromPolicyLookup : IReferenceLookup
    {
        /// <summary>The reference of the quote the policy came from; empty when it has none.</summary>
        public string GetQuoteReferenceFromPolicy(string policyReference)
        {
            var link = UWBusinessTransactionFactory.Find(policyReference, StaticValues.UnderwritingStage.Policy).HeaderToHeaderLinkTos.FirstOrDefault(l => l.HeaderLinkType == (short)StaticValues.LinkTypeValues.QuoteToPolicy);
            return link?.HeaderFrom?.HeaderReference ?? string.Empty;
        }
    }
}
