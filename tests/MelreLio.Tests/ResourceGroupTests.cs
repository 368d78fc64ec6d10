/*
 * Drives ResourceGroupSubscriber against a running resource group service over the bus. The tests
 * cover add, update, merge, read and delete; type and property lookup; queries with filters,
 * ordering and paging; and batch add-or-update. xUnit builds a new instance per test, so the
 * constructor connects a fresh subscriber and Dispose closes it around each test. Each test tags
 * every device it adds with its own random room and a name ending in that room, and its queries
 * filter on that room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelreLio.ESB;
using MelreLio.JsonLib;
using MelreLio.Subscribers.ResourceGroupService;
using Xunit;

namespace MelreLio.Tests
{
    /// <summary>
    /// Joins the bus collection, which turns off parallel runs, so this class uses the broker and
    /// the process-wide login details one test at a time with the other bus tests.
    /// </summary>
    [Collection("bus")]
    public class ResourceGroupTests : IDisposable
    {
        /// <summary>
        /// The field names are the property names the service checks: "name" is expected to be
        /// unique, "rack" an integer, and queries filter on "room".
        /// </summary>
        public class Device
        {
            public string name;
            public string room;
            public int rack;
        }

        private readonly ResourceGroupSubscriber resources;
        // Every test works in a room of its own, so the stand-in's earlier resources stay out.
        private readonly string room = "room-" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Fails the test at once if the subscriber cannot reach the service.
        /// </summary>
        public ResourceGroupTests()
        {
            resources = new ResourceGroupSubscriber("resourceGroupService");
            Assert.True(resources.Connect());
        }

        public void Dispose()
        {
            resources.Close();
        }

        /// <summary>
        /// Appends the room to the name so tests and runs never clash on the unique name; the add
        /// must succeed, and the stored resource with its id and version is returned.
        /// </summary>
        private Resource<Device> Add(string name, int rack)
        {
            EsbResult<AddResourceResult<Device>> added = resources.AddResource("device", "tester", new Device { name = name + room, room = room, rack = rack });
            Assert.False(added.IsError());
            return added.GetResult().resource;
        }

        [Fact]
        public void ResourcesAreAddedReadChangedAndDeleted()
        {
            // A new resource starts at version 1, shows its name as its row display name and
            // records the caller as changer.
            Resource<Device> added = Add("encoder", 1);
            Assert.Equal(1, added.version);
            Assert.Equal("encoder" + room, added.rowDisplayName);
            Assert.Equal("tester", added.changer);

            // A full update replaces the data and moves the version to 2.
            Resource<Device> updated = resources.UpdateResource("device", added.resourceId, "tester", new Device { name = "encoder" + room, room = room, rack = 2 }).GetResult().resource;
            Assert.Equal(2, updated.version);
            // A merge sends only the changed field: rack becomes 3, the version becomes 3 and the
            // name stays as it was.
            var change = new Dictionary<string, object> { ["rack"] = 3 };
            Assert.Equal(3, resources.MergeResource("device", added.resourceId, "merger", change).GetResult().resource.version);

            // With includeAllVersions the result also lists every stored version, oldest first, so
            // the racks read 1, 2, 3 from the add, the update and the merge.
            GetResourceResult<Device> read = resources.GetResource<Device>("device", added.resourceId, new ResourceFilters { includeAllVersions = true }).GetResult();
            Assert.Equal(3, read.resource.data.rack);
            Assert.Equal("encoder" + room, read.resource.data.name);
            Assert.Equal("merger", read.resource.changer);
            Assert.Equal(new[] { 1, 2, 3 }, read.resources.Select(r => r.data.rack));

            Resource<Device> other = Add("decoder", 7);
            // The order of a fetch by an id list is not asserted, so the racks are sorted before
            // comparing.
            List<Resource<Device>> both = resources.GetResources<Device>("device", new List<Guid> { added.resourceId, other.resourceId }).GetResult().resources;
            Assert.Equal(new[] { 3, 7 }, both.Select(r => r.data.rack).OrderBy(r => r));

            // After a delete, both a read and an update of that id come back as errors, the read
            // with reason "unknown resource " plus the id.
            Assert.False(resources.DeleteResource("device", added.resourceId, "tester").IsError());
            EsbResult<GetResourceResult<Device>> gone = resources.GetResource<Device>("device", added.resourceId);
            Assert.True(gone.IsError());
            Assert.Equal("unknown resource " + added.resourceId, gone.GetErrorResult().reason);
            Assert.True(resources.UpdateResource("device", added.resourceId, "tester", new Device()).IsError());
        }

        [Fact]
        public void TypesAndPropertiesComeFromTheService()
        {
            Assert.Contains("device", resources.GetResourceTypes().GetResult().resourceTypes);
            Dictionary<string, ResourceProperty> properties = resources.GetResourceProperties("device").GetResult().properties;
            Assert.True(properties["name"].unique);
            Assert.Equal("integer", properties["rack"].type);
            // An unknown type gives an error result rather than an empty property map.
            Assert.True(resources.GetResourceProperties("nosuch").IsError());
        }

        [Fact]
        public void QueriesFilterOrderAndPage()
        {
            Add("a", 1);
            Add("b", 2);
            Add("c", 3);
            Add("d", 4);
            // Highest rack first, used by the ordered queries below.
            var byRackDown = new List<ResourceOrderBy> { new ResourceOrderBy { field = "rack", order = ResourceOrderByOrder.desc } };

            // Room equals this room and (rack at least 2 or name like "a%"): racks 2 to 4 pass on
            // rack and the "a" device on its name, so all four come back as 4, 3, 2, 1.
            ResourceQuery query = ResourceQuery.build().field("room").comparator(ResourceComparator.eq).value(room)
                .and(ResourceQuery.build().field("rack").comparator(ResourceComparator.gte).value(2)
                    .or(ResourceQuery.build().field("name").comparator(ResourceComparator.like).value("a%")));
            QueryResourcesResult<Device> byQuery = resources.QueryResources<Device>("device", orderBy: byRackDown, query: query).GetResult();
            Assert.Equal(new[] { 4, 3, 2, 1 }, byQuery.resources.Select(r => r.data.rack));

            // No comparator is set on the room clause, yet it is expected to pick this room alone;
            // with the "b" device negated out, three remain.
            ResourceQuery notB = ResourceQuery.build().field("room").value(room)
                .and(ResourceQuery.build().field("name").comparator(ResourceComparator.like).value("b%").not());
            Assert.Equal(3, resources.QueryResources<Device>("device", query: notB).GetResult().resources.Count);

            JsonObject inRoom = new JsonObject();
            inRoom.AddString("room", room);
            // matchAll keeps this room's four devices, ordered 4, 3, 2, 1; offset 1 skips rack 4
            // and size 2 takes racks 3 and 2, leaving rack 1, so hasMoreRows is true.
            QueryResourcesResult<Device> page = resources.QueryResources<Device>("device", size: 2, offset: 1, orderBy: byRackDown, matchAll: inRoom).GetResult();
            Assert.Equal(new[] { 3, 2 }, page.resources.Select(r => r.data.rack));
            Assert.True(page.hasMoreRows);
            Assert.Equal(2, page.size);

            // matchSome needs only one field to match: the name picks device d, and no device this
            // test added is in room "elsewhere".
            JsonObject some = new JsonObject();
            some.AddString("name", "d" + room);
            some.AddString("room", "elsewhere");
            Assert.Equal(new[] { 4 }, resources.QueryResources<Device>("device", matchSome: some).GetResult().resources.Select(r => r.data.rack));

            // Only rack is asked for, so name comes back null in the compressed rows; three of the
            // four rows leaves one more.
            var onlyRack = new ResourceFilters { includeProperties = new List<string> { "rack" } };
            QueryResourcesResult<Device> compressed = resources.QueryResources<Device>("device", size: 3, orderBy: byRackDown, filters: onlyRack, matchAll: inRoom, compressed: true).GetResult();
            Assert.Equal(new[] { 4, 3, 2 }, compressed.resources.Select(r => r.data.rack));
            Assert.Null(compressed.resources[0].data.name);
            Assert.True(compressed.hasMoreRows);
        }

        [Fact]
        public void BatchesAddOrUpdateByTheUniqueProperty()
        {
            Resource<Device> existing = Add("mixer", 1);
            var batch = new List<Device>
            {
                new Device { name = "mixer" + room, room = room, rack = 5 },
                new Device { name = "router" + room, room = room, rack = 6 }
            };
            // Rows are matched on the unique name. The mixer already exists and is updated in
            // place to version 2 under its old id, the router is new at version 1, and results
            // follow batch order.
            AddUpdateResourcesResult<Device> result = resources.AddUpdateResources("device", "tester", batch).GetResult();
            Assert.Empty(result.errors);
            Assert.Equal(existing.resourceId, result.resources[0].resourceId);
            Assert.Equal(2, result.resources[0].version);
            Assert.Equal(1, result.resources[1].version);

            // A freshly made id fails for that row alone: the call itself succeeds with no
            // resources and a single error.
            var updates = new List<ResourceIdData<Device>> { new ResourceIdData<Device> { resourceId = Guid.NewGuid(), data = new Device() } };
            UpdateResourcesResult<Device> failed = resources.UpdateResources("device", "tester", updates).GetResult();
            Assert.Empty(failed.resources);
            Assert.StartsWith("unknown resource", failed.errors.Single().message);
        }
    }
}
