using System.Configuration;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Xml.Linq;
using Xiap.Framework.Security;
using Xiap.Framework.Utils;
using Xiap.Metadata.BusinessComponent;
using Xiap.StandIn;
using Xiap.UW.BusinessComponent;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeldeLix.Tests
{
    /// <summary>Starts each test on an empty store, as the user "tester" holding the given rights.</summary>
    public static class TestStore
    {
        public static Store Reset(params string[] rights)
        {
            Store.Reset();
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("tester"), null);
            var store = Store.Current;
            store.Users.Add(new XiapUser { UserID = store.NextId(), UserName = "tester", LanguageId = 1, Rights = rights.ToList() });
            return store;
        }

        public static SearchRequest AddSearchRequest(this Store store, string description, string criteria)
        {
            var request = new SearchRequest { SearchRequestID = store.NextId(), SearchRequestDescription = description, SearchCriteria = criteria };
            store.SearchRequests.Add(request);
            return request;
        }

        /// <summary>Links the headers, from the first to the second, with the link type.</summary>
        public static void AddLink(this Store store, Header from, Header to, short type)
        {
            store.HeaderToHeaderLinks.Add(new HeaderToHeaderLink { HeaderToHeaderLinkID = store.NextId(), HeaderIDFrom = from.HeaderID, HeaderIDTo = to.HeaderID, HeaderLinkType = type });
        }

        /// <summary>Runs the statement on the tests' SQLite file (the Default connection string), the values as @p0, @p1, ...</summary>
        public static void Sql(string sql, params object[] values)
        {
            var parameters = values.Select((v, i) => SqlUtils.CreateSqlParameter("@p" + i, SqlDbType.Variant, v)).ToArray();
            SqlUtils.ExecuteReader(ConfigurationManager.ConnectionStrings["Default"].ConnectionString, sql, parameters, reader => { });
        }

        /// <summary>Empties the tables of the tests' SQLite file, then runs each statement on it.</summary>
        public static void Sql(string[] tables, params string[] statements)
        {
            foreach (string statement in tables.Select(t => "DELETE FROM " + t).Concat(statements))
            {
                Sql(statement);
            }
        }

        /// <summary>The receiver and the name/value pairs of a queued invocation message.</summary>
        public static (string Receiver, ILookup<string, string> Args) Invocation(this Store store, int index = -1)
        {
            var message = index < 0 ? store.QueuedMessages.Last() : store.QueuedMessages[index];
            var xml = XDocument.Parse(message.Body).Root;
            var args = xml.Descendants("InvocationArg").ToLookup(a => (string)a.Element("Name"), a => IsNil(a.Element("Value")) ? null : (string)a.Element("Value"));
            return ((string)xml.Element("Receiver"), args);
        }

        private static bool IsNil(XElement value)
        {
            return value == null || (string)value.Attribute(XName.Get("nil", "http://www.w3.org/2001/XMLSchema-instance")) == "true";
        }
    }
}
