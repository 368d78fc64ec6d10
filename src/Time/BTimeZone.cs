/*
 * Looks up a system time zone by id and returns its current UTC offset as a duration in frames,
 * truncated.
 */
using System;

namespace MelreLio.Time
{
    public class BTimeZone
    {

        public static BDuration TimeZoneOffset(FrameRate fr, string timeZone)
        {
            TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZone);

            return new BDuration(timeZoneInfo.GetUtcOffset(DateTimeOffset.UtcNow).TotalSeconds, fr);
        }




    }
}
