/*
 * Holds a signed frame count at a frame rate, decoded and encoded by BTiming in duration mode and
 * serialized under "duration". AddFrames returns a new instance.
 */
using MelreLio.JsonLib;

namespace MelreLio.Time
{
    // represents a duration of time, ie 1 hour
    public class BDuration : BTiming
    {
        private int frames;

        public BDuration(JsonObject jo) : base(jo, false)
        {
            frames = DecodeTcString(jo.GetString("duration"));
        }

        public BDuration(string dur, FrameRate fr) : base(fr, false)
        {
            frames = DecodeTcString(dur);
        }

        private BDuration(int frames, FrameRate fr) : base(fr, false)
        {
            this.frames = frames;
        }

        public BDuration(double seconds, FrameRate fr) : base(fr, false)
        {
            // Truncates toward zero; for example, 1.03 s at 40000 µs per frame is 25.75, giving 25
            // frames.
            frames = (int)((seconds * 1e6) / fr.GetAttr().UsPerFrame);
        }

        public JsonObject ToJson()
        {
            var jo = new JsonObject();
            AddToJson(jo);
            jo.AddString("duration",EncodeTcString(frames));
            return jo;
        }

        public BDuration AddFrames(int fta)
        {
            // No wrap: the result may be negative, and it then encodes with a leading "-".
            return new BDuration(frames + fta, frameRate);
        }

        public override string ToString()
        {
            return EncodeTcString(frames);
        }

        public BDurationCount GetAsCounter(BDateTime now, CounterMode mode)
        {
            return new BDurationCount(this,now,mode);
        }

        public int GetFrames()
        {
            return frames;
        }

        /// <summary>
        /// Converts to 90 kHz ticks: microseconds times 90000/1000000, i.e. times 9 then divided by
        /// 100.
        /// </summary>
        public long GetAs90k()
        {
            long lf = frames;
            long lu = frameRate.GetAttr().UsPerFrame;
            // Multiplied in long before scaling; 25 frames at 40000 µs gives 1000000 µs, then
            // 90000 ticks.
            long lt = lf * lu;
            return (lt * 9 / 100);
        }
    }
}
