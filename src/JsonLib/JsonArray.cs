/*
 * Holds an ordered list of JSON values, filled through the Add methods or by parsing text one
 * character at a time through AddChar. Parsing runs a small state machine. It waits for '[', picks
 * a child value type from each element's first character and forwards every later character to
 * that child. It stores the child once the child hands back a ',' or ']' it did not take. The
 * GetAs readers return typed lists and skip elements of other types, while ToString, PrettyPrint
 * and GetFlatKvArray serialise by asking each element in turn.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MelreLio.JsonLib
{
    public class JsonArray: JsonValue
    {
        /// <summary>
        /// WAITARRAY skips everything until the opening bracket, VALUE covers both the elements and
        /// the gaps between them, and READY means the closing bracket has been consumed.
        /// </summary>
        enum State {
            WAITARRAY, 
            VALUE, 
            READY
        }

        /// <summary>
        /// The element currently being parsed; it is null between elements, so a character that
        /// starts no value, such as a space, is simply skipped.
        /// </summary>
        JsonValue value= null;
        State state;
        private List<JsonValue> array;
        public JsonArray()
        {
            array = new List<JsonValue>();
            state = State.WAITARRAY;
            value = null;
        }

        /// <summary>
        /// Returns the live list, so changes made through it change this array.
        /// </summary>
        public List<JsonValue> Value()
        {
            return array;
        }

        public override bool ContainsArray()
        { 
            return true; 
        }

        /// <summary>
        /// Returns 0 while a character belongs to this array, and once READY returns each later
        /// character unchanged so a parent parser can act on it. For [1,2] the '1' creates a
        /// number, the ',' comes back from it and stores it, the '2' starts a second number, and
        /// the ']' that number returns stores it and ends the array.
        /// </summary>
        public override int AddChar(int inp)
        {
            int returnVal = 0;
            switch (state)
            {
                case State.WAITARRAY:
                    if (inp == '[') { state = State.VALUE; }
                    break;
                case State.VALUE:
                    if (value == null)
                    {
                        // The character that chose the type is also fed to the new child below, so
                        // a string sees its opening quote and a nested array its '['.
                        if ( inp == '"' ) { value = new JsonString(); }
                        else if ( inp == 't' || inp == 'f') { value = new JsonBoolean(); }
                        else if (inp == 'n') { value = new JsonNull(); }
                        else if (inp == '+' || inp == '-' || (inp >= '0' && inp <= '9')) { value = new JsonNumber(); }
                        else if (inp == '[') { value = new JsonArray(); }
                        else if (inp == '{') { value = new JsonObject(); }
                        else if (inp == ']') { state = State.READY; }//empty array
                    }
                    // A finished string or nested array returns later characters such as spaces
                    // unchanged; anything other than ',' or ']' is dropped here and the same child
                    // stays current.
                    if (value != null)
                    {
                        int chrLeftAfterJson = value.AddChar(inp);
                        // The ']' handed back by the child is this array's own closer; it is
                        // consumed here, so this call still returns 0.
                        if (chrLeftAfterJson == ']')
                        {
                            if (value != null) { array.Add(value); }
                            state = State.READY;
                        }
                        else if (chrLeftAfterJson == ',')
                        { if (value != null) { array.Add(value); } value = null; state = State.VALUE; }
                    }
                    break;
                case State.READY:
                    returnVal = inp;
                    break;
            }
            return returnVal;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(4192);
            sb.Append('[');
            foreach(JsonValue v in array){
                // The builder holds only '[' until the first element is written, so a length above
                // 1 means a comma is needed before the next one.
                if (sb.Length > 1){ sb.Append(","); }
                sb.Append(v.ToString());
            }
            sb.Append(']');
            return sb.ToString();
        }

        public void Add(JsonValue addMe)
        { array.Add(addMe); }

        /// <summary>
        /// Appends a new empty nested array and returns it so the caller can fill it in place.
        /// </summary>
        public JsonArray AddArray()
        {
            JsonArray ja = new JsonArray();
            array.Add(ja);
            return ja;
        }

        /// <summary>
        /// Adds the strings as one nested array rather than as separate elements: ["x"] with the
        /// list a, b becomes ["x",["a","b"]].
        /// </summary>
        public void AddStringArray(List<string> sa)
        {
            JsonArray ja = AddArray();
            foreach (string s in sa) { ja.AddString(s); }
        }

        /// <summary>
        /// Non-number elements are skipped, here and in the other GetAs readers, so positions in
        /// the result do not line up with the array when types are mixed.
        /// </summary>
        public List<int> GetAsIntArray()
        {
            List<int> ret= new List<int>();
            foreach(JsonValue jv in array)
            {
                if(jv is JsonNumber)
                { ret.Add(((JsonNumber)jv).IntValue()); }
            }
            return ret;
        }

        public List<double> GetAsDoubleArray()
        {
            List<double> ret= new List<double>();
            foreach(JsonValue jv in array)
            {
                if(jv is JsonNumber)
                { ret.Add(((JsonNumber)jv).DoubleValue()); }
            }
            return ret;
        }

        /// <summary>
        /// The result has one slot per element of any type, but numbers are packed from the front,
        /// so skipped elements leave zeros at the end; each value is cast to byte, so in the
        /// default unchecked context 300 becomes 44.
        /// </summary>
        public byte[] GetAsByteArray()
        {
            byte[] ret= new byte[array.Count];
            int idx= 0;
            foreach (JsonValue jv in array)
            {
                if(jv is JsonNumber){ ret[idx++]= (byte)((JsonNumber)jv).IntValue(); }
            }
            return ret;
        }
    
        public List<string> GetAsStringArray()
        {
            List<string> ret = new List<string>();
            foreach (JsonValue jv in array)
            {
                if(jv is JsonString)
                { ret.Add(((JsonString)jv).Value()); }
            }
            return ret;
        }

        /// <summary>
        /// A new list holding the same element objects, so adding or removing on it leaves this
        /// array alone, while changes to an element show in both.
        /// </summary>
        public List<JsonValue> GetAsValueArray()
        {
            return new List<JsonValue> (array);
        }

        public List<JsonObject> GetAsObjectArray()
        {
            List<JsonObject> ret = new List<JsonObject>();
            foreach(JsonValue jv in array)
            {
                if(jv is JsonObject)
                { ret.Add((JsonObject)jv); }
            }
            return ret;
        }

        public int Size()
        { return array.Count; }

        public void AddString(string addme)
        { this.Add(new JsonString(addme)); }

        public void AddInt(int addme)
        { this.Add( new JsonNumber(addme) ); }
        
        public void AddDouble(double addme)
        { this.Add( new JsonNumber(addme) ); }
        
        public void AddObject(JsonObject addme)
        { this.Add(addme); }

        public override string PrettyPrint(int depth)
        {
            StringBuilder sb = new StringBuilder(4192);
            sb.Append(GetSpacer(depth));
            sb.Append('[');
            bool commaMe = false;
            foreach (JsonValue v in array)
            {
                if (commaMe) { sb.Append(","); }
                // Elements are printed one depth level deeper than the brackets.
                sb.Append( v.PrettyPrint(depth+1) );
                commaMe = true;
            }
            sb.Append(GetSpacer(depth));
            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// Prefixes each element's flat keys with its index wrapped in underscores; leaf values
        /// contribute an empty key, so [5,[7]] yields "_0_" for 5 and "_1__0_" for 7.
        /// </summary>
        public override List<FlatKv> GetFlatKvArray()
        {
            List<FlatKv> ret = new List<FlatKv>();
            for (int i = 0; i < array.Count; i++)
            {
                string keyname = String.Format("_{0}_", i);
                List<FlatKv> lv = array[i].GetFlatKvArray();
                foreach (FlatKv f in lv)
                {
                    ret.Add(new FlatKv(keyname + f.GetKey(), f.GetValue()));
                }
            }
            return ret;
        }

        /// <summary>
        /// Element-by-element comparison driven by the other array's length; order matters, and
        /// the lengths must match.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other is JsonArray)
            {
                JsonArray otherA = (JsonArray)other;
                for (int i = 0; i < otherA.Size(); i++)
                {
                    // Stops with false at the first index past this array's end when the other
                    // array is longer.
                    if (i < array.Count)
                    {
                        if (!otherA.array[i].Equals(array[i]))
                        {
                            return false;
                        }
                    }
                    else { return false; }
                }
                // Covers the case where this array is longer, which the loop over the other
                // array's elements cannot see.
                return array.Count == otherA.Size();
            }
            else { return false; }
        }
    
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

    }

}
