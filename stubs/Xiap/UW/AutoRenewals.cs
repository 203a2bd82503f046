// Stand-in for the platform's automatic renewals: the searches that find the headers due for a
// pre-renewal or post-renewal run (from a stored search request), the per-product renewal rules
// the filters and the notification target read, and the helpers that load a renewal request,
// issue reminders and record each request's outcome in its batch's error log and completion
// status. The search criteria are <...><DateFrom/><DateTo/><ProductCode/></...>: a pre-renewal
// is due for a header not yet renewed whose latest version expires in the period; a post-renewal
// for a renewal header not yet processed whose latest version incepts in the period.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xiap.Framework;
using Xiap.Framework.Common;
using Xiap.Framework.Messages;
using Xiap.Framework.ProcessHandling;
using Xiap.Metadata.BusinessComponent;
using Xiap.Metadata.Data.Enums;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;

namespace Xiap.UW.BusinessLogic.AutoRenewals
{
    public class RecordDueForRenewal
    {
        public long HeaderID { get; set; }
        public string HeaderReference { get; set; }

        /// <summary>The name of the header's StaticValues.UnderwritingStage.</summary>
        public string UnderwritingStage { get; set; }
    }

    /// <summary>A product's renewal rules: the types the filters choose and whom a renewal is assigned to.</summary>
    public class RenewalRule
    {
        public string ProductCode { get; set; }
        public RenewalProcessType? RenewalProcessType { get; set; }
        public PostRenewalProcessType? PostRenewalProcessType { get; set; }
        public string RenewalUser { get; set; }
        public string RenewalRole { get; set; }

        public static RenewalRule For(Header header)
        {
            var product = header.GetProduct();
            return product == null ? null : Store.Current.RenewalRules.FirstOrDefault(r => r.ProductCode == product.ProductCode);
        }
    }

    public class RenewalReminder
    {
        public long RenewalReminderID { get; set; }
        public long HeaderID { get; set; }
        public long? HeaderVersionID { get; set; }
        public long BatchControlLogID { get; set; }
        public long RenewalControlLogID { get; set; }
        public string ReminderType { get; set; }
    }

    [StandInFor(typeof(AutoRenewalSearch))]
    public class AutoRenewalSearch
    {
        public List<RecordDueForRenewal> FindRecordsDueForRenewal(long searchRequestId)
        {
            var criteria = XElement.Parse(Search(searchRequestId).SearchCriteria);
            DateTime from = (DateTime)criteria.Element("DateFrom"), to = (DateTime)criteria.Element("DateTo");
            string productCode = (string)criteria.Element("ProductCode");
            return Store.Current.Headers
                .Where(h => string.IsNullOrEmpty(productCode) || h.GetProduct()?.ProductCode == productCode)
                .Where(h => IsDue(h, h.LatestHeaderVersion, from, to))
                .Select(h => new RecordDueForRenewal { HeaderID = h.HeaderID, HeaderReference = h.HeaderReference, UnderwritingStage = ((StaticValues.UnderwritingStage)h.UnderwritingStage.GetValueOrDefault()).ToString() })
                .ToList();
        }

        public string LoadSearchDescription(long searchRequestId)
        {
            return Search(searchRequestId).SearchRequestDescription;
        }

        protected virtual bool IsDue(Header header, HeaderVersion version, DateTime from, DateTime to)
        {
            return version != null && version.ExpiryDate >= from && version.ExpiryDate <= to
                && !header.HeaderToHeaderLinkFroms.Any(l => l.HeaderLinkType == (short)StaticValues.LinkTypeValues.Renewal);
        }

        private static SearchRequest Search(long searchRequestId)
        {
            var search = Store.Current.SearchRequests.FirstOrDefault(s => s.SearchRequestID == searchRequestId);
            if (search == null)
            {
                throw new InvalidOperationException(string.Format("No search request {0}", searchRequestId));
            }

            return search;
        }
    }

    [StandInFor(typeof(AutoPostRenewalSearch))]
    public class AutoPostRenewalSearch : AutoRenewalSearch
    {
        protected override bool IsDue(Header header, HeaderVersion version, DateTime from, DateTime to)
        {
            return version != null && version.InceptionDate >= from && version.InceptionDate <= to
                && header.AutomaticRenewalStage != (short)StaticValues.AutomaticRenewalStage.Processed
                && header.HeaderToHeaderLinkTos.Any(l => l.HeaderLinkType == (short)StaticValues.LinkTypeValues.Renewal);
        }
    }

    public interface IRenewalFilter
    {
        RenewalProcessType RenewalFilter(Header header);
    }

    public interface IPostRenewalFilter
    {
        PostRenewalProcessType PostRenewalFilter(Header header);
    }

    /// <summary>The product's rule decides; without one a pre-renewal uses the policy's own type and a post-renewal is not processed.</summary>
    [StandInFor(typeof(IRenewalFilter))]
    [StandInFor(typeof(IPostRenewalFilter))]
    public class RenewalFilters : IRenewalFilter, IPostRenewalFilter
    {
        public RenewalProcessType RenewalFilter(Header header)
        {
            return RenewalRule.For(header)?.RenewalProcessType ?? RenewalProcessType.UsePolicyRenewalProcessType;
        }

        public PostRenewalProcessType PostRenewalFilter(Header header)
        {
            return RenewalRule.For(header)?.PostRenewalProcessType ?? PostRenewalProcessType.DoNotProcess;
        }
    }

