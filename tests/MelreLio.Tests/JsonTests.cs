/*
 * Tests the JSON library on text and on files. It covers parsing nested objects and arrays with
 * escapes, exponents and nulls, and the defaults that getters give for missing or mistyped keys.
 * It also covers adding values to a parsed object, flattening, containment and equality, number
 * formatting under a non-invariant culture, and saving and loading. A parsed object keeps its
 * source text until it is changed and is then printed from its fields, so several asserts change
 * the object first and only then compare its printed form.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MelreLio.JsonLib;
using Xunit;

namespace MelreLio.Tests
{
    public class JsonTests
    {
        /// <summary>
        /// Holds escaped quotes and a newline inside a string, a negative integer, a fraction, both
        /// booleans, null, a nested object holding a mixed array, and an empty array.
        /// </summary>
        private const string Text = "{\"name\":\"say \\\"hi\\\"\\n\",\"count\":-12,\"ratio\":2.5,\"on\":true,\"off\":false,\"none\":null,"
            + "\"inner\":{\"list\":[1,\"two\",[3],{\"four\":4},null,true,false]},\"empty\":[]}";

        [Fact]
        public void NestedTextParsesAndPrintsBack()
        {
            JsonObject jo = JsonObject.MakeFromString(Text);
            Assert.Equal("say \"hi\"\n", jo.GetString("name"));
            Assert.Equal(-12, jo.GetInt("count"));
            Assert.Equal(-12L, jo.GetLong("count"));
            Assert.Equal(2.5, jo.GetDouble("ratio"));
            Assert.True(jo.GetBoolean("on"));
            // A false value gives FALSE, which is distinct from the NOT_PRESENT a missing key
            // gives.
            Assert.Equal(OptionalBoolean.FALSE, jo.GetOptionalBoolean("off"));
            Assert.True(jo.IsNull("none"));
            Assert.Null(jo.GetOptionalString("none"));
            JsonArray list = jo.GetObject("inner").GetJsonArray("list");
            Assert.Equal(7, list.Size());
            Assert.IsType<JsonNull>(list.Value()[4]);
            // Only string elements are returned, so of the seven only "two" remains.
            Assert.Equal(new List<string> { "two" }, list.GetAsStringArray());
            // Only object elements are kept, so index 0 is {"four":4}, the fourth element of the
            // list.
            Assert.Equal(4, list.GetAsObjectArray()[0].GetInt("four"));
            Assert.Equal(0, jo.GetJsonArray("empty").Size());

            // Changed, so the object is printed from its fields, not from the text it was read from.
            jo.AddInteger("added", 1);
            // The reprinted text matches the input with the new key added last, so key order and
            // escapes come out as they were read.
            Assert.Equal(Text.Substring(0, Text.Length - 1) + ",\"added\":1}", jo.ToString());
            Assert.Equal(jo, JsonObject.MakeFromString(jo.ToString()));
            Assert.Equal("[null]", JsonObject.MakeFromString("{\"a\":[null]}").GetJsonArray("a").ToString());
            // Text that never closes its object gives null instead of throwing.
            Assert.Null(JsonObject.MakeFromString("{\"a\":1"));
        }

        [Fact]
        public void MissingKeysGiveTheDefaults()
        {
            JsonObject jo = JsonObject.MakeFromString("{\"n\":3,\"s\":\"x\"}");
            Assert.Equal("", jo.GetString("missing"));
            Assert.Equal("d", jo.GetStringDefault("missing", "d"));
            // "n" holds a number, so the string default wins here, while GetString on the next
            // line converts the 3.
            Assert.Equal("d", jo.GetStringDefault("n", "d"));
            Assert.Equal("3", jo.GetString("n"));
            // Asking for an int from a string value gives the default.
            Assert.Equal(7, jo.GetIntDefault("s", 7));
            Assert.Equal(9L, jo.GetLongDefault("missing", 9));
            Assert.Equal(1.5, jo.GetDoubleDefault("missing", 1.5));
            Assert.True(jo.GetBooleanDefault("missing", true));
            Assert.Equal(OptionalBoolean.NOT_PRESENT, jo.GetOptionalBoolean("missing"));
            // A missing object and a missing array come back empty, not null.
            Assert.True(jo.GetObject("missing").IsEmpty());
            Assert.Empty(jo.GetStringArray("missing"));
        }

        [Fact]
        public void ValuesAddedToAParsedObjectAreKept()
        {
            JsonObject jo = JsonObject.MakeFromString("{\"a\":1,\"d\":0}");
            jo.AddDouble("b", 2.5);
            Assert.Contains("\"b\":2.5", jo.ToString());
            JsonObject other = JsonObject.MakeFromString("{\"d\":0}");
            // Adding a key that already exists replaces its value.
            other.AddDouble("d", 2.5);
            Assert.Equal(2.5, other.GetDouble("d"));

            jo.AddOptionalInteger("present", new OptionalInteger(5));
            Assert.Equal(5, jo.GetInt("present"));
            // Empty strings and NOT_PRESENT are not added at all.
            jo.AddOptionalString("skipped", "");
            jo.AddOptionalBoolean("skippedToo", OptionalBoolean.NOT_PRESENT);
            Assert.False(jo.HasKey("skipped") || jo.HasKey("skippedToo"));
            // 255 is the top byte value, and the round trip checks that it comes back unchanged.
            jo.AddByteArray("bytes", new byte[] { 1, 255 });
            Assert.Equal(new byte[] { 1, 255 }, jo.GetByteArray("bytes"));
        }

        [Fact]
        public void ObjectsFlattenAndCompare()
        {
            JsonObject jo = JsonObject.MakeFromString("{\"a\":{\"b\":1},\"c\":[1,{\"d\":true}]}");
            // Nested keys are joined with "_". An array element becomes "__index_" followed by the
            // element's own keys, so the scalar 1 gives "c__0_" and the object's d gives "c__1_d".
            JsonObject flat = jo.GetFlattened();
            Assert.Equal(new List<string> { "a_b", "c__0_", "c__1_d" }, flat.GetKeys());
            Assert.True(flat.GetBoolean("c__1_d"));
            Assert.True(jo.ContainsArray());

            // Contains matches a subset of keys whose values, nested ones included, are equal.
            Assert.True(jo.Contains(JsonObject.MakeFromString("{\"a\":{\"b\":1}}")));
            Assert.False(jo.Contains(JsonObject.MakeFromString("{\"a\":{\"b\":2}}")));
            Assert.False(jo.Contains(JsonObject.MakeFromString("{\"z\":1}")));
            // Equality needs the same keys and values but not the same order. An extra key, a
            // changed nested value or an empty object all make it unequal, while the reordered
            // copy is equal.
            Assert.False(jo.Equals(JsonObject.MakeFromString("{\"c\":[1,{\"d\":true}],\"z\":0}")));
            Assert.False(jo.Equals(JsonObject.MakeFromString("{\"c\":[1,{\"d\":false}]}")));
            Assert.False(jo.Equals(new JsonObject()));
            Assert.True(jo.Equals(JsonObject.MakeFromString("{\"c\":[1,{\"d\":true}],\"a\":{\"b\":1}}")));
            // Arrays of different lengths are unequal.
            Assert.False(jo.GetJsonArray("c").Equals(JsonObject.MakeFromString("{\"c\":[1]}").GetJsonArray("c")));
            // With no second part, the first part is returned unchanged.
            Assert.Equal("a", new KeyJoiner().Join("a", null));
        }

        [Fact]
        public void ExponentsEscapesAndNumbersUnderAnyCultureAreRead()
        {
            JsonObject jo = JsonObject.MakeFromString("{\"big\":1.5e3,\"small\":-2E-2,\"list\":[1e+2,3],\"s\":\"a\\/b\\u00e9\\b\\f\"}");
            Assert.Equal(1500, jo.GetDouble("big"));
            Assert.Equal(-0.02, jo.GetDouble("small"));
            Assert.Equal(2, jo.GetJsonArray("list").Size());
            Assert.Equal("a/b\u00e9\b\f", jo.GetString("s"));

            CultureInfo culture = CultureInfo.CurrentCulture;
            // sv-SE writes decimals with a comma, and the asserts show that parsing and printing
            // ignore it: 2.5 and 0.5 keep their points and -5 keeps a plain hyphen.
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            try
            {
                jo = JsonObject.MakeFromString("{\"ratio\":2.5}");
                Assert.Equal(2.5, jo.GetDouble("ratio"));
                jo.AddDouble("half", 0.5);
                jo.AddInteger("minus", -5);
                Assert.Equal("{\"ratio\":2.5,\"half\":0.5,\"minus\":-5}", jo.ToString());
            }
            finally
            {
                // Restored in finally, so a failing assert doesn't leave the thread's culture
                // changed.
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Subclasses JsonNull only to reach its DotAppend.
        /// </summary>
        private class KeyJoiner : JsonNull
        {
            public string Join(string first, string second)
            {
                return DotAppend(first, second);
            }
        }

        [Fact]
        public void ObjectsAreSavedToAndLoadedFromFiles()
        {
            // A fixed name in the temp folder, deleted at the end of the test.
            string path = Path.Combine(Path.GetTempPath(), "melrelio-json-test.json");
            JsonObject jo = JsonObject.MakeFromString(Text);
            // true asks for indented output spread over several lines; false gives the compact
            // form that ToString prints.
            Assert.True(jo.SaveToFile(path, true));
            Assert.Contains("\n", File.ReadAllText(path));
            Assert.Equal(jo, JsonObject.MakeFromFile(path));
            Assert.True(jo.SaveToFile(path, false));
            Assert.Equal(jo.ToString(), JsonObject.MakeFromFile(path).ToString());
            File.WriteAllText(path, "{}");
            // A file that holds only an empty object loads as null.
            Assert.Null(JsonObject.MakeFromFile(path));
            File.Delete(path);
        }
    }
}
