/*
 * Immutable configuration record that is read from JSON and written back to JSON.
 * MakeFromJsonString parses text and returns null when parsing yields null. MakeFromJson fills
 * absent optional fields with defaults: an empty id and host, version -1, the current time and
 * manipulate false. ToJson writes every field back, with the time as ISO text, so reading its
 * output again gives the same values, with timeLastChanged kept to the precision of that ISO text.
 */
using MelreLio.JsonLib;
using MelreLio.Time;

namespace MelreLio.ESB
{
    public class Configuration
    {
        private readonly string id;
        private readonly string configType;
        private readonly string host;
        private readonly long version;
        private readonly string description;
        private readonly System.DateTime timeLastChanged;
        private readonly JsonObject configData;
        private readonly bool manipulate;

        /// <summary>
        /// Returns null instead of a Configuration when JsonObject.MakeFromString returns null for
        /// the text.
        /// </summary>
        public static Configuration MakeFromJsonString(string jsonString)
        {
            Configuration cfg = null;

            JsonObject jb = JsonObject.MakeFromString(jsonString);
            if (jb != null)
            {
                cfg = Configuration.MakeFromJson(jb);
            }

            return cfg;
        }

        public static Configuration MakeFromJson(JsonObject json)
        {
            // Only configType, description and configData are read without a default. A missing
            // timeLastChanged becomes the time of this call, so loading the same text twice can
            // give different times.
            return new Configuration(
                    json.GetStringDefault("id", ""),
                    json.GetString("configType"),
                    json.GetLongDefault("version", -1),
                    json.GetString("description"),
                    TimeFunctions.FromIso(json.GetStringDefault("timeLastChanged", TimeFunctions.GetNowAsIso())),
                    json.GetObject("configData"),
                    json.GetStringDefault("host", ""),
                    json.GetBooleanDefault("manipulate", false)
            );
        }

        private Configuration(string id, string configType, long version, string description, System.DateTime timeLastChanged, JsonObject configData, string host, bool manipulate)
        {
            this.id = id;
            this.configType = configType;
            this.version = version;
            this.description = description;
            this.timeLastChanged = timeLastChanged;
            this.configData = configData;
            this.host = host;
            this.manipulate = manipulate;
        }

        public string GetConfigType()
        {
            return configType;
        }

        public long GetVersion()
        {
            return version;
        }

        public string GetDescription()
        {
            return description;
        }

        public System.DateTime GetTimeLastChanged()
        {
            return timeLastChanged;
        }

        public JsonObject GetConfigData()
        {
            return configData;
        }

        public JsonObject ToJson()
        {
            JsonObject json = new JsonObject();

            json.AddString("id", id);
            json.AddString("configType", configType);
            json.AddLong("version", version);
            json.AddString("description", description);
            json.AddString("timeLastChanged", TimeFunctions.GetAsIso(timeLastChanged));
            json.AddObject("configData", configData);
            json.AddString("host", host);
            json.AddBoolean("manipulate", manipulate);

            return json;
        }

        public override string ToString()
        {
            // hasConfig reads yes only when configData is non-null, because an is test on null is
            // false.
            return string.Format("id={0}, configType={1}, version={2}, description={3}, timeChanged={4}, host={5}, hasConfig={6}"
                    , id, configType, version, description, timeLastChanged, host, configData is JsonObject ? "yes" : "no"
                    );
        }
    }
}
