/*
 * Tests the configuration, message, aged debt and anonymise names services against the in-memory
 * store. The batch tests pass a string to TestStore.Reset that submissions depend on, and they add
 * search requests with criteria XML. They then check the BatchControlLogs rows and the queued
 * invocation that Invocation returns as a receiver name and keyed argument values. Without that
 * string, or with malformed criteria, nothing may be logged or queued.
 */
using System;
using System.Linq;
using TeldeLix.AgedDebt;
using TeldeLix.AnonymiseNames;
using TeldeLix.Dataload;
using TeldeLix.Message;
using Xiap.Framework.Messages;
using Xiap.Metadata.Data.Enums;
using Xunit;

namespace TeldeLix.Tests
{
    public class CoreServicesTests
    {
        /// <summary>
        /// The AgeingDateBasis and AgeingDate values from this criteria are expected unchanged
        /// among the queued arguments.
        /// </summary>
        private const string AgedDebtCriteria = "<AgedDebtSearchCriteria><AgeingDateBasis>DueDate</AgeingDateBasis><AgeingDate>2026-11-30</AgeingDate></AgedDebtSearchCriteria>";

        [Fact]
        public void DataloadConfigurationIsTheConfiguredSection()
        {
            var element = new ConfigurationService().GetDataloadConfiguration();

            Assert.Equal("dataloadConfiguration", element.Name);
            // The element indexer returns the child element batchSize, whose text holds the batch
            // size.
            Assert.Equal("500", element["batchSize"].InnerText);
            Assert.True(new ConfigurationService().IsAccountModuleUsed());
        }

        [Fact]
        public void MessageTextIsLookedUpByAliasLanguageAndCulture()
        {
            // Three LATE texts: one for language 1, one for language 2, and one for language 2
            // with the fr-CA locale and its own unique id.
            var store = TestStore.Reset();
            store.MessageTexts.Add(new MessageText { MessageAlias = "LATE", LanguageId = 1, MessageTitle = "Late", Text = "{0} days late" });
            store.MessageTexts.Add(new MessageText { MessageAlias = "LATE", LanguageId = 2, MessageTitle = "Retard", Text = "{0} jours de retard" });
            store.MessageTexts.Add(new MessageText { MessageAlias = "LATE", LanguageId = 2, Locale = "fr-CA", MessageTitle = "Retard", Text = "{0} jours en retard", UniqueId = "M-7" });
            var service = new MessageService();

            // With only an alias the language 1 text is used, and the argument fills its {0}
            // placeholder.
            Assert.Equal("3 days late", service.GetMessageUsingMessageAlias("LATE", 3).MessageText);
            Assert.Equal("4 jours de retard", service.GetMessageUsingLanguageId(2, "LATE", 4).MessageText);
            // The locale-specific entry wins over the plain language 2 text when both the culture
            // and the language are given.
            var canadian = service.GetMessageUsingCultureInfo("fr-CA", 2, "LATE", 5);
            Assert.Equal("5 jours en retard", canadian.MessageText);
            Assert.Equal("M-7", canadian.MessageUniqueId);
            // An alias with no text throws ArgumentException instead of returning an empty
            // message.
            Assert.Throws<ArgumentException>(() => service.GetMessageUsingMessageAlias("UNKNOWN"));
        }

