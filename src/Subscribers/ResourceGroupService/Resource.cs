/*
 * Declares reply shapes for resource operations, each generic over the caller's data type. The
 * bulk add, merge and update replies pair a list of resources with a list of per-item errors,
 * while the single forms carry one resource. Resource carries the fields every item shares: an id,
 * a type, a version number, the changer, the update time and a display name, next to the typed
 * data.
 */
using System;
using System.Collections.Generic;

namespace MelreLio.Subscribers.ResourceGroupService
{
    public class AddMergeResourcesResult<TResourceData>
    {
        public List<Resource<TResourceData>> resources;
        public List<ResourceResultError<TResourceData>> errors;
    }
    public class AddMergeResourceResult<TResourceData>
    {
        public Resource<TResourceData> resource;
    }

    public class MergeResourcesResult<TResourceData>
    {
        public List<Resource<TResourceData>> resources;
        public List<ResourceResultError<TResourceData>> errors;
    }
    public class MergeResourceResult<TResourceData>
    {
        public Resource<TResourceData> resource;
    }
    public class AddUpdateResourcesResult<TResourceData>
    {
        public List<Resource<TResourceData>> resources;
        public List<ResourceResultError<TResourceData>> errors;
    }
    public class AddUpdateResourceResult<TResourceData>
    {
        public Resource<TResourceData> resource;
    }
    public class AddResourcesResult<TResourceData>
    {
        public List<Resource<TResourceData>> resources;
        public List<ResourceResultError<TResourceData>> errors;
    }
    public class AddResourceResult<TResourceData>
    {
        public Resource<TResourceData> resource;
    }
    
    /// <summary>
    /// Unlike the bulk change replies, the list form of get has no errors list.
    /// </summary>
    public class GetResourcesResult<TResourceData>
    {
        public List<Resource<TResourceData>> resources;
    }
    public class GetResourceResult<TResourceData>
    {
        public Resource<TResourceData> resource;
        public List<Resource<TResourceData>> resources;
    }
    public class GetResourceTypesResult
    {
        public List<string> resourceTypes;
    }
    public class GetResourcePropertiesResult
    {
        public Dictionary<string, ResourceProperty> properties;
    }

    /// <summary>
    /// The id is a Guid and version an integer; data holds the caller-defined payload of type
    /// TResourceData.
    /// </summary>
    public class Resource<TResourceData>
    {
        public Guid resourceId { get; set; }
        public string resourceType { get; set; }
        public int version { get; set; }
        public string changer { get; set; }
        public DateTime updated { get; set; }
        public string rowDisplayName { get; set; }

        public TResourceData data {get; set;}
    }
}
