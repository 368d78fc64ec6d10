/*
 * Maps a label to its LogLevel, matching input equal to the label or to its upper-case form and
 * returning UNKNOWN otherwise. FromLevel picks a member by its position among the values sorted by
 * size, not by its bit value.
 */
using System;
using MelreLio.EnumPattern;

namespace MelreLio.Logging
{
    public class LogLevelLookup
    {
        public static LogLevel FromString(string lab)
        {
            LogLevel[] values = (LogLevel[]) Enum.GetValues(typeof (LogLevel));
            foreach (LogLevel value in values)
            {
                if ((value.GetAttr().Label == lab) || (value.GetAttr().Label.ToUpper() == lab))
                {
                    return value;
                }
            }
            return LogLevel.UNKNOWN;
        }

        public static LogLevel FromLevel(int level)
        {
            return (LogLevel) Enum.GetValues(typeof(LogLevel)).GetValue(level);
        }
    }
}
