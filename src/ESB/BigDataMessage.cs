/*
 * Holds one queued insert for the big-data service and renders it as the JSON body of an
 * insertData request. GetAsJson always writes table, instance and service, and writes exactTime
 * only when it is set. The version chooses between two shapes for the key and the payload.
 */
using MelreLio.JsonLib;

namespace MelreLio.ESB
{
    internal class BigDataMessage
    {
        string table;
        string id;
        JsonObject data;
        int version;
        string instanceId;
        string serviceId;
        string exactTime;

        public BigDataMessage(string table, string id, JsonObject data, int version, string instanceId, string serviceId, string exactTime)
        {
            this.table = table;
            this.id = id;
            this.data = data;
            this.version = version;

            this.instanceId = instanceId;
            this.serviceId = serviceId;

            this.exactTime = exactTime;
        }

        public string GetTable()
        {
            return table;
        }

        public string GetId()
        {
            return id;
        }

        public JsonObject GetData()
        {
            return data;
        }

        public JsonObject GetAsJson()
        {
            JsonObject ret = new JsonObject();
            ret.AddString("table", table);
            ret.AddString("instance", instanceId);
            ret.AddString("service", serviceId);

            if (exactTime != null)
            {
                ret.AddString("exactTime", exactTime);
            }

            // Version 1 writes the id and data under id and value; any other version, for example
            // 2, writes the same two values under objectPath and data.
            if (version == 1)
            {
                ret.AddString("id", id);
                ret.AddObject("value", data);
            }
            else
            {
                ret.AddString("objectPath", id);
                ret.AddObject("data", data);
            }

            return ret;
        }
    }
}
