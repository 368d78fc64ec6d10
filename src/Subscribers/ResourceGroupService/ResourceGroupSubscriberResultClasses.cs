/*
 * Request and reply shapes for the resource subscriber. Sort and query objects turn themselves
 * into library JsonObjects for requests. The other classes are plain public-field types that
 * Newtonsoft writes into batch payloads or fills from replies.
 */
using System;
using System.Collections.Generic;
using MelreLio.JsonLib;
using Newtonsoft.Json;

namespace MelreLio.Subscribers.ResourceGroupService
{
    /// <summary>
    /// One element of a batch update or merge. It is serialized whole, so its field names are the
    /// keys sent.
    /// </summary>
    public class ResourceIdData<TResourceData>
    {
        public Guid                  resourceId;
        public TResourceData         data;
    }
    
    public class ResourceOrderBy
    {
        public string                             field;
        public ResourceOrderByOrder               order;
        /// <summary>
        /// The direction is sent as the enum member's name, not its number.
        /// </summary>
        public JsonObject toJson()
        {
            var jo = new JsonObject();
            jo.AddString("field", field);
            jo.AddString("order", Enum.GetName(typeof(ResourceOrderByOrder),order));
            return jo;
        }
    }  
    
    public class ResourceProperty
    {
        public string                        id;
        public string                        key;
        public string                        displayName;
        public string                        type;
        public string                        description;
        public bool                          unique;
        /// <summary>
        /// The @ prefix keeps the identifier spelled exactly "required", which is also the name
        /// Newtonsoft uses for the field.
        /// </summary>
        public bool                          @required;
        public System.Object                 defaultValue;
        public string                        resourceLinkType;
        public bool                          systemProperty;
        public bool                          hidden;
        public bool                          rowDisplayName;
        public List<EnumOption>              enumOptions;
    }

    public class EnumOption
    {
        public System.Object value;
        public string        label;
    }

    /// <summary>
    /// Fluent builder: each call writes a key into one shared object and returns the same instance,
    /// so calls chain, e.g. build().field(name).comparator(c).value(5).
    /// </summary>
    public class ResourceQuery
    {
        private JsonObject rq;
        private JsonArray _and;
        private JsonArray _or;

        public static ResourceQuery build()
        {
            return new ResourceQuery();
        }

        /// <summary>
        /// Private, so instances come only from build(). The combinator arrays start null and are
        /// created on first use.
        /// </summary>
        private ResourceQuery()
        {
            rq = new JsonObject();
            _and = null;
            _or = null;
        }

        /// <summary>
        /// Returns the builder's own object rather than a new one, so keys added later also show up
        /// in it.
        /// </summary>
        public JsonObject toJson()
        {
            return rq;
        }

        public ResourceQuery field(string field)
        {
            rq.AddString("field", field);
            return this;
        }

        /// <summary>
        /// A null argument sends an explicit JSON null instead of leaving "value" out.
        /// </summary>
        public ResourceQuery value(string value = null)
        {
            if (value == null)
            {
                rq.AddValue("value", new JsonNull());
            }
            else
            {
                rq.AddString("value", value);
            }
            return this;
        }

        /// <summary>
        /// Shortcut that sets comparator eq and a JSON null value in one call.
        /// </summary>
        public ResourceQuery isNull()
        {
            rq.AddString("comparator", Enum.GetName(typeof(ResourceComparator), ResourceComparator.eq));
            rq.AddValue("value", new JsonNull());
            return this;
        }
        
        public ResourceQuery not()
        {
            rq.AddBoolean("not", true);
            return this;
        }
        
        public ResourceQuery value(int value)
        {
            rq.AddInteger("value", value);
            return this;
        }
        
        public ResourceQuery value(Guid value)
        {
            rq.AddUuid("value", value);
            return this;
        }

        public ResourceQuery comparator(ResourceComparator comparator)
        {
            rq.AddString("comparator", Enum.GetName(typeof(ResourceComparator), comparator));
            return this;
        }

        public ResourceQuery partialMatch(bool pm)
        {
            rq.AddBoolean("partialMatch", pm);
            return this;
        }

        /// <summary>
        /// The array is added on the first call only, and later calls append to it. A query never
        /// given an and() carries no "_and" key.
        /// </summary>
        public ResourceQuery and(ResourceQuery resourceQuery)
        {
            if (_and == null)
            {
                _and = rq.AddArray("_and");
            }
            _and.AddObject(resourceQuery.toJson());
            return this;
        }

        /// <summary>
        /// Same lazy array as and(), stored under the key "or".
        /// </summary>
        public ResourceQuery or(ResourceQuery resourceQuery)
        {
            if (_or == null)
            {
                _or = rq.AddArray("or");
            }
            _or.AddObject(resourceQuery.toJson());
            return this;
        }

    }

    public class ResourceResultError<TResourceData>
    {
        public Resource<TResourceData>    resource;
        public string                     message;
    }
}
