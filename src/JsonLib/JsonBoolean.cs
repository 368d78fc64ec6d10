/*
 * Holds a JSON true or false as its text, set from a bool or collected character by character
 * while parsing; once the text reads "true" or "false", every further character is handed back to
 * the caller.
 */
using System.Collections.Generic;

namespace MelreLio.JsonLib
{
    public class JsonBoolean: JsonValue
    {
        string value;
        public JsonBoolean()
        { value = ""; }

        public JsonBoolean(bool val)
        { value = val ? "true" : "false"; }

        public bool Value()
        { return value == "true"; }

        public override int AddChar(int inp)
        {
            // Only the whole word matches, so a partial "tru" keeps accepting characters.
            if (value == "true" || value == "false") { return inp; }
            value += (char)inp;
            return 0;
        }

        public override string ToString()
        { return value; }

        public override string PrettyPrint(int depth)
        { return ToString(); }

        public override List<FlatKv> GetFlatKvArray()
        { List<FlatKv> ret = new List<FlatKv>(); ret.Add(new FlatKv("", this)); return ret; }

        public override bool Equals(object other)
        {
            if (other is JsonBoolean)
            {
                JsonBoolean otherB = (JsonBoolean)other;
                return otherB.value == value;
            }
            else { return false; }
        }

        public override int GetHashCode()
        {
            // Any text other than "true", including an unfinished one, hashes as 1.
            return value == "true" ? 0 : 1;
        }
    }
}
