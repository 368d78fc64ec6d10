/*
 * Formats the current UTC time or a given DateTime as ISO-style text, and parses such text back.
 */
using System;
using System.Globalization;

namespace MelreLio.Time
{
    public class TimeFunctions
    {
        public static String GetNowAsIso()
        {
            // Format "s" gives yyyy-MM-ddTHH:mm:ss with no zone marker.
            return DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture);
        }

        public static string GetNowAsIsoMs()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
        }


        public static String GetAsIso(DateTime dt)
        {
            return dt.ToString("s", CultureInfo.InvariantCulture);
        }

        public static String GetShortDateString(DateTime dt)
        {
            return dt.ToString("yyyyMMdd");
        }

        public static DateTime FromIso(string iso)
        {
            // RoundtripKind keeps a trailing Z as Utc. Text without a marker, as from GetNowAsIso,
            // comes back as Unspecified.
            return DateTime.Parse(iso, null, System.Globalization.DateTimeStyles.RoundtripKind);
        }
    }
}
