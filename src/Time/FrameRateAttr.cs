/*
 * Per-rate data attached to each FrameRate value: the JSON label, frames per day, frames per
 * second, microseconds per frame and the text put between seconds and frames. GetAttr fetches it.
 */
using MelreLio.EnumPattern;

namespace MelreLio.Time
{
    public class FrameRateAttr : EnumAttr
    {
        public string Label { get; set; }
        public int FramesInDay { get; set; }
        public double FPS { get; set; }
        public int UsPerFrame { get; set; }
        public string FrameSeparator { get; set; }
    }

    public static class FrameRateExtension
    {
        public static FrameRateAttr GetAttr(this FrameRate value)
        {
            return (FrameRateAttr)EnumExtension.GetAttr(value);
        }
    }
}
