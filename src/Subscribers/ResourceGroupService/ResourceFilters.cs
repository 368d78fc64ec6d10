/*
 * Collects the options for a resource query and turns them into a JsonObject that omits each
 * option that is not set.
 */
using System.Collections.Generic;
using MelreLio.JsonLib;

namespace MelreLio.Subscribers.ResourceGroupService
{
    public class ResourceFilters
    {
        public bool includeAllVersions;
        public List<string> resolveLinkTypes;
        public int? resolveLinkDepth;
        public int? resolveLinksToResourceDepth;
        public List<string> resolveLinksToResourceTypes;
        public List<string> includeProperties;
        public List<string> excludeProperties;
        

        public JsonObject ToJson()
        {
            JsonObject jsonObject = new JsonObject();

            // includeAllVersions is always written, as false when not set, because a bool field
            // cannot be unset.
            jsonObject.AddBoolean("includeAllVersions", includeAllVersions);

            // An empty list is not null, so it is written as an empty array, whereas a null list
            // is left out.
            if (resolveLinkTypes != null)
                jsonObject.AddStringArray("resolveLinkTypes", resolveLinkTypes);
            // Depths are written only when set and positive: null, 0 or -1 are left out, while 2
            // is written as 2.
            if (resolveLinkDepth != null && resolveLinkDepth > 0)
                jsonObject.AddInteger("resolveLinkDepth", resolveLinkDepth.Value);
            if (resolveLinksToResourceDepth != null && resolveLinksToResourceDepth > 0)
                jsonObject.AddInteger("resolveLinksToResourceDepth", resolveLinksToResourceDepth.Value);
            if (resolveLinksToResourceTypes != null)
                jsonObject.AddStringArray("resolveLinksToResourceTypes", resolveLinksToResourceTypes);
            if (includeProperties != null)
                jsonObject.AddStringArray("includeProperties", includeProperties);
            if (excludeProperties != null)
                jsonObject.AddStringArray("excludeProperties", excludeProperties);

            return jsonObject;
        }
    }
}
