/*
 * Maps a JSON label or a measured rate to a FrameRate, taking the first match in Enum.GetValues
 * order and falling back to NDF25.
 */
using System;
using MelreLio.EnumPattern;

namespace MelreLio.Time
{
    public class FrameRateLookup
    {
        public static FrameRate FromString(string lab)
        {
            foreach (FrameRate fr in Enum.GetValues(typeof(FrameRate)))
            {
                if (fr.GetAttr().Label == lab)
                {
                    return fr;
                }
            }
            return FrameRate.NDF25;
        }

        public static FrameRate FromRate(double rate)
        {
            // get decimal values - .1 range is ok for 59.98 to be 59.94
            foreach (FrameRate fr in Enum.GetValues(typeof(FrameRate)))
            {
                // Compares tenths after truncating; for example, 25.04 and 25.0 both give 250.
                if (Math.Truncate(fr.GetAttr().FPS*10) == Math.Truncate(rate*10))
                {
                    return fr;
                }
            }
            return FrameRate.NDF25;
        }
    }
}
