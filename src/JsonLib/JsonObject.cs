/*
 * Holds a JSON object as a dictionary from keys to values, offers typed Add and Get accessors, and
 * reads or writes the object as text or a file. Parsing is lazy. AddChar and BuildByChar only
 * buffer raw characters in a CacheObject, and ParseCache later replays that buffer through a key,
 * colon and value state machine that fills the dictionary and then drops the buffer. The accessors
 * that touch the fields call ParseCache first, so buffered text is parsed on first use. Nested
 * objects created during that replay stay buffered until they are read in turn, and ToString
 * returns buffered text as is without parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MelreLio.FileOperations;

namespace MelreLio.JsonLib
{
    public class JsonObject: JsonValue
    {
        /// <summary>
        /// WAITKEY looks for a key's opening quote or a closing brace, INKEY collects the key,
        /// WAITCOLON skips to ':', VALUE feeds the child value parser, and READY ignores the rest.
        /// </summary>
        enum State {
            WAITKEY, 
            INKEY, 
            WAITCOLON, 
            VALUE,
            READY
        };

        /// <summary>
        /// key, keyQuote, value and sb carry ParseCache's progress between characters: value is the
        /// child still being parsed and sb collects the key's characters.
        /// </summary>
        string key= "";
        char keyQuote;
        JsonValue value = null;
        State state;
        Dictionary<string, JsonValue> fields;
        StringBuilder sb = null;

        /// <summary>
        /// Non-null while this object holds input that ParseCache has not yet replayed.
        /// </summary>
        CacheObject cacheObject = null;

        /// <summary>
        /// Files of two bytes or fewer give null without being read, as does text that
        /// MakeFromString cannot complete.
        /// </summary>
        public static JsonObject MakeFromFile(string filePath)
        {
            JsonObject ret = null;
            int fileSize = (int)DirectoryOperations.FileSize(filePath);
            if (fileSize > 2)
            {
                String jsonString = System.IO.File.ReadAllText(filePath);
        	    ret = MakeFromString(jsonString);
            }
            return ret;
        }

        /// <summary>
        /// Leading and trailing whitespace are trimmed first; the result is null unless the
        /// buffered input reports itself ready, and the actual parse still waits for the first
        /// accessor call.
        /// </summary>
        public static JsonObject MakeFromString(string jsonString)
        {
            jsonString = jsonString.Trim();
            JsonObject jObjFull = new JsonObject();
            foreach (char c in jsonString)
            {
                jObjFull.AddChar(c);
            }
            if (jObjFull.IsReady())
            {
                return jObjFull;
            }
            else
            {
                return null;
            }
        }

        public JsonObject()
        {
            fields = new Dictionary<string, JsonValue>();
            key = "";
            value = null;
            state = State.WAITKEY;
            sb = null;
            cacheObject = null;
        }

        /// <summary>
        /// A null value is stored as a JsonNull object rather than a null reference, so lookups and
        /// IsNull find a value to inspect.
        /// </summary>
        private void Put(string key, JsonValue obj)
        {
            if (obj == null)
            {
                fields[key] = new JsonNull();
            }
            else
            {
                fields[key] = obj;
            }
        }

        public bool IsEmpty()
        {
            ParseCache();
            return fields.Count == 0;
        }

        public List<string> GetKeys()
        {
            ParseCache();
            return fields.Keys.ToList();
        }
        
        public void AddValue(string key, JsonValue value)
        {
            ParseCache();
            Put(key, value);
        }
    
        public void AddString(string key, string value)
        {
            ParseCache();
            if(value != null){
                Put(key, new JsonString(value));
            }else{
            	Put(key, null);
            }
        }
    
        /// <summary>
        /// Only the empty string is skipped; a null string still reaches AddString and is stored as
        /// JSON null.
        /// </summary>
        public void AddOptionalString(string key, string value)
        {
	        ParseCache();
            if (value != "")
            {
                AddString(key, value);
            }
        }
    
        public void AddInteger(string key, int value)
        {
	        ParseCache();
            Put(key, new JsonNumber(value));
        }
    
        public void AddLong(string key, long value)
        {
	        ParseCache();
            Put(key, new JsonNumber(value));
        }
    
        public void AddNumericString(string key, string value)
        {
	        ParseCache();
            Put(key, new JsonNumber(value));
        }
    
        public void AddFloat(string key, float value)
        {
	        ParseCache();
            Put(key, new JsonNumber(value));
        }
    
        /// <summary>
        /// Writes the dictionary directly instead of through Put; the new number is never null, so
        /// the result matches Put.
        /// </summary>
        public void AddDouble(string key, double value)
        {
            ParseCache();
            fields[key] = new JsonNumber(value);
        }
    
        public void AddBoolean(string key, bool value)
        {
	        ParseCache();
            Put(key, new JsonBoolean(value));
        }
    
        /// <summary>
        /// NOT_PRESENT adds nothing, so any existing entry under the key is left as it is.
        /// </summary>
        public void AddOptionalBoolean(string key, OptionalBoolean value)
        {
            ParseCache();
            if (value != OptionalBoolean.NOT_PRESENT)
            {
                AddBoolean(key, value == OptionalBoolean.TRUE);
            }
        }
    
        public void AddArray(string key, JsonArray array)
        {
            ParseCache();
            Put(key,array);
        }

        public JsonArray AddArray(string key)
        {
            JsonArray ja = new JsonArray();
            ParseCache();
            Put(key, ja);
            return ja;
        }

        public void AddObject(string key, JsonObject jo)
        {
	        ParseCache();
            Put(key,jo);
        }

        /// <summary>
        /// Creates, stores and returns an empty child object so the caller can fill it after it is
        /// attached.
        /// </summary>
        public JsonObject AddObject(string key)
        {
            JsonObject jo = new JsonObject();
            ParseCache();
            Put(key, jo);
            return jo;
        }

        public void AddStringArray(string key, List<string> strings)
        {
	        ParseCache();
            JsonArray ja = new JsonArray();
            foreach(string s in strings)
            { ja.AddString(s); }
            fields[key] = ja;
        }
    
        /// <summary>
        /// Each byte becomes a JSON number from 0 to 255.
        /// </summary>
        public void AddByteArray(string key, byte[] bytes)
        {
    	    ParseCache();
            JsonArray ja = new JsonArray();
            foreach(byte b in bytes)
            { ja.AddInt(b); }
            fields[key] = ja;
        }

        /// <summary>
        /// A missing Guid is stored as an empty string rather than as JSON null.
        /// </summary>
        public void AddUuid(string key, Guid? uuid)
        {
    	    ParseCache();
            if(uuid.HasValue){ AddString(key, uuid.ToString()); }
            else{ AddString(key, ""); }
        }
    
        /// <summary>
        /// An absent value adds nothing and leaves any existing entry alone.
        /// </summary>
        public void AddOptionalInteger(string key, OptionalInteger value)
        {
	        ParseCache();
            if(value.IsPresent()){AddInteger(key, value.GetValue());}
        }
    
        /// <summary>
        /// Present non-null values go through GetBoolean, so a value of another type, such as a
        /// string, reads as FALSE rather than NOT_PRESENT.
        /// </summary>
        public OptionalBoolean GetOptionalBoolean(string key)
        {
    	    ParseCache();
            OptionalBoolean ret;
            if(HasKey(key) && !IsNull(key)){ ret = GetBoolean(key) ? OptionalBoolean.TRUE : OptionalBoolean.FALSE; }
            else { ret = OptionalBoolean.NOT_PRESENT; }
            return ret;
        }
    
        /// <summary>
        /// Copies every field of the other object over this one, replacing values under equal keys;
        /// the value objects are shared, not copied, so later edits through either object show in
        /// both.
        /// </summary>
        public void mergeObject(JsonObject otm)
        {
            ParseCache();
	        otm.ParseCache();
            foreach(string k in otm.fields.Keys)
            {
                fields[k] = otm.fields[k];
            }
        }

        /// <summary>
        /// Performs the same merge as mergeObject.
        /// </summary>
        public void MergeObject(JsonObject otm)
        {
            ParseCache();
            otm.ParseCache();
            foreach(string k in otm.fields.Keys)
            {
                fields[k] = otm.fields[k];
            }
        }
    
        public void DeleteObject(string key)
        { ParseCache(); fields.Remove(key); }
    
        public bool HasKey(string key)
        { 
    	    ParseCache(); 
            return fields.ContainsKey(key) ; 
        }
    
        /// <summary>
        /// Indexes the dictionary directly, so a missing key throws KeyNotFoundException;
        /// GetOptionalString and GetOptionalBoolean check HasKey first.
        /// </summary>
        public bool IsNull(string key)
        { 
            ParseCache(); 
            return fields[key] is JsonNull; 
        }
    
        /// <summary>
        /// A missing key throws KeyNotFoundException here, as it does in GetValue, GetDouble,
        /// GetNumberString, GetIntArray, GetDoubleArray, GetByteArray and GetValueArray.
        /// </summary>
        public JsonValue GetByKey(string key)
        { ParseCache(); return fields[key]; }
    
        /// <summary>
        /// Returns the unescaped text of a string value or the literal text of a number; a missing
        /// key or any other type yields the empty string.
        /// </summary>
        public string GetString(string key)
        {
    	    ParseCache();
            string ret = "";
            if (fields.ContainsKey(key)){
                JsonValue jv = fields[key];
                if (jv is JsonString)
                { ret = ((JsonString)jv).Value(); }
                else if (jv is JsonNumber) { ret = ((JsonNumber)jv).ToString(); }
            }
            return ret;
        }
    
        public string GetOptionalString(string key)
        {
    	    ParseCache();
            if(HasKey(key) && !IsNull(key)){ return GetString(key);}
            else { return null; }
        }
    
        /// <summary>
        /// Unlike GetString, a number here gives the default rather than its text.
        /// </summary>
        public string GetStringDefault(string key, string def)
        {
    	    ParseCache();
            string ret= def;
            if (fields.ContainsKey(key))
            {
                JsonValue jv = fields[key];
                if (jv is JsonString)
                { ret = ((JsonString)jv).Value(); }
            }
            return ret;
        }
    
        /// <summary>
        /// Missing keys and non-number values give 0; a number is read with int.Parse, so a stored
        /// 2.5 throws a FormatException.
        /// </summary>
        public int GetInt(string key)
        {
    	    ParseCache();
            int ret = 0;
            if (fields.ContainsKey(key))
            {
                JsonValue jv = fields[key];
                if (jv is JsonNumber)
                { ret = ((JsonNumber)jv).IntValue(); }
            }
            return ret;
        }
    
        public JsonValue GetValue(string key)
        {
    	    ParseCache();
            return fields[key];
        }

        public int GetIntDefault(string key, int def)
        {
    	    ParseCache();
            int ret = def;
            if (fields.ContainsKey(key))
            {
                JsonValue jv = fields[key];
                if (jv is JsonNumber)
                { ret = ((JsonNumber)jv).IntValue(); }
            }
            return ret;
        }
    
        public long GetLong(string key)
        {
    	    ParseCache();
            long ret = 0;
            if (fields.ContainsKey(key))
            {
                JsonValue jv = fields[key];
                if (jv is JsonNumber)
                { ret = ((JsonNumber)jv).LongValue(); }
            }
            return ret;
        }
    
        public long GetLongDefault(string key, long def)
        {
    	    ParseCache();
            long ret = def;
            if (fields.ContainsKey(key))
            {
                JsonValue jv = fields[key];
                if (jv != null && jv is JsonNumber)
                { ret = ((JsonNumber)jv).LongValue(); }
            }
            return ret;
        }
    
        public double GetDouble(string key)
        {
    	    ParseCache();
            double ret = 0;
            JsonValue jv = fields[key];
    	
            if (jv is JsonNumber)
            { ret = ((JsonNumber)jv).DoubleValue(); }
            return ret;
        }
    
        public double GetDoubleDefault(string key, double def)
        {
            ParseCache();
            double ret = def;
            if (fields.ContainsKey(key))
            {
                JsonValue jv = fields[key];
                if (jv != null && jv is JsonNumber)
                { ret = ((JsonNumber)jv).DoubleValue(); }
            }
            return ret;
        }
    
        public bool GetBooleanDefault(string key, bool def)
        {
    	    ParseCache();
            bool ret = def;
            if (fields.ContainsKey(key))
            {
                JsonValue jv = fields[key];
                if (jv != null && jv is JsonBoolean)
                { ret = ((JsonBoolean)jv).Value(); }
            }
            return ret;
        }
    
        public bool GetBoolean(string key)
        {
    	    ParseCache();
            bool ret = false;
            if (fields.ContainsKey(key))
            {
                JsonValue jv = fields[key];
                if (jv != null && jv is JsonBoolean)
                { ret = ((JsonBoolean)jv).Value(); }
            }
            return ret;
        }
    
        public string GetNumberString(string key)
        {
    	    ParseCache();
            string ret = "";
            JsonValue jv = fields[key];
            if(jv is JsonNumber)
            { ret = ((JsonNumber)jv).ToString();}
            return ret;
    	}
    
        /// <summary>
        /// Reads through GetStringDefault, so a missing key or a non-string value gives "", which
        /// the Guid constructor rejects with a FormatException.
        /// </summary>
        public Guid GetUuid(string key)
    	{
    	    ParseCache();
            string uuidString = GetStringDefault(key, "");
    	    return new Guid(uuidString);
        }
    
        /// <summary>
        /// A missing or non-object entry returns a fresh empty object that is not stored here, so
        /// edits to it are not kept; AddObject(key) returns an attached child instead.
        /// </summary>
        public JsonObject GetObject(string key)
        {
    	    ParseCache();
            JsonObject ret = null;
            if (fields.ContainsKey(key))
            {
                JsonValue jv = fields[key];
                if (jv is JsonObject)
                { ret = (JsonObject)jv; }
            }
            if (ret == null) { ret = new JsonObject(); }
            return ret;
        }
    
        public List<int> GetIntArray(string key)
        {
    	    ParseCache();
            List<int> ret = new List<int>();
            JsonValue jv = fields[key];
            if(jv is JsonArray)
            {
                foreach(JsonValue inner in ((JsonArray)jv).Value()){
                    if(inner is JsonNumber){
                        ret.Add(((JsonNumber)inner).IntValue());
                    }
                }  
                    
            }
            return ret;
        }
        
        public List<double> GetDoubleArray(string key)
        {
    	    ParseCache();
            List<double> ret = new List<double>(); 
            JsonValue jv = fields[key];
            if(jv is JsonArray)
            {
                foreach(JsonValue inner in ((JsonArray)jv).Value())
                {
                    if(inner is JsonNumber)
                    {
                        ret.Add(((JsonNumber)inner).DoubleValue());
                    }
                }  
                    
            }
            return ret;
        }
    
        /// <summary>
        /// Delegates to JsonArray.GetAsByteArray, so non-number elements leave zero bytes at the
        /// end of the result.
        /// </summary>
        public byte[] GetByteArray(string key)
        {
    	    ParseCache();
            byte[] ret;
            JsonValue jv = fields[key];
            if(jv is JsonArray)
            { ret = ((JsonArray)jv).GetAsByteArray(); }
            else { ret = new byte[0]; }
            return ret;
        }
        
        /// <summary>
        /// Only string elements are returned; a missing key or a non-array value gives an empty
        /// list.
        /// </summary>
        public List<string> GetStringArray(string key)
        {
    	    ParseCache();
            List<String> ret;
            if (fields.ContainsKey(key))
            {
                JsonValue jv = fields[key];
                if (jv is JsonArray)
                {
                    ret = ((JsonArray)jv).GetAsStringArray();
                }
                else { ret = new List<String>(); }
            }
            else
            {
                ret = new List<string>();
            }
            return ret;
        }
        
        public List<JsonValue> GetValueArray(string key)
        {
    	    ParseCache();
            List<JsonValue> ret;
            JsonValue jv = fields[key];
            if (jv is JsonArray)
            {
                ret = ((JsonArray)jv).GetAsValueArray();
            }
            else{ ret = new List<JsonValue>(); }
            return ret;
        }
        
        public List<JsonObject> GetObjectArray(string key)
        {
    	    ParseCache();
            List<JsonObject> ret = null;
            if (fields.ContainsKey(key))
            {
                JsonValue jv = fields[key];
                if (jv is JsonArray)
                {
                    ret = ((JsonArray)jv).GetAsObjectArray();
                }
            }
            if (ret == null) { ret = new List<JsonObject>(); }
            return ret;
        }
        
        /// <summary>
        /// As in GetObject, the fallback array is detached from this object.
        /// </summary>
        public JsonArray GetJsonArray(string key)
        {
    	    ParseCache();
            JsonArray ret = null;
            if (fields.ContainsKey(key))
            {
                JsonValue jv = fields[key];
                if (jv is JsonArray) {
                    ret = (JsonArray)jv;
                }
            }
            if (ret == null) { ret = new JsonArray(); }
            return ret;
        }

        /// <summary>
        /// Only IOException is caught, logged and turned into false; other exceptions, such as
        /// UnauthorizedAccessException, propagate.
        /// </summary>
        public bool SaveToFile(string filepath, bool pretty)
        {
    	    ParseCache();
            bool ret = false;
            try 
            {
                if(pretty){
                    System.IO.File.WriteAllText (filepath, PrettyPrint());
                }else{
                    System.IO.File.WriteAllText(filepath, ToString());
                }
                ret = true;
            }catch(IOException ioe){
                Logging.Log.LogException("error saving json to file", ioe);
            }
            return ret;
        }

        /// <summary>
        /// Buffers the character as AddChar does, but reports whether the buffered input is
        /// complete, so a caller can feed characters until it gets true.
        /// </summary>
        public bool BuildByChar(char inp)
        {
            if (cacheObject == null) { cacheObject = new CacheObject(); }
            cacheObject.AddChar(inp);
            return cacheObject.IsReady();
        }

        /// <summary>
        /// Passes the buffer's own return value up; a parent array or object parsing this one uses
        /// it to see where this object ends.
        /// </summary>
        public override int AddChar(int inp)
        {
            if (cacheObject == null) { cacheObject = new CacheObject(); }
            return cacheObject.AddChar(inp);
        }

        /// <summary>
        /// While buffered, the raw text is returned without parsing; otherwise keys are written
        /// unescaped in the dictionary's enumeration order, and a builder length above 1 shows a
        /// field is already written.
        /// </summary>
        public override string ToString()
        {
            if (cacheObject != null) { return cacheObject.ToString(); }
            StringBuilder sb = new StringBuilder(4192);
            sb.Append('{');
            foreach (string s in fields.Keys)
            {
                if (sb.Length > 1) { sb.Append(","); }
                sb.Append( "\"" );
                sb.Append( s );
                sb.Append("\":");
                if (fields[s] == null) { sb.Append("null");}
                else { sb.Append(fields[s].ToString()); }
            }
            sb.Append('}');
            return sb.ToString();
        }

        public String PrettyPrint()
        {
            return PrettyPrint(0);
        }

        /// <summary>
        /// Keys are sorted so the output does not depend on insertion order; each key is placed at
        /// depth+2 and its value printed at depth+3.
        /// </summary>
        public override string PrettyPrint(int depth)
        {
    	    ParseCache();
            StringBuilder sb = new StringBuilder(4192);
            sb.Append(GetSpacer(depth));
            sb.Append('{');
            bool commaMe = false;
            List<String> items = new List<string>(fields.Keys);
            items.Sort();
            foreach (string s in items)
            {
                if (commaMe) { sb.Append("," ); }
                sb.Append(GetSpacer(depth + 2));
                sb.Append( '\"' );
                sb.Append( s );
                sb.Append("\":");
                sb.Append( fields[s].PrettyPrint(depth + 3));
                commaMe = true;
            }
            sb.Append(GetSpacer(depth));
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Builds a new single-level object whose keys are the flattened paths from GetFlatKvArray
        /// and whose values are the same leaf objects, not copies.
        /// </summary>
        public JsonObject GetFlattened()
        {
    	    ParseCache();
            JsonObject ret = new JsonObject();
            List<FlatKv> kvs = GetFlatKvArray();
            foreach (FlatKv fkv in kvs)
            {
                ret.fields[fkv.GetKey()] = fkv.GetValue();
            }
            return ret;
        }

        public override bool ContainsArray()
        {
    	    ParseCache();
            bool ret = false;
            foreach (JsonValue jv in fields.Values)
            {
                // Once one field reports an array, the || skips the calls for the remaining
                // fields.
                ret = ret || jv.ContainsArray();
            }
            return ret;
        }

        /// <summary>
        /// Each field's own flat keys are joined to the field name with DotAppend, and arrays
        /// inside add their "_i_" index prefixes.
        /// </summary>
        public override List<FlatKv> GetFlatKvArray()
        {
    	    ParseCache();
            List<FlatKv> ret = new List<FlatKv>();
            foreach (string k in fields.Keys)
            {
                List<FlatKv> sub = fields[k].GetFlatKvArray();
                foreach (FlatKv f in sub)
                {
                    ret.Add(new FlatKv(DotAppend(k, f.GetKey()), f.GetValue()));
                }
            }
            return ret;
        }

        /// <summary>
        /// A subset test: true when every key of the other object exists here with an equal value,
        /// so an empty argument always gives true.
        /// </summary>
        public bool Contains(JsonObject cont)
        {
    	    ParseCache();
            cont.ParseCache();
            foreach (String k in cont.fields.Keys)
            {
                if (fields.ContainsKey(k))
                {
                    if (!cont.fields[k].Equals(fields[k])) { return false; }
                }
                else{ return false;}
            }

            return true;
        }

        /// <summary>
        /// Equal when both objects hold the same keys with equal values, in any order.
        /// </summary>
        public override bool Equals(object other)
        {
    	    ParseCache();
            if (other is JsonObject)
            {
                JsonObject otherJo = (JsonObject)other;
    		    otherJo.ParseCache();
                // With equal counts, finding each of the other object's keys here proves both hold
                // the same key set.
                if (fields.Count != otherJo.fields.Count) { return false; }
                foreach (String k in otherJo.fields.Keys)
                {
                    if (fields.ContainsKey(k))
                    {
                        if (!fields[k].Equals(otherJo.fields[k])) { return false; }
                    }
                    else { return false; }
                }
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// From the parsed fields with sorted keys, so the hash does not change once buffered text
        /// is parsed and equal objects share it whatever the order of their keys.
        /// </summary>
        public override int GetHashCode()
        {
            return PrettyPrint().GetHashCode();
        }

        /// <summary>
        /// Uses the buffer's answer while text is buffered and the state machine's otherwise; an
        /// object built only through the Add methods never reaches READY.
        /// </summary>
        bool IsReady()
        {
            if (cacheObject != null) { return cacheObject.IsReady(); }
            return state == State.READY;
        }

        /// <summary>
        /// Replays the buffered characters once, in order, then clears the buffer so later calls do
        /// nothing; state, key and value are fields, so an unfinished parse resumes from where it
        /// stopped.
        /// </summary>
        void ParseCache()
        {
            if (cacheObject != null)
            {
                foreach (char c in cacheObject.ToCharArray())
                {
                    switch (state)
                    {
                        case State.WAITKEY:
                            // Keys may be quoted with either quote character and end at the same
                            // one, but no escape handling applies inside keys.
                            if (c == '"' || c == '\'') { state = State.INKEY; keyQuote = c; sb = new StringBuilder(1024); }
                            else if (c == '}') { state = State.READY; }
                            break;
                        // Inside a key every character but the closing quote is kept, backslashes
                        // included.
                        case State.INKEY:
                            if (c == keyQuote) { state = State.WAITCOLON; key = sb.ToString(); sb = null; }
                            else { sb.Append(c); }
                            break;
                        case State.WAITCOLON:
                            if (c == ':') { state = State.VALUE; }
                            break;
                        case State.VALUE:
                            // The child's type comes from the first character after the colon;
                            // spaces before it create nothing and are skipped.
                            if (value == null)
                            {
                                if (c == '"') { value = new JsonString(); }
                                else if (c == 't' || c == 'f') { value = new JsonBoolean(); }
                                else if (c == 'n') { value = new JsonNull(); }
                                else if (c == '+' || c == '-' || (c >= '0' && c <= '9')) { value = new JsonNumber(); }
                                else if (c == '[') { value = new JsonArray(); }
                                else if (c == '{') { value = new JsonObject(); }
                            }
                            if (value != null)
                            {
                                // The child returns 0 while it takes characters and returns the
                                // first one it rejects afterwards; only '}' or ',' move this
                                // machine on.
                                int chrLeftAfterJson = value.AddChar(c);
                                if (chrLeftAfterJson == '}')
                                {
                                    // An empty key is never stored, so a field named "" is
                                    // dropped, and a repeated key keeps its last value.
                                    if (key != "" && value != null)
                                    { fields[key] = value; }
                                    state = State.READY;
                                }
                                else if (chrLeftAfterJson == ',')
                                {
                                    if (key != "" && value != null)
                                    { fields[key] = value; }
                                    // Reset so the next field starts with no key and a new child
                                    // value.
                                    key = "";
                                    value = null;
                                    state = State.WAITKEY;
                                }
                            }
                            break;
                    }
                }
                cacheObject = null;
            }
        }
    }

}
