/*
 * Abstract base for JSON values. Subclasses implement character-by-character parsing through
 * AddChar, indented printing, flattening to key/value pairs, and equality. They share two string
 * helpers: an indentation spacer and a key joiner.
 */
using System.Collections.Generic;
using System.Text;

namespace MelreLio.JsonLib
{
    public abstract class JsonValue
    {
        public virtual bool ContainsArray()
        {
            return false;
        }

        // Implementations

        public abstract int AddChar(int inp);

        public abstract string PrettyPrint(int depth);

        /// <summary>
        /// Starts a new line indented two spaces per level; for example, depth 3 gives a newline
        /// followed by six spaces.
        /// </summary>
        protected string GetSpacer(int spaces)
        {
            StringBuilder builder = new StringBuilder(spaces * 2 + 1);
            builder.Append("\n");
            for (int i = 0; i < spaces; ++i)
                builder.Append("  ");

            return builder.ToString();
        }

        /// <summary>
        /// Joins key parts with an underscore, which is left out when s2 is null or empty. For
        /// example, ("a", "b") gives a_b and ("a", null) gives a.
        /// </summary>
        protected string DotAppend(string s1, string s2)
        {
            StringBuilder builder = new StringBuilder(s1.Length + (s2 == null ? 0 : s2.Length) + 1);
            builder.Append(s1);
            if (!string.IsNullOrEmpty(s2))
            {
                builder.Append("_");
                builder.Append(s2);
            }

            return builder.ToString();
        }

        // Get a flattened version of this object as an array of key/value strings
        public abstract List<FlatKv> GetFlatKvArray();

        // Object methods

        public abstract override bool Equals(object other);
        /// <summary>
        /// Both methods are abstract, so each concrete value type must supply its own equality and
        /// a matching hash.
        /// </summary>
        public abstract override int GetHashCode();
    }
}
