/*
 * Pairs a key string with a JsonValue, both set by the constructor and read back through two
 * getters, with no setters.
 */
namespace MelreLio.JsonLib
{
    public class FlatKv   // key value pair accounting for data depth
    {
        public FlatKv(string key, JsonValue value)
        {
            this.key = key;
            this.value = value;
        }
        private string key;
        private JsonValue value;

        public string GetKey()
        {
            return key;
        }

        public JsonValue GetValue()
        {
            return value;
        }
    }
}
