/*
 * Collects the characters of one JSON object, fed in one at a time, and reports when the object is
 * complete. AddChar runs a small state machine that counts brace depth at object level. It ignores
 * braces inside single- or double-quoted strings, where a backslash makes the next character
 * literal. When depth falls back to zero, the buffer is frozen into the text returned by ToString
 * and ToCharArray, and every later character is handed back to the caller.
 */
using System.Text;

namespace MelreLio.JsonLib
{
    public class CacheObject
    {
        /// <summary>
        /// ObjectLevel is the only state that counts braces; the string states and their escape
        /// states just copy characters until the matching quote.
        /// </summary>
        private enum State {First, ObjectLevel, InDqString, InSqString, NextDqEscape, NextSqEscape, Ready}
        private StringBuilder sb;
        private string value;
        private State state;
        private int depth;

        public CacheObject()
        {
            sb = new StringBuilder(8192);
            value = "";
            state = State.First;
            depth = 0;
        }

        public int AddChar(int inp)
        {
            int returnValue = 0;
            // A first character other than '{' gets one inserted, so input such as "a":1} is still
            // stored as {"a":1}; a first '{' falls through to the switch below, which appends it
            // and brings depth to 1.
            if (state == State.First)
            {
                if (inp == '{')
                {
                    // leading { is ignored as not needed
                }
                else
                {
                    sb.Append('{');
                    depth++;
                }
                state = State.ObjectLevel;
            }

            switch (state)
            {
                case State.ObjectLevel:
                    sb.Append((char)inp);
                    if (inp == '{')
                    {
                        depth++;

                    }
                    else if (inp == '}')
                    {
                        depth--;
                        if (depth == 0)
                        {
                            // Depth zero ends the object: the text is fixed and the builder
                            // dropped, so every later character reaches the Ready case instead.
                            state = State.Ready;
                            value = sb.ToString();
                            sb = null;
                        }

                    }
                    else if (inp == '"')
                    {
                        state = State.InDqString;
                    }
                    else if (inp == '\'')
                    {
                        state = State.InSqString;
                    }
                    break;
                case State.InDqString:
                    if (inp == '\\')
                    {
                        state = State.NextDqEscape;
                    }
                    else if (inp == '"')
                    {
                        state = State.ObjectLevel;
                    }
                    sb.Append((char)inp);
                    break;
                case State.InSqString:
                    if (inp == '\\')
                    {
                        state = State.NextSqEscape;
                    }
                    else if (inp == '\'')
                    {
                        state = State.ObjectLevel;
                    }
                    sb.Append((char)inp);
                    break;
                case State.NextDqEscape:
                    // The escaped character is copied as is, so \" does not close the string.
                    state = State.InDqString;
                    sb.Append((char)inp);
                    break;
                case State.NextSqEscape:
                    state = State.InSqString;
                    sb.Append((char)inp);
                    break;
                case State.Ready:
                    // Once ready, the character is not consumed and is returned, so a nonzero
                    // result tells the caller it belongs to what follows; each character taken
                    // into the object, the closing brace included, returns 0.
                    returnValue = inp;
                    break;
            }

            return returnValue;
        }

        public bool IsReady()
        {
            return state == State.Ready;
        }

        public override string ToString()
        {
            return value;
        }

        public char[] ToCharArray()
        {
            return value.ToCharArray();
        }
    }
}
