/*
 * Holds the options parsed from one CLI input line as string pairs and reads them back as strings,
 * ints, longs or comma-separated lists. Every typed getter falls back to a default when the key is
 * missing or the text does not parse, so commands never see a parse exception.
 */
using System;
using System.Collections.Generic;

namespace MelreLio.CLI
{
    public class CliParams
    {
        Dictionary<string, string> cliParams;

        public CliParams()
        {
            cliParams = new Dictionary<string, string>();
        }

        public void addParam(string key, string value)
        {
            // Keys lose every dash and surrounding space, so "-l" is stored as "l" and lookups
            // must use the bare name; a repeated key makes Dictionary.Add throw ArgumentException.
            cliParams.Add(key.Trim().Replace("-", ""), value.Trim());
        }

        public string GetStringParamDefault(string key, string def = "")
        {
            string s = def;

            if (cliParams.ContainsKey(key))
            {
                s = cliParams[key];
            }

            return s;
        }
        public string GetStringParam(string key)
        {
            return GetStringParamDefault(key, "");
        }

        public int GetIntParamDefault(string key, int def = -1)
        {
            int i = def;

            if (cliParams.ContainsKey(key))
            {
                try
                {
                    // A parse failure or overflow, such as "abc" or "99999999999", is swallowed
                    // and the default is kept.
                    i = int.Parse(cliParams[key]);
                }
                catch (Exception)
                { }
            }

            return i;
        }
        public int GetIntParam(string key)
        {
            return GetIntParamDefault(key, -1);
        }

        public long GetLongParamDefault(string key, long def = -1)
        {
            long l = def;

            if (cliParams.ContainsKey(key))
            {
                try
                {
                    l = long.Parse(cliParams[key]);
                }
                catch (Exception)
                { }
            }

            return l;
        }
        public long GetLongParam(string key)
        {
            return GetLongParamDefault(key, -1);
        }

        public List<string> GetStringListParam(string key)
        {
            var ls = new List<string>();
            string s = GetStringParam(key);

            // A missing key yields "", which splits into one empty entry, so the list is never
            // empty; "ESB, INFO" gives ["ESB", "INFO"].
            foreach (var val in s.Split(','))
            {
                ls.Add(val.Trim());
            }

            return ls;
        }

        public List<int> GetIntListParam(string key)
        {
            List<int> li = new List<int>();
            List<string> ls = GetStringListParam(key);

            foreach (var s in ls)
            {
                try
                {
                    // Entries that do not parse are dropped, so "1,x,3" gives [1, 3] and a missing
                    // key gives an empty list.
                    li.Add(int.Parse(s));
                }
                catch (Exception)
                { }
            }

            return li;
        }

        public bool HasParams(params string[] paramKeys)
        {
            // True only when every named key is present; with no keys it returns true.
            foreach (var param in paramKeys)
            {
                if (!cliParams.ContainsKey(param))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
