/*
 * Tests the component path service against an in-memory store that every test rebuilds through
 * Reset. Reset defines the component types, an alias mapping and one header P1 with a version, two
 * sections and a coverage, all open in transaction TRN-OPEN. The read tests check that reads
 * return nodes, version children, hierarchies and flat lookups without changing the store. The
 * update tests send batches through Request and Update in the open transaction, then inspect the
 * store through Values. The composite and create tests check commit, rollback and the transaction
 * records left behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using TeldeLix.ComponentPath;
using Xiap.Framework;
using Xiap.Framework.DataMapping;
using Xiap.Framework.DataMapping.ComponentPath;
using Xiap.StandIn;
using Xunit;
using Service = TeldeLix.ComponentPath.ComponentPath;

namespace TeldeLix.Tests
{
    public class ComponentPathTests
    {
        /// <summary>
        /// Root path selecting the header whose HeaderReference is P1; tests append steps such as
        /// /Section[2], and positions count from one in the order the sections were added.
        /// </summary>
        private const string Policy = "/Header[HeaderReference='P1']";

        /// <summary>Header P1 (version: premium 100) with sections Fire and Marine (coverage X), open in transaction TRN-OPEN.</summary>
        private static Store Reset()
        {
            // Values reads Store.Current rather than this returned store, so the assertions assume
            // both refer to the same store.
            var store = TestStore.Reset();
            // HeaderReference is required on Header and SectionTitle on Section; the validation
            // tests break the SectionTitle rule with an empty or null title to get an incomplete
            // response.
            store.ComponentDefinitions.AddRange(new[]
            {
                new ComponentDefinition { ComponentType = "Header", FunctionalArea = "UW", Properties = { "HeaderReference", "Status" }, RequiredProperties = { "HeaderReference" }, ChildTypes = { "Section" }, VersionType = "HeaderVersion" },
                new ComponentDefinition { ComponentType = "HeaderVersion", FunctionalArea = "UW", Properties = { "Premium" } },
                new ComponentDefinition { ComponentType = "Section", FunctionalArea = "UW", Properties = { "SectionTitle" }, RequiredProperties = { "SectionTitle" }, ChildTypes = { "Coverage" } },
                new ComponentDefinition { ComponentType = "Coverage", FunctionalArea = "UW", Properties = { "CoverageCode" } }
            });
            store.TreeDefinitions.Add(new TreeDefinition { Name = "UW-Full", ComponentTypes = { "Section", "Coverage" } });
            // Lets a path step Sec under a Header resolve to Section; the merge item in the update
            // test reaches sections through /Sec[3].
            store.ComponentPathMappings.Add(new ComponentPathMapping { RootType = "Header", Alias = "Sec", To = "Section" });
            long header = Add(store, null, "Header", "HeaderReference", "P1");
            // Added directly rather than through Add because the version needs an effective date;
            // the read test asks at a later date and expects this premium of 100 as the header's
            // only child.
            store.BusinessComponents.Add(new BusinessComponentRecord { ComponentID = store.NextId(), ParentComponentID = header, ComponentType = "HeaderVersion", EffectiveDate = new DateTime(2026, 1, 1), Values = { ["Premium"] = "100" } });
            Add(store, header, "Section", "SectionTitle", "Fire");
            // The inner Add returns Marine's id, so coverage X hangs under Marine and Fire has no
            // children; the order of the two section adds makes Section[1] Fire and Section[2]
            // Marine.
            Add(store, Add(store, header, "Section", "SectionTitle", "Marine"), "Coverage", "CoverageCode", "X");
            // UseOpenTransaction requests find the header through this open record; one update
            // test clears the list to get the no-open-transaction fault.
            store.BusinessTransactions.Add(new BusinessTransactionRecord { Reference = "TRN-OPEN", RootComponentID = header, IsOpen = true });
            return store;
        }

        /// <summary>
        /// Adds one component with a single property under parent (null for a root) and returns the
        /// id taken from NextId, so calls can nest to build a chain in one expression.
        /// </summary>
        private static long Add(Store store, long? parent, string type, string property, string value)
        {
            var component = new BusinessComponentRecord { ComponentID = store.NextId(), ParentComponentID = parent, ComponentType = type, Values = { [property] = value } };
            store.BusinessComponents.Add(component);
            return component.ComponentID;
        }

        /// <summary>
        /// Lists one property of every component of a type in store order, with null where a
        /// component lacks the property, so assertions check both values and their order.
        /// </summary>
        private static List<string> Values(string type, string property)
        {
            return Store.Current.BusinessComponents.Where(c => c.ComponentType == type).Select(c => c.Values.TryGetValue(property, out var value) ? value : null).ToList();
        }

        /// <summary>
        /// Items keep their argument order, and each request asks for the open transaction of the
        /// root it addresses.
        /// </summary>
        private static ComponentPathRequest Request(params ComponentData[] data)
        {
            return new ComponentPathRequest { ComponentData = data.ToList(), TransactionMode = LookupMode.UseOpenTransaction };
        }

        /// <summary>
        /// A property prefixed with Version., as in Version.Premium, reaches the header's version
        /// record instead of the header itself.
        /// </summary>
        private static UpdateData Update(string xpath, string property, object value)
        {
            return new UpdateData { XPath = xpath, Data = new Dictionary<string, object> { [property] = value } };
        }

        [Fact]
        public void ReadReturnsNodesWithTheirVersionHierarchyOrFlatValuesAndChangesNothing()
        {
            var store = Reset();
            // Counted before reading so the final assertion can show that Read created no
            // components.
            int components = store.BusinessComponents.Count;

            var response = new Service().Read(new ReadRequest
            {
                Items = new List<ReadRequestItem>
                {
                    new ReadRequestItem { XPath = Policy, EffectiveDate = new DateTime(2026, 6, 1) },
                    new ReadRequestItem { XPath = Policy + "/Section[2]", RetrievalType = RetrievalType.ReturnHierarchy },
                    new ReadRequestItem { XPath = Policy + "/Section", LoadFlatStructure = true }
                }
            });

            // The header item returns a single node whose single child is the version, read at the
            // requested effective date.
            var header = Assert.Single(response.Items[0].BusinessData);
            Assert.Equal("P1", header.Data.Values["HeaderReference"]);
            Assert.Equal("100", Assert.Single(header.Children).Data.Values["Premium"]);
            var marine = Assert.Single(response.Items[1].BusinessData);
            Assert.Equal("Marine", marine.Data.Values["SectionTitle"]);
            Assert.Equal("X", Assert.Single(marine.Children).Data.Values["CoverageCode"]);
            // A flat item fills BusinessDataLookup with one dictionary per matching section, in
            // store order, instead of returning nodes.
            Assert.Equal(new[] { "Fire", "Marine" }, response.Items[2].BusinessDataLookup.Select(d => d["SectionTitle"]));
            Assert.Equal(components, store.BusinessComponents.Count);
            // The transaction count is still one, so reading opened no transaction.
            Assert.Single(store.BusinessTransactions);
        }

        [Fact]
        public void ReadRefusesEmptyXPathsFlatHierarchiesAndUnknownEntities()
        {
            Reset();
            var service = new Service();
            // Every request puts a valid item before the bad one, so the fault has to come from
            // checking the second item.
            ReadRequest Read(ReadRequestItem item) => new ReadRequest { Items = new List<ReadRequestItem> { new ReadRequestItem { XPath = Policy }, item } };

            Assert.Throws<FaultException>(() => service.Read(Read(new ReadRequestItem { XPath = "" })));
            // Asking for a flat structure and a hierarchy in the same item is refused.
            Assert.Throws<FaultException>(() => service.Read(Read(new ReadRequestItem { XPath = Policy, LoadFlatStructure = true, RetrievalType = RetrievalType.ReturnHierarchy })));
            Assert.Contains("No Header matches", Assert.Throws<FaultException>(() => service.Read(Read(new ReadRequestItem { XPath = "/Header[HeaderReference='P9']" }))).Message);
        }

        [Fact]
        public void UpdateAppliesUpdatesAddsMergesAndDeletesInTheOpenTransaction()
        {
            var store = Reset();

            // Applied in order: Section[1] Fire is renamed Property and gets coverage Y, the
            // premium becomes 250, the merge on Sec[3] finds no third section and adds Cargo, and
            // the delete then removes Marine with its coverage X.
            var response = new Service().Update(Request(
                Update(Policy + "/Section[1]", "SectionTitle", "Property"),
                Update(Policy, "Version.Premium", 250),
                new AddData { XPath = Policy + "/Section[1]", NewComponentType = "Coverage", Data = new Dictionary<string, object> { ["CoverageCode"] = "Y" } },
                new MergeData { XPath = Policy + "/Sec[3]", Data = new Dictionary<string, object> { ["SectionTitle"] = "Cargo" } },
                new DeleteData { XPath = Policy + "/Section[2]" }));

            // The messages are joined into the failure text so a failed batch shows its reasons.
            Assert.True(response.IsComplete, string.Join(";", response.Messages));
            Assert.Equal("TRN-OPEN", response.Reference);
            Assert.Equal(new[] { "Property", "Cargo" }, Values("Section", "SectionTitle"));
            Assert.Equal(new[] { "Y" }, Values("Coverage", "CoverageCode"));
            // The integer 250 is stored as the string 250 and there is still only one version, so
            // the existing version was changed and no second one was added.
            Assert.Equal(new[] { "250" }, Values("HeaderVersion", "Premium"));
            // Coverage Y's parent is the renamed section, which shows that the add resolved
            // Section[1] to Fire before the delete shifted positions.
            Assert.Equal(store.BusinessComponents.Single(c => c.Values.ContainsKey("CoverageCode")).ParentComponentID,
                store.BusinessComponents.Single(c => c.Values.TryGetValue("SectionTitle", out var t) && t == "Property").ComponentID);
        }

        [Fact]
        public void UpdateRefusesTransactionParametersReportsValidationAndNeedsAnOpenTransaction()
        {
            var store = Reset();
            var service = new Service();

            var parameters = Request(Update(Policy, "Status", "Bound"));
            // With transaction parameters set, Update throws InvalidOperationException before it
            // processes any item, instead of returning a fault.
            parameters.TransactionParameters = new[] { "x" };
            Assert.Contains("Update should not", Assert.Throws<InvalidOperationException>(() => service.Update(parameters)).Message);

            var invalid = service.Update(Request(Update(Policy + "/Section[1]", "SectionTitle", "")));
            Assert.False(invalid.IsComplete);
            // The message is the component type and the rule text separated by CRLF.
            Assert.Equal("Section\r\nSectionTitle is required", Assert.Single(invalid.Messages));
            // The titles are unchanged, so a batch that fails validation writes nothing.
            Assert.Equal(new[] { "Fire", "Marine" }, Values("Section", "SectionTitle"));

            // A property not listed in the component definition causes a fault rather than a
            // validation message.
            Assert.Throws<FaultException>(() => service.Update(Request(Update(Policy, "Unknown", "1"))));
            // With TRN-OPEN removed there is no open transaction for the header, so the next
            // update faults.
            store.BusinessTransactions.Clear();
            Assert.Contains("no open transaction", Assert.Throws<FaultException>(() => service.Update(Request(Update(Policy, "Status", "Bound")))).Message);
        }

        [Fact]
        public void CompositeUpdateCommitsParentAndChildrenWithTheParentReference()
        {
            var store = Reset();

            // The child request is built without the Request helper, so it sets no transaction
            // mode of its own; UseParentTransactionReference ties it to the parent's transaction.
            var response = new Service().CompositeUpdate(new CompositeComponentPathRequest
            {
                ParentRequest = Request(Update(Policy, "Status", "Bound")),
                ChildRequests = new[] { new ComponentPathRequest { ComponentData = new List<ComponentData> { Update(Policy + "/Section[2]", "SectionTitle", "Hull") } } },
                UseParentTransactionReference = true
            });

            Assert.True(response.IsComplete);
            Assert.Equal("TRN-OPEN", response.Reference);
            Assert.Equal(new[] { "Bound" }, Values("Header", "Status"));
            Assert.Equal(new[] { "Fire", "Hull" }, Values("Section", "SectionTitle"));
            // The child is committed in a new transaction record that points to TRN-OPEN as its
            // parent and is closed afterwards.
            var child = store.BusinessTransactions.Single(t => t.Reference != "TRN-OPEN");
            Assert.Equal("TRN-OPEN", child.ParentReference);
            Assert.False(child.IsOpen);
        }

        [Fact]
        public void CompositeUpdateRollsBackEveryPartWhenOneFails()
        {
            Reset();

            // The parent and the first child are valid, but the null title in the second child
            // breaks the SectionTitle rule.
            var response = new Service().CompositeUpdate(new CompositeComponentPathRequest
            {
                ParentRequest = Request(Update(Policy, "Status", "Bound")),
                ChildRequests = new[]
                {
                    Request(Update(Policy + "/Section[1]", "SectionTitle", "Hull")),
                    Request(Update(Policy + "/Section[2]", "SectionTitle", null))
                }
            });

            Assert.False(response.IsComplete);
            Assert.Equal("Section\r\nSectionTitle is required", Assert.Single(response.Messages));
            // The parent's status and the first child's rename are both undone, and no child
            // transaction record is kept.
            Assert.DoesNotContain("Bound", Values("Header", "Status"));
            Assert.Equal(new[] { "Fire", "Marine" }, Values("Section", "SectionTitle"));
            Assert.Single(Store.Current.BusinessTransactions);
        }

        [Fact]
        public void CreateMakesANewEntityFromTheParametersAndLeavesItsTransactionOpen()
        {
            var store = Reset();
            var service = new Service();
            // This local Request shadows the class helper, which is why the Update call below
            // names ComponentPathTests.Request explicitly.
            ComponentPathRequest Request() => new ComponentPathRequest
            {
                ComponentData = new List<ComponentData> { new AddData { XPath = "/Header", NewComponentType = "Section", Data = new Dictionary<string, object> { ["SectionTitle"] = "Liability" } } }
            };

            // Each parameter is a Property=value pair for the new root; HeaderReference=P2 becomes
            // the new header's reference.
            var response = service.Create(Request(), new[] { "HeaderReference=P2" });

            Assert.True(response.IsComplete);
            var created = store.BusinessTransactions.Single(t => t.Reference == response.Reference);
            Assert.True(created.IsOpen);
            var header = store.BusinessComponents.Single(c => c.ComponentID == created.RootComponentID);
            Assert.Equal("P2", header.Values["HeaderReference"]);
            Assert.Equal("Liability", store.BusinessComponents.Single(c => c.ParentComponentID == header.ComponentID && c.ComponentType == "Section").Values["SectionTitle"]);
            // Create also gives the new header exactly one version record.
            Assert.Single(store.BusinessComponents, c => c.ParentComponentID == header.ComponentID && c.ComponentType == "HeaderVersion");
            // Updating P2 through its open transaction works, which shows that Create left the new
            // transaction open and findable.
            Assert.True(service.Update(ComponentPathTests.Request(Update("/Header[HeaderReference='P2']", "Status", "Quoted"))).IsComplete);

            // An empty parameter list is rejected with an ArgumentException.
            Assert.Throws<ArgumentException>(() => service.Create(Request(), new string[0]));
            // Parameters without the required HeaderReference give an incomplete response instead
            // of an exception.
            Assert.False(service.Create(Request(), new[] { "Status=Draft" }).IsComplete);
        }
    }
}