    public class NotificationTarget
    {
        public bool ReturnCode { get; set; }
        public string UserIdentity { get; set; }
        public string Role { get; set; }
    }

    public interface INotificationTarget
    {
        NotificationTarget GetAutoRenewalTarget(Header header);
    }

    [StandInFor(typeof(INotificationTarget))]
    public class RenewalNotificationTarget : INotificationTarget
    {
        /// <summary>The user and role of the product's rule; ReturnCode is false when it names neither.</summary>
        public NotificationTarget GetAutoRenewalTarget(Header header)
        {
            var rule = RenewalRule.For(header);
            return new NotificationTarget
            {
                ReturnCode = rule != null && (rule.RenewalUser != null || rule.RenewalRole != null),
                UserIdentity = rule?.RenewalUser,
                Role = rule?.RenewalRole
            };
        }
    }

    public static class AutoRenewalHeaderUpdate
    {
        public static void UpdateRenewalStatus(long headerId, short renewalStatus)
        {
            AutoRenewalHelper.LoadHeader(headerId).RenewalStatus = renewalStatus;
            Store.Commit();
        }
    }

    public static class AutoRenewalHelper
    {
        /// <summary>The renewal request; throws when it is missing or lacks its batch or source header.</summary>
        public static RenewalControlLog LoadAndValidateRenewalControlLog(long renewalControlLogId)
        {
            var log = Store.Current.RenewalControlLogs.FirstOrDefault(r => r.RenewalControlLogID == renewalControlLogId);
            if (log == null || log.SourceHeaderID == null || log.BatchControlLog == null)
            {
                throw new InvalidOperationException(string.Format("No valid renewal control log {0}", renewalControlLogId));
            }

            return log;
        }

        public static Header LoadHeader(long headerId)
        {
            var header = Store.Current.Headers.FirstOrDefault(h => h.HeaderID == headerId);
            if (header == null)
            {
                throw new InvalidOperationException(string.Format("No header {0}", headerId));
            }

            return header;
        }

        public static StaticValues.RenewalProcessType? LoadRenewalRenewalProcessType(Header header)
        {
            return (StaticValues.RenewalProcessType?)header.RenewalProcessType;
        }

        /// <summary>Issues a reminder of the type for the header version; with once set, not when one was already issued (returns false).</summary>
        public static bool SetReminderIssued(Header header, HeaderVersion headerVersion, long batchControlLogId, long renewalControlLogId, string reminderType, bool once)
        {
            var store = Store.Current;
            long? versionId = headerVersion?.HeaderVersionID;
            if (once && store.RenewalReminders.Any(r => r.HeaderID == header.HeaderID && r.HeaderVersionID == versionId && r.ReminderType == reminderType))
            {
                return false;
            }

            lock (store)
            {
                store.RenewalReminders.Add(new RenewalReminder { RenewalReminderID = store.NextId(), HeaderID = header.HeaderID, HeaderVersionID = versionId, BatchControlLogID = batchControlLogId, RenewalControlLogID = renewalControlLogId, ReminderType = reminderType });
            }

            Store.Commit();
            return true;
        }

        /// <summary>
        /// Logs the results against the batch (or, when there are none, the outcome named by the tag)
        /// and completes the request: Error when a result is an error, else Processed.
        /// </summary>
        public static void RecordProcessExceptions(string headerReference, StaticValues.UnderwritingStage stage, ProcessResultsCollection results, long batchControlLogId, long renewalControlLogId, string tag)
        {
            foreach (var result in results.Results)
            {
                var level = result.Severity >= XiapSeverityLevel.Error ? StaticValues.MessageLevel.Error : result.Severity == XiapSeverityLevel.Warning ? StaticValues.MessageLevel.Warning : StaticValues.MessageLevel.Information;
                AddDetail(batchControlLogId, level, string.Format("{0} ({1}): {2}", headerReference, stage, result.Message), result.Key);
            }

            if (!results.Results.Any() && !string.IsNullOrEmpty(tag))
            {
                AddDetail(batchControlLogId, StaticValues.MessageLevel.Information, MessageServiceFactory.GetMessageBody(tag, headerReference, stage), tag);
            }

            bool failed = results.MaximumSeverity >= XiapSeverityLevel.Error;
            BatchControl.UpdateRenewalCompletionStatus(renewalControlLogId, failed ? StaticValues.CompletionStatus.Error : StaticValues.CompletionStatus.Processed);
        }

        /// <summary>Logs the error against the batch and marks the request Error (each when it exists).</summary>
        public static void LogError(Exception exception, string headerReference, long batchControlLogId, long renewalControlLogId)
        {
            AddDetail(batchControlLogId, StaticValues.MessageLevel.Error, string.Format("{0}: {1}", headerReference, exception.Message), null);
            BatchControl.UpdateRenewalCompletionStatus(renewalControlLogId, StaticValues.CompletionStatus.Error);
        }

        public static void UpdateHeaderForAuthorisePostRenewalInError(long headerId)
        {
            LoadHeader(headerId).AutomaticRenewalStage = (short)StaticValues.AutomaticRenewalStage.AuthorisationError;
            Store.Commit();
        }

        private static void AddDetail(long batchControlLogId, StaticValues.MessageLevel level, string message, string alias)
        {
            if (Store.Current.BatchControlLogs.Any(b => b.BatchControlLogID == batchControlLogId))
            {
                BatchControl.AddErrorLogDetail(BatchControl.ErrorLogHeader(batchControlLogId).BatchErrorLogHeaderID, level, message, alias);
            }
        }
    }
}
