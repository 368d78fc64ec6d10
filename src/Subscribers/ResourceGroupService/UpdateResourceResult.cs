/*
 * Two plain result holders, generic over resource data: one with lists of updated resources and
 * errors, one with a single resource. Their fields start null.
 */
using System.Collections.Generic;

namespace MelreLio.Subscribers.ResourceGroupService
{
    public class UpdateResourcesResult<TResourceData>
    {
        public List<Resource<TResourceData>> resources;
        public List<ResourceResultError<TResourceData>> errors;
        public UpdateResourcesResult()
        {
        }
    }

    public class UpdateResourceResult<TResourceData>
    {
        public Resource<TResourceData> resource;
        public UpdateResourceResult()
        {
        }
    }
}
