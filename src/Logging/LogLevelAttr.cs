/*
 * Gives each LogLevel member a bit Value and a display Label through an EnumAttr; LogIt tests that
 * bit against a mask, and GetAttr casts the attribute found for a level.
 */
using MelreLio.EnumPattern;

namespace MelreLio.Logging
{
    public class LogLevelAttr : EnumAttr
    {
        public int Value { get; set; }
        public string Label { get; set; }

        public LogLevelAttr() 
        {

        }

        public bool LogIt(int mask)
        {
            return (mask & Value) != 0;
        }
    }

    public static class LogLevelExtension
    {
        public static LogLevelAttr GetAttr(this LogLevel value)
        {
            return (LogLevelAttr)EnumExtension.GetAttr(value);
        }
    }
}
