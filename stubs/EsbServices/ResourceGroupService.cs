// Stand-in for the resource-group service (see Program.cs). It keeps every version of every
// resource in memory and answers each request that ResourceGroupSubscriber sends, in the shapes
// of the result classes in src/Subscribers/ResourceGroupService. Resource types and their
// properties come from the data file. The link-resolving filters (resolveLinkTypes,
// resolveLinkDepth, resolveLinksToResource*) are ignored.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MelreLio.ESB;
using MelreLio.JsonLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EsbServices
{
    internal class ResourceGroupService
    {
        private const string from = "resourceGroupService1";

        private readonly JObject resourceTypes;
        // resource type -> resources, each the list of its versions, oldest first
        private readonly Dictionary<string, List<List<JObject>>> store = new Dictionary<string, List<List<JObject>>>();

        public ResourceGroupService(JsonObject data)
        {
            resourceTypes = JObject.Parse(data.GetObject("resourceTypes").ToString());
            foreach (var type in resourceTypes.Properties())
            {
                store[type.Name] = new List<List<JObject>>();
            }
        }

        public EsbMessage Process(EsbMessage incoming)
        {
            JObject p = incoming.GetParamsAsJObject();
            string type = (string)p["resourceType"];
            string changer = (string)p["changer"];
            var reply = new JObject();
            try
            {
                lock (this)
                {
                    switch (incoming.GetMessageName())
                    {
                        case "getResourceTypes":
                            reply["resourceTypes"] = new JArray(resourceTypes.Properties().Select(t => t.Name));
                            break;
                        case "getResourceProperties":
                            reply["properties"] = Properties(type);
                            break;
                        case "getResource":
                            List<JObject> versions = Find(type, (string)p["resourceId"]);
                            reply["resource"] = Filter(versions.Last(), p["filters"]);
                            if ((bool?)p["filters"]?["includeAllVersions"] == true)
                            {
                                reply["resources"] = new JArray(versions.Select(v => Filter(v, p["filters"])));
                            }
                            break;
                        case "getResources":
                            var ids = p["resourceIds"].Select(id => (string)id).ToList();
                            reply["resources"] = new JArray(Latest(type).Where(r => ids.Contains((string)r["resourceId"])).Select(r => Filter(r, p["filters"])));
                            break;
                        case "addResource":
                            reply["resource"] = Add(type, changer, (JObject)p["data"]);
                            break;
                        case "updateResource":
                            reply["resource"] = Change(type, (string)p["resourceId"], changer, (JObject)p["data"], false);
                            break;
                        case "mergeResource":
                            reply["resource"] = Change(type, (string)p["resourceId"], changer, (JObject)p["data"], true);
                            break;
                        case "addUpdateResource":
                            reply["resource"] = AddOrChange(type, changer, (JObject)p["data"], false);
                            break;
                        case "addMergeResource":
                            reply["resource"] = AddOrChange(type, changer, (JObject)p["data"], true);
                            break;
                        case "deleteResource":
                            store[type].Remove(Find(type, (string)p["resourceId"]));
                            return EsbMessage.MakeControlReplyAck(from, incoming);
                        case "addResources":
                            reply = Batch(p, r => Add(type, changer, (JObject)r["data"]));
                            break;
                        case "updateResources":
                            reply = Batch(p, r => Change(type, (string)r["resourceId"], changer, (JObject)r["data"], false));
                            break;
                        case "mergeResources":
                            reply = Batch(p, r => Change(type, (string)r["resourceId"], changer, (JObject)r["data"], true));
                            break;
                        case "addUpdateResources":
                            reply = Batch(p, r => AddOrChange(type, changer, (JObject)r["data"], false));
                            break;
                        case "addMergeResources":
                            reply = Batch(p, r => AddOrChange(type, changer, (JObject)r["data"], true));
                            break;
                        case "queryResources":
                            reply = Query(type, p);
                            break;
                        case "queryResourcesCompressed":
                            reply = Query(type, p);
                            reply["resources"] = new JArray(Gzip(reply["resources"].ToString(Formatting.None)).Select(b => (int)b));
                            break;
                        default:
                            throw new ArgumentException("unknown request " + incoming.GetMessageName());
                    }
                }
            }
            catch (ArgumentException e)
            {
                return EsbMessage.MakeControlReplyNak(from, incoming, e.Message);
            }
            return EsbMessage.MakeControlReply(from, incoming, reply);
        }

        private JObject Properties(string type)
        {
            if (type == null || !store.ContainsKey(type))
            {
                throw new ArgumentException("unknown resource type " + type);
            }
            return (JObject)resourceTypes[type];
        }

        private IEnumerable<JObject> Latest(string type)
        {
            Properties(type);
            return store[type].Select(versions => versions.Last());
        }

        private List<JObject> Find(string type, string resourceId)
        {
            Properties(type);
            return store[type].Find(versions => (string)versions[0]["resourceId"] == resourceId)
                ?? throw new ArgumentException("unknown resource " + resourceId);
        }

        private JObject Add(string type, string changer, JObject data)
        {
            var versions = new List<JObject>();
            JObject resource = NewVersion(type, Guid.NewGuid().ToString(), 1, changer, data);
            versions.Add(resource);
            store[type].Add(versions);
            return resource;
        }

        /// <summary>
        /// A new version whose data replaces the stored data, or with merge, is written over it
        /// key by key.
        /// </summary>
        private JObject Change(string type, string resourceId, string changer, JObject data, bool merge)
        {
            List<JObject> versions = Find(type, resourceId);
            JObject last = versions.Last();
            JObject newData = data;
            if (merge)
            {
                newData = (JObject)last["data"].DeepClone();
                foreach (var property in data.Properties())
                {
                    newData[property.Name] = property.Value;
                }
            }
            JObject resource = NewVersion(type, resourceId, (int)last["version"] + 1, changer, newData);
            versions.Add(resource);
            return resource;
        }

        /// <summary>
        /// Changes the resource whose unique properties equal the new data's, else adds one.
        /// </summary>
        private JObject AddOrChange(string type, string changer, JObject data, bool merge)
        {
            var unique = Properties(type).Properties().Where(prop => (bool?)prop.Value["unique"] == true).Select(prop => prop.Name).ToList();
            JObject match = unique.Count == 0 ? null : Latest(type).FirstOrDefault(r =>
                unique.All(key => JToken.DeepEquals(r["data"][key], data[key])));
            return match == null ? Add(type, changer, data) : Change(type, (string)match["resourceId"], changer, data, merge);
        }

        private JObject NewVersion(string type, string resourceId, int version, string changer, JObject data)
        {
            string displayKey = Properties(type).Properties().FirstOrDefault(prop => (bool?)prop.Value["rowDisplayName"] == true)?.Name;
            return new JObject
            {
                ["resourceId"] = resourceId,
                ["resourceType"] = type,
                ["version"] = version,
                ["changer"] = changer,
                ["updated"] = DateTime.UtcNow,
                ["rowDisplayName"] = displayKey == null ? "" : (string)data[displayKey],
                ["data"] = data
            };
        }

        private static JObject Batch(JObject p, Func<JObject, JObject> change)
        {
            var resources = new JArray();
            var errors = new JArray();
            foreach (JObject item in p["resources"])
            {
                try
                {
                    resources.Add(change(item));
                }
                catch (ArgumentException e)
                {
                    errors.Add(new JObject { ["resource"] = item, ["message"] = e.Message });
                }
            }
            return new JObject { ["resources"] = resources, ["errors"] = errors };
        }

        /// <summary>
        /// A copy with its data trimmed by filters.includeProperties and excludeProperties.
        /// </summary>
        private static JObject Filter(JObject resource, JToken filters)
        {
            JObject copy = (JObject)resource.DeepClone();
            var include = filters?["includeProperties"]?.Select(k => (string)k).ToList();
            var exclude = filters?["excludeProperties"]?.Select(k => (string)k).ToList() ?? new List<string>();
            foreach (var property in ((JObject)copy["data"]).Properties().ToList())
            {
                if ((include != null && !include.Contains(property.Name)) || exclude.Contains(property.Name))
                {
                    property.Remove();
                }
            }
            return copy;
        }

        private JObject Query(string type, JObject p)
        {
            IEnumerable<JObject> found = Latest(type).Where(r => Matches((JObject)r["data"], p));
            IOrderedEnumerable<JObject> ordered = found.OrderBy(r => 0);
            foreach (JObject order in p["orderBy"] ?? new JArray())
            {
                string field = (string)order["field"];
                ordered = (string)order["order"] == "desc"
                    ? ordered.ThenByDescending(r => r["data"][field], Comparer<JToken>.Create(Compare))
                    : ordered.ThenBy(r => r["data"][field], Comparer<JToken>.Create(Compare));
            }
            List<JObject> all = ordered.ToList();
            int size = (int?)p["size"] ?? 100;
            int offset = (int?)p["offset"] ?? 0;
            List<JObject> page = all.Skip(offset).Take(size).Select(r => Filter(r, p["filters"])).ToList();
            return new JObject
            {
                ["resources"] = new JArray(page),
                ["hasMoreRows"] = all.Count > offset + size,
                ["size"] = page.Count
            };
        }

        /// <summary>
        /// matchAll: every key equal; matchSome: any key equal; query: a tree of conditions.
        /// </summary>
        private static bool Matches(JObject data, JObject p)
        {
            if (p["query"] is JObject query)
            {
                return MatchesNode(data, query);
            }
            if (p["matchAll"] is JObject all)
            {
                return all.Properties().All(k => JToken.DeepEquals(data[k.Name], k.Value));
            }
            if (p["matchSome"] is JObject some)
            {
                return some.Properties().Any(k => JToken.DeepEquals(data[k.Name], k.Value));
            }
            return true;
        }

        /// <summary>
        /// A node's own condition (its "not" turns it round), and-ed with every "_and" node, then
        /// or-ed with the "or" nodes. A node with no field is true unless it only holds "or" nodes.
        /// </summary>
        private static bool MatchesNode(JObject data, JObject node)
        {
            bool result = node["field"] != null
                ? Condition(data[(string)node["field"]], (string)node["comparator"] ?? "eq", node["value"], (bool?)node["partialMatch"] == true) != ((bool?)node["not"] == true)
                : node["or"] == null;
            if (node["_and"] is JArray ands)
            {
                result = result && ands.All(n => MatchesNode(data, (JObject)n));
            }
            if (node["or"] is JArray ors)
            {
                result = result || ors.Any(n => MatchesNode(data, (JObject)n));
            }
            return result;
        }

        private static bool Condition(JToken actual, string comparator, JToken expected, bool partialMatch)
        {
            bool expectNull = expected == null || expected.Type == JTokenType.Null;
            if (actual == null || actual.Type == JTokenType.Null || expectNull)
            {
                return comparator == "eq" && expectNull && (actual == null || actual.Type == JTokenType.Null);
            }
            string text = actual.Type == JTokenType.String ? (string)actual : actual.ToString(Formatting.None);
            switch (comparator)
            {
                case "eq":
                    return partialMatch
                        ? text.IndexOf((string)expected, StringComparison.OrdinalIgnoreCase) >= 0
                        : Compare(actual, expected) == 0;
                case "lt": return Compare(actual, expected) < 0;
                case "lte": return Compare(actual, expected) <= 0;
                case "gt": return Compare(actual, expected) > 0;
                case "gte": return Compare(actual, expected) >= 0;
                case "like":
                    string pattern = "^" + Regex.Escape((string)expected).Replace("%", ".*").Replace("_", ".") + "$";
                    return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase);
                case "regex":
                    return Regex.IsMatch(text, (string)expected);
            }
            throw new ArgumentException("unknown comparator " + comparator);
        }

        /// <summary>
        /// Numbers by value, anything else by its text; a missing value sorts first.
        /// </summary>
        private static int Compare(JToken a, JToken b)
        {
            if (a == null || a.Type == JTokenType.Null || b == null || b.Type == JTokenType.Null)
            {
                return (a == null || a.Type == JTokenType.Null ? 0 : 1) - (b == null || b.Type == JTokenType.Null ? 0 : 1);
            }
            bool numbers = (a.Type == JTokenType.Integer || a.Type == JTokenType.Float) && (b.Type == JTokenType.Integer || b.Type == JTokenType.Float);
            return numbers ? ((double)a).CompareTo((double)b) : string.CompareOrdinal(a.ToString(), b.ToString());
        }

        private static byte[] Gzip(string text)
        {
            var output = new MemoryStream();
            using (var zip = new GZipStream(output, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                zip.Write(bytes, 0, bytes.Length);
            }
            return output.ToArray();
        }
    }
}
