/*
 * Client side of a resource store reached over the ESB. Each operation builds a JsonObject of
 * parameters and sends it under a fixed command name such as "getResource" or "addResources", then
 * returns the typed EsbResult reply. Every operation has a public async method and a public
 * blocking method, and both share one private Call* builder. That keeps the parameter layout in
 * one place, and the bool flag only chooses between SendAsync and Send. Typed resource data
 * becomes library JSON by serializing it with Newtonsoft and parsing the text back with
 * JsonObject.MakeFromString. Query can also unpack a gzip-compressed reply into the same result
 * shape as an uncompressed one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MelreLio.ESB;
using MelreLio.JsonLib;

namespace MelreLio.Subscribers.ResourceGroupService
{
    /// <summary>
    /// Declares no fields of its own, so its methods only shape requests and replies on top of the
    /// base subscriber. TResourceData is the caller's own model of one resource's data.
    /// </summary>
    public class ResourceGroupSubscriber : AbstractSubscriber<ResourceGroupSubscriber>
    {
        #region Constructors

        /// <summary>
        /// Only forwards the service name to the base class. The other two constructors also
        /// forward a status callback or a status processor, plus options that stay null when
        /// omitted.
        /// </summary>
        public ResourceGroupSubscriber(string serviceName) : base(serviceName)
        {
        }

        public ResourceGroupSubscriber(string serviceName, Action<EsbMessage> statusFunction, SubscriberOptions subscriberOptions = null) : base(serviceName, statusFunction, subscriberOptions)
        {
        }

        public ResourceGroupSubscriber(string serviceName, StatusProcessor statusProcessor, SubscriberOptions subscriberOptions = null) : base(serviceName, statusProcessor, subscriberOptions)
        {
        }

        #endregion

        #region Get Resource

        /// <summary>
        /// Non-blocking form: returns the SendAsync task straight through, so the caller awaits the
        /// bus reply.
        /// </summary>
        public Task<EsbResult<GetResourceResult<TResourceData>>> GetResourceAsync<TResourceData>(string resourceType, Guid resourceId, ResourceFilters filters = null)
        {
            return CallGetResource<TResourceData>(true, resourceType, resourceId, filters);
        } 
        
        /// <summary>
        /// Blocking form: the false flag makes the builder call Send synchronously and wrap the
        /// finished result in Task.FromResult. Reading .Result therefore takes an already completed
        /// task and never waits on pending async work.
        /// </summary>
        public EsbResult<GetResourceResult<TResourceData>> GetResource<TResourceData>(string resourceType, Guid resourceId, ResourceFilters filters = null)
        {
            return CallGetResource<TResourceData>(false, resourceType, resourceId, filters).Result;
        }

        /// <summary>
        /// The request carries resourceType and resourceId. Filters are added only when given, so a
        /// null filters sends no "filters" key at all rather than an empty object.
        /// </summary>
        private Task<EsbResult<GetResourceResult<TResourceData>>> CallGetResource<TResourceData>(bool async, string resourceType, Guid resourceId, ResourceFilters filters = null)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddUuid("resourceId", resourceId);
            if (filters != null)
            {
                jo.AddObject("filters", filters.ToJson());
            }
            // The flag is the only difference between the two public entry points; the JSON
            // payload is built the same way before this branch.
            if (async)
            {
                return SendAsync<GetResourceResult<TResourceData>>("getResource", jo);
            }
            return Task.FromResult(Send<GetResourceResult<TResourceData>>("getResource", jo));
        }

        #endregion

        #region Get Resources

        /// <summary>
        /// Fetches several resources of one type in a single request, with the same optional
        /// filters as the single-resource call.
        /// </summary>
        public Task<EsbResult<GetResourcesResult<TResourceData>>> GetResourcesAsync<TResourceData>(string resourceType, List<Guid> resourceIds, ResourceFilters filters = null)
        {
            return CallGetResources<TResourceData>(true, resourceType, resourceIds, filters);
        } 
        
        public EsbResult<GetResourcesResult<TResourceData>> GetResources<TResourceData>(string resourceType, List<Guid> resourceIds, ResourceFilters filters = null)
        {
            return CallGetResources<TResourceData>(false, resourceType, resourceIds, filters).Result;
        }

        /// <summary>
        /// The request carries resourceType, the id list as a string array, and filters only when
        /// they are not null.
        /// </summary>
        private Task<EsbResult<GetResourcesResult<TResourceData>>> CallGetResources<TResourceData>(bool async, string resourceType, List<Guid> resourceIds, ResourceFilters filters = null)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            // Ids go out as strings in Guid's default hyphenated form of 32 hex digits grouped
            // 8-4-4-4-12. An empty list sends an empty array. A null list throws
            // NullReferenceException in the loop before anything is sent.
            var stList = new List<String>();
            foreach (var resourceId in resourceIds)
            {
                stList.Add(resourceId.ToString());
            }
            jo.AddStringArray("resourceIds", stList);
            if (filters != null)
            {
                jo.AddObject("filters", filters.ToJson());
            }
            if (async)
            {
                return SendAsync<GetResourcesResult<TResourceData>>("getResources", jo);
            }
            return Task.FromResult(Send<GetResourcesResult<TResourceData>>("getResources", jo));
        }

        #endregion

        #region Add Resource

        /// <summary>
        /// Creates one resource from the caller's typed data, recording changer alongside it.
        /// </summary>
        public Task<EsbResult<AddResourceResult<TResourceData>>> AddResourceAsync<TResourceData>(string resourceType, string changer, TResourceData data)
        {
            return CallAddResource(true, resourceType, changer, data);
        } 
        
        public EsbResult<AddResourceResult<TResourceData>> AddResource<TResourceData>(string resourceType, string changer, TResourceData data)
        {
            return CallAddResource(false, resourceType, changer, data).Result;
        }

        /// <summary>
        /// Unlike update and merge, this sends only type, changer and data, with no resourceId.
        /// </summary>
        private Task<EsbResult<AddResourceResult<TResourceData>>> CallAddResource<TResourceData>(bool async, string resourceType, string changer, TResourceData data)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddString("changer", changer);
            // The data is round-tripped through text. Newtonsoft serializes the caller's type, so
            // Newtonsoft attributes on TResourceData shape the payload. MakeFromString then parses
            // that text into the library's JsonObject so it can be nested under "data".
            var st = JsonConvert.SerializeObject(data);
            jo.AddObject("data", JsonObject.MakeFromString(st));
            if (async)
            {
                return SendAsync<AddResourceResult<TResourceData>>("addResource", jo);
            }
            return Task.FromResult(Send<AddResourceResult<TResourceData>>("addResource", jo));
        }

        #endregion

        #region Update Resource

        /// <summary>
        /// Sends the given data for an existing resource identified by resourceId.
        /// </summary>
        public Task<EsbResult<UpdateResourceResult<TResourceData>>> UpdateResourceAsync<TResourceData>(string resourceType, Guid resourceId, string changer, TResourceData data)
        {
            return CallUpdateResource(true, resourceType, resourceId, changer, data);
        } 
        
        public EsbResult<UpdateResourceResult<TResourceData>> UpdateResource<TResourceData>(string resourceType, Guid resourceId, string changer, TResourceData data)
        {
            return CallUpdateResource(false, resourceType, resourceId, changer, data).Result;
        }

        /// <summary>
        /// Same payload layout as merge; only the command name tells the service which operation to
        /// perform.
        /// </summary>
        private Task<EsbResult<UpdateResourceResult<TResourceData>>> CallUpdateResource<TResourceData>(bool async, string resourceType, Guid resourceId, string changer, TResourceData data)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddUuid("resourceId", resourceId);
            jo.AddString("changer", changer);
            // Same text round-trip as in add: Newtonsoft output parsed into a JsonObject before
            // nesting under "data".
            var st = JsonConvert.SerializeObject(data);
            jo.AddObject("data", JsonObject.MakeFromString(st));
            if (async)
            {
                return SendAsync<UpdateResourceResult<TResourceData>>("updateResource", jo);
            }
            return Task.FromResult(Send<UpdateResourceResult<TResourceData>>("updateResource", jo));
        }

        #endregion

        #region Merge Resource

        public Task<EsbResult<MergeResourceResult<TResourceData>>> MergeResourceAsync<TResourceData>(string resourceType, Guid resourceId, string changer, TResourceData data)
        {
            return CallMergeResource(true, resourceType, resourceId, changer, data);
        } 
        
        public EsbResult<MergeResourceResult<TResourceData>> MergeResource<TResourceData>(string resourceType, Guid resourceId, string changer, TResourceData data)
        {
            return CallMergeResource(false, resourceType, resourceId, changer, data).Result;
        }

        /// <summary>
        /// Builds resourceType, resourceId, changer and data in the same order as update, then
        /// sends it under "mergeResource".
        /// </summary>
        private Task<EsbResult<MergeResourceResult<TResourceData>>> CallMergeResource<TResourceData>(bool async, string resourceType, Guid resourceId, string changer, TResourceData data)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddUuid("resourceId", resourceId);
            jo.AddString("changer", changer);
            var st = JsonConvert.SerializeObject(data);
            jo.AddObject("data", JsonObject.MakeFromString(st));
            if (async)
            {
                return SendAsync<MergeResourceResult<TResourceData>>("mergeResource", jo);
            }
            return Task.FromResult(Send<MergeResourceResult<TResourceData>>("mergeResource", jo));
        }

        #endregion

        #region DeleteResource

        /// <summary>
        /// Deletion returns the untyped EsbResult, since there is no resource data to carry back.
        /// </summary>
        public Task<EsbResult> DeleteResourceAsync(string resourceType, Guid resourceId, string changer)
        {
            return CallDeleteResource(true, resourceType, resourceId, changer);
        } 
        
        public EsbResult DeleteResource(string resourceType, Guid resourceId, string changer)
        {
            return CallDeleteResource(false, resourceType, resourceId, changer).Result;
        }

        /// <summary>
        /// Uses the non-generic SendAsync and Send, so the result carries no typed reply body.
        /// </summary>
        private Task<EsbResult> CallDeleteResource(bool async, string resourceType, Guid resourceId, string changer)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddUuid("resourceId", resourceId);
            jo.AddString("changer", changer);
            if (async)
            {
                return SendAsync("deleteResource", jo);
            }
            return Task.FromResult(Send("deleteResource", jo));
        }

        #endregion

        #region GetResourceTypes

        /// <summary>
        /// Lists the resource types the service knows; takes no arguments at all.
        /// </summary>
        public Task<EsbResult<GetResourceTypesResult>> GetResourceTypesAsync()
        {
            return CallGetResourceTypes(true);
        } 
        
        public EsbResult<GetResourceTypesResult>
            GetResourceTypes()
        {
            return CallGetResourceTypes(false).Result;
        }

        /// <summary>
        /// Takes no request parameters and passes null in place of a JsonObject.
        /// </summary>
        private Task<EsbResult<GetResourceTypesResult>> CallGetResourceTypes(bool async)
        {
            if (async)
            {
#pragma warning disable CS0618
                // CS0618 is the obsolete-member warning. It is silenced only around these two
                // calls that pass null params and restored right after, so other uses in the file
                // still warn.
                return SendAsync<GetResourceTypesResult>("getResourceTypes", null);
#pragma warning restore CS0618
            }
#pragma warning disable CS0618
            return Task.FromResult(Send<GetResourceTypesResult>("getResourceTypes", null));
#pragma warning restore CS0618
        }

        #endregion
        
        #region GetResourceProperties

        /// <summary>
        /// Asks for the property definitions of one resource type.
        /// </summary>
        public Task<EsbResult<GetResourcePropertiesResult>> GetResourcePropertiesAsync(string resourceType)
        {
            return CallGetResourceProperties(true, resourceType);
        } 
        
        public EsbResult<GetResourcePropertiesResult>
            GetResourceProperties(string resourceType)
        {
            return CallGetResourceProperties(false, resourceType).Result;
        }

        /// <summary>
        /// The only parameter sent is resourceType.
        /// </summary>
        private Task<EsbResult<GetResourcePropertiesResult>> CallGetResourceProperties(bool async, string resourceType)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            if (async)
            {
                return SendAsync<GetResourcePropertiesResult>("getResourceProperties", jo);
            }
            return Task.FromResult(Send<GetResourcePropertiesResult>("getResourceProperties", jo));
        }

        #endregion
        
        #region QueryResources

        /// <summary>
        /// Size and offset page through results, 100 rows from offset 0 by default. Query, matchAll
        /// and matchSome are alternatives, and compressed switches to the gzip variant of the
        /// command.
        /// </summary>
        public Task<EsbResult<QueryResourcesResult<TResourceData>>> QueryResourcesAsync<TResourceData>(string resourceType, int size = 100, int offset = 0, List<ResourceOrderBy> orderBy = null, ResourceFilters filters = null, ResourceQuery query = null, JsonObject matchAll = null, JsonObject matchSome = null, bool compressed = false)
        {
            return CallQueryResources<TResourceData>(true, resourceType, size, offset, orderBy, filters, query, matchAll, matchSome, compressed);
        } 
        
        public EsbResult<QueryResourcesResult<TResourceData>> QueryResources<TResourceData>(string resourceType, int size = 100, int offset = 0, List<ResourceOrderBy> orderBy = null, ResourceFilters filters = null, ResourceQuery query = null, JsonObject matchAll = null, JsonObject matchSome = null, bool compressed = false)
        {
            return CallQueryResources<TResourceData>(false, resourceType, size, offset, orderBy, filters, query, matchAll, matchSome, compressed).Result;
        }

        /// <summary>
        /// Declared async, unlike the other builders, because the compressed reply must be awaited
        /// and then unpacked before returning. In the blocking path every await is on an already
        /// completed task, so the method runs to completion synchronously and the caller's .Result
        /// does not wait.
        /// </summary>
        private async Task<EsbResult<QueryResourcesResult<TResourceData>>> CallQueryResources<TResourceData>(bool async, string resourceType, int size = 100, int offset = 0, List<ResourceOrderBy> orderBy = null, ResourceFilters filters = null, ResourceQuery query = null, JsonObject matchAll = null, JsonObject matchSome = null, bool compressed = false)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddInteger("size", size);
            jo.AddInteger("offset", offset);
            // The "orderBy" key is always sent, as an empty array when no ordering is given; each
            // entry is one field-and-direction object.
            var ja = jo.AddArray("orderBy");
            if (orderBy != null)
            {
                foreach (var order in orderBy)
                {
                    ja.Add(order.toJson());
                }
            }
            if (filters != null)
            {
                jo.AddObject("filters", filters.ToJson());
            }
            // Only one search form is sent, in order of priority: query, then matchAll, then
            // matchSome. For example, passing both query and matchAll sends only query.
            if (query != null)
            {
                jo.AddObject("query", query.toJson());
            }
            else if (matchAll != null)
            {
                jo.AddObject("matchAll", matchAll);
            }
            else if (matchSome != null)
            {
                jo.AddObject("matchSome", matchSome);
            }

            EsbResult<QueryResourcesResult<TResourceData>> output;
            // Both branches leave output with the same type, so callers get one result shape
            // whether or not compression was asked for.
            if (compressed)
            {
                EsbResult<QueryResourcesResultGzip<TResourceData>> result;
                if (async)
                {
                    // The compressed command is read into a gzip result type first, before its
                    // resource list is unpacked into the plain result type.
                    result= await SendAsync<QueryResourcesResultGzip<TResourceData>>("queryResourcesCompressed", jo);
                }
                else
                {
                    result = await Task.FromResult(Send<QueryResourcesResultGzip<TResourceData>>("queryResourcesCompressed", jo));
                }
                // An error reply is passed through as a new result around the same message, so the
                // byte array is never read when the call failed.
                if (result.IsError())
                {
                    return new EsbResult<QueryResourcesResult<TResourceData>>(result.GetMessage());
                }
                // The "resources" param holds gzip-compressed JSON text of the resource list. The
                // bytes are read from memory, inflated, and then decoded by the StreamReader,
                // which uses UTF-8 unless a byte order mark says otherwise.
                var compressedStream = new System.IO.MemoryStream(result.GetMessage().GetParams().GetByteArray("resources"));
                var zipStream = new System.IO.Compression.GZipStream(compressedStream, System.IO.Compression.CompressionMode.Decompress);
                var sr = new System.IO.StreamReader(zipStream);
                // Disposing the reader closes the StreamReader, the GZip stream and the memory
                // stream in turn. The whole list is read into memory before the result is built.
                using var reader = new JsonTextReader(sr);
                var serializer = new JsonSerializer();
                // Deserializes straight from the stream into Resource<TResourceData> items with
                // default serializer settings.
                var resources = serializer.Deserialize<List<Resource<TResourceData>>>(reader);
                // Size and hasMoreRows are copied from the compressed reply's params, so paging
                // information survives the unpacking.
                var newResult = new QueryResourcesResult<TResourceData>
                {
                    size = result.GetMessage().GetParams().GetInt("size"),
                    hasMoreRows = result.GetMessage().GetParams().GetBoolean("hasMoreRows"),
                    resources = resources
                };
                var originalMessage = result.GetMessage();
                // A new control reply is built from the original message and its sender and wraps
                // the unpacked result. This lets it travel in the same EsbResult type as the
                // uncompressed branch.
                var newEsbMessage = EsbMessage.MakeControlReply(originalMessage.GetFrom(), originalMessage, newResult);
                output = new EsbResult<QueryResourcesResult<TResourceData>>(newEsbMessage);
            }
            else
            {
                // The plain command's reply already has the final result type, so it is returned
                // as received.
                if (async)
                {
                    output= await SendAsync<QueryResourcesResult<TResourceData>>("queryResources", jo);
                }
                else
                {
                    output = await Task.FromResult(Send<QueryResourcesResult<TResourceData>>("queryResources", jo));
                }
            }
            return output;
        }

        #endregion
        
        #region Add/Update Resource

        /// <summary>
        /// Sends one resource under "addUpdateResource" with the same fields as a plain add.
        /// </summary>
        public Task<EsbResult<AddUpdateResourceResult<TResourceData>>> AddUpdateResourceAsync<TResourceData>(string resourceType, string changer, TResourceData data)
        {
            return CallAddUpdateResource(true, resourceType, changer, data);
        } 
        
        public EsbResult<AddUpdateResourceResult<TResourceData>> AddUpdateResource<TResourceData>(string resourceType, string changer, TResourceData data)
        {
            return CallAddUpdateResource(false, resourceType, changer, data).Result;
        }

        /// <summary>
        /// Same single-item payload as add, with no resourceId; only the command name differs.
        /// </summary>
        private Task<EsbResult<AddUpdateResourceResult<TResourceData>>> CallAddUpdateResource<TResourceData>(bool async, string resourceType, string changer, TResourceData data)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddString("changer", changer);
            var st = JsonConvert.SerializeObject(data);
            jo.AddObject("data", JsonObject.MakeFromString(st));
            if (async)
            {
                return SendAsync<AddUpdateResourceResult<TResourceData>>("addUpdateResource", jo);
            }
            return Task.FromResult(Send<AddUpdateResourceResult<TResourceData>>("addUpdateResource", jo));
        }
        #endregion
        
        #region Add/Merge Resource

        /// <summary>
        /// Sends one resource under "addMergeResource" with the same fields as a plain add.
        /// </summary>
        public Task<EsbResult<AddMergeResourceResult<TResourceData>>> AddMergeResourceAsync<TResourceData>(string resourceType, string changer, TResourceData data)
        {
            return CallAddMergeResource(true, resourceType, changer, data);
        } 
        
        public EsbResult<AddMergeResourceResult<TResourceData>> AddMergeResource<TResourceData>(string resourceType, string changer, TResourceData data)
        {
            return CallAddMergeResource(false, resourceType, changer, data).Result;
        }

        /// <summary>
        /// Same single-item payload as add; only the command name differs.
        /// </summary>
        private Task<EsbResult<AddMergeResourceResult<TResourceData>>> CallAddMergeResource<TResourceData>(bool async, string resourceType, string changer, TResourceData data)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddString("changer", changer);
            var st = JsonConvert.SerializeObject(data);
            jo.AddObject("data", JsonObject.MakeFromString(st));
            if (async)
            {
                return SendAsync<AddMergeResourceResult<TResourceData>>("addMergeResource", jo);
            }
            return Task.FromResult(Send<AddMergeResourceResult<TResourceData>>("addMergeResource", jo));
        }
        #endregion
        
        #region Add Resources

        /// <summary>
        /// Creates several resources of one type in a single request under one changer.
        /// </summary>
        public Task<EsbResult<AddResourcesResult<TResourceData>>> AddResourcesAsync<TResourceData>(string resourceType, string changer, List<TResourceData> resources)
        {
            return CallAddResources(true, resourceType, changer, resources);
        } 
        
        public EsbResult<AddResourcesResult<TResourceData>> AddResources<TResourceData>(string resourceType, string changer, List<TResourceData> resources)
        {
            return CallAddResources(false, resourceType, changer, resources).Result;
        }

        /// <summary>
        /// Each item is wrapped in its own object under "data". For two items this sends resources:
        /// [{data: ...}, {data: ...}]. An empty list sends an empty array, and a null list throws
        /// in the loop before sending.
        /// </summary>
        private Task<EsbResult<AddResourcesResult<TResourceData>>> CallAddResources<TResourceData>(bool async, string resourceType, string changer, List<TResourceData> resources)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddString("changer", changer);
            var ja = jo.AddArray("resources");
            foreach (var resource in resources)
            {
                var st = JsonConvert.SerializeObject(resource);
                var jo2 = new JsonObject();
                jo2.AddObject("data", JsonObject.MakeFromString(st));
                ja.AddObject(jo2);
            }
            if (async)
            {
                return SendAsync<AddResourcesResult<TResourceData>>("addResources", jo);
            }
            return Task.FromResult(Send<AddResourcesResult<TResourceData>>("addResources", jo));
        }

        #endregion
        
        #region Update Resources

        /// <summary>
        /// Each element pairs the id of an existing resource with its new data.
        /// </summary>
        public Task<EsbResult<UpdateResourcesResult<TResourceData>>> UpdateResourcesAsync<TResourceData>(string resourceType, string changer, List<ResourceIdData<TResourceData>> resources)
        {
            return CallUpdateResources(true, resourceType, changer, resources);
        } 
        
        public EsbResult<UpdateResourcesResult<TResourceData>> UpdateResources<TResourceData>(string resourceType, string changer, List<ResourceIdData<TResourceData>> resources)
        {
            return CallUpdateResources(false, resourceType, changer, resources).Result;
        }

        /// <summary>
        /// Unlike the add batches, each ResourceIdData is serialized whole. Its public fields
        /// resourceId and data become the element's own keys with no extra wrapper, and Newtonsoft
        /// writes the Guid as a string.
        /// </summary>
        private Task<EsbResult<UpdateResourcesResult<TResourceData>>> CallUpdateResources<TResourceData>(bool async, string resourceType, string changer, List<ResourceIdData<TResourceData>> resources)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddString("changer", changer);
            var ja = jo.AddArray("resources");
            foreach (var resource in resources)
            {
                var st = JsonConvert.SerializeObject(resource);
                ja.AddObject(JsonObject.MakeFromString(st));
            }
            if (async)
            {
                return SendAsync<UpdateResourcesResult<TResourceData>>("updateResources", jo);
            }
            return Task.FromResult(Send<UpdateResourcesResult<TResourceData>>("updateResources", jo));
        }

        #endregion

        #region Merge Resources

        /// <summary>
        /// Batch counterpart of mergeResource, taking the same id-and-data elements as the batch
        /// update.
        /// </summary>
        public Task<EsbResult<MergeResourcesResult<TResourceData>>> MergeResourcesAsync<TResourceData>(string resourceType, string changer, List<ResourceIdData<TResourceData>> resources)
        {
            return CallMergeResources(true, resourceType, changer, resources);
        } 
        
        public EsbResult<MergeResourcesResult<TResourceData>> MergeResources<TResourceData>(string resourceType, string changer, List<ResourceIdData<TResourceData>> resources)
        {
            return CallMergeResources(false, resourceType, changer, resources).Result;
        }

        /// <summary>
        /// Same element layout as the batch update; only the command name differs.
        /// </summary>
        private Task<EsbResult<MergeResourcesResult<TResourceData>>> CallMergeResources<TResourceData>(bool async, string resourceType, string changer, List<ResourceIdData<TResourceData>> resources)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddString("changer", changer);
            var ja = jo.AddArray("resources");
            foreach (var resource in resources)
            {
                var st = JsonConvert.SerializeObject(resource);
                ja.AddObject(JsonObject.MakeFromString(st));
            }
            if (async)
            {
                return SendAsync<MergeResourcesResult<TResourceData>>("mergeResources", jo);
            }
            return Task.FromResult(Send<MergeResourcesResult<TResourceData>>("mergeResources", jo));
        }

        #endregion
        
        #region Add/Update Resources

        /// <summary>
        /// Batch counterpart of addUpdateResource, taking bare data items without ids.
        /// </summary>
        public Task<EsbResult<AddUpdateResourcesResult<TResourceData>>> AddUpdateResourcesAsync<TResourceData>(string resourceType, string changer, List<TResourceData> resources)
        {
            return CallAddUpdateResources(true, resourceType, changer, resources);
        } 
        
        public EsbResult<AddUpdateResourcesResult<TResourceData>> AddUpdateResources<TResourceData>(string resourceType, string changer, List<TResourceData> resources)
        {
            return CallAddUpdateResources(false, resourceType, changer, resources).Result;
        }

        /// <summary>
        /// Wraps each item under "data" exactly as the add batch does.
        /// </summary>
        private Task<EsbResult<AddUpdateResourcesResult<TResourceData>>> CallAddUpdateResources<TResourceData>(bool async, string resourceType, string changer, List<TResourceData> resources)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddString("changer", changer);
            var ja = jo.AddArray("resources");
            foreach (var resource in resources)
            {
                var st = JsonConvert.SerializeObject(resource);
                var jo2 = new JsonObject();
                jo2.AddObject("data", JsonObject.MakeFromString(st));
                ja.AddObject(jo2);
            }
            if (async)
            {
                return SendAsync<AddUpdateResourcesResult<TResourceData>>("addUpdateResources", jo);
            }
            return Task.FromResult(Send<AddUpdateResourcesResult<TResourceData>>("addUpdateResources", jo));
        }
        #endregion
        
        #region Add/Merge Resources

        /// <summary>
        /// Batch counterpart of addMergeResource, taking bare data items without ids.
        /// </summary>
        public Task<EsbResult<AddMergeResourcesResult<TResourceData>>> AddMergeResourcesAsync<TResourceData>(string resourceType, string changer, List<TResourceData> resources)
        {
            return CallAddMergeResources(true, resourceType, changer, resources);
        } 
        
        public EsbResult<AddMergeResourcesResult<TResourceData>> AddMergeResources<TResourceData>(string resourceType, string changer, List<TResourceData> resources)
        {
            return CallAddMergeResources(false, resourceType, changer, resources).Result;
        }

        /// <summary>
        /// Same per-item "data" wrapping as the other add batches; only the command name differs.
        /// </summary>
        private Task<EsbResult<AddMergeResourcesResult<TResourceData>>> CallAddMergeResources<TResourceData>(bool async, string resourceType, string changer, List<TResourceData> resources)
        {
            var jo = new JsonObject();
            jo.AddString("resourceType", resourceType);
            jo.AddString("changer", changer);
            var ja = jo.AddArray("resources");
            foreach (var resource in resources)
            {
                var st = JsonConvert.SerializeObject(resource);
                var jo2 = new JsonObject();
                jo2.AddObject("data", JsonObject.MakeFromString(st));
                ja.AddObject(jo2);
            }
            if (async)
            {
                return SendAsync<AddMergeResourcesResult<TResourceData>>("addMergeResources", jo);
            }
            return Task.FromResult(Send<AddMergeResourcesResult<TResourceData>>("addMergeResources", jo));
        }
        #endregion
        
    
    }
}
