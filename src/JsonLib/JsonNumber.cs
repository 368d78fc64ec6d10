/*
 * Keeps a JSON number as its literal text, which is built from a .NET numeric value, taken
 * verbatim from a string or collected one character at a time while parsing. The typed getters
 * parse that text on demand. Equality and hashing use the text itself, so 1 and 1.0 are different
 * values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


namespace MelreLio.JsonLib
{
    public class JsonNumber: JsonValue
    {
        string value;

        public JsonNumber() { this.value = "0"; }

        /// <summary>
        /// Stored exactly as given, with no check that it is a valid number.
        /// </summary>
        public JsonNumber(string val)
        { value = val; }

        public JsonNumber(int val)
        { value = val.ToString(CultureInfo.InvariantCulture); }

        public JsonNumber(long val)
        { value = val.ToString(CultureInfo.InvariantCulture); }

        /// <summary>
        /// Written with the invariant culture, so the decimal separator is always a dot.
        /// </summary>
        public JsonNumber(double val)
        { value = val.ToString(CultureInfo.InvariantCulture); }

        public JsonNumber(float val)
        { value = val.ToString(CultureInfo.InvariantCulture); }

        /// <summary>
        /// Uses int.Parse, so text with a fraction or exponent such as 1.5 throws a
        /// FormatException, as does a value outside the int range.
        /// </summary>
        public int IntValue()
        { return int.Parse(value); }

        public long LongValue()
        { return long.Parse(value); }

        public double DoubleValue()
        { return double.Parse(value, CultureInfo.InvariantCulture); }

        /// <summary>
        /// The default "0" acts as the empty marker: a leading '+' is dropped and a leading '-'
        /// becomes "-0". An exponent letter, and a sign straight after it, are kept.
        /// </summary>
        public override int AddChar(int inp)
        {
            int ret = 0;
            // Traces: "-12" goes "0", "-0", "-1", "-12"; "0.5" stays "0" on its first digit, then
            // becomes "0." and "0.5"; extra leading zeros collapse, so "007" is stored as "7".
            if( (value == "0") && (inp == '+') ){ value = "0"; }
            else if( (value == "0") && (inp == '-') ) { value = "-0"; }
            else if( inp == '.' || inp == 'e' || inp == 'E') { value = value + (char)inp; }
            else if( (inp == '+' || inp == '-') && (value.EndsWith("e") || value.EndsWith("E")) ) { value = value + (char)inp; }
            else if( inp >= '0' && inp <= '9' )
            { 
                // Clearing the placeholder zero before the first digit turns "-0" and 5 into "-5"
                // rather than "-05".
                if( value == "0" || value == "-0" ) value = value.Replace("0", "");
                value += (char)inp; 
            }
            else{  ret = inp; }
            // Nonzero only for a character the number did not take, such as ',', ']', '}' or a
            // space, which tells the caller the number has ended.
            return ret;
        }

        public override string ToString()
        { return value; }

        public override string PrettyPrint(int depth)
        { return ToString(); }

        public override List<FlatKv> GetFlatKvArray()
        { List<FlatKv> ret = new List<FlatKv>(); ret.Add(new FlatKv("", this)); return ret; }

        public override bool Equals(object other)
        {
            if (other is JsonNumber)
            {
                JsonNumber otherJn = (JsonNumber)other;
                return otherJn.value == this.value;
            }
            else { return false; }
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }
}
