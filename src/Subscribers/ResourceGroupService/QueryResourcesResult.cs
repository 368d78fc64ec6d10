/*
 * Holds one page of a resource query: typed resources, or in the Gzip form the resources as bytes,
 * plus a more-rows flag and a size.
 */
using System.Collections.Generic;

namespace MelreLio.Subscribers.ResourceGroupService
{
    public class QueryResourcesResult<TResourceData>
    {
        public List<Resource<TResourceData>> resources { get; set; }
        public bool hasMoreRows { get; set; }
        public int size { get; set; }
    }
    public class QueryResourcesResultGzip <TResourceData>
    {
        public byte[] resources { get; set; }
        public bool hasMoreRows { get; set; }
        public int size { get; set; }
    }
}