        [Fact]
        public void AgedDebtSubmitLogsTheBatchAndQueuesItsAgeingParameters()
        {
            // SubmitWithoutTheRightQueuesNothing resets without this string and expects submission
            // to throw.
            var store = TestStore.Reset("ACC.EP.AgedDebtExtract");
            var search = store.AddSearchRequest("Month end", AgedDebtCriteria);
            var service = new AgedDebtService();

            Assert.Same(search, service.GetSearchRequest(search.SearchRequestID));
            service.SubmitBatchRequest(search.SearchRequestID);

            var log = Assert.Single(store.BatchControlLogs);
            Assert.Equal((short)StaticValues.BatchType.AgedDebtExtract, log.BatchType);
            Assert.Equal((short)StaticValues.BatchStatus.Unprocessed, log.BatchStatus);
            // The log's parameters hold the search request id as text.
            Assert.Equal(search.SearchRequestID.ToString(), log.BatchParameters);
            var (receiver, args) = store.Invocation();
            Assert.Equal("AgedDebt", receiver);
            // The queued arguments carry the new log's id together with the ageing values read
            // from the criteria XML.
            Assert.Equal(log.BatchControlLogID.ToString(), args["BatchControlLogID"].Single());
            Assert.Equal("DueDate", args["AgeingDateBasis"].Single());
            Assert.Equal("2026-11-30", args["AgeingDate"].Single());

            // Resubmission reuses the existing log and queues only its id, without rereading the
            // criteria.
            service.ResubmitBatchRequest(log.BatchControlLogID);

            Assert.Single(store.BatchControlLogs);
            (receiver, args) = store.Invocation();
            Assert.Equal("AgedDebt", receiver);
            Assert.Equal(new[] { "BatchControlLogID" }, args.Select(a => a.Key));
        }

        [Fact]
        public void AgedDebtBlankAgeingDateGoesAsNullAndMalformedCriteriaCreateNoBatch()
        {
            var store = TestStore.Reset("ACC.EP.AgedDebtExtract");
            var blank = store.AddSearchRequest("Blank", "<C><AgeingDateBasis>DueDate</AgeingDateBasis><AgeingDate> </AgeingDate></C>");
            var malformed = store.AddSearchRequest("Malformed", "<C><AgeingDate>");
            var service = new AgedDebtService();

            service.SubmitBatchRequest(blank.SearchRequestID);
            // An AgeingDate that is only whitespace is queued as null, not as an empty string.
            Assert.Null(store.Invocation().Args["AgeingDate"].Single());

            Assert.ThrowsAny<Exception>(() => service.SubmitBatchRequest(malformed.SearchRequestID));
            // The single log and the single queued message come from the blank submission, so the
            // malformed criteria left nothing behind even though it threw.
            Assert.Single(store.BatchControlLogs);
            Assert.Single(store.QueuedMessages);
        }

        [Fact]
        public void SubmitWithoutTheRightQueuesNothing()
        {
            var store = TestStore.Reset();
            var search = store.AddSearchRequest("Month end", AgedDebtCriteria);

            Assert.ThrowsAny<Exception>(() => new AgedDebtService().SubmitBatchRequest(search.SearchRequestID));
            Assert.ThrowsAny<Exception>(() => new AnonymiseNamesService().SubmitBatchRequest(search.SearchRequestID));
            // Neither service wrote a log or queued a message before it failed.
            Assert.Empty(store.BatchControlLogs);
            Assert.Empty(store.QueuedMessages);
        }

        [Fact]
        public void AnonymiseNamesSubmitLogsTheBatchAndQueuesTheUser()
        {
            var store = TestStore.Reset("IDS.EP.AnonymiseNames");
            var search = store.AddSearchRequest("Lapsed names", "<AnonymiseNamesSearchCriteria />");
            var service = new AnonymiseNamesService();

            Assert.Same(search, service.GetSearchRequest(search.SearchRequestID));
            service.SubmitBatchRequest(search.SearchRequestID);

            var log = Assert.Single(store.BatchControlLogs);
            Assert.Equal((short)StaticValues.BatchType.AnonymiseNames, log.BatchType);
            var (receiver, args) = store.Invocation();
            Assert.Equal("AnonymiseNames", receiver);
            // The batch runs as the first user in the store, and the search request's id and
            // description go with it.
            Assert.Equal(store.Users[0].UserID.ToString(), args["BatchUserID"].Single());
            Assert.Equal(search.SearchRequestID.ToString(), args["SearchRequestID"].Single());
            Assert.Equal("Lapsed names", args["Description"].Single());
        }
    }
}
