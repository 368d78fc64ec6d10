/*
 * Represents JSON null; while parsing it swallows characters until it has read "null", then
 * returns each later one, and it always prints as null.
 */
using System.Collections.Generic;

namespace MelreLio.JsonLib
{
    public class JsonNull: JsonValue
    {
        /// <summary>
        /// Starts as a null reference; appending a char to it gives a one-letter string, so the
        /// first call yields "n".
        /// </summary>
        string value;

        public override int AddChar(int inp)
        {
            if (value == "null") { return inp; }
            value += (char)inp;
            return 0;
        }

        public override string ToString()
        { return "null"; }

        public override string PrettyPrint(int depth)
        { return ToString(); }

        public override List<FlatKv> GetFlatKvArray()
        { List<FlatKv> ret = new List<FlatKv>(); ret.Add(new FlatKv("", this)); return ret; }

        public override bool Equals(object other)
        {
            return other is JsonNull;
        }

        public override int GetHashCode()
        {
            return 0;
        }
    }
}
