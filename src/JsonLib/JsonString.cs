/*
 * Holds a JSON string in escaped form, as it appears between the quotes, and converts only at the
 * edges. The string constructor escapes .NET text, parsing keeps escape sequences verbatim and
 * Value decodes them. AddChar runs a three-state machine that waits for the opening quote and
 * collects characters while tracking backslash escapes. It then hands back every character after
 * the closing quote.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace MelreLio.JsonLib
{
    public class JsonString: JsonValue
    {
        /// <summary>
        /// Always the escaped text, so ToString can wrap it in quotes as is and Equals compares
        /// escaped forms.
        /// </summary>
        string value;
        enum State { 
            WAIT_QUOTE, 
            IN_STRING, 
            READY
        };
        State state;
        StringBuilder sb;
        /// <summary>
        /// Set by a backslash so that the next character, even a quote, is stored instead of ending
        /// the string.
        /// </summary>
        bool nextEsc;

        public JsonString(string value)
        { this.value = EscapeString(value); state= State.READY; nextEsc = false;}

        public JsonString()
        { value = ""; state = State.WAIT_QUOTE; nextEsc = false; }

        public String Value()
        { return DeEscape(value); }

        /// <summary>
        /// For the input "a\"b" the buffer gets a, backslash, quote and b, so value becomes a\"b,
        /// which Value turns into a"b; the closing quote itself returns 0.
        /// </summary>
        public override int AddChar(int inp)
        {
            int ret = 0;
            switch(state)
            {
                case State.WAIT_QUOTE:
                    if(inp == '"'){ state = State.IN_STRING; sb = new StringBuilder(1024); }
                    break;
                case State.IN_STRING:
                    if(nextEsc)
                    {
                        sb.Append((char)inp);
                        nextEsc = false; 
                    }else if(inp == '\\')
                    {
                        nextEsc=true;
                        sb.Append('\\');
                    }else if(inp=='"')
                    {
                        state=State.READY;
                        value = sb.ToString();
                        sb=null;
                    }else
                    {
                        sb.Append((char)inp);
                    }
                    break;
                case State.READY:
                    ret = inp;
                    break;
            }
            return ret;
        }

        string DeEscape(string inp)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add( "\\\\", "\\" );
            dict.Add( "\\\"" , "\"" );
            dict.Add( "\\n" , "\n" );
            dict.Add( "\\r" , "\r" );
            dict.Add( "\\t" , "\t" );
            dict.Add( "\\/" , "/" );
            dict.Add( "\\b" , "\b" );
            dict.Add( "\\f" , "\f" );

            // A \uXXXX escape, tried after the others so an escaped backslash is taken first.
            var regex = new Regex(String.Join("|", dict.Keys.Select (k => Regex.Escape(k))) + @"|\\u[0-9a-fA-F]{4}");
            return regex.Replace(inp, m => m.Value.Length == 6 ? ((char)Convert.ToInt32(m.Value.Substring(2), 16)).ToString() : dict[m.Value]);
        }

        /// <summary>
        /// Only backslash, quote, newline, carriage return and tab are escaped; other control
        /// characters are stored as they are.
        /// </summary>
        string EscapeString(string inp)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("\\", "\\\\" );
            dict.Add("\"" , "\\\"");
            dict.Add("\n" , "\\n" );
            dict.Add("\r" , "\\r" );
            dict.Add("\t" , "\\t" );

            var regex = new Regex(String.Join("|", dict.Keys.Select(k => Regex.Escape(k))));
            return regex.Replace(inp, m => dict[m.Value]);
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder(value.Length+2);
            sb.Append("\"");
            sb.Append(value);
            sb.Append("\"");
            return sb.ToString();
        }

        public override String PrettyPrint(int depth)
        {
            return ToString();
        }

        public override List<FlatKv> GetFlatKvArray()
        { List<FlatKv> ret = new List<FlatKv>(); ret.Add(new FlatKv("", this)); return ret; }

        public override bool Equals(object other)
        {
            if (other is JsonString)
            {
                JsonString otherJs = (JsonString)other;
                return otherJs.value == this.value;
            }
            else { return false; }
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }
}
